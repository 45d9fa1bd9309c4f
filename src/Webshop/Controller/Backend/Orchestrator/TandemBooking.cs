/*
 * Builds the backend tandem booking screen as three side-by-side panels: an overview of several
 * days with their time slots, a detail view of the chosen day, and either the open order form or
 * the order history. All panels read from and write to one shared OrchestratorState. Clicking a
 * day sets CurrentDay, which drives the day panel. Clicking a slot or card calls SetTandemTimeSlot
 * and often SetOrderForm, which switches the third panel. Slot data comes from
 * TandemBookingView.Instance, indexed by day and selected tandem locations, and orders come from
 * OrderProjection. Rescheduling mode changes both the colouring and which clicks open an order
 * form.
 */
using BC.Billing.Order;
using BC.OrderItems;
using BC.Webshop;
using BC.Webshop.Config;
using ACL.UI.React;
using ACL.UI.Manager;
using ACL.Sys;
using ACL.MUI;
using ACL.NUI;
using ACL.ES;

using static BC.Webshop.TandemBookingView;
using static ACL.NUI.Styles;
using static ACL.MUI.DOM;
using static ACL.MUI.DOM.IconButtonType;

using static ACL.MUI.BasicStyles;
using static ACL.MUI.MarkerStyles;

namespace MainApp.Webshop.Controller.Backend.Orchestrator;

public static class TandemBooking
{
    /// <summary>
    /// The third panel shows the current order form while one is open, and falls back to the order
    /// history when CurrentOrderForm is null.
    /// </summary>
    public static VNode RenderTandemBookings(OrchestratorState state) => Row(TandemStyles.TandemBookingContainer,
        Div(TandemStyles.TandemBookingContainerChild & TandemStyles.NoShrink, RenderWeek(state)),
        Div(TandemStyles.TandemBookingContainerChild & TandemStyles.NoShrink, RenderDayView(state)),
        Div(TandemStyles.TandemBookingContainerChild, state.CurrentOrderForm?.Render() ?? state.OrderHistory.Render()));

    #region 2 Wochen
    static VNode RenderWeek(OrchestratorState state) => Col(TandemStyles.WeekViewContainer, Fragment(
        GeDaysWithSlots(state).Select(s => Div(TandemStyles.WeekItem, RenderWeekDay(s.thisDay, s.slots, state)))));

    /// <summary>
    /// Rendering can change state here: an end date on or before the start date is reset to start
    /// plus six days. The inclusive day count is capped at 100. For example, a start on the 1st and
    /// an end on the 10th give 9 + 1 = 10 days.
    /// </summary>
    static int GetDateSpan(OrchestratorState state) {
        if (state.EndDate.Value <= state.StartDate.Value)
            state.EndDate.Value = state.StartDate.Value.AddDays(6);

        var span = state.EndDate.Value.DayNumber - state.StartDate.Value.DayNumber;
        return Math.Min(span + 1, 100);
    }

    /// <summary>
    /// Skips days whose slot array is null or holds only default slots. For a null array, the
    /// lifted expression !null == true is false, so the day is dropped.
    /// </summary>
    static IEnumerable<(DateOnly thisDay, UITimeSlot[]? slots)> GeDaysWithSlots(OrchestratorState state) {
        var daysSpan = GetDateSpan(state);
        for (var i = 0; i < daysSpan; ++i) {
            var day = state.StartDate.Value.AddDays(i);
            var slots = TandemBookingView.Instance[day, state.Locations.SelectedTandemLocations]?.Slots;
            if (!slots?.All(a => a.IsDefault) == true)
                yield return (day, slots);
        }
    }

    /// <summary>
    /// A month separator is drawn when a selected location reports this day as its first day with
    /// slots in the month. The first displayed day never gets one. The trailing number counts the
    /// non-empty appointment slots across all time slots of the day.
    /// </summary>
    static VNode? RenderWeekDay(DateOnly thisDay, UITimeSlot[]? slots, OrchestratorState state) {
        var dayColor = Projection<ConfigProjection>.Instance.UiConfig.GetDayColor(state.Locations.GetSelectedLocations(), thisDay);

        var firstDayOfMonth = state.Locations.SelectedTandemLocations.WhereNotNull().Any(location => location.IsFirstDayInMonthWithSlots(thisDay));
        var separator = thisDay != state.StartDate.Value && firstDayOfMonth ? TandemStyles.MonthSeparator : null;

        if (slots?.All(a => a.IsDefault) != false) return null;

        return Row(separator,
            Div(TandemStyles.CalendarDayContainer, () => state.CurrentDay = thisDay,
                Text(thisDay.ToString("ddd"), TandemStyles.CalendarDay),
                Div(TandemStyles.CalendarDayNumberContainer,
                    Text(thisDay.Day.ToString("00"), TandemStyles.CalendarDayNumber).WithCustomStyle($"background-color: {dayColor};")
                ),
                Text(thisDay.ToString("MMM"), TandemStyles.CalendarMonth)),
            Col(TandemStyles.WeekTimeSlotContainer,
            Row(FlexWrap, slots?.Select(s => RenderWeekTimeSlot(s, state)))),
            Text(slots?.Sum(c => c.Slots.Where(w => w.BlockType != BlockType.Empty).Count()).ToString(), OrderStyles.DayGuestCount)
        );
    }

