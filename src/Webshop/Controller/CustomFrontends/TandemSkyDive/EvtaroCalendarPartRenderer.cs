/*
 * Draws the calendar's month header and day cells for the tandem booking. The header has a back
 * arrow whose disabled look and click go through the base calendar logic, the month and year, and
 * a forward arrow that always moves one month ahead.
 */
using System;
using BC.Webshop;
using ACL.MUI;
using static ACL.MUI.Components.CalendarComponent;
using ACL.UI.React;

namespace MainApp.Webshop.Controller.CustomFrontends.TandemSkyDive;

public class EvtaroCalendarPartRenderer : CalendarPartRenderer
{
    public override Style CalendarStyle => CartStyles.EvtaroCalendar;
    public override VNode RenderHeader(DateOnly someDayInCurrentMonth, Action<int> addMonths)
    {
        return DOM.Row(
            CalendarMarkerStyles.CalendarHead,
            DOM.Text("<",
                CalendarMarkerStyles.CalendarHeadIcon & GetDisabledStyle(someDayInCurrentMonth),
                () => OnClickBackwardsInTime(someDayInCurrentMonth, addMonths)),
            DOM.Text(someDayInCurrentMonth.ToString("MMMM yyyy"), CalendarMarkerStyles.CalendarHeadText),
            DOM.Text(">",
                CalendarMarkerStyles.CalendarHeadIcon,
                () => addMonths(1))
        );
    }

    public override VNode RenderDay(DateOnly date, Style appliedMarkerStyles, Action<DateOnly>? onclick)
    {
        return DOM.Div(
            DOM.Text(date.ToString("dd"), appliedMarkerStyles, () => { onclick?.Invoke(date); })
        );
    }
}
