/*
 * Holds the English and German wording of the Hurricane shop's cart and checkout, each read as an
 * InternationalString built from the two texts, with one method that also puts a total and its tax
 * into the text.
 */
using ACL.Sys;

namespace MainApp.Webshop.Controller.CustomFrontends.Hurricane;

/// <summary>The Hurricane shop's cart and checkout strings.</summary>
public static class HT
{
	/// <summary>
	/// Each of these is an expression-bodied property, so every read builds a new
	/// InternationalString from the two literals rather than handing out one shared instance.
	/// </summary>
	public static InternationalString ProceedToCheckout => InternationalString.T("Proceed to checkout", "Weiter zur Kasse");
	public static InternationalString BillingDetails => InternationalString.T("Billing details", "Rechnungsdetails");
	public static InternationalString ShipToADifferentAddress => InternationalString.T("Ship to a different address?", "Lieferung an eine andere Adresse?");
	public static InternationalString YourOrder => InternationalString.T("Your order", "Ihre Bestellung");
	public static InternationalString Subtotal => InternationalString.T("Subtotal", "Zwischensumme");
	public static InternationalString Shipping => InternationalString.T("Shipping", "Versand");
	public static InternationalString ShippingMethod => InternationalString.T("Shipping method", "Versandart");
	public static InternationalString VoucherAsEMail => InternationalString.T("Voucher by e-mail", "Gutschein per E-Mail");
	public static InternationalString VoucherAsMail => InternationalString.T("Voucher by post", "Gutschein per Post");
	public static InternationalString Total => InternationalString.T("Total", "Gesamt");
	/// <summary>
	/// Both texts use N2 under the culture current at the call, whatever language is later shown,
	/// so total 1234.5 and tax 197.1 give "1,234.50€ (incl. 197.10€ VAT)" under an English culture
	/// but "1.234,50€ (inkl. 197,10€ MwSt.)" under a German one; both amounts are printed as
	/// passed, since nothing here computes the tax.
	/// </summary>
	public static InternationalString IncludesTax(decimal total, decimal tax) => InternationalString.T($"{total:N2}€ (incl. {tax:N2}€ VAT)", $"{total:N2}€ (inkl. {tax:N2}€ MwSt.)");
	public static InternationalString PaymentMethods => InternationalString.T("Payment methods", "Zahlungsarten");
	public static InternationalString BankTransfer => InternationalString.T("Bank transfer", "Überweisung");
	public static InternationalString CardPayment => InternationalString.T("Card payment", "Kartenzahlung");
	public static InternationalString PayPal => InternationalString.T("PayPal", "PayPal");
}
