/*
 * Holds the product catalog's texts as static properties of the partial class Tr, each built by
 * InternationalString.T from an English and a German text. Every property is expression-bodied, so
 * T runs again on each read and no text is cached. The first part holds messages for catalog and
 * product rules, and the second holds labels for the product screen. All parts of Tr in every file
 * merge into one class, so a property name may appear only once across them.
 */
using ACL.Sys;

namespace BC;

public static partial class Tr
{
	/// <summary>
	/// The catalog and product messages pair up the same way: Exists and Unknown are for a
	/// duplicate or a missing id, and NotYetValid and Expired are for the two sides of a validity
	/// period.
	/// </summary>
	public static string ProductCatalogExists => InternationalString.T("The product catalog exists already", "Der Produktkatalog existiert bereits");
	public static string ProductCatalogUnknown => InternationalString.T("Unknown product catalog", "Unbekannter Produktkatalog");
	public static string ProductCatalogNeedsName => InternationalString.T("A product catalog needs a name", "Ein Produktkatalog braucht einen Namen");
	/// <summary>
	/// As worded, a start equal to the end is allowed, and only a start after the end is refused.
	/// </summary>
	public static string BeginAfterEnd => InternationalString.T("The start must not be after the end", "Der Beginn darf nicht nach dem Ende liegen");
	public static string ProductExists => InternationalString.T("The product exists already", "Das Produkt existiert bereits");
	public static string ProductUnknown => InternationalString.T("Unknown product", "Unbekanntes Produkt");
	public static string ProductAlreadyInCatalog => InternationalString.T("The product is in this catalog already", "Das Produkt ist bereits in diesem Katalog");
	/// <summary>
	/// ProductNeedsInfo asks for a title and dates together, while ProductNeedsTitle asks for the
	/// title alone, so a caller picks whichever matches the check that failed.
	/// </summary>
	public static string ProductNeedsInfo => InternationalString.T("A product needs a title and dates", "Ein Produkt braucht einen Titel und Daten");
	public static string ProductNeedsTitle => InternationalString.T("A product needs a title", "Ein Produkt braucht einen Titel");
	public static string SubProductUnknown => InternationalString.T("Select a product for each sub-product", "Für jedes Unterprodukt ein Produkt auswählen");
	public static string PriceMustNotBeNegative => InternationalString.T("A price must not be negative", "Ein Preis darf nicht negativ sein");
	/// <summary>
	/// The text puts the lower bound at 1, so a quantity of zero is refused as well as a negative
	/// one, whereas PriceMustNotBeNegative still allows a price of 0.
	/// </summary>
	public static string QuantityMustBePositive => InternationalString.T("A quantity must be at least 1", "Eine Anzahl muss mindestens 1 sein");
	public static string ProductIsDisabled => InternationalString.T("The product is disabled", "Das Produkt ist deaktiviert");
	public static string ProductCatalogIsDisabled => InternationalString.T("The product catalog is disabled", "Der Produktkatalog ist deaktiviert");
	/// <summary>
	/// ProductNotYetValid and ProductExpired mirror ProductCatalogNotYetValid and
	/// ProductCatalogExpired, so a product and its catalog report the same kind of date failure in
	/// the same words.
	/// </summary>
	public static string ProductNotYetValid => InternationalString.T("The product is not valid yet", "Das Produkt ist noch nicht gültig");
	public static string ProductExpired => InternationalString.T("The product has expired", "Das Produkt ist abgelaufen");
	public static string ProductCatalogNotYetValid => InternationalString.T("The product catalog is not valid yet", "Der Produktkatalog ist noch nicht gültig");
	public static string ProductCatalogExpired => InternationalString.T("The product catalog has expired", "Der Produktkatalog ist abgelaufen");
}

/// <summary>The product screen's strings.</summary>
public static partial class Tr
{
	/// <summary>
	/// Most labels here return string, but AffJump and CourseJump return the InternationalString
	/// itself, so their callers get T's result without the conversion to string.
	/// </summary>
	public static string DoNotAllowDiscounts => InternationalString.T("Do not allow discounts", "Keine Rabatte erlauben");
	public static string Subproducts => InternationalString.T("Sub-products", "Unterprodukte");
	public static string None => InternationalString.T("None", "Keine");
	public static string Characteristic => InternationalString.T("Characteristic", "Merkmal");
	public static string Manifestation => InternationalString.T("Manifestation", "Ausprägung");
	public static string Tandem => InternationalString.T("Tandem", "Tandem");
	public static string Miscellaneous => InternationalString.T("Miscellaneous", "Sonstiges");
	public static string Text => InternationalString.T("Text", "Text");
	public static string SetOverridePrice => InternationalString.T("Override the total price", "Gesamtpreis überschreiben");
	public static string UnlimitedJumps => InternationalString.T("Unlimited jumps", "Unbegrenzte Sprünge");
	public static string PersonalTeamTicket => InternationalString.T("Personal team ticket", "Persönliches Teamticket");
	public static string TeamTicket => InternationalString.T("Team ticket", "Teamticket");
	public static InternationalString AffJump => InternationalString.T("AFF jump", "AFF-Sprung");
	public static string AffTicket => InternationalString.T("AFF ticket", "AFF-Ticket");
	public static InternationalString CourseJump => InternationalString.T("Course jump", "Kurssprung");
	public static string PerJumpGearRental => InternationalString.T("Gear rental per jump", "Ausrüstungsmiete pro Sprung");
	public static string DailyGearRental => InternationalString.T("Gear rental per day", "Ausrüstungsmiete pro Tag");
	public static string DailyGearRentalPacking => InternationalString.T("Gear rental per day with packing", "Ausrüstungsmiete pro Tag mit Packen");
}
