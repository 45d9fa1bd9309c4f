using ACL.ES;
using ACL.Sys;
using BC.Billing.Order;
using BC.Webshop.Sms;
using BC.Webshop.Sms.Command;
using BC.Webshop.EmailManualTemplate;
using BC.Webshop.EmailManualTemplate.Command;
using GarreMex.SMS;
using ManualTemplate = BC.Webshop.EmailManualTemplate.EmailManualTemplate;

namespace MainApp.Tests;

/// <summary>The SMS sender (SmsSender): an SMS recorded as sent goes through the gateway with its number in E.164 form; the gateway's
/// reports, passed on as Application.SmsCallback does, set its state.</summary>
public class SmsSenderTests
{
	[Fact]
	public void SmsSent_GoesToTheGateway_AndItsReportsSetItsState()
	{
		using var store = new TestStore();
		// DataFolder is static. It points at the test store while the test runs and is put back in
		// finally so that other tests are unaffected.
		var dataFolder = StoreHelper.DataFolder;
		StoreHelper.DataFolder = store.Folder;
		try
		{
			var app = new Application(["--RootUrl", "http://localhost/"]);
			// Gateway reports become SetMessageState commands: the MessageID is the Sms aggregate
			// ID, and the status maps by enum name.
			app.Sms = new SmsEngine(report => store.Bus.Send(new SetMessageState(new AggregateID<Sms>(report.MessageID), Enum.Parse<MessageState>(report.Status.ToString()))));
			// the manual template whose SMS text the sender sends (without one it has nothing to send)
			var templateID = AggregateID<ManualTemplate>.Create();
			store.Bus.Send(new SaveTemplate(templateID, default, new EmailTemplate(default, LocalizableString.T("Jump"), LocalizableString.T("Hello"), LocalizableString.T("Your jump is at 10:00"), true)));
			var smsID = AggregateID<Sms>.Create();
			store.Bus.Send(new SendSms(smsID, new ManualSms(templateID, Languages.E, "+49 151 1234 5678", AggregateID<Order>.Create(), [])));

			var outbox = Path.Combine(SmsEngine.OutboxFolder, smsID.ID + ".json");
			// Sending happens in the background, so the loop polls for up to 100 × 100 ms = 10 s
			// until the state leaves Unknown.
			for (var waited = 0; waited < 100 && SmsProjection.Instance[smsID]!.MessageState == MessageState.Unknown; waited++) Thread.Sleep(100);
			Assert.Equal(MessageState.TransmissionUnconfirmed, SmsProjection.Instance[smsID]!.MessageState);
			var sent = File.ReadAllText(outbox);
			// In E.164 form the spaces are removed: "+49 151 1234 5678" becomes "+4915112345678".
			Assert.Contains("+4915112345678", sent);
			Assert.Contains("Your jump is at 10:00", sent);

			// A delivery report is sent as a command, and it must survive the reopen.
			store.Bus.Send(new SetMessageState(smsID, MessageState.Transmitted));
			store.Open();
			Assert.Equal(MessageState.Transmitted, SmsProjection.Instance[smsID]!.MessageState);
		}
		finally { StoreHelper.DataFolder = dataFolder; }
	}
}
