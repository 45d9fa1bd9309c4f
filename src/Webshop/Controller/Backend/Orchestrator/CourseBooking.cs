/*
 * Renders a backend course-booking screen as three columns: a month calendar listing each day that
 * has course entries, a detail list of the selected course's slots, and either the open order form
 * or the order history. Click handlers write the selection (day, course, local date time, order
 * form) into the shared OrchestratorState, and later renders read it back from there.
 * CourseBookingStyles holds the static style handles and their CSS rules. GetSlotColor maps each
 * slot's booking state to one of those styles.
 */
using ACL;
using ACL.Sys;
using ACL.CSS;
using ACL.ES;
using ACL.MUI;
using ACL.UI.React;
using BC.Location;
using BC.Webshop.Course;
using System;
using System.Collections.Generic;
using System.Linq;

#region code behind

#region CourseBookingStyles
namespace MainApp.Webshop.Controller.Backend.Orchestrator
{
    /// <summary>
    /// Style handles are static fields; Rules gives them their CSS, including nested selectors that
    /// interpolate other handles as class names.
    /// </summary>
    public class CourseBookingStyles
    {
        #region default
        /// <summary>
        /// Nullable because the weekend style is chosen conditionally and combined with &amp;
        /// alongside a possibly null value.
        /// </summary>
        public static Style? CalendarDayColorWeekend;
        #endregion

        #region new
        public static Style CalendarDayContainer;

        public static Style CalendarDay;

        public static Style CalendarMonth;

        public static Style CalendarDayNumberContainer;

        public static Style CalendarDayNumber;

        public static Style MonthContainer;

        public static Style CourseDetailsContainer;

        public static Style CourseOverviewContainer;

        public static Style CourseOverviewTitle;

        public static Style AppointmentSlot;

        public static Style AppointmentSlotDetailed;

        public static Style AppointmentSlotDetailedText;

        public static Style CourseRowContainer;

        /// <summary>
        /// HasNext and HasPrevious draw small connector bars between consecutive slots through the
        /// ::after and ::before pseudo-elements defined in Rules.
        /// </summary>
        public static Style HasNext;

        public static Style HasPrevious;

        /// <summary>
        /// Marks the name text of the slot whose order is currently open in the order form.
        /// </summary>
        public static Style Current;

        /// <summary>
        /// Empty, Full and Overbooked colour slots by booking state through GetSlotColor.
        /// </summary>
        public static Style Empty;

        public static Style Full;

        public static Style Overbooked;
        #endregion

        /// <summary>
        /// Used for width, height and line height of the day number, so a 2rem circle is produced
        /// with the digits vertically centred.
        /// </summary>
        static readonly ACL.CSS.Unit TandemCalendarBall = ACL.CSS.Unit.Rem(2);

        static readonly ACL.CSS.Unit WeekDayMarginPaddingValue = ACL.CSS.Unit.Rem(1.45m);

        /// <summary>
        /// Margin and BorderWidth together give the connector offset: -0.1rem - 0.1rem = -0.2rem,
        /// pushing the bar outside the slot across its 0.1rem margin.
        /// </summary>
        static readonly ACL.CSS.Unit Margin = ACL.CSS.Unit.Rem(0.1m);

        static readonly ACL.CSS.Unit BorderWidth = ACL.CSS.Unit.Rem(0.1m);

        static readonly ACL.CSS.Unit AppoitmentSize = ACL.CSS.Unit.Rem(0.625m);

        static readonly ACL.CSS.Unit AppoitmentSizeDetailed = ACL.CSS.Unit.Rem(1);

        /// <summary>
        /// Horizontal connector for compact slots placed side by side: a 0.1rem by 0.1rem bar,
        /// positioned left or right.
        /// </summary>
        static Rule BeforeAfterLR => new Rule(
            DOM.Content("''"), DOM.BackgroundColor("green"),
            DOM.Height(BorderWidth), DOM.Width(Margin),
            DOM.Position("absolute")
        );

        /// <summary>
        /// Vertical connector for detailed slots stacked in rows: 0.2rem wide (Margin * 2), placed
        /// 40% from the left and offset by Top or Bottom.
        /// </summary>
        static Rule BeforeAfterTB => new Rule(
            DOM.Content("''"), DOM.BackgroundColor("green"),
            DOM.Height(BorderWidth), DOM.Width(Margin * 2),
            DOM.Position("absolute"),
            DOM.Left("40%")
        );

