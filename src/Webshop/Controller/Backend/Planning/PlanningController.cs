/*
 * Renders a month calendar for planning that subclasses fill in with their own day content and day
 * forms. The calendar starts at the first of a month and is built as rows of full weeks. Each week
 * row shows its calendar-week number and copy or paste controls, and each day cell opens or closes
 * a day form when clicked. All of this shares two pieces of state: one open day form and one
 * pending copy source. Starting a week copy or changing the location selection clears the open
 * form. For one customer value, a summary of slot usage against capacity is also available.
 */
using MainApp.Webshop.Controller.Backend.Planning.Course;
using MainApp.Webshop.Controller.Backend.Planning.Tandem;
using MainApp.Webshop.Controller.Backend.Planning.Tunnel;
using BC;
using BC.Billing.Order;
using BC.Location;
using BC.OrderItems;
using BC.Webshop;
using BC.Webshop.Config;
using ACL.ES;
using ACL.MUI;
using static ACL.MUI.DOM;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.Sys;
using ACL.UI.Manager;
using ACL.UI.React;
using System.Globalization;

namespace MainApp.Webshop.Controller.Backend.Planning {

    public abstract partial class PlanningController<T> where T: IDayForm {

        /// <summary>
        /// The open day form, matched to a cell by OriginalStart.Date; default means no day is
        /// selected.
        /// </summary>
        T? ActiveDayForm;
        /// <summary>
        /// Pending copy operation; while it is a WeekCopyFormBase, week rows offer paste or cancel
        /// instead of copy.
        /// </summary>
        ICopySource? ActiveCopySource;

        /// <summary>
        /// Month anchor whose value RenderMonth treats as the first day of the shown month.
        /// </summary>
        readonly DateEditField StartDate;

        /// <summary>
        /// Read from configuration on every access; it sets the column order, where the grid starts
        /// and how weeks are numbered.
        /// </summary>
        static DayOfWeek FirstDayOfWeek => Projection<ConfigProjection>.Instance.UiConfig.FirstDayInWeek;

        public PlanningController()
        {
            var now = Time.Now.DateTime;
            // The lambda captures the date taken at construction, so it yields the first of that
            // month each time it is called.
            StartDate = new(() => new(now.Year, now.Month, 1));
        }

        public abstract LocationSelectionModule Locations { get; }

        protected virtual VNode? OptionalRender() => null;

        VNode? RenderUtilization()
        {
            // Other customers get null, so no summary is rendered.
            if (Application.Instance.Customer != Customers.AlvaTro)
                return null;

            var today = Time.Today;
            var jan1 = new DateOnly(today.Year, 1, 1);
            var dec31 = new DateOnly(today.Year, 12, 31);

            // Only tandem items from orders that are not canceled are kept, and only if they have
            // no expiry (default) or expire after today.
            var non_canceled_orders = Projection<OrderProjection>.Instance
                .Where(e => !e.IsCanceled)
                .SelectMany(entry => entry.OrderItems)
                .Where(i =>
                    i.OrderItem is BaseTandemOrderItem tandem &&
                    (tandem.GetExpiry() == default || tandem.GetExpiry() > Time.Today));

            var tickets_without_appointment = non_canceled_orders.Count(IsTicketWithoutAppointment);
            // A voucher counts as unredeemed while its Redemption is still default.
            var unredeemed_vouchers = non_canceled_orders.Select(entry => entry.OrderItem).OfType<TandemVoucherOrderItem>().Where(v => v.VoucherInfo.Redemption == default).Count();

            // Each range line reads used / enabled capacity, then in parentheses the capacity
            // including disabled slots; 40 used, 100 enabled and 20 disabled gives "40 /
            // 100(120)".
            return Fragment(
                Text($"Von heute bis Jahresende: {GetUtilizationForDateRange(today, dec31)} / {GetCapacityForDateRange(today, dec31, false)}({GetCapacityForDateRange(today, dec31, true)})", TandemStyles.UtilizationText),
                Text($"Vom 1.1 bis Jahresende: {GetUtilizationForDateRange(jan1, dec31)} / {GetCapacityForDateRange(jan1, dec31, false)}({GetCapacityForDateRange(jan1, dec31, true)})", TandemStyles.UtilizationText),
                Text($"Tickets ohne Termin: {tickets_without_appointment}", TandemStyles.UtilizationText),
                Text($"Uneingelöste Gutscheine: {unredeemed_vouchers}", TandemStyles.UtilizationText));
        }