    /// <summary>
    /// Clicking the time row selects this time slot. Each appointment slot passes its own
    /// IsFirstEmptySlot flag, so only that slot can show the reschedule-selection colour.
    /// </summary>
    static VNode? RenderWeekTimeSlot(UITimeSlot timeSlot, OrchestratorState state) {
        if (timeSlot.IsDefault)
            return null;

        var selected = timeSlot == state.CurrentTandemTimeSlot ? Selected : null;
        var disabled = timeSlot.IsDisabled ? TandemStyles.DisabledMarker & Opacity30 : null;

        return
            Div(TandemStyles.TimeSlot,
                Row(TandemStyles.TimeSlotTimeRow & disabled, () => state.SetTandemTimeSlot(timeSlot),
                    ExtensionMethods.RenderLocationPill(timeSlot.LocationID, state.Locations),
                    Text(timeSlot.Time.ToShortTimeString(), TandemStyles.TimeSlotTimeText & selected & disabled)),
                Div(TandemStyles.WeekAppointmentSlotContainer,
                    Row(FlexWrap, timeSlot?.Slots.Select(s => RenderWeekAppointmentSlot(s, state, s.IsFirstEmptySlot)))));
    }

    static VNode? RenderWeekAppointmentSlot(AppointmentSlot slot, OrchestratorState state,bool useForRescheduleSelection)
        => Div(GetColor(slot, state, useForRescheduleSelection), () => {
            // Set order form to the first item.
            if (slot.IsAppointment && !state.IsRescheduling)
                state.SetOrderForm(Projection<OrderProjection>.Instance[slot.Appointment?.OrderID ?? default], slot.UITimeSlot.LocalDateAndTime);

            // Any time slot click needs to update the card state to the correct time slot.
            state.SetTandemTimeSlot(slot.UITimeSlot);
        });

    /// <summary>
    /// Precedence is as follows. The reschedule-selection highlight wins first, but only on a slot
    /// flagged for it whose time equals the form's ReScheduleSelection. Non-appointment slots then
    /// get just the block-type background. Appointment slots may switch to SlotToMove during
    /// rescheduling, then add unpaid, neighbour-join and pointer styles. Any block type other than
    /// Full or Empty is drawn as overbooked.
    /// </summary>
    static Style? GetColor(AppointmentSlot slot, OrchestratorState state,bool useForRescheduleSelection) {
        var background = slot.BlockType switch {
            BlockType.Full => TandemStyles.SlotFull,
            BlockType.Empty => TandemStyles.SlotEmpty,
            _ => TandemStyles.SlotOverbooked
        };
        var currentSelectionForReschedule = slot.UITimeSlot.LocalDateAndTime == state.CurrentOrderForm?.ReScheduleSelection;
        if (currentSelectionForReschedule && useForRescheduleSelection)
            return TandemStyles.SlotReschedulingSelection;

        if (!slot.IsAppointment)
            return background;

        var prev = slot.HasPrevious ? TandemStyles.HasPrevious : null;
        var next = slot.HasNext ? TandemStyles.HasNext : null;

        if (state.RenderState == RenderState.Rescheduling && state.CurrentOrderForm != null && state.CurrentOrderForm.ItemIsBeingRescheduled(slot.ID)) // slot is selected for reschedule
            background = TandemStyles.SlotToMove;

        var unpaid = slot.IsUnpaid ? TandemStyles.SlotUnpaid : null;
        var CursorForRescheduling = state.IsRescheduling ? null : Clickable;
        return background & unpaid & prev & next & CursorForRescheduling;
    }
    #endregion
    #region Legende Farben Symbole
    /// <summary>
    /// Each legend entry combines the same styles that GetColor applies, so swatches match the week
    /// view, including the stacked unpaid variants.
    /// </summary>
    public static VNode RenderLegend() => Row(P2 & GapX4,
        RenderLegendItem(TandemStyles.SlotEmpty, "empty".T("leer")),
        RenderLegendItem(TandemStyles.SlotFull, "full".T("belegt")),
        RenderLegendItem(TandemStyles.SlotOverbooked, "overbooked".T("überbucht")),
        RenderLegendItem(TandemStyles.SlotFull & TandemStyles.SlotUnpaid, "unpaid".T("unbezahlt")),
        RenderLegendItem(TandemStyles.SlotOverbooked & TandemStyles.SlotUnpaid, "overbooked & unpaid".T("überbucht & unbezahlt")),
        RenderLegendItem(TandemStyles.SlotToMove, "selected for rescheduling".T("selektiert zum Umbuchen"))
    );

