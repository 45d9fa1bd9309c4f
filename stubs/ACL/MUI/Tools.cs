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

	/// <summary>How many days of the week lie before <paramref name="day"/> and after it, for a week starting on <paramref name="firstDay"/>.</summary>
	public static (int daysBefore, int daysAfter) GetDayIndexInWeek(this DayOfWeek day, DayOfWeek firstDay)
	{
		var before = ((int)day - (int)firstDay + 7) % 7;
		return (before, 6 - before);
	}
}
