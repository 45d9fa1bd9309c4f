// Stand-in for the maker's JumpRun import (JRImport): the customer accounts of the legacy JumpRun manifest, read-only.
// File format (jrdata/Customers.gz, re-uploaded through the program's `jrcustomer` handler): gzip of a UTF-8 JSON array of customers,
//   [{ "JumpRunNo": 1042, "FirstName": "Ann", "MiddleName": null, "LastName": "Lee", "EMail": "...", "Phone": "...", "Phone2": null, "Phone3": null,
//      "Birthdate": "1990-05-01T00:00:00+00:00", "USPANo": "...", "USPAExpiration": null, "LastJumpDate": null,
//      "Address": "...", "City": "...", "ZIP": "...", "State": "...", "Country": "...", "TotalBalance": -35.50,
//      "EmergencyContact": "...", "EmergencyPhone": "...", "Remarks": "...", "ManifestFlag": null,
//      "Days": [{ "Date": "2023-08-12", "Balance": -35.50, "Details": [
//         { "Kind": "Invoice", "MoneyValue": -60.00, "ItemName": "Tandem", "Load": "7", "Comment": "" },
//         { "Kind": "Payment", "MoneyValue": 24.50, "Type": "Cash", "Comment": "" } ] }] }, ...]
// Property names as the members below (case-insensitive), enums as names, missing members stay empty. The file is read again
// whenever it is replaced.
using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace JRImport;

/// <summary>A booking line of a JumpRun account: an <see cref="Invoice"/> (charge) or a <see cref="Payment"/>.</summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "Kind")]
[JsonDerivedType(typeof(Invoice), "Invoice")]
[JsonDerivedType(typeof(Payment), "Payment")]
public interface ITimestamped
{
	decimal MoneyValue { get; }
}

public record Invoice(decimal MoneyValue, string? ItemName, string? Load, string? Comment) : ITimestamped;

public enum PaymentType { Cash, Check, CreditCard, Transfer, Other }

public record Payment(decimal MoneyValue, PaymentType Type, string? Comment) : ITimestamped;

/// <summary>An account's bookings of one day and the balance after them.</summary>
public record DailySummary(DateOnly Date, decimal Balance, ITimestamped[] Details);

public class Customer
{
	static readonly JsonSerializerOptions Json = new()
	{
		PropertyNameCaseInsensitive = true,
		AllowOutOfOrderMetadataProperties = true,
		Converters = { new JsonStringEnumConverter() },
	};
	static FileSystemWatcher? Watcher;

	/// <summary>The accounts of the file last read; null while JumpRun import is off (no file).</summary>
	public static Customer[]? List { get; set; }
	/// <summary>When the file last read was written (UTC).</summary>
	public static DateTime LastModified { get; private set; }

	public int JumpRunNo { get; init; }
	public string? FirstName { get; init; }
	public string? MiddleName { get; init; }
	public string? LastName { get; init; }
	public string? EMail { get; init; }
	public string? Phone { get; init; }
	public string? Phone2 { get; init; }
	public string? Phone3 { get; init; }
	public DateTimeOffset? Birthdate { get; init; }
	public string? USPANo { get; init; }
	public DateTimeOffset? USPAExpiration { get; init; }
	public DateTimeOffset? LastJumpDate { get; init; }
	public string? Address { get; init; }
	public string? City { get; init; }
	public string? ZIP { get; init; }
	public string? State { get; init; }
	public string? Country { get; init; }
	public decimal TotalBalance { get; init; }
	public string? EmergencyContact { get; init; }
	public string? EmergencyPhone { get; init; }
	public string? Remarks { get; init; }
	public string? ManifestFlag { get; init; }
	public DailySummary[] Days { get; init; } = [];

	/// <summary>Reads the customer file at <paramref name="path"/> into <see cref="List"/>, and again each time the file is replaced.</summary>
	public static void UpdateFromFile(string path)
	{
		path = Path.GetFullPath(path);
		Read(path);
		Watcher?.Dispose();
		Watcher = new FileSystemWatcher(Path.GetDirectoryName(path)!, Path.GetFileName(path)) { NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite };
		Watcher.Changed += (_, _) => TryRead(path);
		Watcher.Created += (_, _) => TryRead(path);
		Watcher.Renamed += (_, e) => { if (e.FullPath == path) TryRead(path); };
		Watcher.EnableRaisingEvents = true;
	}

	static void Read(string path)
	{
		using var file = new GZipStream(File.OpenRead(path), CompressionMode.Decompress);
		List = JsonSerializer.Deserialize<Customer[]>(file, Json) ?? [];
		LastModified = File.GetLastWriteTimeUtc(path);
	}

	/// <summary>A file still being written is read at its next change; until then the list stays as it was.</summary>
	static void TryRead(string path)
	{
		try { Read(path); }
		catch (Exception e) when (e is IOException or InvalidDataException or JsonException) { }
	}
}
