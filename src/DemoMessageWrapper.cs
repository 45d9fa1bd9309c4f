/*
 * Supplies fixed sample data behind the message, payment, invoice and tandem wrapper interfaces,
 * so message content can be filled without real orders. DemoMessageWrapper builds everything in
 * its constructor. It takes tandem and printable items from small iterators, derives net and VAT
 * strings from one gross amount, and creates one standalone payment plus a list of three. Its
 * Invoice is a DemoInvoiceWrapper whose items go through the same InvoiceItemWrapper used for real
 * invoices. Dates are computed from the current day and time at construction, so instances built
 * at different moments differ.
 */
using ACL.ES;
using ACL.Sys;

using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Location;
using BC.Webshop;

namespace MainApp;

public class DemoMessageWrapper : IMessageWrapper
{
	/// <summary>
	/// Explicit interface implementations expose the concrete demo objects through the interface
	/// types. Array covariance lets a DemoTandemWrapper[] be returned as ITandemWrapper[] without
	/// copying.
	/// </summary>
	IInvoiceWrapper IMessageWrapper.Invoice => Invoice;

	public DemoTandemWrapper[] Tandems { get; }

	ITandemWrapper[] IMessageWrapper.Tandems => Tandems;


	public DemoPaymentWrapper Payment;
	public DemoPaymentWrapper[] Payments;

	IPaymentWrapper IMessageWrapper.Payment => Payment;

	IPaymentWrapper[] IMessageWrapper.Payments => Payments;


	public LocalDateTime[] Appointments { get; }

	public DemoPrintableItemWrapper[] PrintableItems { get; }

	IPrintableItemWrapper[] IMessageWrapper.PrintableItems => PrintableItems;
	/// <summary>
	/// Reads the title of the first entry in the location projection on every access, and is null
	/// when that projection is empty.
	/// </summary>
	public string? Location => Projection<LocationProjection>.Instance.FirstOrDefault()?.Info.Title;

	public string VatAmount { get; }

	public string? TotalAmount { get; }

	public string? TotalAmountNet { get; }

	public string? LinkAddress { get; }

	public ContactInfo Contact { get; } = new ContactInfo("John", "Doe", "JD Solutions", "J@Doe.com", "123456789", "987654321", "Don Joe Street 1", "4th Level", new DateOnly(2000, 7, 4), "12345", "New York", "USA", "New York", Languages.English);

	public string Subject { get; }

	public DemoInvoiceWrapper Invoice { get; } = new DemoInvoiceWrapper();

	public bool IsNotFullyPaid { get; } = false;

	public string? EventMessageToCustomer { get; }

	public string? UsedEventQuantity { get; }

	public string? AllowedEventQuantity { get; }

	public string? EventName { get; }

	public bool IsSingleItemEmail { get; }

	/// <summary>
	/// A new Guid is generated on every read, so its 16 bytes encode to a 24-character Base64 value
	/// that differs each time.
	/// </summary>
	public string PermanentSchedulingLinkArguments => $"orderitemid={Convert.ToBase64String(Guid.NewGuid().ToByteArray())}";

	public string? UnpaidAmount => 123M.ToCurrencyString();

	public string? PaidAmount => 321M.ToCurrencyString();

	public string? Remark => "This is a remark from a customer";

