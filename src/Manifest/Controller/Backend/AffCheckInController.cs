/*
 * Runs a backend screen for AFF students attending today, switching between a list of checked-in
 * students and, in check-in mode, a searchable, paged list of eligible persons not yet checked in.
 * Open edit forms live in ActiveForms and are matched to attendance days by person ID, so a
 * student's card renders as their form until it is closed. Checking a person in leaves check-in
 * mode and opens that person's form at once. Edits go out as SetAffCheckInInfo commands and
 * check-outs as ChangeAttendanceStatus commands.
 */
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using static ACL.MUI.DOM;
using static ACL.MUI.Components.PopperComponent;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.Sys;
using ACL.UI.React;
using BC;
using BC.License;
using BC.Manifest.Config;
using BC.Manifest.Person;
using BC.Permit;
using BC.PersonAttendance;
using BC.PersonAttendance.Command;
using MainApp.Manifest.Controller.Backend.PersonView;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MainApp.Manifest.Controller.Backend;

internal class AffCheckInController
{
    /// <summary>
    /// Looked up by person ID when rendering, so only the first form found for a person is shown;
    /// Cancel removes it from the list again.
    /// </summary>
    private readonly List<AffCheckInForm> ActiveForms = new();
    private readonly PersonController PersonController = new();

    private SearchQuery Search = SearchQuery.Empty;
    /// <summary>
    /// Caps how many candidates RenderCheckIn shows; it grows or shrinks by LimitSteps and is reset
    /// whenever check-in mode changes.
    /// </summary>
    private int Limit = LimitSteps;
    private bool _IsCheckInMode;
    private const int LimitSteps = 10;

    private bool IsCheckInMode
    {
        get { return _IsCheckInMode; }
        // Resetting Limit here means every entry into check-in mode starts with the first 10
        // results; Search is not reset and carries over.
        set { Limit = LimitSteps; _IsCheckInMode = value; }
    }

    /// <summary>
    /// Edit form for one attendance day; each field's initializer reads the day's saved check-in
    /// info and falls back to a default when none exists.
    /// </summary>
    private class AffCheckInForm : Form
    {
        private readonly PersonController PersonController;
        public PersonAttendanceProjection.PersonAttendanceDay DayEntry { get; }

        private readonly EditField<int> NextAffJumpIndex;
        private readonly BoolEditField WantsMultipleJumps;
        private readonly EditField<AggregateID<BC.Person.Person>> RequestedInstructor;

        public AffCheckInForm(PersonAttendanceProjection.PersonAttendanceDay dayEntry, PersonController personController) : base(false)
        {
            DayEntry = dayEntry; PersonController = personController;
            // With no saved info, the level defaults from the person's jump ticket history rather
            // than to the first level.
            NextAffJumpIndex = new(() => dayEntry.AffStudentCheckInInfo?.NextAffJumpIndex ?? GetDefaultAffJumpIndex(DayEntry.Entry.PersonID));
            WantsMultipleJumps = new(() => dayEntry.AffStudentCheckInInfo?.WantsMultipleJumps ?? false);
            RequestedInstructor = new(() => dayEntry.AffStudentCheckInInfo?.RequestedInstructor ?? default);
        }

        /// <summary>
        /// Linear search by FullName; a name not found maps to 0, the same as the first level.
        /// </summary>
        private int GetIndex(string levelName)
        {
            RecordMemberArray<AffDefinition> levels = AffLevels;
            for (int i = 0; i < levels.Length; i++) if (levels[i].FullName == levelName) return i;
            return 0;
        }

        private int GetDefaultAffJumpIndex(AggregateID<BC.Person.Person> personID)
        {
            BC.Manifest.Ticket.TicketProjection.PersonEntry? jumpTicket = Projection<BC.Manifest.Ticket.TicketProjection>.Instance.GetJumpTicketEntry(personID);
            // Maps the AFF jumps recorded on the person's jump ticket to level indexes, highest
            // first.
            int[]? previousJumps = jumpTicket?.ServiceUsages.Select(e => e.Jump).OfType<BC.Manifest.LoadSheet.AffJumpInfo>().Select(a => GetIndex(a.FullName)).OrderByDescending(i => i).ToArray();
            // Next level is the highest recorded index plus one, capped at the last level: with 7
            // levels, a highest index of 3 gives 4 and 6 gives min(6, 7) = 6; no ticket or no AFF
            // jumps gives 0.
            return Math.Min(AffLevels.Length - 1, previousJumps != null && previousJumps.Length > 0 ? previousJumps[0] + 1 : 0);
        }

