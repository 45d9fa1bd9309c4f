/*
 * Checks that the order form's print icon serves the PDF of the order's latest invoice. The test
 * creates a PDF template and an e-mail template that attaches it, then issues one invoice. It
 * waits for the PDF file to be written, clicks the icon and reads the download back from the
 * session. The finally block deletes the file so runs leave no PDFs behind.
 */
using System.Text;
using ACL.ES;
using ACL.Sys;
using BC.Billing.Invoice;
using BC.Billing.Invoice.Command;
using BC.Billing.Order;
using BC.Message.Attachment.PdfTemplate;
using BC.Message.Attachment.PdfTemplate.Command;
using BC.Message.Template;
using BC.Message.Template.Command;
using MainApp.Webshop.Controller.Backend.Orchestrator;

namespace MainApp.Tests;

/// <summary>The invoice PDF of an order (OrderForm.SaveAsPDF): the order's print icon downloads the stored PDF of its last invoice.</summary>
public class InvoicePdfTests
{
	[Fact]
	public void PrintIcon_DownloadsTheLastInvoicesPdf()
	{
		using var store = new TestStore();
		// Created before the click; the click's result is read back from it through TakeGotoUrl
		// and GetDownload.
		var session = new Session(new ACL.UI.Manager.SessionStartupInfo());
		var template = AggregateID<PdfTemplate>.Create();
		store.Bus.Send(new CreatePdfTemplate(template, new InvoiceTemplateInfo("Invoice", "invoice",
			LocalizableString.T("<html><body><h1>${Invoice.InvoiceNumber}</h1></body></html>"), default, [])));
		store.Bus.Send(new CreateMessageTemplate(AggregateID<MessageTemplate>.Create(), new MessageTemplateInfo(MessageKind.Email, [],
			new EmailMessage(default, LocalizableString.T("Invoice"), LocalizableString.T("<p></p>"), [], [template], new TriggerOptions(), false, false),
			new SmsMessage(LocalizableString.T(""), new TriggerOptions()), TimeSpan.Zero)));
		var order = AggregateID<Order>.Create();
		// A gross of 119 at 19% tax, which is 100 net.
		var price = PriceInfo.FromGross(119m, 0.19m);
		store.Bus.Send(new IssueInvoice(AggregateID<Invoice>.Create(), new InvoiceInfo(order, Time.Today,
			[new InvoiceItem(LocalizableString.T("Tandem jump"), null, price, 1, price, UnitType.None, default)]), MonthInvoiceNumberRangeProvider.Instance));
		var entry = InvoiceProjection.Instance[order]!.LatestEntry;
		// The db/pdf folder beside the executable's parent folder, then the year and month of the
		// entry's timestamp, then the invoice ID.
		var path = Path.Combine(ACL.UI.Manager.Application.ExeDirectory, "..", "db", "pdf", entry.Timestamp.ToString("yyyy"), entry.Timestamp.ToString("MM"), $"{entry.InvoiceID.ID}.pdf");
		try
		{
			var icon = OrderForm.RenderPrintLastInvoice(null, order)!;
			// Polls every 250 ms, at most 240 times (about one minute), until the file exists and
			// ends with the PDF end marker %%EOF, so a half-written file is never read.
			for (var waited = 0; waited < 240 && !(File.Exists(path) && Encoding.ASCII.GetString(File.ReadAllBytes(path)).TrimEnd().EndsWith("%%EOF")); waited++)
				Thread.Sleep(250); // the listener saves it on a worker thread
			icon.Click!();
			// The last path segment of the goto URL is the key of the download.
			var download = session.GetDownload(session.TakeGotoUrl()!.Split('/').Last())!;
			Assert.Equal($"{entry.InvoiceID.ID}.pdf", download.FileName);
			Assert.StartsWith("%PDF", Encoding.ASCII.GetString(download.Body, 0, 4));
		}
		finally { File.Delete(path); }
	}
}
