/*
 * Tests the booking screen (Orchestrator) and its order form by rendering the top bar and body
 * together and clicking through them. Locations, catalogs, packages and templates are first set up
 * with commands sent to the store's bus, and each test creates a Session before building the
 * screen. Mail tests capture SMTP traffic in a MailSink and look for recipient and subject lines.
 * Shared helpers build a money voucher order on screen, a confirmation template, a two-shirt order
 * with its invoice, and a tandem product at the default location.
 */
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
using BC;
using BC.Package.Package;
using BC.Package.Package.Command;
using BC.Package.PackageGroup;
using BC.Package.PackageGroup.Command;
using BC.Billing.ProductCatalog;
using BC.Billing.ProductCatalog.Command;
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
		// A Session must exist before the screen is built; the instance itself is discarded.
		_ = new Session(new ACL.UI.Manager.SessionStartupInfo());
		var orchestrator = new Orchestrator();
		VNode Render() => ACL.MUI.DOM.Div(orchestrator.RenderTopBar(), orchestrator.Render());

		NewMoneyVoucherOrder(Render);
		Assert.True(Shows(Render(), "Must not be empty")); // the e-mail address
		// Save is not available while the e-mail is empty, so Click throws.
		Assert.Throws<InvalidOperationException>(() => Click(Render, "Save"));
		Type(Render, "E-mail", "lee@example.com");
		Click(Render, "Save");
		var order = Assert.Single(OrderProjection.Instance);
		Assert.Equal("Lee", order.Order.Contact.LastName);
		Assert.Equal(100m, Assert.IsType<MoneyVoucherOrderItem>(Assert.Single(order.OrderItems).OrderItem).Amount);

		store.Open();
		// Render captures the orchestrator variable, so after reopening it draws this new
		// instance.
		orchestrator = new Orchestrator();
		// The first input with a change handler is the search field.
		var search = All(Render()).First(n => n.Tag == "input" && n.Change != null);
		search.Change!("nobody");
		Assert.False(Shows(Render(), "Lee"));
		// Part of the e-mail address finds the order, while unrelated text does not.
		search.Change!("lee@");
		Assert.True(Shows(Render(), "Lee"));
	}

	/// <summary>A new order on the booking screen with a money voucher of 100 for Lee (not saved yet).</summary>
	internal static void NewMoneyVoucherOrder(Func<VNode> render)
	{
		// Picks the money voucher type, adds the item, and fills the last name and a price of 100.
		// The e-mail is left empty, so callers type one before saving.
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
		// Turns on the webshop manifest setting and leaves the rest of the program config
		// unchanged.
		store.Bus.Send(new SetConfig(ConfigProjection.Instance.ProgramConfig with { WebshopManifest = new(true) }));
		store.Bus.Send(new BC.Manifest.Aircraft.Command.RegisterAircraft(AggregateID<Aircraft>.Create(), new AircraftInfo("Caravan", "C", "D-FAST", "C208", "#000", "#fff", 14, 2,
			new Weight(2000), new Weight(3600), TimeSpan.FromMinutes(20), TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(40), null)));
		var location = Location.DefaultLocation;
		store.Bus.Send(new OpenLocation(location, new LocationInfo("Drop zone", "DZ"), ScheduleType.Main));
		var today = Time.Today;
		// The day plan starts at 9:00, runs eight hours and has one tandem slot at 10:00.
		store.Bus.Send(new ScheduleDay(location, new DayPlanInfo(new LocalDateTime(today, new TimeOnly(9, 0)), TimeSpan.FromHours(8), 1, TimeSpan.FromMinutes(30),
			[new TandemSlot(new TimeOnly(10, 0), default, null, false, false, 2)])));
		var orderID = AggregateID<Order>.Create();
		var tandem = TandemTicketOrderItem.Default(new TandemInfo(CameraPackageInfo.Default, new Altitude(4000))) with
		{
			OrderItemID = AggregateID<OrderItem>.Create(), Text = LocalizableString.T("Tandem"), ValueInfo = new ValueInfo(PriceInfo.FromGross(250m, 0.19m))
		};
		store.Bus.Send(new SubmitOrder(orderID, new OrderInfo(OrderContactInfo.Default(Languages.en) with { FirstName = "Ann", LastName = "Lee" }), [tandem], 10, VoucherCodeProvider.Instance));
		// The ordered tandem is scheduled into that 10:00 slot.
		store.Bus.Send(new ScheduleOrderItems(location, [new ScheduledOrderItem(tandem.OrderItemID, orderID, new LocalDateTime(today, new TimeOnly(10, 0)), SchedulingType.Time, location)]));

		var orchestrator = new Orchestrator();
		VNode Render() => ACL.MUI.DOM.Div(orchestrator.RenderTopBar(), orchestrator.Render());
		Click(Render, "Prepare todays manifest");
		// Preparing creates one load sheet for today. A second press throws because no enabled
		// button is left, and the count stays 1 after reopening.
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
		// The template gets default triggers, because here the mail is sent by hand from the
		// order's E-mails panel.
		ConfirmationTemplate(store, new TriggerOptions());
		var money = MoneyVoucherOrderItem.Default with { OrderItemID = AggregateID<OrderItem>.Create(), Text = LocalizableString.T("Voucher"), Amount = 100 };
		store.Bus.Send(new SubmitOrder(AggregateID<Order>.Create(), new OrderInfo(OrderContactInfo.Default(Languages.en) with { LastName = "Lee", EMail = "lee@example.com" }),
			[money], 10, VoucherCodeProvider.Instance));

		var orchestrator = new Orchestrator();
		VNode Render() => ACL.MUI.DOM.Div(orchestrator.RenderTopBar(), orchestrator.Render());
		// Searches by part of the address, opens the order, then opens its E-mails panel found by
		// its title attribute.
		All(Render()).First(n => n.Tag == "input" && n.Change != null).Change!("lee@");
		Click(Render, "Lee");
		All(Render()).First(n => n.Attributes.GetValueOrDefault("title") == "E-mails").Click!();
		Type(Render, "Override e-mail", "desk@example.com");
		Click(Render, "Send e-mail");
		// The SMTP recipient must be the override address, not the order's own address.
		Assert.Contains("RCPT TO:<desk@example.com>", sink.Next());
	}

	[Fact]
	public void NewOrder_GetsItsConfirmationMail_WhenTheSettingsSendItOnOrder()
	{
		using var store = new TestStore();
		using var sink = new MailSink();
		_ = new Session(new ACL.UI.Manager.SessionStartupInfo());
		// By default the webshop sends the order confirmation on order, so saving alone must mail
		// it.
		Assert.Equal(BC.Webshop.Config.OrderConfirmationSendingType.OnOrder, BC.Webshop.Config.ConfigProjection.Instance.EmailConfig.OrderConfirmationSendingType); // the default
		ConfirmationTemplate(store, new TriggerOptions(false, true, false));
		var orchestrator = new Orchestrator();
		VNode Render() => ACL.MUI.DOM.Div(orchestrator.RenderTopBar(), orchestrator.Render());
		NewMoneyVoucherOrder(Render);
		Type(Render, "E-mail", "lee@example.com");
		Click(Render, "Save");
		// The next captured message must go to the typed address and carry the template's subject.
		var mail = sink.Next();
		Assert.Contains("RCPT TO:<lee@example.com>", mail);
		Assert.Contains("Subject: Your order", mail);
	}

	/// <summary>"Send link and save" on a new order mails the payment link (?selfpayment) to the order's contact with the payment request template.</summary>
	[Fact]
	public void SendLinkAndSave_MailsThePaymentLink()
	{
		using var store = new TestStore();
		using var sink = new MailSink();
		_ = new Session(new ACL.UI.Manager.SessionStartupInfo());
		// Sets up a MakePayment template whose text calls GetPaymentLink(), so the link appears in
		// the mail body.
		SelfServiceLinkTests.LinkTemplate(MessageKind.MakePayment, "GetPaymentLink()");
		var orchestrator = new Orchestrator();
		VNode Render() => ACL.MUI.DOM.Div(orchestrator.RenderTopBar(), orchestrator.Render());
		NewMoneyVoucherOrder(Render);
		Type(Render, "E-mail", "lee@example.com");
		Click(Render, "Send link and save");
		var mail = sink.Next();
		Assert.Contains("RCPT TO:<lee@example.com>", mail);
		// Only the link's path with the selfpayment query is checked.
		Assert.Contains("/?selfpayment&", mail);
	}

	/// <summary>The order confirmation's message template for every location, with its header and footer, e-mail sent as <paramref name="triggers"/> say.</summary>
	static void ConfirmationTemplate(TestStore store, TriggerOptions triggers)
	{
		// The header/footer is created first, because the template's e-mail part refers to it by
		// ID.
		var headerFooter = AggregateID<EmailHeaderFooter>.Create();
		store.Bus.Send(new CreateEmailHeaderFooter(headerFooter, new EmailHeaderFooterInfo("Default", LocalizableString.T("<p>Hi</p>"), LocalizableString.T("<p>Bye</p>"))));
		// An empty location list, an e-mail part sent as the given triggers say, and an empty SMS
		// part with default triggers.
		store.Bus.Send(new CreateMessageTemplate(AggregateID<MessageTemplate>.Create(), new MessageTemplateInfo(MessageKind.OrderConfirmation, [],
			new EmailMessage(headerFooter, LocalizableString.T("Your order"), LocalizableString.T("<p>Thanks</p>"), [], [], triggers, false, false),
			new SmsMessage(LocalizableString.T(""), new TriggerOptions()), TimeSpan.Zero)));
	}

	/// <summary>A new order with a tandem ticket on a product that offers a camera package saves with its invoice (the ticket's allowed locations are set once the order exists).</summary>
	[Fact]
	public void NewOrderWithTandemTicket_IsSaved_WithItsInvoice()
	{
		using var store = new TestStore();
		_ = new Session(new ACL.UI.Manager.SessionStartupInfo());
		var (package, group) = (AggregateID<Package>.Create(), AggregateID<PackageGroup>.Create());
		// A video package priced at 99 gross, which the Standard group then offers.
		store.Bus.Send(new CreatePackage(package, new PackageInfo(LocalizableString.T("Video"), null, new PhotoVideoInfo(false, true), new PhotoVideoInfo(), "V")));
		store.Bus.Send(new CreatePackageGroup(group, new PackageGroupInfo(LocalizableString.T("Standard"), [new PackagePrice(package, new ProductPrice(ProductPriceDefinition.Gross, default, 99, 99))])));
		AddTandemProduct(store, group);
		// Saving issues an invoice, which draws its number from this static provider.
		InvoiceProcessManager.StaticNumberProvider = MonthInvoiceNumberRangeProvider.Instance; // as the program chooses at start
		var orchestrator = new Orchestrator();
		VNode Render() => ACL.MUI.DOM.Div(orchestrator.RenderTopBar(), orchestrator.Render());

		Click(Render, "New order");
		Click(Render, "Add ticket");
		Type(Render, "Last name", "Lee");
		Type(Render, "E-mail", "lee@example.com");
		Click(Render, "Save");
		var order = Assert.Single(OrderProjection.Instance);
		// The ticket takes the group's package as its camera package, and the invoice totals 249
		// for the tandem plus 99 for the video, 348 gross.
		Assert.Equal(package, Assert.IsType<TandemTicketOrderItem>(Assert.Single(order.OrderItems).OrderItem).TandemInfo.CameraPackage.PackageID);
		Assert.Equal(348m, InvoiceProjection.Instance[order.OrderID]!.LatestEntry.Info.Items.Sum(i => i.TotalAmount.GrossAmount));
	}

	/// <summary>A tandem ticket added before a tandem product fits, and one on a product while no camera package group is set up (a new drop zone): the order form shows them.</summary>
	[Fact]
	public void TandemTicket_BeforeProductAndPackageGroup_IsShown()
	{
		using var store = new TestStore();
		_ = new Session(new ACL.UI.Manager.SessionStartupInfo());
		var orchestrator = new Orchestrator();
		VNode Render() => ACL.MUI.DOM.Div(orchestrator.RenderTopBar(), orchestrator.Render());

		Click(Render, "New order");
		Click(Render, "Add ticket");
		// The product is added only after the first Add ticket, with a default package group; the
		// second Add ticket must then show its price of 249.00.
		AddTandemProduct(store, default);
		Click(Render, "Add ticket");
		Assert.True(Shows(Render(), "249.00"));
	}

	/// <summary>An order's T-shirts changed from 2 to 3 and saved are stored and invoiced anew (the form asks for no transfer to another system).</summary>
	[Fact]
	public void QuantityChanged_IsSaved()
	{
		using var store = new TestStore();
		_ = new Session(new ACL.UI.Manager.SessionStartupInfo());
		var (orderID, shirt, form) = ShirtOrder(store);
		// The ✎ button opens the item for editing so its quantity can change.
		Click(form.Render, "✎");
		Type(form.Render, "Quantity", "3");
		Click(form.Render, "Save");
		Assert.Equal(3, Assert.IsType<SimpleOrderItem>(OrderProjection.Instance[shirt.OrderItemID]!.OrderItem).QuantityInfo.Quantity);
		// The latest invoice has a single line with quantity 3, so saving invoiced the changed
		// order again.
		Assert.Equal(3, InvoiceProjection.Instance[orderID]!.LatestEntry.Info.Items.Single().Quantity);
	}

	/// <summary>Verlauf: an invoice reversed and made again stands; saving the unchanged order issues no other (the reversed lines keep their tax rate).</summary>
	[Fact]
	public void InvoiceReversedAndMadeAgain_UnchangedOrderSaved_IssuesNoOther()
	{
		using var store = new TestStore();
		_ = new Session(new ACL.UI.Manager.SessionStartupInfo());
		// Allows invoices to be reversed in the webshop's general config.
		store.Bus.Send(new SetConfig(BC.Webshop.Config.ConfigProjection.Instance.GeneralConfig with { CanRevertInvoice = true }));
		var (orderID, _, form) = ShirtOrder(store);
		VNode Render() => ACL.MUI.DOM.Div(form.Render(), form.Sidebar?.Render()); // the order and its open side panel, as the booking screen shows them
		// The last node titled with the history label opens the history side panel.
		All(Render()).Last(n => n.Attributes.GetValueOrDefault("title") == BC.Webshop.Translation.History).Click!();
		Click(Render, "Reverse invoice");
		Click(Render, "Create invoice");
		Click(Render, "Save");
		// There are three invoices in order: the first one, its reversion and the new one, so the
		// final Save added none.
		Assert.Equal([false, true, false], InvoiceProjection.Instance[orderID]!.Invoices.Select(i => i.IsReversion));
	}

	/// <summary>An order of two T-shirts at 25.00 (19 % tax) with its invoice, and its form on the booking screen.</summary>
	static (AggregateID<Order> OrderID, SimpleOrderItem Shirt, OrderForm Form) ShirtOrder(TestStore store)
	{
		var orderID = AggregateID<Order>.Create();
		// The value of 50 is the two units at 25 each, both at 19 % tax.
		var shirt = new SimpleOrderItem(AggregateID<OrderItem>.Create(), LocalizableString.T("T-shirt"), default, new CharacteristicsInfo(),
			new ValueInfo(PriceInfo.FromGross(50m, 0.19m)), new IntegerQuantityInfo(2, PriceInfo.FromGross(25m, 0.19m)));
		store.Bus.Send(new SubmitOrder(orderID, new OrderInfo(OrderContactInfo.Default(Languages.en) with { LastName = "Lee", EMail = "lee@example.com" }), [shirt], 10, VoucherCodeProvider.Instance));
		// RequestInvoice numbers its invoice from this static provider, so the provider is set
		// before the request.
		InvoiceProcessManager.StaticNumberProvider = MonthInvoiceNumberRangeProvider.Instance;
		store.Bus.Send(new RequestInvoice(orderID));
		return (orderID, shirt, new OrderForm(OrderProjection.Instance[orderID], new OrchestratorState(false)));
	}

	/// <summary>A tandem product at the drop zone's only location (which the booking screen picks for new items).</summary>
	static void AddTandemProduct(TestStore store, AggregateID<PackageGroup> group)
	{
		store.Bus.Send(new OpenLocation(Location.DefaultLocation, new LocationInfo("Drop zone", "DZ"), ScheduleType.Main));
		var catalog = AggregateID<ProductCatalog>.Create();
		// The catalog is valid from DateOnly.MinValue to MaxValue, so its product applies whatever
		// today's date is.
		store.Bus.Send(new AddProductCatalog(catalog, new ProductCatalogInfo("Tandems", DateOnly.MinValue, DateOnly.MaxValue)));
		// The tandem comes from TandemPriceTests.Tandem with 249 and 199 and is limited to the
		// default location.
		store.Bus.Send(new AddProduct(catalog, AggregateID<Product>.Create(), TandemPriceTests.Tandem(group, 249, 199) with { Locations = [Location.DefaultLocation] }));
	}
}
