using ACL.ES;
using ACL.Sys;
using ACL.Units;
using ACL.UI.React;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.Config.Command;
using BC.Location;
using BC.Location.Command;
using BC.Manifest.Aircraft;
using BC.Manifest.Config;
using BC.Manifest.LoadSheet;
using BC.Message.HeaderFooter;
using BC.Message.HeaderFooter.Command;
using BC.Message.Template;
using BC.Message.Template.Command;
using BC.OrderItems;
using BC.Webshop;
using MainApp.Webshop.Controller.Backend.Orchestrator;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>The Booking screen (Orchestrator): a new order with a money voucher, saved through the order form, found by the search.</summary>
public class OrchestratorTests
{
	[Fact]
	public void NewOrderWithMoneyVoucher_IsSaved_AndFoundBySearch()
	{
		using var store = new TestStore();
		_ = new Session(new ACL.UI.Manager.SessionStartupInfo());
		var orchestrator = new Orchestrator();
		VNode Render() => ACL.MUI.DOM.Div(orchestrator.RenderTopBar(), orchestrator.Render());

		NewMoneyVoucherOrder(Render);
		Assert.True(Shows(Render(), "Must not be empty")); // the e-mail address
		Assert.Throws<InvalidOperationException>(() => Click(Render, "Save"));
		Type(Render, "E-mail", "lee@example.com");
		Click(Render, "Save");
		var order = Assert.Single(OrderProjection.Instance);
		Assert.Equal("Lee", order.Order.Contact.LastName);
		Assert.Equal(100m, Assert.IsType<MoneyVoucherOrderItem>(Assert.Single(order.OrderItems).OrderItem).Amount);

		store.Open();
		orchestrator = new Orchestrator();
		var search = All(Render()).First(n => n.Tag == "input" && n.Change != null);
		search.Change!("nobody");
		Assert.False(Shows(Render(), "Lee"));
		search.Change!("lee@");
		Assert.True(Shows(Render(), "Lee"));
	}

	/// <summary>A new order on the booking screen with a money voucher of 100 for Lee (not saved yet).</summary>
	internal static void NewMoneyVoucherOrder(Func<VNode> render)
	{
		Click(render, "New order");
		All(render()).First(n => n.Tag == "select" && n.InnerText.Contains("Money voucher")).Change!(nameof(OrderForm.OrderItemType.MoneyVoucher));
		Click(render, "Add");
		Type(render, "Last name", "Lee");
		Type(render, "Price", "100");
	}

	[Fact]
	public void PrepareTodaysManifest_PutsTheDaysTandemsOnALoad()
	{
		using var store = new TestStore();
		_ = new Session(new ACL.UI.Manager.SessionStartupInfo());
		store.Bus.Send(new SetConfig(ConfigProjection.Instance.ProgramConfig with { WebshopManifest = new(true) }));
		store.Bus.Send(new BC.Manifest.Aircraft.Command.RegisterAircraft(AggregateID<Aircraft>.Create(), new AircraftInfo("Caravan", "C", "D-FAST", "C208", "#000", "#fff", 14, 2,
			new Weight(2000), new Weight(3600), TimeSpan.FromMinutes(20), TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(40), null)));
		var location = Location.DefaultLocation;
		store.Bus.Send(new OpenLocation(location, new LocationInfo("Drop zone", "DZ"), ScheduleType.Main));
		var today = Time.Today;
		store.Bus.Send(new ScheduleDay(location, new DayPlanInfo(new LocalDateTime(today, new TimeOnly(9, 0)), TimeSpan.FromHours(8), 1, TimeSpan.FromMinutes(30),
			[new TandemSlot(new TimeOnly(10, 0), default, null, false, false, 2)])));
		var orderID = AggregateID<Order>.Create();
		var tandem = TandemTicketOrderItem.Default(new TandemInfo(CameraPackageInfo.Default, new Altitude(4000))) with
		{
			OrderItemID = AggregateID<OrderItem>.Create(), Text = LocalizableString.T("Tandem"), ValueInfo = new ValueInfo(PriceInfo.FromGross(250m, 0.19m))
		};
		store.Bus.Send(new SubmitOrder(orderID, new OrderInfo(OrderContactInfo.Default(Languages.en) with { FirstName = "Ann", LastName = "Lee" }), [tandem], 10, VoucherCodeProvider.Instance));
		store.Bus.Send(new ScheduleOrderItems(location, [new ScheduledOrderItem(tandem.OrderItemID, orderID, new LocalDateTime(today, new TimeOnly(10, 0)), SchedulingType.Time, location)]));

		var orchestrator = new Orchestrator();
		VNode Render() => ACL.MUI.DOM.Div(orchestrator.RenderTopBar(), orchestrator.Render());
		Click(Render, "Prepare todays manifest");
		Assert.Equal(1, LoadSheetProjection.Instance.GetLoadSheetCount(today));
		Assert.Throws<InvalidOperationException>(() => Click(Render, "Prepare todays manifest")); // once a day

		store.Open();
		Assert.Equal(1, LoadSheetProjection.Instance.GetLoadSheetCount(today));
	}