        private bool IsTicketWithoutAppointment(OrderItemEntry entry)
        {
            if (entry.OrderItem is not TandemTicketOrderItem ticket)
                return false;

            // Looked up by OrderItemID; a missing entry, a null appointment and a default
            // appointment all count as no appointment.
            var appointment = Projection<LocationProjection>.Instance[ticket.OrderItemID]?.Info.Appointment;
            return appointment == null || appointment == default(LocalDateTime);
        }

        /// <summary>
        /// Both end dates are included; three days at one location with two enabled slots of
        /// capacity 4 each give 3 × 2 × 4 = 24.
        /// </summary>
        private int GetCapacityForDateRange(DateOnly startDate, DateOnly endDate, bool showDisabled)
        {
            var capacity = 0;
            for (var date = startDate; date <= endDate; date = date.AddDays(1))
            {
                foreach (var location in Locations.SelectedTandemLocations)
                    capacity += location.GetSlotsByDate(date).Where(s => showDisabled || s.IsEnabled).Sum(slot => slot.Capacity);
            }
            return capacity;
        }

        /// <summary>
        /// Sums UsedCapacity over every slot, enabled or not, for each selected tandem location and
        /// each date in the inclusive range.
        /// </summary>
        private int GetUtilizationForDateRange(DateOnly startDate, DateOnly endDate)
        {
            var utilization = 0;
            for (var date = startDate; date <= endDate; date = date.AddDays(1))
            {
                foreach (var location in Locations.SelectedTandemLocations)
                    utilization += location.GetSlotsByDate(date).Sum(slot => slot.UsedCapacity);
            }
            return utilization;
        }

        public VNode RenderHeader()
        {
            // Given to the location selector as a callback, so a location change drops the open
            // form and the pending copy.
            void ResetSelection()
            {
                ActiveCopySource = null;
                ActiveDayForm = default;
            }

            // The location selector is hidden when exactly one location is enabled.
            return Row(Styles.AlignItemsCenter,
                HeaderController.Render(StartDate, HeaderRange.Month),
                Locations.EnabledLocations.Count() == 1 ? null : Locations.Render(ResetSelection));
        }

        VNode RenderMonth()
        {
            var firstDayInMonth = StartDate.Value;
            // Adding a month and subtracting a day gives the month's last date; for the first of a
            // 30-day month this is the 30th.
            var lastDayInMonth = firstDayInMonth.AddMonths(1).AddDays(-1);
            (var indexInWeek, var daysPerWeek) = Tools.GetDayIndexInWeek(firstDayInMonth.DayOfWeek, FirstDayOfWeek);

            // Yields the week's day names starting at the configured first day, wrapping with
            // daysPerWeek as modulus until it returns to the start.
            IEnumerable<DayOfWeek> GetDayOfWeeks()
            {
                var day = FirstDayOfWeek;
                do
                {
                    yield return day;
                    day = (DayOfWeek)(((int)day + 1) % daysPerWeek);
                } while (day != FirstDayOfWeek);
            }

            IEnumerable<DateOnly> GetDaysInMonth()
            {
                // Starts indexInWeek days before the first so the leading row is complete. It
                // continues past the last day until it reaches a week-start day, so the trailing
                // row is complete too. With an index of 2, the grid begins two days before the
                // first.
                for (var day = firstDayInMonth.AddDays(-indexInWeek); day <= lastDayInMonth || day.DayOfWeek != FirstDayOfWeek; day = day.AddDays(1))
                    yield return day;
            }

            return Div(BasicStyles.Section,
                Row(
                    Div(TunnelStyles.CalendarWeekTitle, Text(BC.Webshop.Translation.CalendarWeek)),
                    Fragment(GetDayOfWeeks().Select(s => Div(TunnelStyles.CalendarWeekDay, Text(s.ToString()))))),
                Fragment(GetDaysInMonth().Batchify(daysPerWeek).Select(RenderWeek)));
        }

