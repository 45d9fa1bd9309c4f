// Stand-in for the maker's UI framework (ACL.MUI.Tools): small helpers of the UI layer.
namespace ACL.MUI;

public static class Tools
{
	/// <summary>How many days of the week lie before <paramref name="day"/> and after it, for a week starting on <paramref name="firstDay"/>.</summary>
	public static (int daysBefore, int daysAfter) GetDayIndexInWeek(this DayOfWeek day, DayOfWeek firstDay)
	{
		var before = ((int)day - (int)firstDay + 7) % 7;
		return (before, 6 - before);
	}
}
