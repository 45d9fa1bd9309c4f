/*
 * Checks that the invoice PDF listener writes a PDF for an issued invoice, for its reversal and
 * for the invoice of an order paid in cash. Each test sends commands on the store's bus, and
 * WaitForPdf then polls the file until it is complete. AddInvoiceTemplate sets up the PDF and
 * e-mail templates, and other tests reuse it. PdfPath gives the file that each test deletes at the
 * end.
 */
using System.Text;
using ACL.ES;
using ACL.Sys;
using BC.Billing.Invoice;
using BC.Billing.Invoice.Command;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.OrderItems;
using BC.Message.Attachment.PdfTemplate;
using BC.Message.Attachment.PdfTemplate.Command;
using BC.Message.Template;
using BC.Message.Template.Command;
using MainApp.Webshop.Controller.Backend.Orchestrator;
using MainApp.Webshop.Invoice;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>The listener InvoiceSaver renders the PDF of each new invoice and reversal through the print server stand-in.</summary>
public class InvoiceSaverTests
{
	[Fact]
	public void IssuedAndReversedInvoice_GetTheirPdf()
	{
		using var store = new TestStore();
		_ = new Application(["--RootUrl=/"]); // the listener asks Application.Instance for the default language
		AddInvoiceTemplate(store);

		var order = AggregateID<Order>.Create();
		var (invoice, reversal) = (AggregateID<Invoice>.Create(), AggregateID<Invoice>.Create());
		var price = PriceInfo.FromGross(119m, 0.19m);
		var info = new InvoiceInfo(order, Time.Today, [new InvoiceItem(LocalizableString.T("Tandem jump"), null, price, 1, price, UnitType.None, default)]);
		store.Bus.Send(new IssueInvoice(invoice, info, MonthInvoiceNumberRangeProvider.Instance));
		// The reversal copies the invoice info with every item passed through GetReverseItem.
		store.Bus.Send(new ReverseInvoice(reversal, invoice, info with { Items = info.Items.Select(BaseInvoiceProcessManager.GetReverseItem).ToArray() },
			MonthInvoiceNumberRangeProvider.Instance));

		// The invoice and its reversal both belong to the order, so two files are checked and
		// deleted.
		var entries = InvoiceProjection.Instance[order]!.Invoices.ToArray();
		try
		{
			foreach (var entry in entries)
				Assert.StartsWith("%PDF", Encoding.ASCII.GetString(WaitForPdf(entry), 0, 4));
			Assert.Null(InvoiceSaver.SaveAllNewPdfs()); // nothing left to save
		}
		finally
		{
			foreach (var entry in entries)
				File.Delete(PdfPath(entry));
		}
	}

	/// <summary>The invoice of an order paid in cash at the booking screen's payment panel (no tip, no fee) gets its PDF too.</summary>
	[Fact]
	public void InvoiceOfAnOrderPaidInCash_GetsItsPdf()
	{
		using var store = new TestStore();
		_ = new Application(["--RootUrl=/"]);
		AddInvoiceTemplate(store);
		var order = AggregateID<Order>.Create();
		var price = PriceInfo.FromGross(25m, 0.19m);
		store.Bus.Send(new SubmitOrder(order, new OrderInfo(OrderContactInfo.Default(Languages.en) with { LastName = "Lee" }),
			[new SimpleOrderItem(AggregateID<OrderItem>.Create(), LocalizableString.T("T-shirt"), default, new CharacteristicsInfo(), new ValueInfo(price), new IntegerQuantityInfo(1, price))],
			10, VoucherCodeProvider.Instance));
		// The payment field gets 25, the full order total.
		var payment = new ManualPaymentForm(order);
		Type(payment.Render, "Payment", "25");
		Click(payment.Render, "Pay");
		// Set before RequestInvoice so the invoice it issues draws its number from the monthly
		// range.
		InvoiceProcessManager.StaticNumberProvider = MonthInvoiceNumberRangeProvider.Instance;
		store.Bus.Send(new RequestInvoice(order));

		var entry = InvoiceProjection.Instance[order]!.LatestEntry;
		try { Assert.StartsWith("%PDF", Encoding.ASCII.GetString(WaitForPdf(entry), 0, 4)); }
		finally { File.Delete(PdfPath(entry)); }
	}

	/// <summary>The invoice PDF template (type and number) and the e-mail template that attaches it.</summary>
	internal static void AddInvoiceTemplate(TestStore store)
	{
		var template = AggregateID<PdfTemplate>.Create();
		// The HTML body puts the invoice type and number in as ${...} fields.
		store.Bus.Send(new CreatePdfTemplate(template, new InvoiceTemplateInfo("Invoice", "invoice",
			LocalizableString.T("<html><body><h1>${Invoice.InvoiceType} ${Invoice.InvoiceNumber}</h1></body></html>"), default, [])));
		store.Bus.Send(new CreateMessageTemplate(AggregateID<MessageTemplate>.Create(), new MessageTemplateInfo(MessageKind.Email, [],
			new EmailMessage(default, LocalizableString.T("Invoice"), LocalizableString.T("<p></p>"), [], [template], new TriggerOptions(), false, false),
			new SmsMessage(LocalizableString.T(""), new TriggerOptions()), TimeSpan.Zero)));
	}

	/// <summary>
	/// The db/pdf folder beside the executable's parent folder, split by the year and month of the
	/// entry's timestamp and named by invoice ID.
	/// </summary>
	static string PdfPath(InvoiceProjection.InvoiceEntry entry) =>
		Path.Combine(ACL.UI.Manager.Application.ExeDirectory, "..", "db", "pdf", entry.Timestamp.ToString("yyyy"), entry.Timestamp.ToString("MM"), $"{entry.InvoiceID.ID}.pdf");

	/// <summary>The listener saves on a worker thread: waits until the file is whole.</summary>
	static byte[] WaitForPdf(InvoiceProjection.InvoiceEntry entry)
	{
		var path = PdfPath(entry);
		// Up to 60 seconds in 250 ms steps; the file counts only when GetPdfBytes returns more
		// than four bytes that end with %%EOF once trailing whitespace is trimmed.
		for (var waited = 0; waited < 60_000; waited += 250)
		{
			if (File.Exists(path) && InvoiceSaver.GetPdfBytes(entry) is { Length: > 4 } bytes && Encoding.ASCII.GetString(bytes).TrimEnd().EndsWith("%%EOF"))
				return bytes;
			Thread.Sleep(250);
		}
		// The message carries the path that was waited on.
		throw new TimeoutException("no PDF at " + path);
	}
}
