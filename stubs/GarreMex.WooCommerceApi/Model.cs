// Stand-in for the WooCommerce client library's model (GarreMex.WooCommerceApi.Model): the parts of WooCommerce's
// REST answers (wc/v3 orders, wc-bookings/v1 bookings) that the shop import reads, mapped from their snake_case JSON.
using System.Globalization;
using ACL.Sys;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarreMex.WooCommerceApi.Model;

/// <summary>An order's state. WooCommerce's "processing" (payment received, not yet fulfilled) reads as <see cref="Paid"/>.</summary>
[JsonConverter(typeof(OrderStatusConverter))]
public enum OrderStatus { Pending, Paid, OnHold, Completed, Cancelled, Refunded, Failed, Trash, Other }

public record Order
{
	[JsonProperty("id")] public int ID { get; init; }
	[JsonProperty("status")] public OrderStatus Status { get; init; }
	/// <summary>The shop's local time of the order (WooCommerce's date_created is in the site's time zone).</summary>
	[JsonProperty("date_created"), JsonConverter(typeof(WooDateConverter))] public LocalDateTime CreatedAt { get; init; }
	[JsonProperty("discount_total")] public string DiscountTotal { get; init; } = "0";
	[JsonProperty("billing")] public OrderBilling Billing { get; init; } = new();
	[JsonProperty("line_items")] public OrderItem[] OrderItems { get; init; } = [];
	[JsonProperty("fee_lines")] public OrderFee[] Fees { get; init; } = [];
}

public record OrderBilling
{
	[JsonProperty("first_name")] public string? FirstName { get; init; }
	[JsonProperty("last_name")] public string? LastName { get; init; }
	[JsonProperty("company")] public string? Company { get; init; }
	[JsonProperty("email")] public string? Email { get; init; }
	[JsonProperty("phone")] public string? Phone { get; init; }
	[JsonProperty("address_1")] public string? Address1 { get; init; }
	[JsonProperty("address_2")] public string? Address2 { get; init; }
	[JsonProperty("postcode")] public string? Postcode { get; init; }
	[JsonProperty("city")] public string? City { get; init; }
	[JsonProperty("country")] public string? Country { get; init; }
	[JsonProperty("state")] public string? State { get; init; }
}

/// <summary>A fee line; <see cref="Total"/> is WooCommerce's decimal string ("-10.00").</summary>
public record OrderFee
{
	[JsonProperty("name")] public string Name { get; init; } = "";
	[JsonProperty("total")] public string Total { get; init; } = "0";
}

/// <summary>A line item; <see cref="Subtotal"/> is the line's decimal string for all of its <see cref="Quantity"/>, before the order's coupons.</summary>
public record OrderItem
{
	[JsonProperty("id")] public int ID { get; init; }
	[JsonProperty("name")] public string Name { get; init; } = "";
	[JsonProperty("subtotal")] public string Subtotal { get; init; } = "0";
	[JsonProperty("quantity")] public int Quantity { get; init; }
	[JsonProperty("meta_data"), JsonConverter(typeof(MetaDataConverter))] public OrderItemMetaData MetaData { get; init; } = new(null, null);
}

/// <summary>What the shop's product options put into a line item's meta_data: the jumper's name (the first key that
/// names a name) and the chosen video/photo option (the first key about video or camera).</summary>
public record OrderItemMetaData(string? JumperName, string? CamString);

/// <summary>A booking of the WooCommerce Bookings plugin; its times are the site's local times (sent as Unix seconds).</summary>
public record Booking
{
	[JsonProperty("id")] public int ID { get; init; }
	[JsonProperty("order_id")] public int OrderID { get; init; }
	[JsonProperty("order_item_id")] public int OrderItemID { get; init; }
	[JsonProperty("date_created"), JsonConverter(typeof(WooDateConverter))] public LocalDateTime DateCreated { get; init; }
	[JsonProperty("start"), JsonConverter(typeof(WooDateConverter))] public LocalDateTime Start { get; init; }
}

sealed class OrderStatusConverter : JsonConverter<OrderStatus>
{
	public override OrderStatus ReadJson(JsonReader reader, Type objectType, OrderStatus existingValue, bool hasExistingValue, JsonSerializer serializer)
		=> (reader.Value as string)?.ToLowerInvariant() switch
		{
			"pending" => OrderStatus.Pending,
			"processing" or "paid" => OrderStatus.Paid,
			"on-hold" => OrderStatus.OnHold,
			"completed" => OrderStatus.Completed,
			"cancelled" => OrderStatus.Cancelled,
			"refunded" => OrderStatus.Refunded,
			"failed" => OrderStatus.Failed,
			"trash" => OrderStatus.Trash,
			_ => OrderStatus.Other,
		};

	public override void WriteJson(JsonWriter writer, OrderStatus value, JsonSerializer serializer)
		=> writer.WriteValue(value switch { OrderStatus.Paid => "processing", OrderStatus.OnHold => "on-hold", _ => value.ToString().ToLowerInvariant() });
}

/// <summary>Reads WooCommerce's local times: an ISO text without zone ("2024-05-01T10:30:00") or Unix seconds.</summary>
sealed class WooDateConverter : JsonConverter<LocalDateTime>
{
	public override LocalDateTime ReadJson(JsonReader reader, Type objectType, LocalDateTime existingValue, bool hasExistingValue, JsonSerializer serializer)
	{
		DateTime? time = reader.Value switch
		{
			long seconds => DateTime.UnixEpoch.AddSeconds(seconds),
			DateTime t => t,
			DateTimeOffset t => t.DateTime,
			string { Length: > 0 } s when long.TryParse(s, out var seconds) => DateTime.UnixEpoch.AddSeconds(seconds),
			string { Length: > 0 } s => DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.None),
			_ => null,
		};
		return time is { } t2 ? new LocalDateTime(DateOnly.FromDateTime(t2), TimeOnly.FromDateTime(t2)) : default;
	}

	public override void WriteJson(JsonWriter writer, LocalDateTime value, JsonSerializer serializer)
		=> writer.WriteValue(value.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture));
}

/// <summary>Reads meta_data ([{ "key": ..., "value": ... }]) into <see cref="OrderItemMetaData"/>; keys starting with "_" are WooCommerce's own.</summary>
sealed class MetaDataConverter : JsonConverter<OrderItemMetaData>
{
	public override OrderItemMetaData ReadJson(JsonReader reader, Type objectType, OrderItemMetaData? existingValue, bool hasExistingValue, JsonSerializer serializer)
	{
		var entries = (JToken.ReadFrom(reader) as JArray ?? [])
			.OfType<JObject>()
			.Select(o => (Key: (string?)o["key"] ?? "", Value: o["value"]?.Type == JTokenType.String ? (string?)o["value"] : o["value"]?.ToString()))
			.Where(e => !e.Key.StartsWith('_'))
			.ToArray();
		string? Find(params string[] words) => entries.FirstOrDefault(e => words.Any(w => e.Key.Contains(w, StringComparison.OrdinalIgnoreCase))).Value;
		return new(Find("name"), Find("video", "camera", "photo"));
	}

	public override void WriteJson(JsonWriter writer, OrderItemMetaData? value, JsonSerializer serializer)
	{
		writer.WriteStartArray();
		if (value?.JumperName != null) new JObject { ["key"] = "Jumper name", ["value"] = value.JumperName }.WriteTo(writer);
		if (value?.CamString != null) new JObject { ["key"] = "Video", ["value"] = value.CamString }.WriteTo(writer);
		writer.WriteEndArray();
	}
}
