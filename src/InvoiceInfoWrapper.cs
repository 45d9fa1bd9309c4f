/*
 * Turns stored invoice data into display strings for messages. InvoiceItemWrapper formats one
 * invoice line. InvoiceInfoWrapper wraps a whole invoice and fills most values once in its
 * constructor, looking up the invoice, order, configuration and payment projections by the
 * invoice's order ID. The due date can be pulled forward to the earliest later appointment in the
 * order. The payment flags and method text come from the most recent payment recorded for the
 * order.
 */
using ACL.ES;
using ACL.Sys;

using BC.Billing.Invoice;
using static BC.Billing.Invoice.InvoiceProjection;
using BC.Billing.Order;
using BC.OrderItems;
using BC.Webshop;
using BC.Webshop.Config;

namespace MainApp;

public class InvoiceItemWrapper
{
	private readonly InvoiceItem InvoiceItem;
	public string? Text { get; }

	public string? Index { get; }

	public string? TotalAmount { get; }

	public string? TotalAmountNet { get; }

	public string? SingleAmount { get; } // single price

	public string? SingleAmountNet { get; }

	public string? Quantity { get; }

	public string? Unit { get; }

	public string? DateOfService { get; }

	public InvoiceItemWrapper(InvoiceItem invoiceItem, int index)
	{
		InvoiceItem = invoiceItem;
		Text = InvoiceItem.Text;
		// The incoming index is zero-based and the shown position starts at 1, so index 0 becomes
		// "1".
		Index = (index + 1).ToString();
		TotalAmount = InvoiceItem.TotalAmount.GrossAmount.ToCurrencyString();
		TotalAmountNet = InvoiceItem.TotalAmount.NetAmount.ToCurrencyString();
		SingleAmount = InvoiceItem.SingleAmount.GrossAmount.ToCurrencyString(); // single price
		SingleAmountNet = InvoiceItem.SingleAmount.NetAmount.ToCurrencyString();
		Quantity = InvoiceItem.Quantity.ToString();
		// UnitType.None yields null so no unit is shown.
		Unit = InvoiceItem.UnitType == UnitType.None ? null : BC.Billing.Order.UnitTypeTranslations.TrLong(InvoiceItem.UnitType);
		// A default service date yields null instead of a formatted date.
		DateOfService = InvoiceItem.DateOfService == default ? null : InvoiceItem.DateOfService.ToShortDateString();
	}

}

public class InvoiceInfoWrapper : IInvoiceWrapper
{
	private readonly InvoiceInfo InvoiceInfo;

	public InvoiceEntry? InvoiceEntry { get; }

	public InvoiceItemWrapper[] Items { get; }

	public string InvoiceNumber { get; }

	public DateOnly DueDate { get; }

	public DateOnly InvoiceDate { get; }


	public enum LastSuccessFullPayment
	{
		None,
		BankTransfer,
		CreditCard,
		PayPal
	}

	private LastSuccessFullPayment LastPayment { get; }

	public bool IsCreditCard => LastPayment == LastSuccessFullPayment.CreditCard;

	public bool IsPayPal => LastPayment == LastSuccessFullPayment.PayPal;

	/// <summary>
	/// A missing payment counts as wire transfer. With no payments, IsWireTransfer is true and the
	/// other two flags are false.
	/// </summary>
	public bool IsWireTransfer => LastPayment == LastSuccessFullPayment.BankTransfer || LastPayment == LastSuccessFullPayment.None;

	public string? OriginalInvoiceNumber { get; }

	/// <summary>
	/// True when no matching entry was found or the entry is not a reversion. Only a found
	/// reversion makes this a cancellation.
	/// </summary>
	public bool IsInvoice => InvoiceEntry is not { IsReversion: true };

	public string InvoiceType => IsInvoice ? (string)InternationalString.T("Invoice", "Rechnung") : (string)InternationalString.T("Cancellation", "Rechnungskorrektur");

	public string? PaymentMethod => GetPaymentMethod();

	public string TotalAmount { get; }

	public string TotalAmountNet { get; }

	public string VatAmount { get; }

