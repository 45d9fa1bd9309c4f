using ACL.Sys;

namespace BC;

/// <summary>Strings of the load boards, the work rotation, tandem checkout and the manifest's order form.</summary>
public static partial class Tr
{
	public static string PhotoInitial => InternationalString.T("P", "F");
	public static string VideoInitial => InternationalString.T("V", "V");
	public static string CheckedInTandems => InternationalString.T("Checked-in tandems", "Eingecheckte Tandems");
	public static string Flying => InternationalString.T("Flying", "In der Luft");
	public static string Landed => InternationalString.T("Landed", "Gelandet");
	public static string Tandems => InternationalString.T("Tandems", "Tandems");
	public static string Payment => InternationalString.T("Payment", "Zahlung");
	public static string Refund => InternationalString.T("Refund", "Rückzahlung");
}
