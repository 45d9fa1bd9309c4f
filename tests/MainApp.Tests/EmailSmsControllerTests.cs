/*
 * Drives the Email & SMS screen for a tandem ticket order whose allowed location is a tandem
 * location: a new message is sent to the ticket's order and saved as a template. Mailer.Settings
 * is swapped for one that gives no server and is restored in finally, so the sent e-mail can only
 * fail in the background. The test waits for that failure before reopening the store and checking
 * the e-mail and the template again.
 */
using ACL.EMailEngine;
using ACL.ES;
using ACL.Sys;
using ACL.UI.React;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.Location;
using BC.Location.Command;
using BC.Message.HeaderFooter;
using BC.Message.HeaderFooter.Command;
using BC.OrderItems;
using BC.Webshop.Email;
using BC.Webshop.EmailManualTemplate;
using MainApp.Webshop.Controller.Backend;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>Email &amp; SMS (EmailSmsController): a message written on the screen goes by e-mail to the chosen unscheduled tandem tickets' orders.</summary>
public class EmailSmsControllerTests
{
	[Fact]
	public void NewMessage_ToASelectedUnscheduledTicket_IsSentAndItsTemplateKept()
	{
		using var store = new TestStore();
		var settings = Mailer.Settings;
		Mailer.Settings = _ => null;
		try
		{
			// A session is set up before the controller is created.
			_ = new Session(new ACL.UI.Manager.SessionStartupInfo());
			var location = AggregateID<Location>.Create();
			store.Bus.Send(new OpenLocation(location, new LocationInfo("North field", "NF"), ScheduleType.Tandem));
			// A header and footer exists before any message is built.
			store.Bus.Send(new CreateEmailHeaderFooter(AggregateID<EmailHeaderFooter>.Create(), new EmailHeaderFooterInfo("Default", LocalizableString.T("<p>Hi</p>"), LocalizableString.T("<p>Bye</p>"))));
			var orderID = AggregateID<Order>.Create();
			var ticket = TandemTicketOrderItem.Default(new TandemInfo(CameraPackageInfo.Default, default)) with
			{
				OrderItemID = AggregateID<OrderItem>.Create(), Text = LocalizableString.T("Tandem"), ValueInfo = new ValueInfo(PriceInfo.FromGross(250m, 0.19m))
			};
			store.Bus.Send(new SubmitOrder(orderID, new OrderInfo(OrderContactInfo.Default(Languages.en) with { LastName = "Lee", EMail = "lee@example.com" }), [ticket], 10,
				VoucherCodeProvider.Instance));
			// Ties the ticket to the tandem location opened above.
			store.Bus.Send(new SetAllowedLocations(ticket.OrderItemID, [location]));

			var controller = new EmailSmsController();
			VNode Render() => ACL.MUI.DOM.Div(controller.RenderHeader(), controller.Render());
			Click(Render, "New template");
			Type(Render, "Title", "Weather");
			Assert.Throws<InvalidOperationException>(() => Click(Render, "Send messages")); // neither e-mail nor SMS chosen
			// Picks the ticket by its order's last name.
			Click(Render, "Lee");
			Type(Render, "Send e-mail", "true");
			Click(Render, "Send messages");
			var email = Assert.Single(EmailProjection.Instance[orderID]);
			Assert.Equal("lee@example.com", email.Info.EmailAddress);
			Click(Render, "Save template");
			// Shadow templates are skipped; only the one saved with the typed title is expected.
			Assert.Equal("Weather", Assert.Single(EmailManualTemplateProjection.Instance, t => !t.IsShadowTemplate).EmailTemplate.Title.ToString());
			// Waits at most 200 × 100 ms = 20 s, so the background send has marked the e-mail
			// failed before the store reopens.
			for (var waited = 0; waited < 200 && EmailProjection.Instance[email.EmailID]!.HasFailed == false; waited++) Thread.Sleep(100); // no mail server here

			store.Open();
			Assert.Equal("Weather", Assert.Single(EmailManualTemplateProjection.Instance, t => !t.IsShadowTemplate).EmailTemplate.Title.ToString());
			Assert.Single(EmailProjection.Instance[orderID]);
		}
		finally { Mailer.Settings = settings; }
	}

}
