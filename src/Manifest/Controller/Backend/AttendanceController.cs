/*
 * Renders a backend attendance board with two side-by-side columns of enabled persons: one lists
 * those not yet attending today, the other those checked in or clocked in. Render joins each
 * person with their attendance entry, today's attendance day and permit entry into a
 * DisplayPerson, sorts them by last name and passes the same array to both columns. The view
 * filter and the search live on the controller, and the columns and DisplayPerson read them while
 * rendering. Changing either one resets both columns' paging. A single PersonController supplies
 * the person modal and each card's open button.
 */
using ACL;
using ACL.ES;
using ACL.MUI;
using static ACL.MUI.DOM;
using ACL.Sys;
using ACL.UI;
using ACL.UI.React;
using BC;
using BC.Manifest.Person;
using BC.PersonAttendance;
using BC.PersonAttendance.Command;
using BC.Permit;
using MainApp.Manifest.Controller.Backend.PersonView;
using MainApp.Manifest.Controller.Backend.ManifestView;
using MainApp.Manifest.TranslationExtensions;

namespace MainApp.Manifest.Controller.Backend;

internal class AttendanceController
{
    /// <summary>
    /// Each column holds a back-reference to this controller so it can read Search and the filter,
    /// which is why both are created in the constructor.
    /// </summary>
    private readonly NotAttendingColumn NotAttendings;
    private readonly AttendingColumn    Attendings;

    private ViewFilter _CurrentViewFilter = ViewFilter.None;
    /// <summary>
    /// Setting the filter drops both columns back to their first page, so a new filter never starts
    /// on a page count chosen under the old one.
    /// </summary>
    private ViewFilter CurrentViewFilter
    {
        get => _CurrentViewFilter;
        set
        {
            _CurrentViewFilter = value;
            NotAttendings.ResetDisplayCount();
            Attendings.ResetDisplayCount();
        }
    }

    /// <summary>
    /// With no filter both roles are visible. Staff hides everything jumper-related and Jumpers
    /// hides everything staff-related, and DisplayPerson folds this into its flags.
    /// </summary>
    private bool ShowStaff   => CurrentViewFilter is ViewFilter.None or ViewFilter.Staff;
    private bool ShowJumpers => CurrentViewFilter is ViewFilter.None or ViewFilter.Jumpers;

    private SearchQuery _Search = SearchQuery.Empty;
    /// <summary>
    /// Replaced on every change of the search input and, like the filter, resets paging.
    /// </summary>
    private SearchQuery Search
    {
        get => _Search;
        set
        {
            _Search                = value;
            NotAttendings.ResetDisplayCount();
            Attendings.ResetDisplayCount();
        }
    }

    protected readonly PersonController PersonController = new();

    public AttendanceController()
    {
        NotAttendings = new NotAttendingColumn(this);
        Attendings    = new AttendingColumn(this);
    }

    /// <summary>
    /// Shows either one clear button for the active filter or one button per selectable filter,
    /// never both. None gets no button because the clear button returns to it.
    /// </summary>
    public VNode RenderFilter()
    {
        return DOM.Row
        (
            // Only show close button if anything is selected
            CurrentViewFilter != ViewFilter.None
                ? DOM.Button(FilterTranslation(CurrentViewFilter) + " [X]",
                             ButtonType.Secondary      , 
                             () => CurrentViewFilter = ViewFilter.None,
                             true                      , 
                             Size.Small                )
                : DOM.Fragment(Enum.GetValues<ViewFilter>()
                                   .Where(t => t != ViewFilter.None)
                                   .Select(t => DOM.Button(FilterTranslation(t),
                                                           ButtonType.Neutral ,
                                                           () => CurrentViewFilter = t,
                                                           true               ,
                                                           Size.Small)))    ,

            DOM.SearchInput(Tr.Search, Search.Query,
                            v => Search = v)
        );
    }

    /// <summary>
    /// RenderFilter only passes non-None values here. Any other value logs a missing translation
    /// and uses its result as the label.
    /// </summary>
    private static string FilterTranslation(ViewFilter filter) => filter switch
    {
        ViewFilter.Staff   => Tr.Staff,
        ViewFilter.Jumpers => Tr.Jumpers,
        _                  => Log.MissingTranslation(),
    };

    /// <summary>
    /// Rebuilds the DisplayPerson list from the projections on each render, so attendance changes
    /// show up on the next render. A person without an attendance entry gets null for both
    /// Attendance and AttendanceDay.
    /// </summary>
    public VNode Render()
    {
        var today = Time.Today;

        DisplayPerson[] persons = Projection<PersonProjection>.Instance
                                          .GetEnabledPersons()
                                          .Select(p =>
                                          {
                                              var pAttendance = Projection<PersonAttendanceProjection>
                                                               .Instance[p.PersonID];

                                              return new DisplayPerson(this,
                                                                       p,
                                                                       pAttendance,
                                                                       pAttendance?[today],
                                                                       Projection<PermitProjection>
                                                                      .Instance[p.PersonID]);
                                          })
                                          .OrderBy(dp => dp.Person.Info.LastName)
                                          .ToArray();


        // The modal is rendered once here, outside both columns, and the empty styled div
        // separates the two lists.
        return DOM.Row
        (
            PersonController.RenderOnlyModal(),
            NotAttendings.Render(persons),
            DOM.Div(BasicStyles.W2C, null), 
            Attendings.Render(persons)
        ).WithCustomStyle("height: 100%;");
    }

