/*
 * Delay-type and sport-jumper discount labels in the shared partial class Tr. Each property passes
 * an English and a German text to InternationalString.T every time it is read, and nothing is
 * cached.
 */
using ACL.Sys;

namespace BC;

public static partial class Tr
{
	public static string DelayTypeNoDelay => InternationalString.T("No delay", "Keine Verzögerung");
	public static string DelayTypeRefuel => InternationalString.T("Refuel", "Tanken");
	public static string DelayTypeWait => InternationalString.T("Wait", "Warten");
	public static string DelayTypeStop => InternationalString.T("Stop", "Stopp");
	public static string SportjumperDiscountNone => InternationalString.T("No discount", "Kein Rabatt");
	public static string SportjumperDiscountLoadOrganizer => InternationalString.T("Load organizer", "Load-Organizer");
}
