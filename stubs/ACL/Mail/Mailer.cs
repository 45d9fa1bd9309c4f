// Stand-in for the maker's framework (ACL.EMailEngine): sends a mail through the SMTP server that the settings name, with MailKit.
using System.Text.RegularExpressions;
using ACL.Sys;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;

namespace ACL.EMailEngine;

public static class Mailer
{
	/// <summary>Reads a setting (smtpHost, smtpPort, smtpUser, smtpPassword, smtpFrom) from the command line, else the environment; the app may point it at its own settings.</summary>
	public static Func<string, string?> Settings { get; set; } = ACL.UI.Manager.Application.ArgumentOrSetting;

	/// <summary>Sends <paramref name="body"/> (HTML if marked up) and gives the server's answer; throws if no server is set. <paramref name="replyTo"/>: Reply-To address, or HTML part if HTML (as EmailSender passes it).</summary>
	public static string Send(MailboxAddress to, string subject, string body, string? replyTo = null, IEnumerable<IMimeContent>? attachments = null, MailboxAddress[]? bccAddresses = null)
	{
		string? Setting(string name) => Settings(name) is { Length: > 0 } v ? v : null;
		var host = Setting("smtpHost");
		var from = Setting("smtpFrom") ?? Setting("smtpUser");
		if (host == null || from == null)
		{
			var error = host == null ? "no SMTP server set (smtpHost)" : "no sender address set (smtpFrom)";
			Log.Error($"mail '{subject}' to {to.Address} not sent: {error}");
			throw new InvalidOperationException($"Mail not sent: {error}");
		}

		var builder = new BodyBuilder();
		if (IsHtml(body)) builder.HtmlBody = body;
		else builder.TextBody = body;
		var message = new MimeMessage { Subject = subject ?? "" };
		message.From.Add(MailboxAddress.Parse(from));
		message.To.Add(to);
		if (bccAddresses != null) message.Bcc.AddRange(bccAddresses);
		if (IsHtml(replyTo)) builder.HtmlBody ??= replyTo;
		else if (!string.IsNullOrWhiteSpace(replyTo) && MailboxAddress.TryParse(replyTo, out var replyAddress)) message.ReplyTo.Add(replyAddress);
		foreach (var content in attachments ?? [])
		{
			using var stream = new MemoryStream();
			content.WriteTo(stream);
			builder.Attachments.Add(content.FileName, stream.ToArray(), ContentType.Parse(content.MimeType ?? "application/octet-stream"));
		}
		message.Body = builder.ToMessageBody();

		using var client = new SmtpClient();
		client.Connect(host, int.TryParse(Setting("smtpPort"), out var port) ? port : 25, SecureSocketOptions.Auto);
		if (Setting("smtpUser") is { } user) client.Authenticate(user, Setting("smtpPassword") ?? "");
		var answer = client.Send(message);
		client.Disconnect(true);
		return answer;
	}

	static bool IsHtml(string? text) => text != null && Regex.IsMatch(text, @"</\w+\s*>|<br\s*/?>|<!DOCTYPE", RegexOptions.IgnoreCase);
}