    /// <summary>
    /// Shows the full name with the modal open button, and below it any attention text from today's
    /// currency check, styled as danger text.
    /// </summary>
    public static VNode RenderPerson(PersonProjection.PersonEntry person, PersonController personController)
    {
        return DOM.Div
        (
            DOM.Row(BasicStyles.AlignItemsBaseline, DOM.Text(person.Info.FirstName + " " + person.Info.LastName),
                    personController.RenderOnlyModalOpenButton(person)),
            DOM.Text(UspaCurrencyChecker.Check(person, Time.Today)
                       .AttentionText, BasicStyles.DangerText)
        );
    }

    /// <summary>
    /// Rules defines the registered styles. List makes each column a half-width vertical scroll
    /// area at least 30rem wide. Row pushes its first child div left with an auto right margin, so
    /// the checkbox and buttons sit at the end.
    /// </summary>
    public class AtStyles
    {
        public static Style List;
        public static Style Row;

        static AtStyles() => CSS.DOM.RegisterStyles<AtStyles>();

        CSS.Rule[] Rules => CSS.DOM.RuleSet(CSS.DOM.Def(List,
                                                    CSS.DOM.OverflowY("auto"),
                                                    CSS.DOM.Height("100%"),
                                                    CSS.DOM.MinWidth("30rem"),
                                                    CSS.DOM.Width("50%")), 
                                        CSS.DOM.Def(Row,
                                                    BasicStyles.CardChild        ,
                                                    BasicStyles.AlignItemsCenter ,
                                                    CSS.DOM.JustifyContent("end"),
                                                    CSS.DOM.Padding("0 0.5rem")  ,
                                                    CSS.DOM.Width("100%")        ,
                                                    CSS.DOM.Def("& > div:nth-child(1)"  ,
                                                                CSS.DOM.MarginRight("auto"))));
    }

    /// <summary>
    /// A per-render snapshot whose flags combine data with the current filter, so a hidden role
    /// always reads false. For example, under the Staff filter CheckedIn and IsJumper are false
    /// even for a checked-in jumper.
    /// </summary>
    private record DisplayPerson(AttendanceController   Controller,
                                  PersonProjection.PersonEntry?               Person,
                                  PersonAttendanceProjection.PersonAttendanceEntry? Attendance   ,
                                  PersonAttendanceProjection.PersonAttendanceDay? AttendanceDay    ,
                                  PermitProjection.PermitPersonEntry?               PermitPerson)
    {
        /// <summary>
        /// True when any current permit maps to the requested attendance type or to Both. A null
        /// entry yields false through the is-true test.
        /// </summary>
        private static bool HasAttendanceType(PermitProjection.PermitPersonEntry? entry, AttendanceType attendanceType)
        {
            return entry?.CurrentPermits
                        .Any(p => p.PermitInfo.Type.GetAttendanceType() is var type && (type == attendanceType || type == AttendanceType.Both)) is true;
        }

        public bool CheckedIn  => Controller.ShowJumpers && AttendanceDay?.IsCheckedIn is true;
        public bool ClockedIn  => Controller.ShowStaff   && AttendanceDay?.IsClockedIn is true;
        public bool IsJumper   => Controller.ShowJumpers && HasAttendanceType(PermitPerson, AttendanceType.CheckIn);
        public bool IsStaff    => Controller.ShowStaff   && HasAttendanceType(PermitPerson, AttendanceType.ClockIn);
    }

    /// <summary>
    /// Each column pages on its own: DisplayCount starts at 20 and moves in steps of 20.
    /// </summary>
    private abstract class Column(AttendanceController controller)
    {
        protected AttendanceController Controller { get; } = controller;

        private const int DISPLAY_COUNT_INCREMENT = 20;
        private int       DisplayCount = DISPLAY_COUNT_INCREMENT;

        public void ResetDisplayCount() => DisplayCount = DISPLAY_COUNT_INCREMENT;

