// Stand-in for the maker's framework (ACL.Sys): the program's clock and time zone.
namespace ACL.Sys;

/// <summary>The clock of the drop zone: "now" in <see cref="TimeZone"/>, moved to <see cref="StartDay"/> when the program is started on another day.</summary>
public static class Time
{
	static TimeZoneInfo zone = TimeZoneInfo.Local;
	static DateOnly? startDay;
	static DateTimeOffset startDaySetAt;

	/// <summary>The drop zone's time zone (the program's "timeZone" setting); null sets the machine's.</summary>
	public static TimeZoneInfo TimeZone
	{
		get => zone;
		set => zone = value ?? TimeZoneInfo.Local;
	}

	/// <summary>The day that counts as today at the moment it is set (the program's "StartDay" setting); later days follow as real days pass.
	/// Null: the real date.</summary>
	public static DateOnly? StartDay
	{
		get => startDay;
		set => (startDay, startDaySetAt) = (value, DateTimeOffset.UtcNow);
	}

	static int DayShift => startDay is { } day ? day.DayNumber - ToTimeZoneDate(startDaySetAt).DayNumber : 0;

	public static DateTimeOffset Now => ToTimeZone(DateTimeOffset.UtcNow.AddDays(DayShift));
	public static LocalDateTime NowLocal => ToTimeZoneLocal(Now);
	public static DateOnly Today => DateOnly.FromDateTime(Now.DateTime);
	public static TimeOnly NowTime => TimeOnly.FromDateTime(Now.DateTime);

	public static DateTimeOffset ToTimeZone(DateTimeOffset time, TimeZoneInfo? timeZone = null) => TimeZoneInfo.ConvertTime(time, timeZone ?? zone);
	public static LocalDateTime ToTimeZoneLocal(this DateTimeOffset time, TimeZoneInfo? timeZone = null) => LocalDateTime.FromDateTime(ToTimeZone(time, timeZone).DateTime);
	public static DateOnly ToTimeZoneDate(this DateTimeOffset time, TimeZoneInfo? timeZone = null) => DateOnly.FromDateTime(ToTimeZone(time, timeZone).DateTime);

	/// <summary>The instant at which the wall clock of <paramref name="timeZone"/> (default: <see cref="TimeZone"/>) shows <paramref name="date"/> <paramref name="time"/>.</summary>
	public static DateTimeOffset ToOffset(DateOnly date, TimeOnly time, TimeZoneInfo? timeZone = null)
	{
		var local = date.ToDateTime(time);
		return new DateTimeOffset(local, (timeZone ?? zone).GetUtcOffset(local));
	}

	/// <summary>The time zone with this id (IANA or Windows) or display/standard name; null (and an error logged) if there is none.</summary>
	public static TimeZoneInfo? FindTimeZoneByIdOrName(string idOrName)
	{
		if (TimeZoneInfo.TryFindSystemTimeZoneById(idOrName, out var byId)) return byId;
		var byName = TimeZoneInfo.GetSystemTimeZones().FirstOrDefault(z =>
			new[] { z.DisplayName, z.StandardName, z.DaylightName }.Any(n => string.Equals(n, idOrName, StringComparison.OrdinalIgnoreCase)));
		if (byName is null) Log.Error($"time zone '{idOrName}' not found");
		return byName;
	}
}
