/*
 * Adds address and birth-date field labels to the partial class Translation in BC.Webshop, English
 * text first, German second.
 */
using ACL.Sys;

namespace BC.Webshop;

public static partial class Translation
{
	public static string Birthday => InternationalString.T("Date of birth", "Geburtsdatum");
	public static string Street => InternationalString.T("Street", "Straße");
	public static string State => InternationalString.T("State", "Bundesland");
	public static string Country => InternationalString.T("Country", "Land");
}
