/*
 * Adds the NoTax label, in English and German, to Tr.
 */
using ACL.Sys;

namespace BC;

public static partial class Tr
{
	public static string NoTax => InternationalString.T("No tax", "Keine Steuer");
}
