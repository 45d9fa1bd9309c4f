/*
 * Messages of the TransferSystem aggregate: TransferSystemExists when one is added twice,
 * TransferSystemUnknown when one never added is changed, and TransferSystemNeedsName from
 * Validate.
 */
using ACL.Sys;

namespace BC;

public static partial class Tr
{
	public static string TransferSystemExists => InternationalString.T("The transfer system exists already", "Das Transfersystem existiert bereits");
	public static string TransferSystemUnknown => InternationalString.T("Unknown transfer system", "Unbekanntes Transfersystem");
	public static string TransferSystemNeedsName => InternationalString.T("A transfer system needs a name", "Ein Transfersystem braucht einen Namen");
}
