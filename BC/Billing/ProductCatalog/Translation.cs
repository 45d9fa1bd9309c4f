/*
 * Holds the texts for the product screen's webshop products as properties of the partial class
 * Translation in BC.Webshop, which is a separate class from Tr, so a name such as Product can
 * appear in both. Each property calls InternationalString.T with an English and a German text on
 * every read.
 */
using ACL.Sys;

namespace BC.Webshop;

/// <summary>The strings of the product screen's webshop products.</summary>
public static partial class Translation
{
	public static string Product => InternationalString.T("Product", "Produkt");
	/// <summary>
	/// Formats the translated pattern with what, and the placeholder moves with the language:
	/// Add2("Tandem") gives "Add Tandem" in English and "Tandem hinzufügen" in German.
	/// string.Format turns a null what into an empty string.
	/// </summary>
	public static string Add2(string what) => string.Format(InternationalString.T("Add {0}", "{0} hinzufügen"), what);
	public static string Disabled => InternationalString.T("Disabled", "Deaktiviert");
	public static string SelectProductType => InternationalString.T("Select product type", "Produkttyp auswählen");
	/// <summary>
	/// SelectProduct, OverrideVoucherExpiration and OverrideTicketExpiration return
	/// InternationalString rather than string, so callers receive T's result unconverted.
	/// </summary>
	public static InternationalString SelectProduct => InternationalString.T("Select product", "Produkt auswählen");
	public static string TunnelProduct => InternationalString.T("Tunnel product", "Windtunnelprodukt");
	public static string TandemProduct => InternationalString.T("Tandem product", "Tandemprodukt");
	public static string SimpleProduct => InternationalString.T("Simple product", "Einfaches Produkt");
	public static string SimpleCodeProduct => InternationalString.T("Simple product with code", "Einfaches Produkt mit Code");
	public static string WebsiteProductIdentity => InternationalString.T("Product ID on the website", "Produkt-ID auf der Webseite");
	/// <summary>
	/// IdHasBeenUsedBefore and NoWhiteSpaceString are messages for an input field, not labels, and
	/// read as a whole sentence beside the field.
	/// </summary>
	public static string IdHasBeenUsedBefore => InternationalString.T("This ID is used already", "Diese ID wird bereits verwendet");
	public static string NoWhiteSpaceString => InternationalString.T("Must not be empty", "Darf nicht leer sein");
	public static string Deposit => InternationalString.T("Deposit", "Anzahlung");
	public static string OverrideAmount => InternationalString.T("Override price", "Preis überschreiben");
	public static string OverrideType => InternationalString.T("Override type", "Typ überschreiben");
	public static InternationalString OverrideVoucherExpiration => InternationalString.T("Override voucher expiration", "Gutscheinablauf überschreiben");
	public static InternationalString OverrideTicketExpiration => InternationalString.T("Override ticket expiration", "Ticketablauf überschreiben");
	public static string ShowOptions => InternationalString.T("Show options", "Optionen anzeigen");
	public static string Altitude => InternationalString.T("Altitude", "Höhe");
	public static string AltitudesAndJumpPrices => InternationalString.T("Altitudes and jump prices", "Höhen und Sprungpreise");
	public static string CameraPackageGroup => InternationalString.T("Camera package group", "Kamerapaketgruppe");
	public static string Options => InternationalString.T("Options", "Optionen");
	public static string SelectType => InternationalString.T("Type", "Typ");
	public static string NumberOfFlights => InternationalString.T("Number of flights", "Anzahl der Flüge");
	public static string DurationPerFlight => InternationalString.T("Duration per flight", "Dauer pro Flug");
}
