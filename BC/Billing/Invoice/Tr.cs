/*
 * English and German messages raised by the Check calls of the Invoice aggregate, as properties of
 * the shared partial class Tr. Each read calls InternationalString.T anew.
 */
using ACL.Sys;

namespace BC;

public static partial class Tr
{
	public static string InvoiceExists => InternationalString.T("The invoice exists already", "Die Rechnung existiert bereits");
	public static string InvoiceUnknown => InternationalString.T("Unknown invoice", "Unbekannte Rechnung");
	/// <summary>
	/// Raised by ReverseInvoice when another entry of the same order already has the invoice as its
	/// ParentID.
	/// </summary>
	public static string InvoiceAlreadyReversed => InternationalString.T("The invoice has been reversed already", "Die Rechnung wurde bereits storniert");
	public static string ReversalCannotBeReversed => InternationalString.T("A reversal cannot be reversed", "Eine Stornorechnung kann nicht storniert werden");
	public static string InvoiceNeedsOrder => InternationalString.T("An invoice needs an order", "Eine Rechnung braucht eine Bestellung");
	public static string InvoiceNeedsItems => InternationalString.T("An invoice needs at least one line", "Eine Rechnung braucht mindestens eine Position");
	public static string InvoiceNeedsDate => InternationalString.T("An invoice needs a date", "Eine Rechnung braucht ein Datum");
	/// <summary>
	/// Raised by Validate when the command carries no number provider, as happens while
	/// InvoiceProcessManager.StaticNumberProvider is unset.
	/// </summary>
	public static string InvoiceNumberRangeMissing => InternationalString.T("No invoice number range is set", "Kein Rechnungsnummernkreis eingestellt");
}