	/// <summary>
	/// The subject is stored unchanged, including null.
	/// </summary>
	public DemoMessageWrapper(string subject = null, bool onlyOneOrderItem = false)
	{
		const decimal gross = 699.98M;

		// Each iterator yields two items, so the limit of 200 keeps both, while the single-item
		// flag keeps only the first.
		Tandems = GetTandemItems().Take(onlyOneOrderItem ? 1 : 200).ToArray();
		Appointments = [new LocalDateTime(ACL.Sys.Time.Today.AddDays(7), ACL.Sys.Time.NowTime.AddHours(4))];
		PrintableItems = GetPrintableItems().Take(onlyOneOrderItem ? 1 : 200).ToArray();
		TotalAmount = gross.ToCurrencyString();
		// Net and VAT are fixed 90% and 10% shares of the gross: 699.98 × 0.9 = 629.982 and 699.98
		// × 0.1 = 69.998 before formatting.
		TotalAmountNet = (gross * 0.9M).ToCurrencyString();
		VatAmount = (gross * 0.1M).ToCurrencyString();
		LinkAddress = "www.google.com";
		Subject = subject;
		EventMessageToCustomer = "Test message to event customer";
		UsedEventQuantity = "10";
		AllowedEventQuantity = "20";
		EventName = "Summer Camp 2099";
		Payment = new DemoPaymentWrapper(false, BC.Billing.Payment.PaymentMethod.BankTransfer);
		Payments = [new DemoPaymentWrapper(true, BC.Billing.Payment.PaymentMethod.BankTransfer), new DemoPaymentWrapper(true, BC.Billing.Payment.PaymentMethod.PayPal), new DemoPaymentWrapper(false, BC.Billing.Payment.PaymentMethod.CreditCard)];
	}

	private IEnumerable<DemoTandemWrapper> GetTandemItems()
	{
		yield return new DemoTandemWrapper("John Doe", 299.99M, false);
		yield return new DemoTandemWrapper("Johanna Doe", 399.99M, true);
	}

	private IEnumerable<DemoPrintableItemWrapper> GetPrintableItems()
	{
		yield return new DemoPrintableItemWrapper("John Doe", 299.99M, false);
		yield return new DemoPrintableItemWrapper("Johanna Doe", 399.99M, true);
	}

	public string GetAttachmentUrl(string name) => AttachementHelper.GetAttachmentUrl(name);

	public string GetSchedulingLink() => "www.google.com/scheduling";

	public string GetPaymentLink() => "www.google.com/payment";

	/// <summary>
	/// True when any printable item reports a match for the type string, and false when there are
	/// none.
	/// </summary>
	public bool Is(string typeString) => Enumerable.Any(PrintableItems, p => p.Is(typeString));
}

public class DemoPaymentWrapper : IPaymentWrapper
{
	public string? PaymentMethod { get; }
	public string? Amount { get; } = 123.12M.ToCurrencyString();

	public string? CardNumberLastDigits { get; } = "1234";

	public string? CardHolder { get; } = "Mike Meyers";

	public string? CardCompany { get; } = "American Express";

	public string? CardExpiry { get; } = "9/25";

	public string? Deposit { get; } = 25.50M.ToCurrencyString();

	public string? Tip { get; } = 20.33M.ToCurrencyString();

	public string? Fee { get; } = 11.23M.ToCurrencyString();

	public string? ReferenceNumber { get; } = "123456789";

	/// <summary>
	/// The flag picks one of two fixed sample sets. One has card details, tip and fee. The other
	/// has empty card fields and a zero tip and fee.
	/// </summary>
	public DemoPaymentWrapper(bool makeMoneyVoucherPayment, BC.Billing.Payment.PaymentMethod paymentMethod)
	{
		PaymentMethod = (string)BC.Billing.Payment.PaymentHandlingTypeTranslations.T(paymentMethod);
		if (!makeMoneyVoucherPayment)
		{
			Amount = 123.12M.ToCurrencyString();
			CardNumberLastDigits = "1234";
			CardHolder = "Mike Meyers";
			CardCompany = "American Express";
			CardExpiry = "9/25";
			Deposit = 25.50M.ToCurrencyString();
			Tip = 20.33M.ToCurrencyString();
			Fee = 11.23M.ToCurrencyString();
			PaymentMethod = (string)Translation.CreditCard;
			ReferenceNumber = "123456789";
		}
		else
		{
			Amount = 43.12M.ToCurrencyString();
			CardNumberLastDigits = "";
			CardHolder = "";
			CardCompany = "";
			CardExpiry = "";
			Deposit = 15.50M.ToCurrencyString();
			Tip = 0.00M.ToCurrencyString();
			Fee = 0.00M.ToCurrencyString();
			PaymentMethod = Translation.MoneyVoucher;
			ReferenceNumber = "9123456789";
		}
	}