        /// <summary>
        /// Cancel only closes the form; Apply closes it only when the command succeeds; Check out
        /// leaves it open.
        /// </summary>
        public VNode Render(System.Action closeForm)
        {
            return DOM.Div(BackendStyles.StpCardEdit,
                DOM.Row(Styles.GapX4 & Styles.ItemsBaseline, RenderPerson(DayEntry.Entry.PersonID), PersonController.RenderOnlyModalOpenButton(DayEntry.Entry.PersonID), DOM.Text(DayEntry.CheckedInAt.ToShortTimeString(), Styles.MLAuto)),
                DOM.Div(Styles.PL2, RenderPermitWarning(DayEntry.Entry.PersonID)),
                DOM.IDSelection(Tr.AffLevel, NextAffJumpIndex, AffLevels, i => AffLevels[i], l => l.FullName, l => Math.Max(0, GetIndex(l.FullName)), false, BackendStyles.IdSelectionCaption, Placement.TopStart),
                !Projection<ConfigProjection>.Instance.ProgramConfig.AffCheckIn.EnableRequests ? null : GroundSchoolController.RenderInstructorSelection(Tr.AffInstructor, RequestedInstructor, PermitType.AFFInstructor, Styles.W72),
                WantsMultipleJumps.Render(Tr.MultipleJumps, null, BackendStyles.Caption),
                DOM.Button(T.Cancel, ButtonType.Cancel, closeForm),
                DOM.Button(Tr.CheckOut, ButtonType.OrangeFilled, () => GetCheckOutCommand(DayEntry)),
                DOM.Button(T.ApplyChanges, ButtonType.Primary, () => new CommandAction(GetCommand(), onSuccess: closeForm)));
        }

        private ICommand GetCommand() => new SetAffCheckInInfo(DayEntry.Entry.PersonAttendanceID, GetInfo());
        private AffStudentCheckInInfo GetInfo() => new(NextAffJumpIndex.Value, WantsMultipleJumps.Value, RequestedInstructor.Value);
    }

    private static CommandAction GetCheckOutCommand(PersonAttendanceProjection.PersonAttendanceDay attendanceDay) => new(new ChangeAttendanceStatus(attendanceDay.Entry.PersonAttendanceID, AttendanceChange.CheckOut));

    public VNode RenderTopBar()
    {
        // The search input exists only in check-in mode, and typing replaces Search so the next
        // render filters with it.
        return DOM.Row(
            IsCheckInMode ? DOM.Button(T.Cancel, ButtonType.Cancel, () => IsCheckInMode = false) : DOM.Button(Tr.CheckIn, ButtonType.Outlined, () => IsCheckInMode = true),
            !IsCheckInMode ? null : DOM.SearchInput(Tr.Search, Search.Query, s => Search = s).WithNotify()
        );
    }

    public VNode Render()
    {
        return DOM.Div(
            PersonController.RenderOnlyModal(),
            IsCheckInMode ? RenderCheckIn() : RenderCheckedInStudents()
        );
    }

    /// <summary>
    /// Yields warnings lazily: a missing student permit for everyone, plus USPA and packing class
    /// license checks for one specific customer.
    /// </summary>
    private static IEnumerable<VNode> RenderPermitWarning(AggregateID<BC.Person.Person> personID)
    {
        PermitProjection.PermitPersonEntry? ppe = Projection<PermitProjection>.Instance[personID];
        if (ppe == null || !ppe.HasPermit(PermitType.Student)) yield return DOM.Text(Tr.MissingAffStudentPermit, BasicStyles.DangerText);
        if (ACL.UI.Manager.Application<Application>.Instance.Customer == Customers.Sysavia)
        {
            BC.License.LicenseProjection.LicensePersonEntry? lpe = Projection<BC.License.LicenseProjection>.Instance[personID];
            if (lpe == null || !lpe.HasLicense(LicenseType.USPA)) yield return DOM.Text("Missing USPA Membership", BasicStyles.DangerText);
            if (lpe == null || !lpe.HasLicense(LicenseType.PackingClass)) yield return DOM.Text("Missing packing class", BasicStyles.DangerText);
        }
    }

