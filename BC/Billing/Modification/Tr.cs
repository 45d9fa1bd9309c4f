/*
 * Holds the English and German texts for the labels and validation messages of discounts and fees.
 * Each property passes the English text first and the German second to InternationalString.T. Tr
 * is partial, so the deposit messages below add members to this same static class.
 */
using ACL.Sys;

namespace BC;

/// <summary>The strings of discounts and fees.</summary>
public static partial class Tr
{
	/// <summary>
	/// These are expression-bodied properties, so T is called again on every read rather than once
	/// when the class loads.
	/// </summary>
	public static string AddDiscount => InternationalString.T("Add discount", "Rabatt hinzufügen");
	public static string AddFee => InternationalString.T("Add fee", "Gebühr hinzufügen");
	/// <summary>
	/// Four labels pair each kind of modification, a discount or a fee, with its two forms: a fixed
	/// amount or a percentage.
	/// </summary>
	public static string AbsoluteReduction => InternationalString.T("Fixed discount", "Fester Rabatt");
	public static string RelativeReduction => InternationalString.T("Discount in %", "Rabatt in %");
	public static string Reduction => InternationalString.T("Discount", "Rabatt");
	public static string AbsoluteFee => InternationalString.T("Fixed fee", "Feste Gebühr");
	public static string RelativeFee => InternationalString.T("Fee in %", "Gebühr in %");
	/// <summary>
	/// Labels for how a modification is grouped, what it applies to and the code that activates it.
	/// </summary>
	public static string Group => InternationalString.T("Group", "Gruppe");
	public static string ApplicableTo => InternationalString.T("Applicable to", "Anwendbar auf");
	public static string ActivationCode => InternationalString.T("Activation code", "Aktivierungscode");
	public static string Products => InternationalString.T("Products", "Produkte");
	public static string ProductCatalogs => InternationalString.T("Product catalogs", "Produktkataloge");
	public static string Everything => InternationalString.T("Everything", "Alles");
	/// <summary>
	/// From here on the texts are failure messages for creating or changing a discount or fee.
	/// </summary>
	public static string ModificationExists => InternationalString.T("The discount or fee exists already", "Der Rabatt oder die Gebühr existiert bereits");
	public static string ModificationUnknown => InternationalString.T("Unknown or closed discount or fee", "Unbekannter oder geschlossener Rabatt bzw. Gebühr");
	public static string ModificationKindUnknown => InternationalString.T("A modification is a discount or a fee", "Eine Modifikation ist ein Rabatt oder eine Gebühr");
	/// <summary>
	/// The message covers both directions, a discount turning into a fee and a fee turning into a
	/// discount.
	/// </summary>
	public static string ModificationKindCannotChange => InternationalString.T("A discount cannot become a fee, nor a fee a discount", "Ein Rabatt kann keine Gebühr werden und eine Gebühr kein Rabatt");
	public static string ModificationNeedsTitle => InternationalString.T("A discount or fee needs a title", "Ein Rabatt oder eine Gebühr braucht einen Titel");
	public static string AlterationMustNotBeNegative => InternationalString.T("The amount must not be negative", "Der Betrag darf nicht negativ sein");
	public static string AlterationKindMismatch => InternationalString.T("The amount does not fit the kind of modification", "Der Betrag passt nicht zur Art der Modifikation");
	/// <summary>
	/// The 100 % limit is written literally into both languages, so no value is read at run time.
	/// </summary>
	public static string DiscountAtMostHundredPercent => InternationalString.T("A discount cannot exceed 100 %", "Ein Rabatt kann 100 % nicht übersteigen");
	public static string ModificationEndsBeforeStart => InternationalString.T("The end lies before the start", "Das Ende liegt vor dem Beginn");
	public static string ModificationNeedsRestriction => InternationalString.T("Choose what the discount or fee applies to", "Wählen Sie, worauf der Rabatt oder die Gebühr angewendet wird");
	public static string RestrictionKindMismatch => InternationalString.T("This restriction does not fit the kind of modification", "Diese Einschränkung passt nicht zur Art der Modifikation");
	/// <summary>
	/// The message asks for at least one entry, which sets it apart from the one above about
	/// choosing the kind of restriction.
	/// </summary>
	public static string RestrictionIsEmpty => InternationalString.T("Choose at least one entry the modification applies to", "Wählen Sie mindestens einen Eintrag, auf den die Modifikation angewendet wird");
	public static string TimeWindowMustBePositive => InternationalString.T("The time window must be longer than 0", "Das Zeitfenster muss länger als 0 sein");
	public static string ActivationCodeInUse => InternationalString.T("This activation code is used by another discount", "Dieser Aktivierungscode wird von einem anderen Rabatt verwendet");
}
