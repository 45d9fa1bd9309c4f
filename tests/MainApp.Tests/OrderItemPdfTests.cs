/*
 * Checks the money voucher's PDF button on the backend order form from start to finish. It creates
 * a PDF template and an e-mail message template that attaches it, and submits an order with one
 * money voucher. It then clicks the button and expects a download of the rendered voucher, a print
 * date on the item and a print event at the end of the order's history.
 */
using ACL.ES;
using ACL.Sys;
using ACL.UI.React;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.Billing.Order.Event;
using BC.Message.Attachment.PdfTemplate;
using BC.Message.Attachment.PdfTemplate.Command;
using BC.Message.Template;
using BC.Message.Template.Command;
using BC.OrderItems;
using BC.Webshop.History;
using MainApp.Webshop.Controller.Backend.Orchestrator;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>The PDF of an order item (OrderItemForm.SaveAsPDF): a money voucher's "PDF" button gives the voucher rendered from its PDF template,
/// and the print is recorded (the item's "Printed" date, a line in the order's history).</summary>
public class OrderItemPdfTests
{
	[Fact]
	public void MoneyVoucher_PdfButton_DownloadsTheVoucherPdf_AndRecordsThePrint()
	{
		using var store = new TestStore();
		var session = new Session(new ACL.UI.Manager.SessionStartupInfo());
		var template = AggregateID<PdfTemplate>.Create();
		// The name "voucher" given here is the base of the download's file name, voucher.pdf,
		// checked below.
		store.Bus.Send(new CreatePdfTemplate(template, new MoneyVoucherTemplateInfo("Voucher", "voucher", LocalizableString.T("<html><body><h1>Gift voucher</h1></body></html>"), default, [], [])));
		// The e-mail message lists the PDF template among its attachments. The SMS part is empty.
		store.Bus.Send(new CreateMessageTemplate(AggregateID<MessageTemplate>.Create(), new MessageTemplateInfo(MessageKind.Email, [],
			new EmailMessage(default, LocalizableString.T("Voucher"), LocalizableString.T("<p></p>"), [], [template], new TriggerOptions(), false, false),
			new SmsMessage(LocalizableString.T(""), new TriggerOptions()), TimeSpan.Zero)));
		var orderID = AggregateID<Order>.Create();
		var money = MoneyVoucherOrderItem.Default with { OrderItemID = AggregateID<OrderItem>.Create(), Text = LocalizableString.T("Voucher"), Amount = 100 };
		store.Bus.Send(new SubmitOrder(orderID, new OrderInfo(OrderContactInfo.Default(Languages.en) with { LastName = "Kim" }), [money], 10, VoucherCodeProvider.Instance));

		var form = new OrderForm(OrderProjection.Instance[orderID], new OrchestratorState(false));
		// The click makes the session navigate, and the last path segment of the target URL is the
		// key for fetching the download from the session.
		Click(form.Render, "PDF");
		var url = session.TakeGotoUrl();
		Assert.NotNull(url);
		var download = session.GetDownload(url!.Split('/').Last())!;
		Assert.Equal("voucher.pdf", download.FileName);
		// Every PDF file starts with the ASCII bytes "%PDF", so the body must be a real rendered
		// PDF and not an error page.
		Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(download.Body, 0, 4));
		// A fresh form is built from the projection read again, so the rendered text shows the
		// print date written by the click.
		Assert.True(Shows(new OrderForm(OrderProjection.Instance[orderID], new OrchestratorState(false)).Render(), $"Printed: {Time.Today.ToShortDateString()}"));
		Assert.IsType<OrderItemPrinted>(OrderHistoryProjection.Instance[orderID]!.HistoricalEvents.Last());
	}
}
