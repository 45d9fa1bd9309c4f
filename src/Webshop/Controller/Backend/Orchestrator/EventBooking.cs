/*
 * Builds the backend event-booking view from the orchestrator state: a week column listing days
 * with their events, a side panel with the bookings of the selected event, and the current order
 * form when one is set. Days are derived from the state's start and end dates, and events are read
 * from the special-event projection. Clicking a day, an event or a booking writes the current day,
 * the event ID or the order form back into the state, and the next render reads them from there.
 */
using System.Data;
using ACL.MUI;
using ACL.UI.React;
using BC;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using BC.OrderItems;
using BC.SpecialEvent;
using BC.Webshop;
using ACL.ES;
using static ACL.MUI.DOM;
using static ACL.MUI.Form.FormBuilder;
namespace MainApp.Webshop.Controller.Backend.Orchestrator;

public static class EventBooking
{
    public static VNode RenderEventBookings(OrchestratorState state)
    {
        // The third cell is null when no order form is open.
        return Row(Col(TandemStyles.TandemBookingContainerChild & TandemStyles.NoShrink, RenderWeek(state)),
            Col(TandemStyles.TandemBookingContainerChild & TandemStyles.NoShrink, RenderEvent(state)),
            state.CurrentOrderForm?.Render());
    }
    private static VNode RenderWeek(OrchestratorState state)
    {
        return Col(TandemStyles.WeekViewContainer, Fragment(GeDaysWithEvents(state).Select(s => Div(TandemStyles.WeekItem, RenderWeekDay(s.Date, s.Events, state)))));
    }
    /// <summary>
    /// Yields each day from StartDate to EndDate inclusive, paired with every event that has an
    /// event day on that date, ordered by start day. A day is skipped when all its events are
    /// disabled, and this includes days with no events, because All on an empty array returns true.
    /// </summary>
    private static IEnumerable<(DateOnly Date, SpecialEventEntry[] Events)> GeDaysWithEvents(OrchestratorState state)
    {
        var dateSpan = GetDateSpan(state);

        // The bound is inclusive, so a span of 6 gives seven days, index 0 through 6.
        for (var index = 0; index <= dateSpan; index++)
        {
            var date = state.StartDate.Value.AddDays(index);
            var events = Projection<SpecialEventProjection>.Instance!
                .Where(e => e.Info.EventDays.Any(ed => ed.Date == date)).OrderBy(e=>e.Info.GetStartDay()
                ).ToArray();
            if (events.All(@event => @event.IsDisabled)) continue;

            yield return (date, events);
        }
    }
    /// <summary>
    /// Returns the day count from start to end. When the end is not after the start, it first
    /// writes start plus six days into the state's end date, so an empty or reversed range becomes
    /// seven days. For example, equal dates give a span of 6.
    /// </summary>
    private static int GetDateSpan(OrchestratorState state)
    {
        if (state.EndDate.Value <= state.StartDate.Value)
            state.EndDate.Value = state.StartDate.Value.AddDays(6);

        return state.EndDate.Value.DayNumber - state.StartDate.Value.DayNumber;
    }
    /// <summary>
    /// Returns null when every event of the day is disabled, matching the filter in
    /// GeDaysWithEvents.
    /// </summary>
    private static VNode? RenderWeekDay(DateOnly thisDay, SpecialEventEntry[] events, OrchestratorState state)
    {
        var dayColor = Projection<BC.Webshop.Config.ConfigProjection>.Instance!.UiConfig.GetDayColor(state.Locations.SelectedTandemLocations,thisDay);
        var hasMonthSwitch = state.Locations.SelectedTandemLocations.Any(location => location.IsFirstDayInMonthWithSlots(thisDay));
        // A month separator is drawn only when some selected location reports this day as the
        // first day of a month with slots, and never on the first day shown.
        var monthSeparator = thisDay == state.StartDate.Value || hasMonthSwitch != true ? null : TandemStyles.MonthSeparator;
        
        
        if (events.All(a => a.IsDisabled)) return null;
        
        return Row(monthSeparator,
            Div(TandemStyles.CalendarDayContainer,()=>state.CurrentDay = thisDay,
            Text(thisDay.ToString("ddd"), TandemStyles.CalendarDay),
            Div(TandemStyles.CalendarDayNumberContainer, ACL.UI.React.DOM.Text(thisDay.Day.ToString("00"), TandemStyles.CalendarDayNumber).WithCustomStyle($"background-color: {dayColor};")),
            ACL.UI.React.DOM.Text(thisDay.ToString("MMM"), TandemStyles.CalendarMonth)),
            Col(TandemStyles.WeekTimeSlotContainer,
                Row(BasicStyles.FlexWrap, events.Select(s => EventOverView(s, state)))
            ),
            ACL.UI.React.DOM.Text(events.Length.ToString(), OrderStyles.DayGuestCount));
    }
    /// <summary>
    /// Renders one event tile with its booking count against capacity and its first and last event
    /// dates, for example "3 / ∞" when the capacity is 0. Clicking the tile selects the event for
    /// the side panel.
    /// </summary>
    private static VNode EventOverView(SpecialEventEntry @event, OrchestratorState state)
    {
        var currentBookings = @event.OrderItems.Count().ToString();
        var capacity = @event.Info.AllowedQuantity == 0 ? "∞" : @event.Info.AllowedQuantity.ToString();
        var days =  @event.Info.EventDays.OrderBy(d=>d.Date).ToArray();
       
        return Col(NUI.Styles.P2 & NUI.Styles.CursorPointer & Styles.GenericHover,()=> state.EventID = @event.SpecialEventID,
             Row(NUI.Styles.ItemsBaseline,Text(@event.Info.Title, NUI.Styles.Text2Xl), Text(currentBookings +" / "+ capacity,
                 NUI.Styles.PL2 & NUI.Styles.TextXl)),
            Text($"{days.FirstOrDefault()?.Date} - {days.LastOrDefault()?.Date}",NUI.Styles.TextXl));
    }