        /// <summary>
        /// Filters by search first, then lets the subclass drop persons by returning null, and only
        /// then cuts to DisplayCount, so paging counts only visible cards. For example, with
        /// DisplayCount 40 and 35 cards the list holds 35 entries, so Show less appears and brings
        /// the count back to 20.
        /// </summary>
        public VNode Render(IEnumerable<DisplayPerson> data)
        {
            VNode[] list = data.Where(d => d.Person.Matches(Controller.Search))
                               .Select(RenderCard)
                               .WhereNotNull()
                               .ToArray(DisplayCount, out bool showMore);

            return DOM.Div(AtStyles.List, DOM.Fragment(list),
                           DOM.Row
                           (
                               showMore
                                   ? DOM.Button(Tr.ShowMore, ButtonType.Tertiary, 
                                               () => DisplayCount += DISPLAY_COUNT_INCREMENT, true,
                                               Size.Small)
                                   : null,


                               list.Length > DISPLAY_COUNT_INCREMENT
                                   ? DOM.Button(Tr.ShowLess, ButtonType.Tertiary,
                                                () => DisplayCount -= DISPLAY_COUNT_INCREMENT, true,
                                                Size.Small)
                                   : null
                           ));
        }

        protected abstract VNode RenderCard(DisplayPerson dp);

        /// <summary>
        /// The box is checked when today's attendance day is marked as needed and unchecked when
        /// there is no day. Each toggle sends ToggleAsNeeded on the application bus for the
        /// person's attendance ID.
        /// </summary>
        protected VNode RenderAsNeededCheckbox(DisplayPerson dp)
        {
            return DOM.CheckBox(Tr.AsNeeded, () => dp.AttendanceDay?.IsAsNeeded ?? false,
                                _ => Manager.Application.Bus.Send(new ToggleAsNeeded(dp.Attendance?.PersonAttendanceID ?? default)));
        }
    }

    private class NotAttendingColumn : Column
    {
        public NotAttendingColumn(AttendanceController controller) : base(controller)
        {
        }

        /// <summary>
        /// A person stays here while at least one visible role is unattended. Without a search,
        /// only holders of a permit for such a role are listed. While searching, matching persons
        /// without one still show, but with no buttons. Example: with no filter, a clocked-in staff
        /// member who holds a jumper permit and has not checked in stays here with a check-in
        /// button and also appears in the attending column.
        /// </summary>
        protected override VNode RenderCard(DisplayPerson dp)
        {
            var isJumper  = dp.IsJumper && !dp.CheckedIn;
            var isStaff   = dp.IsStaff  && !dp.ClockedIn;

            // A hidden role counts as attended, so under the Staff filter this skips exactly the
            // persons who are clocked in.
            if ((!Controller.ShowJumpers || dp.CheckedIn) && (!Controller.ShowStaff || dp.ClockedIn)) return null;

            if (Controller.Search.IsEmpty && !isJumper && !isStaff)  return null;

            return DOM.Row
            (
                AtStyles.Row,
                AttendanceController.RenderPerson(dp.Person, Controller.PersonController), 
                isStaff ? RenderAsNeededCheckbox(dp) : null, 
                isJumper
                    ? DOM.Button(Tr.CheckIn, ButtonType.Positive, () => new CommandAction(new ChangeAttendanceStatus(dp.Attendance?.PersonAttendanceID ?? default, AttendanceChange.CheckedIn)),
                                 true, Size.Small)
                    : null,
                isStaff
                    ? DOM.Button(Tr.ClockIn, ButtonType.Primary, () =>
                                     new CommandAction((new ChangeAttendanceStatus(dp.Attendance?.PersonAttendanceID ?? default, AttendanceChange.ClockedIn))),
                                 true, Size.Small)
                    : null
            );
        }
    }

    private class AttendingColumn : Column
    {
        public AttendingColumn(AttendanceController controller) : base(controller)
        {
        }

        /// <summary>
        /// Lists anyone checked in or clocked in for a visible role, with an out button for each.
        /// Attendance is dereferenced directly because either flag can only be true when today's
        /// attendance day exists, and that day comes from the attendance entry.
        /// </summary>
        protected override VNode RenderCard(DisplayPerson dp)
        {
            if (!dp.CheckedIn && !dp.ClockedIn) return null;

            return DOM.Row
            (
                AtStyles.Row,
                AttendanceController.RenderPerson(dp.Person, Controller.PersonController), 
                dp.ClockedIn ? RenderAsNeededCheckbox(dp) : null, 
                dp.CheckedIn ? DOM.Button(Tr.CheckOut, ButtonType.Positive,
                                          () => new CommandAction((new ChangeAttendanceStatus(dp.Attendance.PersonAttendanceID, AttendanceChange.CheckedOut))),
                                          true, Size.Small)
                             : null,
                dp.ClockedIn ? DOM.Button(Tr.ClockOut, ButtonType.Primary,
                                          () => new CommandAction((new ChangeAttendanceStatus(dp.Attendance.PersonAttendanceID,  AttendanceChange.ClockedOut))),
                                          true, Size.Small) : null
            );
        }
    }

    private enum ViewFilter
    {
        /// <summary>
        /// None shows both roles and is the state the clear button returns to.
        /// </summary>
        None,
        Staff,
        Jumpers,
    }
}
