using ACL.MUI;
using ACL.Sys;
using ACL.UI.React;

#nullable enable
namespace MainApp.Manifest.Controller.RenderHelpers;

internal static class TimeUntilRenderer
{
	/// <summary>How long until <paramref name="time"/> (today), e.g. "in 12 min", or how long it is past ("5 min ago").</summary>
	public static VNode Use(this TimeOnly time)
	{
		// Both are times of day only, so a time after midnight counts as past. Minutes are rounded
		// to the nearest whole.
		var minutes = (int)Math.Round((time.ToTimeSpan() - Time.NowTime.ToTimeSpan()).TotalMinutes);
		return DOM.Text(minutes >= 0
			? InternationalString.T($"in {minutes} min", $"in {minutes} Min.")
			: InternationalString.T($"{-minutes} min ago", $"vor {-minutes} Min."));
	}
}
