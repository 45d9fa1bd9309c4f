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
        var info = this.Locations.SingleLocationOrDefault?[date];
        return new TunnelDayForm(this.Locations.SingleLocationIDOrDefault, info?.Info ?? new DayPlanInfo(new LocalDateTime(date, default), default, 0, ACL.ES.Projection<BC.Webshop.Config.ConfigProjection>.Instance.GeneralConfig.DefaultTandemSlotDuration));
    }

    protected override VNode? RenderCalendarDayContent(System.DateOnly date)
    {
        var info = this.Locations.SingleLocationOrDefault?[date];
        return info?.Info == null
            ? null
            : DOM.Fragment(DOM.Text(FormatOpeningTimes(info.Info.Start.Time.ToTimeSpan(), (info.Info.Start.Time.Add(info.Info.Duration)).ToTimeSpan())), DOM.Text(
                $"F: {GetSlotOpeningTimes<FirstTimerSlot>(info)}"),
                DOM.Text($"P: {GetSlotOpeningTimes<ProflyerSlot>(info)}"));
    }
}
