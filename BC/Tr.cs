/*
 * Supplies user-facing labels and validation messages as static members of the partial Tr class.
 * Each member passes an English and a German wording to InternationalString.T, which picks the one
 * to show. The properties are expression-bodied, so the text is built anew on every read rather
 * than stored.
 */
using ACL.Sys;

namespace BC;

/// <summary>The domain's strings, in the session's language.</summary>
public static partial class Tr
{
	public static string Search => InternationalString.T("Search", "Suche");
	public static string Tax => InternationalString.T("Tax", "Steuer");
	public static string TaxPercent => InternationalString.T("Tax %", "Steuer %");
	public static string IsPartialTax => InternationalString.T("Partial taxes", "Teilsteuern");
	public static string AddPartialTax => InternationalString.T("Add partial tax", "Teilsteuer hinzufügen");
	public static string TaxRateExists => InternationalString.T("The tax rate exists already", "Der Steuersatz existiert bereits");
	public static string TaxRateUnknown => InternationalString.T("Unknown tax rate", "Unbekannter Steuersatz");
	public static string TaxRateMustBePositive => InternationalString.T("A tax rate must be greater than 0", "Ein Steuersatz muss größer als 0 sein");
	public static string TaxNeedsName => InternationalString.T("Each partial tax needs a name", "Jede Teilsteuer braucht einen Namen");
	public static string ConfigMissing => InternationalString.T("No configuration given", "Keine Konfiguration angegeben");
	public static string ShowDisabled => InternationalString.T("Show disabled", "Deaktivierte anzeigen");
	public static string ProductCatalog => InternationalString.T("Product catalog", "Produktkatalog");
	public static string Expired => InternationalString.T("Expired", "Abgelaufen");
	public static string Gear => InternationalString.T("Gear", "Ausrüstung");
	/// <summary>
	/// Both wordings interpolate the remaining credit with the 0.00 format, so 7.5 appears as 7.50,
	/// using the current culture's decimal separator.
	/// </summary>
	public static string VoucherCreditExceeded(decimal remaining) => InternationalString.T(
		$"The voucher has only {remaining:0.00} left", $"Der Gutschein hat nur noch {remaining:0.00} Guthaben");

	public static string Code => InternationalString.T("Code", "Code");
	/// <summary>
	/// The wording names two conditions, at least one flight and a duration, so the one message
	/// fits a failure of either.
	/// </summary>
	public static string TunnelNeedsFlightTime => InternationalString.T("A tunnel booking needs at least one flight of some duration", "Eine Tunnelbuchung braucht mindestens einen Flug mit einer Dauer");
	public static string SelectDiscount => InternationalString.T("Select discount", "Rabatt auswählen");
}
