/*
 * Tests of the pages a customer reaches by link, and of the backend setting that opens one of
 * them. The request-link and voucher pages are driven through their controllers. The payment page
 * is the self-scheduling controller in payment-only mode, backed by the simulated payment engine.
 * The settings test renders the form, applies it, and renders a whole session body. LinkTemplate
 * sends a header/footer and a message template whose mail body holds only the link placeholder, so
 * a built mail can be searched for the link.
 */
extern alias PaymentEngine;
using ACL.ES;
using ACL.Net;
using ACL.Sys;
using ACL.UI.Manager;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.Billing.Payment;
using BC.Billing.Payment.Command;
using BC.Config.Command;
using BC.Message.HeaderFooter;
using BC.Message.HeaderFooter.Command;
using BC.Message.Template;
using BC.Message.Template.Command;
using BC.OrderItems;
using BC.Webshop.Config;
using BC.Webshop.Email;
using BC.Webshop.SelfBooking;
using MainApp.Webshop.CustomEmailAndPDF;
using MainApp.Webshop.Controller.CustomFrontends.SelfScheduling;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>The self-service pages a customer reaches by link: a ticket code asks for a self-booking link; a payment link pays the open amount.</summary>
public class SelfServiceLinkTests
{
	/// <summary>
	/// A wrong code shows "not valid" and stores no link. The right code hides the form, and after
	/// a restart there is one unexpired link whose address is in the text body of the mail to the
	/// order's address.
	/// </summary>
	[Fact]
	public void TicketCode_RequestsASelfBookingLink_WrongCodeRefused_AfterRestart()
	{
		using var store = new TestStore();
		store.Bus.Send(new SetConfig(ConfigProjection.Instance.SelfSchedulingConfig with { Permits = [new SelfSchedulingPermit(SchedulePermitType.Change, true)] }));
		var tandem = TandemTicketOrderItem.Default(new TandemInfo(CameraPackageInfo.Default, default)) with
		{
			OrderItemID = AggregateID<OrderItem>.Create(), Text = LocalizableString.T("Tandem"), ValueInfo = new ValueInfo(PriceInfo.FromGross(250m, 0.19m))
		};
		var orderID = AggregateID<Order>.Create();
		store.Bus.Send(new SubmitOrder(orderID, new OrderInfo(OrderContactInfo.Default(Languages.en) with { LastName = "Lee", EMail = "lee@example.org" }), [tandem], 10, VoucherCodeProvider.Instance));
		// The code is read back from the order projection, because it is generated when the order
		// is submitted.
		var code = OrderProjection.Instance[tandem.OrderItemID]!.OrderItem.GetCode();
		// The template for scheduling links is created before any link is requested.
		LinkTemplate(MessageKind.SchedulingLink);
		_ = new Session(SessionStartupInfo.FromRequest(new HttpRequest { Path = "/", Arguments = new Arguments("?requestlink") }));
		var page = new RequestLinkController();
		var render = () => page.Render();

		Type(render, "Ticket code", "NOPE");
		Click(render, "Request Link");
		Assert.True(Shows(render(), "not valid"));
		Assert.Empty(SelfBookingProjection.Instance);

		Type(render, "Ticket code", code);
		Click(render, "Request Link");
		Assert.DoesNotContain("Request Link", render().InnerText);
		store.Open();
		var link = Assert.Single(SelfBookingProjection.Instance[tandem.OrderItemID]);
		Assert.False(link.IsExpired);
		// The ! asserts that BuildMail gives a mail for the stored e-mail info.
		var mail = EmailPdfBuilder.BuildMail(Assert.Single(EmailProjection.Instance[orderID]).Info, false)!;
		Assert.Equal("lee@example.org", mail.Recipient);
		Assert.Contains(link.GetBookingLink(), mail.TextBody);
	}

	/// <summary>
	/// The page shows the open 250.00. Paying without the terms records no payment; with them the
	/// session gets an address to go to, and one payment of 250 for the order is stored.
	/// </summary>
	[Fact]
	public void PaymentLink_PaysTheOpenAmount_OnlyWithTheTermsAccepted()
	{
		using var store = new TestStore();
		var tandem = TandemTicketOrderItem.Default(new TandemInfo(CameraPackageInfo.Default, default)) with
		{
			OrderItemID = AggregateID<OrderItem>.Create(), Text = LocalizableString.T("Tandem"), ValueInfo = new ValueInfo(PriceInfo.FromGross(250m, 0.19m))
		};
		var orderID = AggregateID<Order>.Create();
		store.Bus.Send(new SubmitOrder(orderID, new OrderInfo(OrderContactInfo.Default(Languages.en) with { LastName = "Lee", EMail = "lee@example.org" }), [tandem], 10, VoucherCodeProvider.Instance));
		// The engine is started in simulation before the page can pay.
		PaymentEngine::Payment.Engine.Init(_ => { }, simulate: true);
		var session = new Session(SessionStartupInfo.FromRequest(new HttpRequest { Path = "/", Arguments = new Arguments("?selfpayment&id=x") }));
		var page = new SelfSchedulingController(tandem.OrderItemID, SelfSchedulingType.PaymentOnly);
		var render = () => page.Render();

		Assert.True(Shows(render(), "250.00"));
		Click(render, "Pay");
		Assert.Empty(PaymentProjection.Instance);

		Type(render, "I have read and accept the terms and conditions", "true");
		Click(render, "Pay");
		// A pending goto address means the page sent the browser on to pay.
		Assert.NotNull(session.TakeGotoUrl());
		store.Open();
		var payment = Assert.Single(PaymentProjection.Instance);
		Assert.Equal((orderID, 250m), (payment.PaymentInfo.OrderID, payment.PaymentInfo.Amount));
	}

