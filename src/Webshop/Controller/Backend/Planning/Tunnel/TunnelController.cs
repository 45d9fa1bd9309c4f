/*
 * Supplies the tunnel-specific parts of the planning calendar: a location module limited to tunnel
 * schedules, the day form for a chosen date, and the text inside each calendar cell. Both
 * overrides read the day from the single selected location, if there is one.
 */
namespace MainApp.Webshop.Controller.Backend.Planning.Tunnel;

using BC.Location;
using global::BC.Webshop;
using ACL.MUI;
using ACL.UI.React;
using DOM = ACL.MUI.DOM;
using Location = BC.Location.Location;
using ACL.Sys;

#nullable enable

/// <summary>
/// Controller for managing tunnel schedules in the planning admin page.
/// Handles calendar navigation and day-level forms.
/// </summary>
public class TunnelController : PlanningController<TunnelDayForm>
{
    /// <summary>
    /// Location selection.
    /// </summary>
    public override LocationSelectionModule Locations { get; } = new LocationSelectionModule(ScheduleType.Tunnel);

    protected override TunnelDayForm CreateDayForm(System.DateOnly date)
    {
        var day = this.Locations.SingleLocationOrDefault?[date];
        // With no stored info, the form starts at midnight of the date with zero duration,
        // deadline 0, and the DefaultTandemSlotDuration from the general config.
        return new TunnelDayForm(this.Locations.SingleLocationIDOrDefault, day?.Info ?? new DayPlanInfo(new LocalDateTime(date, default), default, 0, ACL.ES.Projection<BC.Webshop.Config.ConfigProjection>.Instance.GeneralConfig.DefaultTandemSlotDuration));
    }

    protected override VNode? RenderCalendarDayContent(System.DateOnly date)
    {
        var day = this.Locations.SingleLocationOrDefault?[date];
        // Empty when the day has no info. Otherwise it shows the opening window (start to start
        // plus duration), then first-timer times after "F:" and proflyer times after "P:".
        return day?.Info == null
            ? null
            : DOM.Fragment(DOM.Text(FormatOpeningTimes(day.Info.Start.Time.ToTimeSpan(), (day.Info.Start.Time.Add(day.Info.Duration)).ToTimeSpan())), DOM.Text(
                $"F: {GetSlotOpeningTimes<FirstTimerSlot>(day)}"),
                DOM.Text($"P: {GetSlotOpeningTimes<ProflyerSlot>(day)}"));
    }
}
