using ACL.Sys;

namespace BC;

public static partial class Tr
{
	public static string JumpsMovedToOtherLoad => InternationalString.T("Moved to another load", "Auf eine andere Ladung verschoben");
	public static string JumpsMoveToOtherLoad => InternationalString.T("Jumps can only be moved or copied to another load.", "Sprünge können nur auf eine andere Ladung verschoben oder kopiert werden.");
	public static string BookedTandemCannotBeCopied => InternationalString.T("A booked tandem cannot be copied; move it instead.", "Ein gebuchter Tandemsprung kann nicht kopiert werden; verschiebe ihn stattdessen.");
	public static string JumpCannotBeCopied => InternationalString.T("This kind of jump cannot be copied.", "Diese Art Sprung kann nicht kopiert werden.");
	public static string JumpRequestAlreadyOnLoad => InternationalString.T("This request is on a load already.", "Diese Anfrage ist schon auf einer Ladung.");
}
