// Stand-in for the maker's sunrise/sunset library (SunTimes), used for the sunrise and sunset bars of the load timeline.
// The NOAA solar calculator's formulas (https://gml.noaa.gov/grad/solcalc/calcdetails.html), good to about a minute
// between the polar circles; the sun's centre 0.833° below the horizon counts as rise and set.
namespace SunTimes;

public enum ResultType
{
	/// <summary>The sun rises and sets on that day.</summary>
	RiseAndSet,
	/// <summary>The sun stays above the horizon all day: rise is the day's start, set its end.</summary>
	AlwaysUp,
	/// <summary>The sun stays below the horizon all day: rise and set are both the solar noon.</summary>
	AlwaysDown,
}

public static class SunTimes
{
	/// <summary>Sunrise and sunset on <paramref name="date"/> at latitude/longitude (degrees, north and east positive), as local times of <paramref name="timeZone"/>.</summary>
	public static (ResultType, DateTime rise, DateTime set) CalculateSunRiseSetTimes(double latitude, double longitude, DateTime date, TimeZoneInfo timeZone)
	{
		var day = date.Date;
		var offsetMinutes = timeZone.GetUtcOffset(DateTime.SpecifyKind(day.AddHours(12), DateTimeKind.Unspecified)).TotalMinutes;

		// Julian century of the local noon
		var julianDay = day.ToOADate() + 2415018.5 + 0.5 - offsetMinutes / 1440;
		var t = (julianDay - 2451545) / 36525;

		var meanLongitude = (280.46646 + t * (36000.76983 + t * 0.0003032)) % 360;
		var meanAnomaly = 357.52911 + t * (35999.05029 - 0.0001537 * t);
		var eccentricity = 0.016708634 - t * (0.000042037 + 0.0000001267 * t);
		var centre = Sin(meanAnomaly) * (1.914602 - t * (0.004817 + 0.000014 * t)) + Sin(2 * meanAnomaly) * (0.019993 - 0.000101 * t) + Sin(3 * meanAnomaly) * 0.000289;
		var omega = 125.04 - 1934.136 * t;
		var apparentLongitude = meanLongitude + centre - 0.00569 - 0.00478 * Sin(omega);
		var meanObliquity = 23 + (26 + (21.448 - t * (46.815 + t * (0.00059 - t * 0.001813))) / 60) / 60;
		var obliquity = meanObliquity + 0.00256 * Cos(omega);
		var declination = Degrees(Math.Asin(Sin(obliquity) * Sin(apparentLongitude)));

		var y = Math.Pow(Math.Tan(Radians(obliquity / 2)), 2);
		var equationOfTime = 4 * Degrees(y * Sin(2 * meanLongitude) - 2 * eccentricity * Sin(meanAnomaly) + 4 * eccentricity * y * Sin(meanAnomaly) * Cos(2 * meanLongitude)
			- 0.5 * y * y * Sin(4 * meanLongitude) - 1.25 * eccentricity * eccentricity * Sin(2 * meanAnomaly));

		var solarNoon = 720 - 4 * longitude - equationOfTime + offsetMinutes;
		var cosHourAngle = Cos(90.833) / (Cos(latitude) * Cos(declination)) - Math.Tan(Radians(latitude)) * Math.Tan(Radians(declination));

		if (cosHourAngle > 1) return (ResultType.AlwaysDown, day.AddMinutes(solarNoon), day.AddMinutes(solarNoon));
		if (cosHourAngle < -1) return (ResultType.AlwaysUp, day, day.AddDays(1));

		var hourAngle = Degrees(Math.Acos(cosHourAngle));
		return (ResultType.RiseAndSet, day.AddMinutes(solarNoon - 4 * hourAngle), day.AddMinutes(solarNoon + 4 * hourAngle));
	}

	static double Radians(double degrees) => degrees * Math.PI / 180;
	static double Degrees(double radians) => radians * 180 / Math.PI;
	static double Sin(double degrees) => Math.Sin(Radians(degrees));
	static double Cos(double degrees) => Math.Cos(Radians(degrees));
}