        /// <summary>
        /// Being a static constructor, registration runs once, before any static member of the
        /// class is first used.
        /// </summary>
        static CourseBookingStyles()
        {
            ACL.CSS.DOM.RegisterStyles<CourseBookingStyles>();
        }

        /// <summary>
        /// Inside a definition, "&amp;" refers to the enclosing class, so "&amp;.X::before" targets
        /// a slot that also carries class X.
        /// </summary>
        public Rule[] Rules => ACL.CSS.DOM.RuleSet(

            DOM.Def(CalendarDayColorWeekend, DOM.BackgroundColor("orange")),

            #region CourseOverviewContainer
            DOM.Def(Empty, DOM.BackgroundColor("gray")),

            DOM.Def(Full, DOM.BackgroundColor("green")),

            DOM.Def(Overbooked, DOM.BackgroundColor("red")),

            DOM.Def(CalendarDayContainer,
                DOM.Width("2rem"),
                DOM.TextAlign("center"),


                DOM.MarginTop(WeekDayMarginPaddingValue),
                DOM.MarginLeft("0.5rem"),

                DOM.Def($"& > .{CalendarDay}",
                    DOM.Color("gray")),


                DOM.Def($"& > .{CalendarMonth}",
                    DOM.Color("gray"))
            ),

            DOM.Def(CourseRowContainer, DOM.Width("15rem"), DOM.MarginTop("1.4rem")),

            DOM.Def(CalendarDayNumberContainer),


            DOM.Def(CalendarDayNumber,
                DOM.BackgroundColor("#195319"),
                DOM.Color("white"),
                DOM.Width(TandemCalendarBall),
                DOM.Height(TandemCalendarBall),
                DOM.BorderRadius("50%"),
                DOM.TextAlign("center"),
                DOM.LineHeight(TandemCalendarBall)
            ),
            #endregion

            DOM.Def(MonthContainer,
                DOM.MinWidth("38rem")
            ),

            DOM.Def(CourseOverviewContainer,
                DOM.MarginLeft("1rem"),
                DOM.Width("5rem")
            ),

            DOM.Def(CourseOverviewTitle,
                DOM.Overflow("hidden"),
                DOM.TextOverflow("ellipsis"),
                DOM.LineHeight("1.5rem")
            ),

            DOM.Def(AppointmentSlot,
                DOM.BorderRadius("50%"),
                DOM.Width(AppoitmentSize),
                DOM.Height(AppoitmentSize),
                DOM.Margin("0.1rem"),
                DOM.Display("flex"),
                DOM.AlignItems("center"),
                DOM.Position("relative"),
                DOM.Def($"&.{HasPrevious}::before", BeforeAfterLR, DOM.Left(-Margin - BorderWidth)),
                DOM.Def($"&.{HasNext}::after", BeforeAfterLR, DOM.Right(-Margin - BorderWidth))
            ),

            DOM.Def(AppointmentSlotDetailed,
                DOM.BorderRadius("50%"),
                DOM.Width(AppoitmentSizeDetailed),
                DOM.Height(AppoitmentSizeDetailed),
                DOM.Margin("0.1rem"),
                DOM.Display("flex"),
                DOM.AlignItems("center"),
                DOM.Position("relative"),
                DOM.Def($"&.{HasPrevious}::before", BeforeAfterTB, DOM.Top(-Margin - BorderWidth)),
                DOM.Def($"&.{HasNext}::after", BeforeAfterTB, DOM.Bottom(-Margin - BorderWidth))
            ),

            DOM.Def(AppointmentSlotDetailedText,
                DOM.Margin("0 0.5rem"),
                DOM.Width("6rem"),
                DOM.FontSize("0.9rem"),
                DOM.Overflow("hidden"),
                DOM.TextOverflow("ellipsis"),
                DOM.Def($"&.{Current}", DOM.Color("#f0ad4e"), DOM.FontWeight("bolder"))
            ),

            DOM.Def(CourseDetailsContainer,
                DOM.MinWidth("25rem")
                )
            );
    }
    #endregion




    /// <summary>
    /// Every handler here mutates OrchestratorState directly instead of returning values.
    /// </summary>
    public static class CourseBooking
    {
        /// <summary>
        /// The third column falls back to the order history whenever no order form is open.
        /// </summary>
        public static VNode RenderCourseBookings(OrchestratorState state) =>
            DOM.Row(TunnelBookingStyles.OuterContainer, DOM.Col(CourseBookingStyles.MonthContainer, Month(state)), DOM.Col(RenderCourseDetails(state)), DOM.Col((state.CurrentOrderForm?.Render() ?? state.OrderHistory.Render())));

