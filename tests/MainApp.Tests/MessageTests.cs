using ACL.ES;
using ACL.Sys;
using BC.Billing.Order;
using BC.Webshop.Email;
using BC.Webshop.Email.Command;
using BC.Webshop.Sms;
using BC.Webshop.Sms.Command;
using BC.Webshop.SelfBooking;
using BC.Webshop.SelfBooking.Command;
using GarreMex.SMS;
using ManualTemplate = BC.Webshop.EmailManualTemplate.EmailManualTemplate;

namespace MainApp.Tests;

/// <summary>
/// Messages to customers: an SMS and an e-mail are recorded as sent, then as delivered or failed by their sender. The senders
/// (EMailSender, SmsSender) and the Email &amp; SMS screen are still in src/Pending.props, so the commands are the ones they send:
/// SendSms/SendEmail from the screen, SetMessageState from Application.SmsCallback on the gateway's report, FailEmailSending from EMailSender.
/// </summary>
public class MessageTests
{
	/// <summary>
	/// One order for every message; the e-mails are looked up by this order ID.
	/// </summary>
	static readonly AggregateID<Order> OrderID = AggregateID<Order>.Create();

	[Fact]
	public void SmsSentThenDelivered_EmailFailed_SurvivesRestart()
	{
		using var store = new TestStore();
		var smsID = AggregateID<Sms>.Create();
		// A new SMS starts with its state unknown.
		store.Bus.Send(new SendSms(smsID, new ManualSms(AggregateID<ManualTemplate>.Create(), Languages.E, "+4915112345678", OrderID, [])));
		Assert.Equal(MessageState.Unknown, SmsProjection.Instance[smsID]!.MessageState);

		// the gateway stand-in puts the SMS into its outbox and reports it; the report then comes back delivered, as Application.SmsCallback passes it on
		var dataFolder = StoreHelper.DataFolder;
		StoreHelper.DataFolder = store.Folder;
		try
		{
			// The report's message ID is turned back into the SMS's aggregate ID.
			var gateway = new SmsEngine(report => store.Bus.Send(new SetMessageState(new AggregateID<Sms>(report.MessageID), GetState(report.Status))));
			gateway.SendMessage(new SmsInfo(smsID.ID, "+4915112345678", "Your jump is at 10:00"), null);
		}
		finally { StoreHelper.DataFolder = dataFolder; }
		// The gateway's own report leaves the SMS unconfirmed until delivery is reported.
		Assert.Equal(MessageState.TransmissionUnconfirmed, SmsProjection.Instance[smsID]!.MessageState);
		store.Bus.Send(new SetMessageState(smsID, GetState(SmsStatus.Transmitted)));

		var emailID = AggregateID<Email>.Create();
		store.Bus.Send(new SendEmail(emailID, new ManualEmail(AggregateID<ManualTemplate>.Create(), "jane@example.com", OrderID, [], Languages.E)));
		Assert.False(EmailProjection.Instance[emailID]!.HasFailed);
		// A failed sending marks the e-mail as failed and as needing attention.
		store.Bus.Send(new FailEmailSending(emailID, OrderID, "Mail not sent: no SMTP server set", "details"));

		store.Open();
		var sms = SmsProjection.Instance[smsID]!;
		Assert.Equal((MessageState.Transmitted, "+4915112345678"), (sms.MessageState, sms.Info.PhoneNumber));
		var email = Assert.Single(EmailProjection.Instance[OrderID]);
		Assert.Equal((emailID, true, true, "Mail not sent: no SMTP server set"), (email.EmailID, email.HasFailed, email.NeedsAttention, email.ErrorMessage));
		Assert.Single(EmailProjection.Instance, e => e.NeedsAttention);
	}

	[Fact]
	public void WrongInput_IsRefused()
	{
		using var store = new TestStore();
		// A blank number, a state for an unknown SMS, an invalid address and a failure for an
		// unknown e-mail are each rejected, and nothing is stored.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new SendSms(AggregateID<Sms>.Create(), new ManualSms(default, Languages.E, " ", OrderID, []))));
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new SetMessageState(AggregateID<Sms>.Create(), MessageState.Transmitted)));
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new SendEmail(AggregateID<Email>.Create(), new ManualEmail(default, "not an address", OrderID, [], Languages.E))));
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new FailEmailSending(AggregateID<Email>.Create(), OrderID, "error", "details")));
		Assert.Empty(SmsProjection.Instance);
		Assert.Empty(EmailProjection.Instance);
	}

	[Fact]
	public void SelfBookingLink_OpensByItsHashUntilItExpires()
	{
		using var store = new TestStore();
		var orderItemID = AggregateID<OrderItem>.Create();
		// as the order form's "save and send payment link" sends it
		store.Bus.Send(new GenerateLink(AggregateID<SelfBooking>.Create(), new SelfBookingInfo(orderItemID, Time.Now.AddHours(12), "https://shop.example", LinkType.Payment), SelfBookingProjection.Instance));
		var link = Assert.Single(SelfBookingProjection.Instance[orderItemID]);
		Assert.Equal($"https://shop.example/?selfpayment&id={link.Hash}", link.GetGeneratedLink());

		store.Open();
		Assert.Equal(orderItemID, SelfBookingProjection.Instance[link.Hash]!.Info.OrderItemID);
		// A link whose expiry is already past is rejected, so only the first link exists.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new GenerateLink(AggregateID<SelfBooking>.Create(),
			new SelfBookingInfo(orderItemID, Time.Now.AddHours(-1), "https://shop.example"), SelfBookingProjection.Instance)));
		Assert.Single(SelfBookingProjection.Instance);
	}

	// as Application.GetSmsMessageState maps the gateway's status
	static MessageState GetState(SmsStatus status) => Enum.Parse<MessageState>(status.ToString());
}
