/*
 * English and German texts for the expiration date editor and for the messages of the
 * ExpirationDate aggregate's checks; ExpirationRuleName gives the display name of each rule kind,
 * which is why the ExpirationDate namespace is imported.
 */
using ACL.Sys;
using BC.Billing.ExpirationDate;

namespace BC;

public static partial class Tr
{
	public static string ExpirationDateExists => InternationalString.T("The expiration date exists already", "Das Ablaufdatum existiert bereits");
	public static string ExpirationDateUnknown => InternationalString.T("Unknown expiration date", "Unbekanntes Ablaufdatum");
	public static string ExpirationDateNeedsTitle => InternationalString.T("An expiration date needs a title", "Ein Ablaufdatum braucht einen Titel");
	public static string ExpirationDateNeedsRule => InternationalString.T("An expiration date needs at least one rule", "Ein Ablaufdatum braucht mindestens eine Regel");
	/// <summary>
	/// Reported for an add-days, add-months or add-years rule whose number is 0 or below;
	/// end-of-month and end-of-year rules need no number.
	/// </summary>
	public static string ExpirationAmountMustBePositive => InternationalString.T("The number of days, months or years must be greater than 0", "Die Anzahl der Tage, Monate oder Jahre muss größer als 0 sein");
	/// <summary>
	/// Reported when a change would make a disabled expiration date the ticket or voucher default.
	/// </summary>
	public static string DisabledExpirationDateNoDefault => InternationalString.T("A disabled expiration date cannot be a default", "Ein deaktiviertes Ablaufdatum kann kein Standard sein");
	public static string ExpirationRules => InternationalString.T("Rules", "Regeln");
	public static string AddExpirationRule => InternationalString.T("Add rule", "Regel hinzufügen");
	public static string ExpirationAmount => InternationalString.T("Number", "Anzahl");
	public static string TicketDefault => InternationalString.T("Default for tickets", "Standard für Tickets");
	public static string VoucherDefault => InternationalString.T("Default for vouchers", "Standard für Gutscheine");
	public static string SoldTodayExpiresOn => InternationalString.T("Sold today, expires on", "Heute verkauft, läuft ab am");
	/// <summary>
	/// A value outside the five known kinds falls back to Enum.ToString, which gives its number
	/// rather than a translated name.
	/// </summary>
	public static string ExpirationRuleName(ExpirationRuleType type) => type switch
	{
		ExpirationRuleType.AddDays => InternationalString.T("Add days", "Tage hinzufügen"),
		ExpirationRuleType.AddMonths => InternationalString.T("Add months", "Monate hinzufügen"),
		ExpirationRuleType.AddYears => InternationalString.T("Add years", "Jahre hinzufügen"),
		ExpirationRuleType.EndOfMonth => InternationalString.T("End of month", "Monatsende"),
		ExpirationRuleType.EndOfYear => InternationalString.T("End of year", "Jahresende"),
		_ => type.ToString()
	};
}
