/*
 * Sends the commands of the webshop's e-mail settings: a header and footer, the config change and
 * an attachment file. It then reopens the store and checks ConfigProjection,
 * EmailHeaderFooterProjection and AttachmentFileProjection. A second test shows a header and
 * footer without a name refused.
 */
using ACL.ES;
using ACL.Sys;
using BC.Config.Command;
using BC.Message.Attachment.File;
using BC.Message.Attachment.File.Command;
using BC.Message.HeaderFooter;
using BC.Message.HeaderFooter.Command;
using BC.Webshop.Config;

namespace MainApp.Tests;

/// <summary>
/// The e-mail tab of the webshop settings. Its screen (EmailConfigForm) stays out of the build until products, locations,
/// the program's styles and Application exist; until then the test sends the commands that the screen's Apply buttons send.
/// </summary>
public class EmailConfigTests
{
	[Fact]
	public void BccHeaderFooterAndAttachment_SurviveRestart()
	{
		using var store = new TestStore();
		// Attachment files are kept under the test store's own folder.
		AttachmentFile.AttachmentsFolder = Path.Combine(store.Folder, "attachments");
		// Nothing is set yet, so the value seen after the restart can only come from the command
		// below.
		Assert.Null(ConfigProjection.Instance.EmailConfig.DefaultBccEmailAddress);

		var headerFooter = AggregateID<EmailHeaderFooter>.Create();
		store.Bus.Send(new CreateEmailHeaderFooter(headerFooter, new("Standard", LocalizableString.T("<h1>Hello</h1>", "<h1>Hallo</h1>"), LocalizableString.T("Bye"))));
		store.Bus.Send(new ChangeEmailHeaderFooter(headerFooter, new("Shop", LocalizableString.T("<h1>Hi</h1>", "<h1>Hallo</h1>"), LocalizableString.T("Bye"))));
		// Copies the current e-mail config and changes only the listed settings.
		store.Bus.Send(new SetConfig(ConfigProjection.Instance.EmailConfig with
		{
			DefaultBccEmailAddress = "office@dropzone.test",
			SendBccForManualEmails = true,
			PhoneCountrySpecifics = new("Germany", "+49", "DE"),
			HeaderFooterDefaults = new(headerFooter, default, headerFooter),
			SmsSendingPermission = SmsSendingPermission.OptIn
		}));
		var file = AggregateID<AttachmentFile>.Create();
		store.Bus.Send(new CreateAttachmentFile(file, new("Terms", "terms"), "PDF", [1, 2, 3]));
		// Replaces both file type and content; only the changed values are expected after the
		// restart.
		store.Bus.Send(new ChangeAttachmentFile(file, "pdf", [4, 5]));

		store.Open();
		var config = ConfigProjection.Instance.EmailConfig;
		Assert.Equal(("office@dropzone.test", true, "+49", headerFooter, true),
			(config.DefaultBccEmailAddress, config.SendBccForManualEmails, config.PhoneCountrySpecifics.Dial_Code, config.HeaderFooterDefaults.CommentEmailDefault, config.OptOutOfSms()));
		var entry = Assert.Single(EmailHeaderFooterProjection.Instance);
		// The changed name and German header are read back, not the values the entry was created
		// with.
		Assert.Equal(("Shop", "<h1>Hallo</h1>"), (entry.Info.Name, entry.Info.Header.GetValue(Languages.German)));
		var attachment = Assert.Single(AttachmentFileProjection.Instance);
		Assert.Equal("pdf", attachment.FileType);
		Assert.Equal([4, 5], AttachmentFileProjection.Instance.GetBytes(file));
	}

	[Fact]
	public void HeaderFooterWithoutName_IsRefused()
	{
		using var store = new TestStore();
		var id = AggregateID<EmailHeaderFooter>.Create();
		// A name of a single space is refused like an empty one, and nothing is stored.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new CreateEmailHeaderFooter(id, new(" ", LocalizableString.T("<h1>Hi</h1>"), LocalizableString.T("")))));
		Assert.Empty(EmailHeaderFooterProjection.Instance);
	}
}