    #endregion
    #region TagesAnsicht
    /// <summary>
    /// With no chosen day, or no slots for it, an empty container is returned. The heading date is
    /// taken from the first slot, and the close button calls ResetView.
    /// </summary>
    static VNode? RenderDayView(OrchestratorState state) {
        var slots = TandemBookingView.Instance[state.CurrentDay, state.Locations.SelectedTandemLocations]?.Slots;
        if (state.CurrentDay == default || slots == null || !slots.Any())
            return Col(TandemStyles.TandemDayContainer);

        var day = slots!.First().Date;
        return Col(TandemStyles.TandemDayContainer & TandemStyles.ShadowContainer,
            Row(TandemStyles.DayViewDate, Text($"{day:dddd}, {day:d}"), IconButton( Close, () => state.ResetView(), MLAuto, TextGray300)),
            Row(ACL.NUI.Styles.FlexWrap & GapY2, slots?.Select(s => RenderDaySlotCard(s, state))));
    }

    /// <summary>
    /// The time label stacks the selected, disabled and reschedule-target markers. The reschedule
    /// marker applies when this slot's time equals the form's ReScheduleSelection.
    /// </summary>
    static VNode? RenderDaySlotCard(UITimeSlot slot, OrchestratorState state) {
        if (slot.IsDefault)
            return null;
        var selected = state.CurrentTandemTimeSlot == slot ? Selected : null;
        Style? reschedulingSelection;
        reschedulingSelection = state.CurrentOrderForm?.ReScheduleSelection == slot.LocalDateAndTime ? TandemStyles.RescheduleMarker : null;
        var disabled = slot.IsDisabled ? TandemStyles.DisabledMarker : null;

        return Col(TandemStyles.TimeSlotCard,()=>{state.SetTandemTimeSlot(slot); }, Row(slot.IsDisabled ? Opacity30 : null,ExtensionMethods.RenderLocationPill(slot.LocationID, state.Locations),Text(slot.Time.ToShortTimeString()).WithStyle(TandemStyles.TimeSlotTime & selected & disabled & reschedulingSelection)), RenderDayTimeSlot(slot, state));
    }

    /// <summary>
    /// Available is clamped to zero before sizing the array, so a negative value cannot throw. The
    /// array is allocated before the IsDefault check.
    /// </summary>
    static VNode? RenderDayTimeSlot(UITimeSlot slot, OrchestratorState state) {
        // This array is just used to determine the number of available slots in the UI (no orderFormItems in Array).
        var appointments = new OrderItemEntry[slot.Available < 0 ? 0 : slot.Available];
        if (slot.IsDefault)
            return null;

        // Existing order cards come first. A placeholder card is added only when places are free.
        // Its all-null array makes RenderAppointments draw one empty circle per free place, so
        // Available 3 gives three circles.
        return Div(
            Fragment(slot.OrderCards.Select(s => RenderDayOrderCard(s, () => state.SetTandemTimeSlot(slot), false, state))),
            slot.Available <= 0 ? null : RenderDayOrderCard(new OrderCard("", "", appointments), () => state.SetTandemTimeSlot(slot), true, state)
        );
    }

    /// <summary>
    /// A card is marked selected only when the open form has an OrderID that matches the OrderID of
    /// the card's first appointment. Placeholder cards, where slotsEmpty is true, get no pointer
    /// cursor and ignore clicks on the card itself.
    /// </summary>
    static VNode RenderDayOrderCard(OrderCard item, Action setTimeSlot, bool slotsEmpty, OrchestratorState state) {
        var selectedCardStyles = item.Appointments?.FirstOrDefault()?.OrderID == state.CurrentOrderForm?.OrderID && state.CurrentOrderForm?.OrderID != null ? Selected : null;
        var makeCursorClickable = !slotsEmpty ? Clickable : null;

        return Div(TandemStyles.OrderCard & selectedCardStyles & makeCursorClickable,
            () => {
                if (!slotsEmpty) {
                    setTimeSlot();
                    state.SetOrderForm(
                        Projection<OrderProjection>.Instance[item?.Appointments?.FirstOrDefault()?.OrderID ?? default],
                         state.CurrentTandemTimeSlot?.LocalDateAndTime ?? default);
                }
            },
            Fragment(RenderAppointments(item?.Appointments, setTimeSlot, state)));
    }

