// Stand-in for the maker's UI framework (ACL.MUI.T): the framework's own strings, in the session's language.
using System.Globalization;

namespace ACL.MUI;

public static class T
{
	/// <summary>The English or the German text, after the current UI language.</summary>
	public static string Tr(string english, string german) => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "de" ? german : english;

	public static string Name => Tr("Name", "Name");
	public static string Enabled => Tr("Enabled", "Aktiv");
	public static string Save => Tr("Save", "Speichern");
	public static string Cancel => Tr("Cancel", "Abbrechen");
	public static string New => Tr("New", "Neu");
	public static string Search => Tr("Search", "Suche");
	public static string Enable => Tr("Enable", "Aktivieren");
	public static string Disable => Tr("Disable", "Deaktivieren");
	public static string Delete => Tr("Delete", "Löschen");
	public static string Reason => Tr("Reason", "Grund");
	public static string InvalidValue => Tr("Invalid value", "Ungültiger Wert");
	public static string MustNotBeEmpty => Tr("Must not be empty", "Darf nicht leer sein");
	public static string MustBeAtLeast1 => Tr("Must be at least 1", "Muss mindestens 1 sein");
	public static string MustNotBeNegative => Tr("Must not be negative", "Darf nicht negativ sein");
	public static string MustBeGreaterThan0 => Tr("Must be greater than 0", "Muss größer als 0 sein");
	public static string InvalidEmail => Tr("Invalid e-mail address", "Ungültige E-Mail-Adresse");
	public static string DateInPast => Tr("The date is in the past", "Das Datum liegt in der Vergangenheit");
	public static string DateInFuture => Tr("The date is in the future", "Das Datum liegt in der Zukunft");
}
