/*
 * Turns the manual and engine payment handling types, and the payment methods, into names with an
 * English and a German text for display. Each overload is one switch, and any value it does not
 * list falls through to Log.MissingTranslation(). Only the PaymentMethod overload is an extension
 * method. That lets PaymentTranslationExtensions call m.T() for every distinct method and join the
 * texts of each language.
 */
using ACL.Sys;

namespace BC.Billing.Payment
{
	/// <summary>The names of the payment handling types (further overloads may join this partial class).</summary>
	public static partial class PaymentHandlingTypeTranslations
	{
		/// <summary>
		/// None and Empty get different labels. ManualPaymentInfo.PaymentMethod counts only Cash,
		/// TransferToCashRegister and VoucherRedemption as methods, and turns the others into
		/// Undefined.
		/// </summary>
		public static InternationalString T(ManualPaymentHandlingType type) => type switch
		{
			ManualPaymentHandlingType.None => InternationalString.T("None", "Keine"),
			ManualPaymentHandlingType.Empty => InternationalString.T("No payment method", "Keine Zahlungsart"),
			ManualPaymentHandlingType.Cash => InternationalString.T("Cash", "Bar"),
			ManualPaymentHandlingType.TransferToCashRegister => InternationalString.T("Transfer to cash register", "Übertrag in die Kasse"),
			ManualPaymentHandlingType.VoucherRedemption => InternationalString.T("Voucher redemption", "Gutscheineinlösung"),
			_ => Log.MissingTranslation()
		};

		/// <summary>
		/// Labels are finer here than the methods these types map to in EnginePaymentInfo.
		/// PaymentEngine and OnlinePaymentCreditCard both count as CreditCard, and Voucher and
		/// VoucherCode both count as Voucher.
		/// </summary>
		public static InternationalString T(EnginePaymentHandlingType type) => type switch
		{
			EnginePaymentHandlingType.None => InternationalString.T("None", "Keine"),
			EnginePaymentHandlingType.PaymentEngine => InternationalString.T("Online payment", "Onlinezahlung"),
			EnginePaymentHandlingType.OnlinePaymentCreditCard => InternationalString.T("Credit card (online)", "Kreditkarte (online)"),
			EnginePaymentHandlingType.OnlinePaymentPayPal => InternationalString.T("PayPal (online)", "PayPal (online)"),
			EnginePaymentHandlingType.Cash => InternationalString.T("Cash", "Bar"),
			EnginePaymentHandlingType.Invoice => InternationalString.T("Invoice", "Rechnung"),
			EnginePaymentHandlingType.Voucher => InternationalString.T("Voucher", "Gutschein"),
			EnginePaymentHandlingType.VoucherCode => InternationalString.T("Voucher code", "Gutscheincode"),
			EnginePaymentHandlingType.ExternalService => InternationalString.T("External service", "Externer Dienst"),
			_ => Log.MissingTranslation()
		};

		/// <summary>
		/// Example: distinct methods Cash and Voucher give "Cash, Voucher" in English and "Bar,
		/// Gutschein" in German. A refund without RefundSpecifics shows "Undefined".
		/// </summary>
		public static InternationalString T(this PaymentMethod method) => method switch
		{
			PaymentMethod.Undefined => InternationalString.T("Undefined", "Nicht festgelegt"),
			PaymentMethod.Cash => InternationalString.T("Cash", "Bar"),
			PaymentMethod.CreditCard => InternationalString.T("Credit card", "Kreditkarte"),
			PaymentMethod.PayPal => InternationalString.T("PayPal", "PayPal"),
			PaymentMethod.BankTransfer => InternationalString.T("Bank transfer", "Überweisung"),
			PaymentMethod.AccountBalance => InternationalString.T("Account balance", "Kontostand"),
			PaymentMethod.Voucher => InternationalString.T("Voucher", "Gutschein"),
			PaymentMethod.ServiceVoucher => InternationalString.T("Service voucher", "Leistungsgutschein"),
			PaymentMethod.ExternalService => InternationalString.T("External service", "Externer Dienst"),
			_ => Log.MissingTranslation()
		};
	}
}