    static IEnumerable<VNode> RenderAppointments(OrderItemEntry[]? appointments, Action setTimeSlot, OrchestratorState state) {
        if (appointments == null)
            yield break;

        // This finds the first entry that is null or has a null OrderItem. If no such entry
        // exists, FirstOrDefault yields null, and IndexOf then returns -1 when the array holds no
        // null.
        var firstEmptySlotIndex = Array.IndexOf(appointments,
        appointments.FirstOrDefault(f => f?.OrderItem == null!));

        // The third argument counts places up to and including this one from the first empty
        // entry. For [A, null, null], the first empty index is 1, so i = 1 passes 1 and i = 2
        // passes 2. Clicking the second free circle therefore requests two places.
        for (var i = 0; i < appointments.Length; ++i)
            yield return RenderDayAppointment(appointments[i], setTimeSlot, i + 1 - firstEmptySlotIndex, i == 0, state);
    }

    /// <summary>
    /// An entry with no order item renders as a clickable empty circle. That click passes the slot
    /// selector and the place count to OnclickEmptyAppointment.
    /// </summary>
    static VNode RenderDayAppointment(OrderItemEntry? orderItemEntry, Action setTimeSlot, int amountOfSlotsToAdd, bool isFirstItem, OrchestratorState state) {
        if (orderItemEntry?.OrderItem == null)
            return Div(TandemStyles.Circle & TandemStyles.Empty,
                () => state.OnclickEmptyAppointment(setTimeSlot, amountOfSlotsToAdd));

        var contactInfo = (orderItemEntry.OrderItem as ISingleContactItem)?.Contact;

        // Only the first item falls back to the order-level contact. It does so when the item has
        // no contact, or when both of the contact's names are empty.
        if (isFirstItem && (contactInfo == null || (string.IsNullOrEmpty(contactInfo.FirstName) && string.IsNullOrEmpty(contactInfo.LastName))))
            contactInfo = orderItemEntry.OrderInfo?.Contact;

        return Row(TandemStyles.TandemItemCard,
            () => {
                // The time slot is always selected first. The order form then opens from the newly
                // current slot's time.
                setTimeSlot();
                if (state.RenderState != RenderState.Rescheduling) // Reschedule is done differently, see up in RenderWeekAppointmentSlot
                    state.SetOrderForm(Projection<OrderProjection>.Instance[orderItemEntry.OrderID], state.CurrentTandemTimeSlot?.LocalDateAndTime ?? default);
            },
            CustomerContent(orderItemEntry),
            Col(Text(contactInfo?.FirstName, TandemStyles.OrderCardName),
            Text(contactInfo?.LastName, TandemStyles.OrderCardName & TandemStyles.LastName)));

    }

    /// <summary>
    /// The altitude circle colour depends on IsStandardAltitude. For any customer other than
    /// TakeOff, a single circle shows the camera letter, or nothing if it is null. For TakeOff, a
    /// second circle appears, styled and labelled only when an outside camera is booked.
    /// </summary>
    public static VNode CustomerContent(OrderItemEntry? orderItemEntry) {
        var bookingInfo = GetJumpInfo((BaseTandemOrderItem?)orderItemEntry?.OrderItem);
        var altitudeStyle = bookingInfo.IsStandardAltitude ? TandemStyles.DefaultAltitude : TandemStyles.OtherAltitude;
        if (Customers.TakeOff != Application<Application>.Instance.Customer)
            return Div(TandemStyles.Circle & altitudeStyle, Text(bookingInfo.UICameraDisplayLetter ?? "", TandemStyles.TextInCircle));

        var outsideCamStyle = bookingInfo.HasOutsideCam ? TandemStyles.OutsideCam : null;

        return Fragment(
            Div(TandemStyles.Circle & altitudeStyle, Text(bookingInfo.TakeOffHandCamDisplayString, TandemStyles.TextInCircle)),
            Div(TandemStyles.Circle & outsideCamStyle, Text(bookingInfo.HasOutsideCam ? bookingInfo.TakeOffOutsideCamDisplayString : "", TandemStyles.TextInCircle)));
    }
    /// <summary>
    /// Draws the colour swatch beside its label, aligned on the text baseline.
    /// </summary>
    internal static VNode RenderLegendItem(Style style, string text) => Row(ItemsBaseline & Gap1,
        Div(style),
        Text(text)
    );

    #endregion
}
