// Stand-in for the maker's UI framework (ACL.MUI.Tools): small helpers of the UI layer.
namespace ACL.MUI;

public static class Tools
{
	public static IEnumerable<T> Yield<T>(T value)
	{
		yield return value;
	}

	public static IEnumerable<T> WhereNotNull<T>(IEnumerable<T?>? items) where T : class => items?.Where(i => i != null)! ?? [];
	public static IEnumerable<T> EmptyIfNull<T>(IEnumerable<T>? items) => items ?? [];

	/// <summary>A file for the browser to download.</summary>
	public static IMimeContent GetMimeContent(string fileName, byte[] bytes) =>
		new Net.MimeContent(bytes, Net.MimeTypeMapper.GetMimeType(fileName), fileName);

	/// <summary>
	/// The index of <paramref name="day"/> in a week starting on <paramref name="firstDay"/> (the days before it) and the number of days
	/// of a week, as the callers use them: the week runs from <c>day - index</c> to <c>day - index + days - 1</c>.
	/// </summary>
	public static (int daysBefore, int daysInWeek) GetDayIndexInWeek(this DayOfWeek day, DayOfWeek firstDay)
	{
		var before = ((int)day - (int)firstDay + 7) % 7;
		return (before, 7);
	}
}
