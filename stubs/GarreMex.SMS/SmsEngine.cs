// Stand-in for the maker's SMS gateway client (GarreMex.SMS). No gateway can be reached here: SendMessage writes each message as a
// JSON file to the outbox folder <data folder>/sms-outbox and reports it as TransmissionUnconfirmed; a gateway's delivery report,
// posted as JSON {"MessageID": "<guid>", "Status": "Transmitted"} (or the status number) to /<HandlerPrefix>, reaches the callback.
using System.Text.Json;
using System.Text.Json.Serialization;
using ACL.Net;

namespace GarreMex.SMS;

public enum SmsStatus { Transmitting, TransmissionImpossible, TransmissionFailed, TransmissionUnconfirmed, Transmitted }

/// <summary>A message to send; <paramref name="PhoneNumber"/> in E.164 form.</summary>
public record SmsInfo(Guid ID, string PhoneNumber, string Text);

public record SmsStatusInfo(Guid MessageID, SmsStatus Status);

public class SmsEngine(Action<SmsStatusInfo> callback)
{
	static readonly JsonSerializerOptions Json = new() { WriteIndented = true, PropertyNameCaseInsensitive = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping, Converters = { new JsonStringEnumConverter() } };

	public static string HandlerPrefix => "sms-status";

	public static string OutboxFolder => Path.Combine(ACL.ES.StoreHelper.DataFolder, "sms-outbox");

	/// <summary>Puts the message into the outbox; <paramref name="publicRootUrl"/> (may be null) is where a gateway would post its delivery report.</summary>
	public void SendMessage(SmsInfo info, string? publicRootUrl)
	{
		if (string.IsNullOrWhiteSpace(info.PhoneNumber) || string.IsNullOrWhiteSpace(info.Text))
		{
			callback(new SmsStatusInfo(info.ID, SmsStatus.TransmissionImpossible));
			return;
		}
		try
		{
			Directory.CreateDirectory(OutboxFolder);
			var reportUrl = publicRootUrl == null ? null : $"{publicRootUrl.TrimEnd('/')}/{HandlerPrefix}";
			var message = new { info.ID, To = info.PhoneNumber, info.Text, DeliveryReportUrl = reportUrl, Created = DateTimeOffset.UtcNow };
			var path = Path.Combine(OutboxFolder, info.ID + ".json");
			File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(message, Json));
			File.Move(path + ".tmp", path, true);
		}
		catch (IOException)
		{
			callback(new SmsStatusInfo(info.ID, SmsStatus.TransmissionFailed));
			return;
		}
		callback(new SmsStatusInfo(info.ID, SmsStatus.TransmissionUnconfirmed));
	}

	/// <summary>Takes a delivery report (POST of JSON {MessageID, Status}) and passes it to the callback.</summary>
	public bool Handler(HttpHandlerArgs args)
	{
		SmsStatusInfo? report = null;
		if (args.Request.Method == "POST" && args.Request.Content is { } content)
			try { report = JsonSerializer.Deserialize<SmsStatusInfo>(content, Json); }
			catch (JsonException) { }
		if (report == null || report.MessageID == Guid.Empty || !Enum.IsDefined(report.Status))
		{
			args.Response = new HttpResponse("expected a POST of {\"MessageID\": \"<guid>\", \"Status\": \"<SmsStatus>\"}") { StatusCode = 400 };
			return true;
		}
		callback(report);
		args.Response = new HttpResponse("ok");
		return true;
	}
}