        /// <summary>
        /// Yields one entry per calendar day; days without course entries contribute null.
        /// </summary>
        static VNode? Month(OrchestratorState state)
        {
            var baseDate = state.CurrentMonth.Value;
            // Last day of the month equals its length, e.g. 1 Feb 2024 → 1 Mar → 29 Feb → 29. The
            // count is correct only when CurrentMonth holds the first day of a month.
            var mothSize = baseDate.AddMonths(1).AddDays(-1).Day;

            // Offsets 0 to mothSize-1 are added to the base date, so every day of the month is
            // visited in order.
            return DOM.Fragment(Enumerable.Range(0, mothSize).Select(s => SingleCourseDay(state.CurrentMonth.Value.AddDays(s), state)));
        }

        /// <summary>
        /// Returns null when the projection has no course entries for the date, so empty days take
        /// no space.
        /// </summary>
        static VNode? SingleCourseDay(DateOnly date, OrchestratorState state)
        {
            // Weekend days get the extra colour; on other days null is combined into the number's
            // style.
            var weekend = date.DayOfWeek == DayOfWeek.Sunday || date.DayOfWeek == DayOfWeek.Saturday ? CourseBookingStyles.CalendarDayColorWeekend : null;
            IEnumerable<CourseProjection.CourseEntry> appointments = Projection<CourseProjection>.Instance[date];
            if(appointments is null || !appointments.Any()) return null;

            // Clicking the date column selects only the day; clicking a course selects the course
            // as well.
            return DOM.Row(
                DOM.Col(CourseBookingStyles.CalendarDayContainer, () => state.CurrentDay = date,
                DOM.Text(date.ToString("ddd"), CourseBookingStyles.CalendarDay),
                DOM.Div(CourseBookingStyles.CalendarDayNumberContainer,
                    DOM.Text(date.Day.ToString("00"), CourseBookingStyles.CalendarDayNumber & weekend)),
                DOM.Text(date.ToString("MMM"), CourseBookingStyles.CalendarMonth)),
            DOM.Col(CourseBookingStyles.CourseRowContainer,
                DOM.Row(appointments?.Select(s => RenderCourseOverview(s, state))))
            );
        }

        /// <summary>
        /// The container and each of its slots share the same selection logic, so clicking anywhere
        /// on a course selects it.
        /// </summary>
        static VNode RenderCourseOverview(CourseProjection.CourseEntry course, OrchestratorState state)
        {
            var title = LocalizableString.T(course.CourseInfo.Title);
            // Sets the selected course, jumps the day to the course start and stores its first
            // local date time; while rescheduling, the form gets that time with a default location
            // ID.
            return DOM.Div(CourseBookingStyles.CourseOverviewContainer, ()=> { state.CurrentCourse = course.CourseID; state.CurrentDay = course.CourseInfo.StartDate; state.LocalDateTime = course.FirstLocalDateTime; if(state.IsRescheduling) state.CurrentOrderForm.SetRescheduleValues(course.FirstLocalDateTime, default(AggregateID<Location>)); },
                DOM.Text(title, CourseBookingStyles.CourseOverviewTitle),
                DOM.Row(BasicStyles.FlexWrap, DOM.Fragment(course.GetSlots().Select(s => RenderAppointmentSlot(s, ()=> { state.CurrentCourse = course.CourseID; state.CurrentDay = course.CourseInfo.StartDate; state.LocalDateTime = course.FirstLocalDateTime; if(state.IsRescheduling) state.CurrentOrderForm.SetRescheduleValues(course.FirstLocalDateTime, default(AggregateID<Location>)); }, state)))));
        }

        /// <summary>
        /// The inherited handler runs first so state.LocalDateTime already holds the course's first
        /// time when SetOrderForm reads it.
        /// </summary>
        static VNode RenderAppointmentSlot(CourseProjection.CourseSlot slot, Action inheritedOnclick, OrchestratorState state)
        {
            var color = GetSlotColor(slot);
            var next = slot.HasNext ? CourseBookingStyles.HasNext : null;
            var previous = slot.HasPrevious ? CourseBookingStyles.HasPrevious : null;
            return DOM.Div(CourseBookingStyles.AppointmentSlot & color & previous & next, () => { inheritedOnclick();
                // Empty slots only select the course; booked or overbooked ones also open their
                // order.
                if(slot.BookingState != CourseProjection.BookingState.Empty)
                    state.SetOrderForm(Projection<BC.Billing.Order.OrderProjection>.Instance[slot.OrderID], state.LocalDateTime);
            });
        }

