using ACL.Sys;

using BC.Billing.Order;

namespace MainApp;

// The model that e-mail, SMS and PDF templates are filled from: MessageWrapper for an order, DemoMessageWrapper for the
// template preview. EmailSmsArgumentHelper lists the properties of IMessageWrapper (and of the types they hold) as the
// arguments a template can use.

/// <summary>An order as a message template reads it.</summary>
public interface IMessageWrapper
{
	/// <summary>
	/// The property names are the argument names templates use, since EmailSmsArgumentHelper reads
	/// them by reflection. Renaming one breaks templates that use the old name.
	/// </summary>
	string Subject { get; }
	ContactInfo Contact { get; }
	IInvoiceWrapper Invoice { get; }
	ITandemWrapper[] Tandems { get; }
	IPrintableItemWrapper[] PrintableItems { get; }
	IPaymentWrapper Payment { get; }
	IPaymentWrapper[] Payments { get; }
	LocalDateTime[] Appointments { get; }
	string? Location { get; }
	string? UnpaidAmount { get; }
	string? PaidAmount { get; }
	string VatAmount { get; }
	string? TotalAmount { get; }
	string? TotalAmountNet { get; }
	string? LinkAddress { get; }
	bool IsNotFullyPaid { get; }
	string? EventMessageToCustomer { get; }
	string? UsedEventQuantity { get; }
	string? AllowedEventQuantity { get; }
	string? EventName { get; }
	/// <summary>
	/// Bool properties are offered as if conditions.
	/// </summary>
	bool IsSingleItemEmail { get; }
	string? PermanentSchedulingLinkArguments { get; }
	string? Remark { get; }

	/// <summary>
	/// Methods are not found by reflection; the helper lists them as hand-made entries (Image,
	/// SchedulingLink, PaymentLink, Is).
	/// </summary>
	string GetAttachmentUrl(string name);
	string GetSchedulingLink();
	string GetPaymentLink();
	/// <summary>Whether the order has an item of the type, or the payment is of the method, named <paramref name="typeString"/>.</summary>
	bool Is(string typeString);
}

/// <summary>The invoice of an order as a template reads it.</summary>
public interface IInvoiceWrapper
{
	/// <summary>
	/// Array properties are marked as arrays, with the properties of one item listed beneath them.
	/// </summary>
	InvoiceItemWrapper[] Items { get; }
	string InvoiceNumber { get; }
	DateOnly DueDate { get; }
	DateOnly InvoiceDate { get; }
	bool IsCreditCard { get; }
	bool IsPayPal { get; }
	bool IsWireTransfer { get; }
	bool IsInvoice { get; }
	string? InvoiceType { get; }
	string? PaymentMethod { get; }
	string? OriginalInvoiceNumber { get; }
	string? TotalAmount { get; }
	string? TotalAmountNet { get; }
	string VatAmount { get; }
}

/// <summary>A payment of an order as a template reads it.</summary>
public interface IPaymentWrapper
{
	string? PaymentMethod { get; }
	string? Amount { get; }
	string? CardNumberLastDigits { get; }
	string? CardHolder { get; }
	string? CardCompany { get; }
	string? CardExpiry { get; }
	string? Deposit { get; }
	string? Tip { get; }
	string? Fee { get; }
	string? ReferenceNumber { get; }
	bool Is(string typeString);
}

/// <summary>The tandems of an order with the same location, package, appointment and price, as a template reads them.</summary>
public interface ITandemWrapper
{
	string? Text { get; }
	string? Recipient { get; }
	int Quantity { get; }
	string? TotalAmount { get; }
	string? SingleAmount { get; }
	string? SingleAmountNet { get; }
	/// <summary>
	/// Nullable dates and times are listed as plain values, with no children.
	/// </summary>
	DateOnly? Date { get; }
	TimeOnly? Time { get; }
	string? Appointment { get; }
	string? LocationText { get; }
	bool IsTicket { get; }
}

/// <summary>An item of an order that is printed (ticket, voucher), as a template reads it.</summary>
public interface IPrintableItemWrapper
{
	string InvoiceNumber { get; }
	string Text { get; }
	string Title { get; }
	string Recipient { get; }
	bool HasRecipient { get; }
	string Quantity { get; }
	/// <summary>
	/// AmountWrapper is not a string or date, so its public properties appear as children.
	/// </summary>
	AmountWrapper Amount { get; }
	AmountWrapper SingleAmount { get; }
	string? Code { get; }
	string? Appointment { get; }
	bool HasAppointment { get; }
	string? Message { get; }
	bool HasMessage { get; }
	DateOnly ExpirationDate { get; }
	bool ShowExpiration { get; }
	string GetAttachmentUrl(string name);
	bool Is(string typeString);
}