	/// <summary>
	/// A wrong code and the right code of an unpaid order are both refused with "not valid". Once
	/// the order is paid, the same code opens the voucher list.
	/// </summary>
	[Fact]
	public void PaidVoucherCode_OpensItsRedemption_UnpaidOrWrongCodeRefused()
	{
		using var store = new TestStore();
		store.Bus.Send(new SetConfig(ConfigProjection.Instance.SelfSchedulingConfig with { Permits = [new SelfSchedulingPermit(SchedulePermitType.RedeemVoucher, true)] }));
		var voucher = TandemVoucherOrderItem.Default(new TandemInfo(CameraPackageInfo.Default, default)) with
		{
			OrderItemID = AggregateID<OrderItem>.Create(), Text = LocalizableString.T("Tandem voucher"), ValueInfo = new ValueInfo(PriceInfo.FromGross(250m, 0.19m))
		};
		var orderID = AggregateID<Order>.Create();
		store.Bus.Send(new SubmitOrder(orderID, new OrderInfo(OrderContactInfo.Default(Languages.en) with { LastName = "Lee", EMail = "lee@example.org" }), [voucher], 10, VoucherCodeProvider.Instance));
		var code = OrderProjection.Instance[voucher.OrderItemID]!.OrderItem.GetCode();
		_ = new Session(SessionStartupInfo.FromRequest(new HttpRequest { Path = "/", Arguments = new Arguments("?redeemvoucher") }));
		var page = new RedeemVoucherController();
		var render = () => page.Render();

		Type(render, "Voucher code", "NOPE");
		Click(render, "Redeem Voucher");
		Assert.True(Shows(render(), "not valid"));
		Type(render, "Voucher code", code);
		Click(render, "Redeem Voucher");
		Assert.True(Shows(render(), "not valid"));

		// This pays the full 250 of the order in cash.
		store.Bus.Send(new RegisterPayment(AggregateID<Payment>.Create(), new CashPaymentInfo(orderID, 250m, 250m, 0m)));
		// The field still holds the right code from the earlier typing, so clicking again
		// resubmits it.
		Click(render, "Redeem Voucher");
		Assert.False(Shows(render(), "Redeem Voucher"));
		Assert.True(Shows(render(), "Your vouchers"));
	}

	/// <summary>
	/// The settings form shows one "Redeem voucher" row. Allowing it and applying makes the redeem
	/// page render its code field.
	/// </summary>
	[Fact]
	public void RedeemVoucherPage_OpensWithTheOneRedeemVoucherRowOfTheSettingsOn()
	{
		using var store = new TestStore();
		// The form reads the settings through a getter, so it starts from whatever the store
		// holds.
		var form = new MainApp.Webshop.Controller.Backend.Config.SelfSchedulingConfigForm(() => ConfigProjection.Instance.SelfSchedulingConfig);
		var render = () => ACL.MUI.DOM.Div(form.Render(), form.RenderButtons());

		Assert.Single(All(render()), n => n.Text == "Redeem voucher");
		// The permit's numeric value is passed along with the "Allowed" label.
		Type(render, "Allowed", "true", (int)SchedulePermitType.RedeemVoucher);
		Click(render, "Apply");
		var session = new Session(SessionStartupInfo.FromRequest(new HttpRequest { Path = "/", Arguments = new Arguments("?redeemvoucher") }));
		Assert.Contains("Voucher code", session.RenderBody());
	}

	/// <summary>The message template of <paramref name="kind"/> whose mail carries only the link (<c>LinkAddress</c>, or <paramref name="link"/>), as the e-mail settings save it.</summary>
	internal static void LinkTemplate(MessageKind kind, string link = "LinkAddress")
	{
		// The header and footer texts are empty, so the mail carries only the template body.
		var headerFooterID = AggregateID<EmailHeaderFooter>.Create();
		ACL.UI.Manager.Application.Bus.Send(new CreateEmailHeaderFooter(headerFooterID, new EmailHeaderFooterInfo("Default", LocalizableString.T(""), LocalizableString.T(""))));
		// With the default link this body is <p>${LinkAddress}</p>, since the doubled braces give
		// literal braces around the name.
		ACL.UI.Manager.Application.Bus.Send(new CreateMessageTemplate(AggregateID<MessageTemplate>.Create(), new MessageTemplateInfo(kind, [],
			new EmailMessage(headerFooterID, LocalizableString.T("Your link"), LocalizableString.T($"<p>${{{link}}}</p>"), [], [], default, false, false), new SmsMessage(LocalizableString.T(""), default), default)));
	}
}
