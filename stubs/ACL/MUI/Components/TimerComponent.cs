// Stand-in for the maker's UI framework (ACL.MUI.Components): a countdown to a time of day, rendered anew every second by the page.
using ACL.Sys;
using ACL.UI.React;
using static ACL.MUI.DOM;

namespace ACL.MUI.Components;

public static class TimerComponent
{
	/// <summary>The time left until <paramref name="target"/> as m:ss (with a minus once passed); the page re-renders it every second.</summary>
	public static VNode Use(TimeOnly target)
	{
		var left = target.ToTimeSpan() - Time.NowTime.ToTimeSpan();
		var abs = left.Duration();
		return Text($"{(left < TimeSpan.Zero ? "-" : "")}{(int)abs.TotalMinutes}:{abs.Seconds:00}").WithAttribute("data-refresh", "1");
	}
}
