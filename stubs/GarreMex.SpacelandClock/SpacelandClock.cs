// Stand-in for the hangar clock's client library (GarreMex.SpacelandClock): pushes the next loads to the clock display
// at the URL of the setting `loadClockUrl`. Each announcement is POSTed as JSON (camelCase members) with the setting
// `loadClockSecret` in the header "X-Clock-Secret"; the clock answers 2xx or the call fails.
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace GarreMex.SpacelandClock;

/// <summary>One load on the clock: <c>State</c> 2 = boarding later, 3 = boarding call, 4 = departed, 5 = cycle over.</summary>
public record Load(int State, int LoadNr, int RemainingSlots, DateTime ProjectedStart, string? PlaneName);

/// <summary>What the clock shows: the location, the time it was sent, how many loads of the day are already gone, and the next loads.</summary>
public record LoadAnnouncement(string? Location, DateTime Now, int PrecedingLoads, Load[] Loads, long NowUnix);

public class SpacelandClockClient(string url, string secret)
{
	public const string SecretHeader = "X-Clock-Secret";

	static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(10) };
	static readonly JsonSerializerSettings Settings = new()
	{
		ContractResolver = new CamelCasePropertyNamesContractResolver(),
		DateFormatString = "yyyy-MM-dd'T'HH:mm:ss",
	};

	public async Task SendLoadAnnouncementAsync(LoadAnnouncement announcement)
	{
		using var request = new HttpRequestMessage(HttpMethod.Post, url)
		{
			Content = new StringContent(JsonConvert.SerializeObject(announcement, Settings), Encoding.UTF8, new MediaTypeHeaderValue("application/json")),
		};
		request.Headers.Add(SecretHeader, secret);
		using var response = await Http.SendAsync(request);
		response.EnsureSuccessStatusCode();
	}
}