	public bool Is(string typeString)
	{
		// Matches every type string.
		return true;
	}
}

public class DemoInvoiceWrapper : IInvoiceWrapper
{
	public InvoiceItemWrapper[] Items { get; }

	public string InvoiceNumber { get; }

	public DateOnly DueDate { get; }

	public DateOnly InvoiceDate { get; }

	public bool IsCreditCard { get; }

	public bool IsPayPal { get; }

	public bool IsWireTransfer { get; }

	public bool IsInvoice { get; }

	public string? InvoiceType { get; }

	public string? PaymentMethod { get; }

	public string? OriginalInvoiceNumber { get; }

	public string? TotalAmount { get; }

	public string? TotalAmountNet { get; }

	public string VatAmount { get; }

	/// <summary>
	/// Dates are relative to today, with the due date seven days later. The two items get indexes 0
	/// and 1, which InvoiceItemWrapper shows as "1" and "2".
	/// </summary>
	public DemoInvoiceWrapper()
	{
		InvoiceNumber = "1234567";
		DueDate = Time.Today.AddDays(7);
		InvoiceDate = Time.Today;
		IsCreditCard = true;
		IsPayPal = false;
		IsWireTransfer = false;
		IsInvoice = true;
		InvoiceType = (string)Translation.Invoice;
		PaymentMethod = (string)Translation.CreditCard;
		OriginalInvoiceNumber = "7654321";
		TotalAmount = 699.98M.ToCurrencyString();
		TotalAmountNet = 629.98M.ToCurrencyString();
		VatAmount = 69.99M.ToCurrencyString();
		Items = new InvoiceItemWrapper[]
		{
			new(new InvoiceItem(Translation.TandemJump.ToLocalizableString(), null, PriceInfo.FromGross(299.99M , 0.1M), 1, PriceInfo.FromGross(299.99M , 0.1M), UnitType.None, default), 0),
			new(new InvoiceItem(Translation.TandemVoucher.ToLocalizableString(), null, PriceInfo.FromGross(399.99M , 0.1M), 1, PriceInfo.FromGross(399.99M , 0.1M), UnitType.None, default), 1)
		};
	}
}

public class DemoTandemWrapper : ITandemWrapper
{
	public string? Text { get; }

	public string? Recipient { get; }

	public string? TotalAmount { get; }

	public string? SingleAmount { get; }

	public string? SingleAmountNet { get; }

	/// <summary>
	/// Joins the optional date and time with a space and trims. A missing date leaves just the
	/// time, and a voucher with neither yields an empty string.
	/// </summary>
	public string? Appointment => $"{Date?.ToShortDateString()} {Time}".Trim();

	public int Quantity { get; } = 1;

	public DateOnly? Date { get; }

	public TimeOnly? Time { get; }

	public string? LocationText { get; } = Projection<LocationProjection>.Instance.FirstOrDefault()?.Info.Title;

	public bool IsTicket { get; } = true;

	/// <summary>
	/// Single and net amounts reuse the gross string. Only non-voucher items get a date and time,
	/// seven days ahead.
	/// </summary>
	public DemoTandemWrapper(string name, decimal gross, bool isVoucher)
	{
		Recipient = name;
		TotalAmount = gross.ToCurrencyString();
		SingleAmount = TotalAmount;
		SingleAmountNet = TotalAmount;
		Text = isVoucher ? (string)Translation.TandemVoucher : "Tandemticket";
		if (!isVoucher)
		{
			Date = ACL.Sys.Time.Today.AddDays(7);
			Time = ACL.Sys.Time.NowTime.AddHours(4);
		}
	}
}
