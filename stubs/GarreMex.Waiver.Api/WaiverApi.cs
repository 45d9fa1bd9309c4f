// Stand-in for the waiver server's client library (GarreMex.Waiver.Api): fetches the online waivers that customers
// signed, as JSON, from the waiver server whose URL the setting `waiverUrl` gives.
//   GET {url}/api/waivers?from=yyyy-MM-dd&mode=Google  ->  [ { "ID": ..., "WaiverType": "Tandem", ... }, ... ]
// The entry's members are named as in WaiverEntry below; enums may come as names or numbers; the ID is read by the
// converter the caller hands in (the app's AggregateIDConverter).
//
// The library was once called VTurnIt.Waiver.Api, and src uses both names (see VTurnIt.cs). There is one set of types:
// a name that src needs as a type is a real type in one namespace, and in the other namespace only its constants
// are needed, so there it is a static class of constants of that same type:
//   Gender      type in GarreMex.Waiver.Api (LicenseForm takes it as a parameter; PersonForm switches on VTurnIt's constants);
//   WaiverType  type in VTurnIt.Waiver.Api  (GeneralConfigForm lists Enum.GetValues<WaiverType>(); ManualWaiverForm,
//               LicenseForm and the half sheets only compare with GarreMex's constants).
using System.Globalization;
using ACL.Units;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace GarreMex.Waiver.Api;

/// <summary>The kind of waiver the customer signed; the type itself is <see cref="VTurnIt.Waiver.Api.WaiverType"/>.</summary>
public static class WaiverType
{
	public const VTurnIt.Waiver.Api.WaiverType None = VTurnIt.Waiver.Api.WaiverType.None;
	public const VTurnIt.Waiver.Api.WaiverType Tandem = VTurnIt.Waiver.Api.WaiverType.Tandem;
	public const VTurnIt.Waiver.Api.WaiverType FirstJump = VTurnIt.Waiver.Api.WaiverType.FirstJump;
	public const VTurnIt.Waiver.Api.WaiverType AffTandem = VTurnIt.Waiver.Api.WaiverType.AffTandem;
}

public enum Gender { Unknown, Male, Female, NonBinary, NoAnswer }

public enum WaiverStatus { Valid, Invalid }

/// <summary>Which of the server's waiver sources to read.</summary>
public enum WaiverMode { Google }

/// <summary>A signed waiver as the server keeps it.</summary>
public record WaiverEntry<TID>(
	TID ID,
	VTurnIt.Waiver.Api.WaiverType WaiverType,
	DateTimeOffset Created,
	WaiverStatus Status,
	bool Printed,
	DateTimeOffset Signed,
	bool Deleted,
	DateOnly ReservationDate,
	string FirstName,
	string LastName,
	Weight Weight,
	Height Height,
	Gender Gender,
	DateOnly DateOfBirth,
	string? StreetAddress,
	string? City,
	string? State,
	string? ZipCode,
	string? Country,
	string? HomePhoneNumber,
	string? WorkPhoneNumber,
	string? EMail,
	string? EmergencyContactName,
	string? EmergencyContactPhoneNumber,
	bool OutsideVideo,
	bool OutsidePhoto,
	bool HandcamVideo,
	bool HandcamPhoto);

/// <summary>Reads waivers from the waiver server at <c>url</c>; <c>idConverter</c> reads the entries' ids.</summary>
public class WaiverApiClient<TID>(string url, JsonConverter idConverter)
{
	static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(20) };

	readonly JsonSerializerSettings Settings = new()
	{
		Converters = { idConverter, new StringEnumConverter() },
		DateParseHandling = DateParseHandling.DateTimeOffset,
		MissingMemberHandling = MissingMemberHandling.Ignore,
	};

	/// <summary>The waivers of <paramref name="mode"/> signed for reservation dates from <paramref name="from"/> on.</summary>
	public async Task<WaiverEntry<TID>[]> GetDateRangeAsync(DateOnly from, WaiverMode mode)
	{
		var uri = $"{url.TrimEnd('/')}/api/waivers?from={from.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}&mode={mode}";
		using var response = await Http.GetAsync(uri);
		response.EnsureSuccessStatusCode();
		var json = await response.Content.ReadAsStringAsync();
		return JsonConvert.DeserializeObject<WaiverEntry<TID>[]>(json, Settings) ?? [];
	}
}