        /// <summary>
        /// Any other state maps to null, leaving the slot without a colour class.
        /// </summary>
        static Style GetSlotColor(CourseProjection.CourseSlot slot) => slot.BookingState switch
        {
            CourseProjection.BookingState.Empty => CourseBookingStyles.Empty,
            CourseProjection.BookingState.Booked => CourseBookingStyles.Full,
            CourseProjection.BookingState.Overbooked => CourseBookingStyles.Overbooked,
            _ => null
        };

        /// <summary>
        /// Shows the selected course title and one detailed row per slot.
        /// </summary>
        private static VNode RenderCourseDetails(OrchestratorState state)
        {
            var emptyDetailsView = DOM.Div(CourseBookingStyles.CourseDetailsContainer);
            var course = Projection<CourseProjection>.Instance[state.CurrentCourse];
            // Without a selection or a matching projection, an empty container is returned; its
            // min-width keeps the column from collapsing.
            if(state.CurrentCourse == default || course == null) return emptyDetailsView;

            return DOM.Div(CourseBookingStyles.CourseDetailsContainer,
                DOM.Text(course.CourseInfo.Title),
                DOM.Fragment(course.GetSlots().Select(s => RenderDetailedAppointmentSlot(s, state)))
                );
        }

        static VNode RenderDetailedAppointmentSlot(CourseProjection.CourseSlot slot, OrchestratorState state)
        {
            // Creates a blank order form first when none is open, so tickets can be added to it at
            // the slot's EmptyIndex.
            void AddTickets(CourseProjection.CourseSlot slot){
                if(state.CurrentOrderForm == null) state.SetOrderForm(null, state.LocalDateTime);
                state.CurrentOrderForm?.AddCourseTickets(slot.EmptyIndex, state.LocalDateTime);
            }

            var color = GetSlotColor(slot);
            var next = slot.HasNext ? CourseBookingStyles.HasNext : null;
            var previous = slot.HasPrevious ? CourseBookingStyles.HasPrevious : null;
            // Outside rescheduling, an empty slot is a bare clickable circle that adds tickets;
            // while rescheduling, empty slots fall through to the booked layout.
            if(slot.BookingState == CourseProjection.BookingState.Empty && state.RenderState != RenderState.Rescheduling) return DOM.Div(CourseBookingStyles.AppointmentSlotDetailed & color, ()=> AddTickets(slot));

            var orderEntry = BC.Billing.Order.OrderProjection.Instance[slot.OrderID];
            // Contact data on the order item takes precedence; each field falls back separately to
            // the order's contact.
            var itemContact = orderEntry?[slot.OrderItemID]?.OrderInfo?.Contact;
            var contact = orderEntry?.Order.Contact;

            string? firstName = itemContact?.FirstName ?? contact?.FirstName;
            string? lastName = itemContact?.LastName ?? contact?.LastName;
            string? email = itemContact?.EMail ?? contact?.EMail;

            // Highlights this slot's names when its order is the one shown in the form.
            var current = state.CurrentOrderForm?.Entry?.OrderID == slot.OrderID ? CourseBookingStyles.Current : null;

            // Row clicks are ignored while rescheduling; otherwise they open the slot's order.
            return DOM.Row(()=> { if(state.RenderState == RenderState.Rescheduling) return; state.SetOrderForm(Projection<BC.Billing.Order.OrderProjection>.Instance[slot.OrderID], state.LocalDateTime); },
                DOM.Col(CourseBookingStyles.AppointmentSlotDetailed & color & next & previous),
               DOM.Col(DOM.Row(
               slot.HasPrevious ? null : DOM.Text(firstName, CourseBookingStyles.AppointmentSlotDetailedText & current),
               slot.HasPrevious ? null : DOM.Text(lastName, CourseBookingStyles.AppointmentSlotDetailedText & current),
               slot.HasPrevious ? null : DOM.Text(email, CourseBookingStyles.AppointmentSlotDetailedText & current)
               ))
               );
        }
    }
    
}

#endregion