	[Fact]
	public void OrderMail_ToAnOverrideAddress_GoesThere()
	{
		using var store = new TestStore();
		using var sink = new MailSink();
		_ = new Session(new ACL.UI.Manager.SessionStartupInfo());
		ConfirmationTemplate(store, new TriggerOptions());
		var money = MoneyVoucherOrderItem.Default with { OrderItemID = AggregateID<OrderItem>.Create(), Text = LocalizableString.T("Voucher"), Amount = 100 };
		store.Bus.Send(new SubmitOrder(AggregateID<Order>.Create(), new OrderInfo(OrderContactInfo.Default(Languages.en) with { LastName = "Lee", EMail = "lee@example.com" }),
			[money], 10, VoucherCodeProvider.Instance));

		var orchestrator = new Orchestrator();
		VNode Render() => ACL.MUI.DOM.Div(orchestrator.RenderTopBar(), orchestrator.Render());
		All(Render()).First(n => n.Tag == "input" && n.Change != null).Change!("lee@");
		Click(Render, "Lee");
		All(Render()).First(n => n.Attributes.GetValueOrDefault("title") == "E-mails").Click!();
		Type(Render, "Override e-mail", "desk@example.com");
		Click(Render, "Send e-mail");
		Assert.Contains("RCPT TO:<desk@example.com>", sink.Next());
	}

	[Fact]
	public void NewOrder_GetsItsConfirmationMail_WhenTheSettingsSendItOnOrder()
	{
		using var store = new TestStore();
		using var sink = new MailSink();
		_ = new Session(new ACL.UI.Manager.SessionStartupInfo());
		Assert.Equal(BC.Webshop.Config.OrderConfirmationSendingType.OnOrder, BC.Webshop.Config.ConfigProjection.Instance.EmailConfig.OrderConfirmationSendingType); // the default
		ConfirmationTemplate(store, new TriggerOptions(false, true, false));
		var orchestrator = new Orchestrator();
		VNode Render() => ACL.MUI.DOM.Div(orchestrator.RenderTopBar(), orchestrator.Render());
		NewMoneyVoucherOrder(Render);
		Type(Render, "E-mail", "lee@example.com");
		Click(Render, "Save");
		var mail = sink.Next();
		Assert.Contains("RCPT TO:<lee@example.com>", mail);
		Assert.Contains("Subject: Your order", mail);
	}

	/// <summary>The order confirmation's message template for every location, with its header and footer, e-mail sent as <paramref name="triggers"/> say.</summary>
	static void ConfirmationTemplate(TestStore store, TriggerOptions triggers)
	{
		var headerFooter = AggregateID<EmailHeaderFooter>.Create();
		store.Bus.Send(new CreateEmailHeaderFooter(headerFooter, new EmailHeaderFooterInfo("Default", LocalizableString.T("<p>Hi</p>"), LocalizableString.T("<p>Bye</p>"))));
		store.Bus.Send(new CreateMessageTemplate(AggregateID<MessageTemplate>.Create(), new MessageTemplateInfo(MessageKind.OrderConfirmation, [],
			new EmailMessage(headerFooter, LocalizableString.T("Your order"), LocalizableString.T("<p>Thanks</p>"), [], [], triggers, false, false),
			new SmsMessage(LocalizableString.T(""), new TriggerOptions()), TimeSpan.Zero)));
	}
}
