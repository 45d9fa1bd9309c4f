using ACL.EMailEngine;
using ACL.ES;
using ACL.Sys;
using BC.Billing.Order;
using BC.Webshop.Email;
using BC.Webshop.Email.Command;
using BC.Message.HeaderFooter;
using BC.Message.HeaderFooter.Command;
using BC.Webshop.EmailManualTemplate;
using BC.Webshop.EmailManualTemplate.Command;
using ManualTemplate = BC.Webshop.EmailManualTemplate.EmailManualTemplate;

namespace MainApp.Tests;

/// <summary>The e-mail sender (EMailSender): an e-mail recorded as sent is built and sent 5 s later on the thread pool; without a mail server
/// (Mailer's settings give none) the sender marks it failed, and it needs attention.</summary>
public class EmailSenderTests
{
	[Fact]
	public void EmailThatCannotBeSent_IsMarkedFailed()
	{
		using var store = new TestStore();
		var settings = Mailer.Settings;
		// No mail server is given. The old settings are put back in finally so other tests keep
		// them.
		Mailer.Settings = _ => null;
		try
		{
			var orderID = AggregateID<Order>.Create();
			var emailID = AggregateID<Email>.Create();
			store.Bus.Send(new SendEmail(emailID, new ManualEmail(Template(store), "jane@example.com", orderID, [], Languages.E)));
			// The e-mail has not failed right after it is recorded, because the sending attempt
			// runs later on another thread.
			Assert.False(EmailProjection.Instance[emailID]!.HasFailed);

			// Polls at most 200 × 100 ms = 20 s for the failure to be recorded.
			for (var waited = 0; waited < 200 && EmailProjection.Instance[emailID]!.HasFailed == false; waited++) Thread.Sleep(100);
			var email = EmailProjection.Instance[emailID]!;
			Assert.True(email.NeedsAttention);
			Assert.Contains("no SMTP server", email.ErrorMessage);

			store.Open();
			// After reopening, the failed e-mail is found through its order.
			Assert.True(Assert.Single(EmailProjection.Instance[orderID]).HasFailed);
		}
		finally { Mailer.Settings = settings; }
	}

	[Fact]
	public void SmtpSettingsOnTheCommandLine_SendTheMail()
	{
		using var store = new TestStore();
		using var sink = new MailSink();
		store.Bus.Send(new SendEmail(AggregateID<Email>.Create(), new ManualEmail(Template(store), "jane@example.com", AggregateID<Order>.Create(), [], Languages.E)));
		// The recipient shows up in the SMTP exchange the sink receives.
		Assert.Contains("RCPT TO:<jane@example.com>", sink.Next());
	}

	/// <summary>A manual template with its header and footer, as the Email &amp; SMS screen saves them, for the mail builder.</summary>
	static AggregateID<ManualTemplate> Template(TestStore store)
	{
		var headerFooterID = AggregateID<EmailHeaderFooter>.Create();
		store.Bus.Send(new CreateEmailHeaderFooter(headerFooterID, new EmailHeaderFooterInfo("Default", LocalizableString.T("<p>Hi</p>"), LocalizableString.T("<p>Bye</p>"))));
		var templateID = AggregateID<ManualTemplate>.Create();
		store.Bus.Send(new SaveTemplate(templateID, default, new EmailTemplate(headerFooterID, LocalizableString.T("Your booking"), LocalizableString.T("Hello"), LocalizableString.T("Hello"), false)));
		return templateID;
	}
}
