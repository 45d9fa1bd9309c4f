// Stand-in for the WooCommerce client library (GarreMex.WooCommerceApi): reads orders and bookings from a WooCommerce
// shop's REST API at the URL of the setting `woocUrl`, with HTTP basic authentication (`woocUser`, `woocPass`: the
// shop's REST API key and secret):
//   GET {url}/wp-json/wc/v3/orders?after=...&per_page=..&page=..
//   GET {url}/wp-json/wc-bookings/v1/bookings?after=...&per_page=..&page=..
using System.Globalization;
using System.Net.Http.Headers;
using System.Text;
using ACL.Sys;
using GarreMex.WooCommerceApi.Model;
using Newtonsoft.Json;

namespace GarreMex.WooCommerceApi;

/// <summary>Which page of what to fetch: items created after <see cref="After"/> (shop time), <see cref="PerPage"/> a page,
/// <see cref="Page"/> counted from 0 (the API counts from 1).</summary>
public record FilterProperties
{
	public LocalDateTime After { get; init; }
	public int PerPage { get; init; } = 10;
	public int Page { get; init; }
}

public class WooCommerceApiClient
{
	static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(60) };

	readonly string Url;
	readonly AuthenticationHeaderValue Authorization;

	public WooCommerceApiClient(string url, string user, string pass)
	{
		Url = url.TrimEnd('/');
		Authorization = new("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{user}:{pass}")));
	}

	/// <summary>One page of orders; an empty array past the last page.</summary>
	public Task<Order[]?> GetOrdersAsync(FilterProperties filter) => GetAsync<Order>("wc/v3/orders", filter);

	/// <summary>One page of bookings; an empty array past the last page.</summary>
	public Task<Booking[]?> GetBookingsAsync(FilterProperties filter) => GetAsync<Booking>("wc-bookings/v1/bookings", filter);

	async Task<T[]?> GetAsync<T>(string path, FilterProperties filter)
	{
		var after = filter.After.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
		var uri = $"{Url}/wp-json/{path}?after={Uri.EscapeDataString(after)}&per_page={filter.PerPage}&page={filter.Page + 1}";
		using var request = new HttpRequestMessage(HttpMethod.Get, uri);
		request.Headers.Authorization = Authorization;
		using var response = await Http.SendAsync(request);
		response.EnsureSuccessStatusCode();
		return JsonConvert.DeserializeObject<T[]>(await response.Content.ReadAsStringAsync());
	}
}
