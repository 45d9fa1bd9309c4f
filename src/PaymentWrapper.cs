/*
 * Wraps a recorded payment entry and copies its amounts, card details, method name and reference
 * into display strings once at construction. A null entry leaves every value null.
 */
using System.Diagnostics;

using ACL.ES;
using ACL.Sys;

using BC.Billing.Payment;
using static BC.Billing.Payment.PaymentProjection;
using BC.Webshop;

namespace MainApp;

public class PaymentWrapper : IPaymentWrapper
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private PaymentEntry? paymentEntry;

	public PaymentWrapper(PaymentEntry entry)
	{
		paymentEntry = entry;
		Amount = paymentEntry?.PaymentInfo.Amount.ToCurrencyString();
		CardNumberLastDigits = paymentEntry?.CreditCardInfo.CardNumberLastDigits;
		CardHolder = paymentEntry?.CreditCardInfo.CardHolder;
		CardCompany = paymentEntry?.CreditCardInfo.CardCompany;
		CardExpiry = paymentEntry?.CreditCardInfo.CardExpiry;
		Deposit = paymentEntry?.PaymentInfo.Deposit.ToCurrencyString();
		// Tip and fee are shown as their gross amounts.
		Tip = paymentEntry?.PaymentInfo.Tip.GrossAmount.ToCurrencyString();
		Fee = paymentEntry?.PaymentInfo.Fee.GrossAmount.ToCurrencyString();
		PaymentMethod = paymentEntry?.PaymentInfo.PaymentMethod.T();
		ReferenceNumber = paymentEntry?.ReferenceNumber;
	}

	public string? Amount { get; }

	public string? CardNumberLastDigits { get; }

	public string? CardHolder { get; }

	public string? CardCompany { get; }

	public string? CardExpiry { get; }

	public string? Deposit { get; }

	public string? Tip { get; }

	public string? Fee { get; }

	public string? PaymentMethod { get; }

	public string? ReferenceNumber { get; }

	public bool Is(string typeString)
	{
		// Parses the type string as a payment method, ignoring case, so "paypal" matches PayPal.
		// Text that does not parse, or a null entry, returns false.
		return Enum.TryParse<BC.Billing.Payment.PaymentMethod>(typeString, true, out var method) && paymentEntry?.PaymentInfo.PaymentMethod == method;
	}
}