    /// <summary>
    /// Lists the bookings of the event in state.EventID, or returns an empty container when no
    /// event matches. The close button resets EventID to its default.
    /// </summary>
    private static VNode RenderEvent(OrchestratorState state)
    {
        var @event = Projection<SpecialEventProjection>.Instance[state.EventID];
        if (@event == null)
            return Col(TandemStyles.TandemDayContainer);
        var currentBookings = @event.OrderItems.Count();
        var capacity = @event.Info.AllowedQuantity;
        
        return Col(TandemStyles.TandemDayContainer & TandemStyles.ShadowContainer & NUI.Styles.P0,
            Row(NUI.Styles.ItemsBaseline & NUI.Styles.BgWhite & NUI.Styles.P1, Text(@event.Info.Title), IconButton(IconButtonType.Close,()=>state.EventID = default,NUI.Styles.MLAuto)),
            Fragment(
                @event.OrderItems.Select((orderItemID, index) =>
                {
                    var orderItemEntry = Projection<OrderProjection>.Instance![orderItemID];
                    // Items whose order entry is not in the projection render as null.
                    if (orderItemEntry == null) return null;
                    // Red marks items past capacity by their position in the list: with capacity
                    // 2, the item at index 2 is red. With capacity 0 nothing is red. Otherwise an
                    // unpaid amount gives gold and no unpaid amount gives green.
                    var color =  index >= capacity && capacity > 0? "red" : orderItemEntry.UnpaidAmount > 0 ? "gold" : "green";
                    var contactName = orderItemID.GetContactWithName();
                    return Row(NUI.Styles.ItemsCenter & NUI.Styles.P2 & NUI.Styles.CursorPointer & Styles.GenericHover,()=> state.SetOrderForm(orderItemEntry.GetOrderEntry()),
                        Div(NUI.Styles.W4 & NUI.Styles.H4 & NUI.Styles.RoundedFull & NUI.Styles.PL2).WithCustomStyle($"background-color: {color}"),
                        Text((contactName?.FirstName +" "+ contactName?.LastName).Trim(),NUI.Styles.PL4)
                        );
                }))
            );


    }
    
}