	public InvoiceInfoWrapper(InvoiceInfo invoiceInfo)
	{
		InvoiceInfo = invoiceInfo;
		// Picks the entry with the same number from the order's invoices, and is null when the
		// order or number is not found.
		InvoiceEntry = Projection<InvoiceProjection>.Instance[InvoiceInfo.OrderID]?.Invoices.FirstOrDefault(i => i.Info.Number == InvoiceInfo?.Number);
		Items = InvoiceInfo.Items?.Select((s, index) => new InvoiceItemWrapper(s, index)).ToArray() ?? Array.Empty<InvoiceItemWrapper>();
		InvoiceNumber = InvoiceInfo.Number;
		DueDate = GetDueDate();
		InvoiceDate = InvoiceInfo.Date;
		LastPayment = GetLatestPaymentMethod();
		// The parent entry is looked up by ParentID, falling back to the default ID when there is
		// no entry or no parent.
		OriginalInvoiceNumber = Projection<InvoiceProjection>.Instance[InvoiceInfo.OrderID]?[InvoiceEntry?.ParentID ?? default]?.Info.Number;
		var price = InvoiceInfo.GetAmount();
		TotalAmount = price.GrossAmount.ToCurrencyString();
		TotalAmountNet = price.NetAmount.ToCurrencyString();
		VatAmount = price.VatAmount.ToCurrencyString();
	}

	private DateOnly GetDueDate()
	{
		// the invoice due date
		PaymentDueDateConfig? dueDateConfig = Projection<ConfigProjection>.Instance.GeneralConfig.PaymentDueDate;
		// Without configuration the term is 14 days after the invoice date.
		var paymentDueDate = (InvoiceInfo.Date.AddDays(dueDateConfig?.NumberOfDays ?? 14));

		if (dueDateConfig?.CanBeAfterAppointment ?? false)
		{
			return paymentDueDate;
		}

		var orderItems = Projection<OrderProjection>.Instance[InvoiceInfo.OrderID]?.OrderItems ?? Array.Empty<OrderItemEntry>();

		var appointmentDates = orderItems.Select(entry => entry.OrderItem switch
		{
			TandemTicketOrderItem tandem =>  Projection<BC.Location.LocationProjection>.Instance[tandem.OrderItemID]?.Info.Appointment.Date,
			AffJumpOrderItem aff => Projection<BC.Webshop.Course.CourseProjection>.Instance[aff.OrderItemID]?.FirstDay,
			_ => default(DateOnly?)
		});

		// Null dates and dates on or before the invoice date drop out, since a lifted comparison
		// with null is false. The earliest remaining date wins.
		var newdate = appointmentDates.Where(date => date > InvoiceInfo.Date).OrderBy(date => date).FirstOrDefault(); // the first possible appointment, other than the invoice
		if (newdate == default)
			return paymentDueDate;

		// Example: an invoice on day 0 with a 14-day term and appointments on days 5 and 20 gives
		// day 5. With only day 20 it gives day 14.
		return newdate < paymentDueDate ? newdate.Value : paymentDueDate; // calculate the earliest other appointment instead of the payment due date
	}



	private LastSuccessFullPayment GetLatestPaymentMethod()
	{
		// Takes the order's latest payment by timestamp. No payment, or any method other than the
		// three listed, maps to None.
		var lastSuccessfullPayment = Projection<BC.Billing.Payment.PaymentProjection>.Instance[InvoiceInfo?.OrderID ?? default]
									.OrderByDescending(o => o.DateTimeOffset)
									.FirstOrDefault();
		return lastSuccessfullPayment?.PaymentInfo.PaymentMethod switch
		{
			BC.Billing.Payment.PaymentMethod.BankTransfer => LastSuccessFullPayment.BankTransfer,
			BC.Billing.Payment.PaymentMethod.CreditCard => LastSuccessFullPayment.CreditCard,
			BC.Billing.Payment.PaymentMethod.PayPal => LastSuccessFullPayment.PayPal,
			_ => LastSuccessFullPayment.None
		};
	}

	private string? GetPaymentMethod()
	{
		// Uses the same latest-payment lookup as GetLatestPaymentMethod but returns the translated
		// method name, or null when the order has no payment.
		var lastSuccessfullPayment = Projection<BC.Billing.Payment.PaymentProjection>.Instance[InvoiceInfo?.OrderID ?? default]
									.OrderByDescending(o => o.DateTimeOffset)
									.FirstOrDefault();

		return lastSuccessfullPayment == null ? null : (string)BC.Billing.Payment.PaymentHandlingTypeTranslations.T(lastSuccessfullPayment.PaymentInfo.PaymentMethod);
	}
}