        VNode RenderWeek(IEnumerable<DateOnly> weekDays)
        {
            var firstDay = weekDays.First();
            // Numbered from the row's first date, which may fall in the previous month, using
            // first-four-day weeks and the configured week start.
            var weekOfYear = CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(firstDay.ToDateTime(default), CalendarWeekRule.FirstFourDayWeek, FirstDayOfWeek);
            
            VNode RenderWeekCopyButton()
            {
                // The row that started the copy shows Cancel; every other row offers paste for 7
                // days starting at its first date.
                if (ActiveCopySource is WeekCopyFormBase activated)
                {
                    return activated.SourceStart == firstDay
                        ? Button(Translation.Cancel, ButtonType.Secondary, () => ActiveCopySource = null)
                        : Row(activated.RenderPaste(7, firstDay), activated.RenderPasteAdvanced(7, firstDay));
                }
                else
                {
                    // Starting a copy closes any open day form. Course controllers get a
                    // course-specific copy form; the others get one bound to the single selected
                    // location or its default.
                    return Button(Translation.Copy, ButtonType.Primary, () =>
                    {
                        ActiveDayForm = default;
                        ActiveCopySource = this switch
                        {
                            CourseController course => new CourseWeekCopyForm(firstDay),
                            _ => new WeekCopyForm(firstDay, Locations.SingleLocationIDOrDefault)
                        };
                    });
                }
            }

            // The copy controls appear only when at most one location is selected, unless this is
            // a course controller.
            return Row(Div(TunnelStyles.CalendarWeek, Text(weekOfYear.ToString()),
                !Locations.MultipleLocationsSelected || this is CourseController ? RenderWeekCopyButton() : null),
                Fragment(weekDays.Select(RenderDay)));
        }

        public VNode RenderDay(DateOnly dayDate)
        {
            // Inserted as text into an inline background-color style on the day number.
            dynamic? dayColor = Projection<ConfigProjection>.Instance.UiConfig.GetDayColor(Locations.GetSelectedLocations(), dayDate);

            void DayFormActivationHandler()
            {
                // Clicks are ignored while a WeekCopyForm is pending, or when several locations
                // are selected and this is not a course controller.
                if (ActiveCopySource is WeekCopyForm || (Locations.MultipleLocationsSelected && this is not CourseController))
                    return;

                // Clicking a different day replaces the form with a new one, and clicking the
                // selected day again closes it.
                if (ActiveDayForm == null || ActiveDayForm.OriginalStart.Date != dayDate)
                {
                    ActiveDayForm = CreateDayForm(dayDate);
                }
                else
                {
                    ActiveDayForm = default;
                }
            }

            return DOM.Col(TunnelStyles.CalendarDay & (ActiveDayForm?.OriginalStart.Date == dayDate).Maybe(MarkerStyles.Selected),
                DayFormActivationHandler,
                DOM.Text($"{dayDate.Day}", Styles.TextWhite & Styles.PX2 & Styles.RoundedLg & Styles.WFit & Styles.SelfCenter).WithCustomStyle($"background-color: {dayColor};"),
                RenderCalendarDayContent(dayDate));
        }

        protected abstract T CreateDayForm(DateOnly dayDate);

        protected abstract VNode RenderCalendarDayContent(DateOnly dayDate);

        protected static string FormatOpeningTimes(TimeSpan start, TimeSpan end) => $"{start:hh\\:mm} - {end:hh\\:mm}";

        /// <summary>
        /// Returns the earliest start and latest end among the day's slots of type TSlot, or null
        /// when the day, its info or its slots are missing or none match.
        /// </summary>
        protected static (TimeOnly Start, TimeOnly End)? GetSlotOpeningTimes<TSlot>(DayEntry? day) where TSlot: Slot
        {
            var timeSlots = day?.Info?.Slots?.OfType<TSlot>();
            if (timeSlots == null || timeSlots.Any() == false)
                return null;

            return (timeSlots.Min(f => f.StartTime), timeSlots.Max(f => f.GetEndTime()));
        }
    }
}
