// Stand-in for the maker's UI framework (ACL.MUI.DOM): how a duration field shows its value.
namespace ACL.MUI;

public static partial class DOM
{
	public enum TimeDisplayModes { HoursMinutes, Minutes, MinutesFirst, ExactDuration, RelativeDaysHoursMinutes }
}
