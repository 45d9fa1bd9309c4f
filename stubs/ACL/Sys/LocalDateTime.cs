// Stand-in for the maker's framework (ACL.Sys): a date and time of day in the drop zone's time zone.
using System.Globalization;
using Newtonsoft.Json;

namespace ACL.Sys;

/// <summary>A wall-clock date and time in the program's time zone (Time.TimeZone); default is "no date". JSON: "yyyy-MM-ddTHH:mm:ss.fffffff".</summary>
[JsonConverter(typeof(LocalDateTimeConverter))]
public readonly record struct LocalDateTime(DateOnly Date, TimeOnly Time) : IComparable<LocalDateTime>, IComparable, IFormattable
{
	internal DateTime ToDateTime() => Date.ToDateTime(Time);
	/// <summary>This wall-clock time as a <see cref="DateTime"/> of unspecified kind (for a spreadsheet cell).</summary>
	public DateTime AsDateTime() => ToDateTime();
	internal static LocalDateTime FromDateTime(DateTime t) => new(DateOnly.FromDateTime(t), TimeOnly.FromDateTime(t));

	/// <summary>The instant of this wall-clock time in <paramref name="zone"/> (default: the program's time zone).</summary>
	public DateTimeOffset ToOffset(TimeZoneInfo? zone = null) => global::ACL.Sys.Time.ToOffset(Date, Time, zone);

	public LocalDateTime Add(TimeSpan span) => FromDateTime(ToDateTime().Add(span));

	public int CompareTo(LocalDateTime other) => ToDateTime().CompareTo(other.ToDateTime());
	int IComparable.CompareTo(object? obj) => obj is LocalDateTime other ? CompareTo(other) : 1;
	public static bool operator <(LocalDateTime a, LocalDateTime b) => a.CompareTo(b) < 0;
	public static bool operator >(LocalDateTime a, LocalDateTime b) => a.CompareTo(b) > 0;
	public static bool operator <=(LocalDateTime a, LocalDateTime b) => a.CompareTo(b) <= 0;
	public static bool operator >=(LocalDateTime a, LocalDateTime b) => a.CompareTo(b) >= 0;

	public string ToString(string? format, IFormatProvider? provider = null) => ToDateTime().ToString(format ?? "g", provider);
	public override string ToString() => ToString(null);
}

sealed class LocalDateTimeConverter : JsonConverter<LocalDateTime>
{
	const string Format = "yyyy-MM-dd'T'HH:mm:ss.fffffff";

	public override void WriteJson(JsonWriter writer, LocalDateTime value, JsonSerializer serializer)
		=> writer.WriteValue(value.ToString(Format, CultureInfo.InvariantCulture));

	public override LocalDateTime ReadJson(JsonReader reader, Type objectType, LocalDateTime existingValue, bool hasExistingValue, JsonSerializer serializer)
		=> reader.Value switch
		{
			DateTime t => LocalDateTime.FromDateTime(t),
			DateTimeOffset t => LocalDateTime.FromDateTime(t.DateTime),
			string { Length: > 0 } s => LocalDateTime.FromDateTime(DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)),
			_ => default,
		};
}

public static class DateFormatExtensions
{
	public static string ToShortDatePattern(this DateOnly date) => date.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
	public static string ToShortDatePattern(this LocalDateTime time) => time.Date.ToShortDatePattern();
	/// <summary>The date of <paramref name="time"/> in the program's time zone.</summary>
	public static string ToShortDatePattern(this DateTimeOffset time) => Time.ToTimeZoneDate(time).ToShortDatePattern();
}