    /// <summary>
    /// Cards that have no open form act as a click target that adds a new form for that attendance
    /// day.
    /// </summary>
    private VNode RenderCheckedInStudents()
    {
        var today = Today;
        return DOM.Fragment(
            Projection<PersonAttendanceProjection>.Instance.GetCheckedInAFFs(today).Select(attendanceDay =>
            {
                AffCheckInForm? form = ActiveForms.FirstOrDefault(f => f.DayEntry.Entry.PersonID == attendanceDay.Entry.PersonID);
                if (form != null) return form.Render(() => ActiveForms.Remove(form));
                // Stays null when nothing was saved; the comparison below is then false and "---"
                // shows, as it does for an index past the configured levels.
                int? jumpIndex = attendanceDay.AffStudentCheckInInfo?.NextAffJumpIndex;
                return DOM.Div(BackendStyles.StpCard, () => ActiveForms.Add(new AffCheckInForm(attendanceDay, PersonController)),
                    DOM.Row(Styles.GapX2 & BasicStyles.AlignItemsBaseline,
                        RenderPerson(attendanceDay.Entry.PersonID).AndStyle(Styles.PL0),
                        PersonController.RenderOnlyModalOpenButton(attendanceDay.Entry.PersonID),
                        RenderState(Tr.MultipleJumps, attendanceDay.AffStudentCheckInInfo?.WantsMultipleJumps == true),
                        DOM.Button(Tr.CheckOut, ButtonType.Cancel, () => GetCheckOutCommand(attendanceDay), style: Styles.MLAuto)
                    ),
                    DOM.Fragment(RenderPermitWarning(attendanceDay.Entry.PersonID)),
                    DOM.Row(Styles.GapX2,
                        DOM.Text(attendanceDay.CheckedInAt.ToShortTimeString()),
                        DOM.Text(jumpIndex < AffLevels.Length ? AffLevels[jumpIndex.Value].FullName : "---", BackendStyles.Caption),
                        DOM.Text(Projection<PersonProjection>.Instance[attendanceDay.AffStudentCheckInInfo?.RequestedInstructor ?? new()]?.NickLastName ?? "---", BackendStyles.Caption)
                    )
                );
            }
        ));
    }

    private VNode? RenderState(string title, bool value)
    {
        // Returning null renders nothing, so only true states show a caption with a check icon.
        if (!value) return null;
        return DOM.Row(BasicStyles.AlignItemsBaseline, DOM.Text(title, BackendStyles.Caption), DOM.Icon("fas fa-check", null, null, true).WithCustomStyle("color: green"));
    }

    private static VNode RenderPerson(AggregateID<BC.Person.Person> personID) => DOM.Text(Projection<PersonProjection>.Instance[personID]?.NickLastName, BackendStyles.CaptionPerson);

    /// <summary>
    /// Read from config on every access, so level changes show up on the next render.
    /// </summary>
    private static RecordMemberArray<AffDefinition> AffLevels { get => Projection<ConfigProjection>.Instance.CustomJumpTypesConfig.AffDefinitions; }
    private static DateOnly Today { get => Time.Today; }

    private VNode RenderCheckIn()
    {
        var today = Today;
        // Joins student permit holders with A-license holders when the config asks for it;
        // Distinct drops people found in both, Except removes anyone checked in today, and unknown
        // person IDs are dropped.
        VNode[] vNodes = Projection<PermitProjection>.Instance.GetPermittedPersons(PermitType.Student).Select(p => p.PersonID).Concat(Projection<ConfigProjection>.Instance.ProgramConfig.AffCheckIn.ShowWithLicenseInsteadOfPermit
            ? Projection<LicenseProjection>.Instance.GetLicensedPersons(LicenseType.LicenseA).Select(l => l.PersonID) : Enumerable.Empty<AggregateID<BC.Person.Person>>())
            .Distinct()
            .Except(Projection<PersonAttendanceProjection>.Instance.GetCheckedIns(today))
            .Select(p => Projection<PersonProjection>.Instance[p])
            .WhereNotNull()
            .OrderBy(p => p.Info.LastName)
            .Where(Search.Matches)
            .ToArray(person => RenderCheckInPerson(person, today), Limit, out bool additionalItems);

        return DOM.Div(BasicStyles.W50,
            DOM.Fragment(vNodes),
            DOM.Row(
                !additionalItems ? null : DOM.Button(Tr.ShowMore, ButtonType.FilledMinus, () => Limit += LimitSteps),
                Limit <= LimitSteps ? null : DOM.Button(Tr.ShowLess, ButtonType.FilledMinus, () => Limit -= LimitSteps)
            )
        );
    }

    private VNode RenderCheckInPerson(PersonProjection.PersonEntry person, DateOnly today)
    {
        return DOM.Row(AttendanceController.AtStyles.Row,
            AttendanceController.RenderPerson(person, PersonController),
            DOM.Button(Tr.CheckIn, ButtonType.Primary, () => new CommandAction(new ChangeAttendanceStatus(Projection<PersonAttendanceProjection>.Instance[person.PersonID]?.PersonAttendanceID ?? new(), AttendanceChange.CheckIn), onSuccess: () =>
            {
                // Leaving check-in mode also resets Limit; then today's attendance day is looked
                // up, and if the projection has no entry for today yet, no form opens.
                IsCheckInMode = false;
                PersonAttendanceProjection.PersonAttendanceDay? attendanceDay = Projection<PersonAttendanceProjection>.Instance[person.PersonID]?[today];
                if (attendanceDay != null) ActiveForms.Add(new(attendanceDay, PersonController));
            }))
        );
    }
}
