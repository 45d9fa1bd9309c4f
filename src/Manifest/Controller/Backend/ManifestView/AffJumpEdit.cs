/*
 * Edits an AFF training jump: a form holds the altitude, the AFF level and the instructor and
 * student lists, and the window shows either a picker of checked-in AFF students or the normal
 * edit view. Picking a student applies their next level through SelectJumpLevel, which resizes the
 * person lists and clears selections that fail a newly required permit, then fills in the student
 * when their permit allows it. StudentSelected then fills an empty first instructor row with the
 * instructor the student requested at check-in. Two nested checkers feed the base class's permit
 * checks: instructors are checked against student weights plus currency, and students against days
 * since their last jump.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.React;
using BC;
using BC.Manifest;
using BC.Manifest.Config;
using BC.Manifest.LoadSheet;
using BC.Manifest.Person;
using BC.PersonAttendance;
using BC.Permit;
using static MainApp.Manifest.Controller.Backend.ManifestView.EditWindowWithPersons;
using static MainApp.Manifest.Controller.Backend.ManifestView.JumpEditWindow;
using ACL.Units;

namespace MainApp.Manifest.Controller.Backend.ManifestView
{
    internal class AffJumpEdit : TrainingJumpEdit
    {
        public override AffJumpForm Form { get; }
        /// <summary>
        /// Set only in the constructor, when there is no existing jumper and the config enables the
        /// check-in queue; while true, RenderEditContent shows the student picker instead of the
        /// edit view.
        /// </summary>
        private bool ShowStudentSelection;
        /// <summary>
        /// These two flags describe the last level applied and are updated at the end of
        /// SelectJumpLevel, so it can tell when permit rules tighten; with no level set, both start
        /// false because a null comparison with false yields false.
        /// </summary>
        private bool PreviouslyPossibleWithCoachPermit;
        private bool PreviouslyNeededStudentPermit;

        /// <summary>
        /// Ordered list of levels; a level's position in it serves as the level number in the
        /// student picker.
        /// </summary>
        private static RecordMemberArray<AffDefinition> AffLevels => Projection<ConfigProjection>.Instance.CustomJumpTypesConfig.AffDefinitions;

        public AffJumpEdit(DateOnly date, JumperWrapper jumperWrapper) : base(date, jumperWrapper)
        {
            if (jumperWrapper.Jumper is null)
                ShowStudentSelection = Projection<ConfigProjection>.Instance.ManifestConfig.JumpEdit.AffJump.ShowCheckInQueue;

            // The form gets StudentSelected so every student row it builds reacts to a new person;
            // it must exist before the checkers and the flags below, which read it.
            Form = new(jumperWrapper.Jumper?.Jump as AffJumpInfo, StudentSelected);
            InstructorPermitChecker = new AffInstructorPermitChecker(this);
            StudentPermitChecker = new AffStudentPermitChecker(this);
            PreviouslyPossibleWithCoachPermit = Form.AffDefinition.Value?.PossibleWithCoachPermit ?? false;
            PreviouslyNeededStudentPermit = Form.AffDefinition.Value?.PossibleWithoutPermit == false;
        }

        /// <summary>
        /// Returns null for permits without AFF instructor details; otherwise shows the allowed
        /// student weight range, without decimals, in the configured default weight unit.
        /// </summary>
        private VNode InstructorPermitLine(PermitProjection.PermitEntry permit)
        {
            if (permit.PermitInfo.AdditionalInfo is not AffInstructorInfo affInfo)
                return null;

            var weightUnit = Projection<ConfigProjection>.Instance.ManifestConfig.DefaultWeightUnit;

            return DOM.Div(
                $"{affInfo.MinStudentWeight.ToString(weightUnit, "N0")} - {affInfo.MaxStudentWeight.ToString(weightUnit, "N0")} {weightUnit.I()}"
            );
        }

        protected override VNode RenderEditContent()
        {
            if (ShowStudentSelection)
            {
                return DOM.Div(
                    DOM.H3(Tr.SelectStudent),
                    DOM.Fragment(Projection<PersonAttendanceProjection>.Instance.GetCheckedInAFFs(Date)
                    .Select(a =>
                    {
                        var person = Projection<PersonProjection>.Instance[a.Entry.PersonID];
                        // A null permit here later blocks the student when their next level needs
                        // a permit.
                        var permit = Projection<PermitProjection>.Instance[person.PersonID]?.GetPermit(PermitType.TandemStudent);
                        var result = StudentPermitChecker?.CheckPermit(person, permit);

                        // Maps each AFF jump that already includes this student on today's load
                        // sheets to one plus its level index, matched by full name, and takes the
                        // highest; DefaultIfEmpty makes it 0 when there are none. For example, a
                        // jump at index 2 gives 3, so index 3 is offered next.
                        var level = Projection<LoadSheetProjection>.Instance.GetLoadSheetsForDay(Date)
                                .SelectMany(l => l.Jumps.OfType<AffJumpInfo>().Where(j => j.StudentInfo.Students.Any(s => s.PersonID == a.Entry.PersonID)))
                                .Select(j => AffLevels.WithIndex().FirstOrDefault(t => t.Item1.FullName == j.FullName).Item2 + 1).DefaultIfEmpty().Max();
                        // Takes the later of the check-in hint and the load-sheet progress.
                        var nextLevelIdx = Math.Max(a.AffStudentCheckInInfo?.NextAffJumpIndex ?? 0, level);
                        // Clamped to the last level, so with 5 levels an index of 7 offers index
                        // 4.
                        var nextLevel = Projection<ConfigProjection>.Instance.CustomJumpTypesConfig.AffDefinitions[Math.Min(nextLevelIdx, AffLevels.Count() - 1)];

                        var requiresPermit = !nextLevel.PossibleWithoutPermit && permit is null;
                        // A student is clickable only when the currency check allows manifesting
                        // and no missing permit blocks the level.
                        var canClick = (result?.IsManifestable ?? true) && !requiresPermit;
                        var style = (canClick ? Styles.Clickable : ACL.NUI.Styles.CursorNotAllowed) & ACL.NUI.Styles.PX2 & ACL.NUI.Styles.PY1;

                        return DOM.Div(
                        style,
                        () =>
                        {
                            if (!canClick) return;
                            // Applied before reading the student rows because SelectJumpLevel
                            // resizes the lists and may clear them.
                            SelectJumpLevel(nextLevel);
                            var studentForm = Form.Students.FirstOrDefault();

                            // if the selected level needs a permit the student doesn't hold,
                            // the student will not be selected. Otherwise the student should
                            // be selected.
                            var needsPermitButHasNone = !(Form.AffDefinition.Value?.PossibleWithoutPermit ?? false)
                                                               && !(Projection<PermitProjection>.Instance[person.PersonID]?
                                                                        .HasPermit(PermitType.TandemStudent) ?? false);

                            // With no student row, nothing is filled in; setting the ID raises
                            // ValueChanged, which runs StudentSelected.
                            if (studentForm is not null && !needsPermitButHasNone)
                                studentForm.PersonID.Value = a.Entry.PersonID;

                            ShowStudentSelection = false;
                        },
                            DOM.Row(ACL.NUI.Styles.GapX2,
                                DOM.Text(person?.NickLastNameOrganization),
                                DOM.Text(nextLevel.FullName, ACL.NUI.Styles.FontBold),
                                DOM.Text(Projection<PersonProjection>.Instance[a.AffStudentCheckInInfo?.RequestedInstructor ?? default]?.NickLastNameOrganization)
                            ),
                            DOM.Row(DOM.Text(requiresPermit ? Tr.DoesNotHavePermit : result?.AttentionText, ACL.MUI.BasicStyles.DangerText))
                        );
                    })),
                    DOM.Text(Tr.ContinueWithoutSelection, ACL.NUI.Styles.PX2 & ACL.NUI.Styles.PY1 & Styles.Clickable, () => ShowStudentSelection = false)

                );
            }
            else
            {
                // Normal edit view, shown once the picker is dismissed or was never enabled.
                return DOM.Div(
                    DOM.H3(Tr.AffJump),
                    RenderAltitudeSelection(Form.Altitude),
                    RenderJumpSelection(),
                    RenderPeople(),
                    RenderButtons()
                );
            }
        }

        /// <summary>
        /// Config decides whether students or instructors are listed first; both use the current
        /// level's limits.
        /// </summary>
        private VNode RenderPeople()
        {
            VNode RenderAffInstructors()
                => RenderInstructors(Form.AffDefinition.Value, Form.Instructors);

            VNode RenderAffStudents()
                => RenderStudents(Form.AffDefinition.Value, Form.Students);

            if (Projection<ConfigProjection>.Instance.ManifestConfig.JumpEdit.AffJump.DisplayStudentsOnTop)
                return DOM.Fragment(
                    RenderAffStudents(), RenderAffInstructors());
            return DOM.Fragment(
                    RenderAffInstructors(), RenderAffStudents());
        }

        private VNode RenderInstructors(AffDefinition affDef, FormList<StaffMemberSelectionForm> instructors)
        {
            // Coach permit holders qualify only when the level allows it; otherwise an ISP tandem
            // instructor permit is required.
            var permitType = affDef?.PossibleWithCoachPermit is true ? PermitType.TandemCoach : PermitType.IspTandemInstructor;

            return RenderList<StaffMemberSelectionForm>(ListType.Instructor, Tr.AffInstructor, Tr.AffInstructors,
                                                        affDef?.MinInstructors,
                                                        affDef?.MaxInstructors,
                                                        permitType,
                                                        instructors,
                                                        InstructorPermitLine);
        }

        private VNode RenderStudents(AffDefinition affDef, FormList<JumperSelectionForm> students)
        {
            // Levels possible without a permit require no permit type for students.
            var permitType = affDef?.PossibleWithoutPermit is true ? PermitType.None : PermitType.TandemStudent;

            return RenderList<JumperSelectionForm>(ListType.Student, Tr.AffStudent, Tr.AffStudents,
                                                   affDef?.MinStudents,
                                                   affDef?.MaxStudents,
                                                   permitType,
                                                   students);
        }

        /// <summary>
        /// Applies a level: stores it, adapts both lists to the level's minimum and maximum counts,
        /// and passes a selector to clear people only when the permit requirement became stricter
        /// than for the previous level.
        /// </summary>
        private void SelectJumpLevel(AffDefinition affDefinition)
        {
            Form.AffDefinition.Value = affDefinition;

            // Instructors are checked again only when moving from a level allowing coach permits
            // to one that does not.
            bool resetInstructors = PreviouslyPossibleWithCoachPermit &&
                                    !affDefinition.PossibleWithCoachPermit;
            bool resetStudents = !PreviouslyNeededStudentPermit && // if previously, no permit student needed
                                 !affDefinition.PossibleWithoutPermit; // permit is now needed

            AdaptPersonSelection<StaffMemberSelectionForm>(
                Form.Instructors,
                MinPerson: affDefinition.MinInstructors,
                MaxPerson: affDefinition.MaxInstructors,
                PersonSelector: resetInstructors ? CreatePermitCheck(PermitType.IspTandemInstructor) : null
            );
            AdaptPersonSelection<JumperSelectionForm>(
                Form.Students,
                MinPerson: affDefinition.MinStudents,
                MaxPerson: affDefinition.MaxStudents,
                PersonSelector: resetStudents ? CreatePermitCheck(PermitType.TandemStudent) : null,
                onAdd: f => f.PersonID.ValueChanged += StudentSelected
            );

            // Updated after adapting, so the next call compares against this level.
            PreviouslyPossibleWithCoachPermit = affDefinition.PossibleWithCoachPermit;
            PreviouslyNeededStudentPermit = !affDefinition.PossibleWithoutPermit;

            // A level without a default altitude keeps the current altitude.
            Form.Altitude.Value = affDefinition.DefaultAltitude ?? Form.Altitude.Value;
        }

        /// <summary>
        /// With a level set, shows it as one clickable row that clears it; otherwise shows one icon
        /// per level that applies it.
        /// </summary>
        private VNode RenderJumpSelection()
        {
            var jumperType = JumperType.Solo;
            var affDefinition = Form.AffDefinition.Value;

            if (affDefinition is not null)
            {
                // Resets the altitude to the config default only if it still equals the level's
                // default, keeping a user-edited altitude; the person lists and flags stay as they
                // are.
                void Click()
                {
                    var defaultAltitude = Form.AffDefinition.Value?.DefaultAltitude;
                    if (defaultAltitude is not null && defaultAltitude == Form.Altitude.Value)
                        Form.Altitude.Value = Projection<ConfigProjection>.Instance.ManifestConfig.DefaultAltitude;
                    Form.AffDefinition.Value = null;
                }

                return DOM.Row(ACL.MUI.BasicStyles.AlignItemsBaseline,
                               Click,
                               ManifestController.RenderJumperIcon(jumperType, affDefinition.Abbreviation, null, null, false, false, false, false),
                               DOM.Text(affDefinition.FullName, ManifestStyles.JumpTypeSelectionText)
                ).WithTooltip(affDefinition.FullName);
            }

            return DOM.Row(ManifestStyles.JumpTypeSelection,
                Projection<ConfigProjection>.Instance.CustomJumpTypesConfig.AffDefinitions
                    .Select(l =>
                    {
                        void Click() => SelectJumpLevel(l);

                        return DOM.Div(
                                   ManifestController.RenderJumperIcon(jumperType, l.Abbreviation, Click, null, false, false, false, false)
                               ).WithTooltip(l.FullName);
                    }));
        }

        /// <summary>
        /// Fills only the first instructor row, and only while it is empty, so a chosen instructor
        /// is never overwritten; the row is marked as a request.
        /// </summary>
        private void StudentSelected(BaseEditField<AggregateID<BC.Person.Person>> _sender, ValueChangedEventArgs<AggregateID<BC.Person.Person>> e)
        {
            // if the selected student has requested an instructor at check in,
            // the instructor will be preselected.
            var preselectedInstr = Projection<PersonAttendanceProjection>.Instance[e.NewValue]?[Date]?.AffStudentCheckInInfo?.RequestedInstructor;
            if (preselectedInstr is not null &&
                Form.Instructors.FirstOrDefault() is { } instrForm &&
                instrForm.PersonID.Value == default(AggregateID<BC.Person.Person>))
            {
                instrForm.PersonID.Value = preselectedInstr.Value;
                instrForm.IsRequest.Value = true;
            }
        }

        protected override IEnumerable<AggregateID<BC.Person.Person>> GetPersons()
        {
            // Instructors first, then students; each row's ID is yielded as is, including unset
            // ones.
            foreach (var person in Form.Instructors.Cast<PersonSelectionForm>().Concat(Form.Students))
                yield return person.PersonID.Value;
        }

        /// <summary>
        /// The predicate returns true for people with no permit record or without the given permit.
        /// </summary>
        internal static Func<AggregateID<BC.Person.Person>, bool> CreatePermitCheck(PermitType permitType)
            => personID =>
            {
                var person = Projection<BC.Permit.PermitProjection>.Instance[personID];
                return person is null || !person.HasPermit(permitType);
            };

        /// <summary>
        /// Combines a weight-range check against the selected students with the general skydiver
        /// currency check.
        /// </summary>
        private class AffInstructorPermitChecker : IPermitChecker
        {
            private readonly AffJumpEdit jumpEdit;
            private readonly IPermitChecker SkydiverPermitCurrencyChecker;

            public AffInstructorPermitChecker(AffJumpEdit jumpEdit)
            {
                this.jumpEdit = jumpEdit;
                SkydiverPermitCurrencyChecker = new SkydiverPermitCurrencyChecker(this.jumpEdit);
            }

            public PermitCheckResult CheckPermit(PersonProjection.PersonEntry person, PermitProjection.PermitEntry permit)
            {
                var result = new PermitCheckResult(
                    !IsPermitMatching(permit),
                    false,
                    null,
                    true
                );

                // The weight result and the currency result are merged with the result type's &
                // operator.
                return result & SkydiverPermitCurrencyChecker.CheckPermit(person, permit);
            }

            /// <summary>
            /// Counts as matching when no selected student has a positive weight on the jump date
            /// or the permit carries no AFF details.
            /// </summary>
            private bool IsPermitMatching(PermitProjection.PermitEntry permit)
            {
                // weights for mismatching weight messages
                var studentWeights = jumpEdit.Form.Students
                    .Select(s => Projection<PersonProjection>.Instance[s.PersonID.Value])
                    .WhereNotNull()
                    .Select(p => p.GetWeightAt(jumpEdit.Date)?.Weight ?? default)
                    .Where(w => w.Value > 0)
                    .ToArray();

                if (studentWeights.Length == 0 ||
                    permit.PermitInfo.AdditionalInfo is not AffInstructorInfo affInfo)
                    return true;

                // A zero bound means no limit on that side; with a minimum of 60 and students of
                // 55 and 70, the lightest (55) fails.
                if (affInfo.MinStudentWeight.Value != 0 &&
                    affInfo.MinStudentWeight > studentWeights.Min())
                    return false;

                if (affInfo.MaxStudentWeight.Value != 0 &&
                    affInfo.MaxStudentWeight < studentWeights.Max())
                    return false;

                return true;
            }
        }

        private class AffStudentPermitChecker : IPermitChecker
        {
            private readonly AffJumpEdit window;
            public AffStudentPermitChecker(AffJumpEdit window) => this.window = window;

            public PermitCheckResult CheckPermit(PersonProjection.PersonEntry person, PermitProjection.PermitEntry permit)
            {
                var daysForAffStudentCurrency = Projection<ConfigProjection>.Instance.LicensesAndPermitsConfig.GetJumpPermissionCurrency(JumpCurrencyType.AffStudent);
                // A currency of zero days turns the check off; a missing person is also passed.
                if (person is null || daysForAffStudentCurrency == 0)
                    return PermitCheckResult.Default;

                int? days = person.GetDaysSinceLastJump(Projection<LoadSheetProjection>.Instance, window.Date);
                // A student with no recorded jump is flagged rather than blocked outright.
                if (days is null)
                    return new(false, true, Tr.NoLastJumpDate, true);

                // With a 30-day currency, 30 days passes and 31 days is flagged with the day
                // count.
                if (days <= daysForAffStudentCurrency)
                    return PermitCheckResult.Default;

                return new(false, true, Tr.DaysSinceLastJump(days.Value), true);
            }
        }

        /// <summary>
        /// Holds the editable jump state and builds the AffJumpInfo and attendance commands from
        /// it.
        /// </summary>
        public class AffJumpForm : JumpForm<AffJumpInfo>, IJumpForm
        {
            private ManifestConfigInfo Config => Projection<ConfigProjection>.Instance.ManifestConfig;

            public AltitudeEditField Altitude { get; }
            public EditField<AffDefinition> AffDefinition { get; }
            public FormList<StaffMemberSelectionForm> Instructors { get; }
            public FormList<JumperSelectionForm> Students { get; }

            public AffJumpForm(AffJumpInfo info, ValueChangedEventHandler<AggregateID<BC.Person.Person>> onStudentChange) : base(info)
            {
                // Existing jumps keep their altitude; new ones start at the config default.
                Altitude = new(() => Entry?.JumpAltitude ?? Config.DefaultAltitude, Config.DefaultAltitudeUnit);
                AffDefinition = new(
                    GetOriginalAffDefinition,
                    Validator: d => d == null ? new(true, Tr.SelectAnAffLevel) : ErroneousState.False
                );
                Instructors = new(() =>
                    Entry?.InstructorInfo.Instructors.Select(i => new StaffMemberSelectionForm(i))
                );
                // Each initial student row gets the change handler, matching rows added later by
                // SelectJumpLevel.
                Students = new(() => Entry?.StudentInfo.Students.Select(s =>
                {
                    var form = new JumperSelectionForm(s);
                    form.PersonID.ValueChanged += onStudentChange;
                    return form;
                }));

                RegisterForms(Instructors, Students);
            }

            private AffDefinition GetOriginalAffDefinition()
            {
                var jumpDef = base.Entry?.GetDefinition();
                // The default definition is shown as no level, so the validator forces a real
                // choice.
                if (jumpDef == BC.Manifest.Config.AffDefinition.Default)
                    return null;
                return jumpDef;
            }

            /// <summary>
            /// Rebuilds the entry from the current fields, keeping the existing jump ID or the
            /// default one for a new jump.
            /// </summary>
            protected override AffJumpInfo GetCurrentEntry()
                => GetInfo(Entry?.JumpID ?? default);

            public override AffJumpInfo GetInfo(AggregateID<IJump> jumpID)
                => AffJumpInfo.FromDefinition(
                    jumpID,
                    Altitude.Value,
                    AffDefinition.Value,
                    Instructors.Select(i => i.GetInfo()),
                    Students.Select(s => s.GetInfo()));

            /// <summary>
            /// Instructors holding a tandem coach permit get no clock-in command; every student row
            /// gets a check-in command.
            /// </summary>
            protected override IEnumerable<ICommand> GetAttendanceCommands()
            {
                return Instructors
                    .Where(f => !TandemCoachPermitEqual(f.PersonID.Value))
                    .Select(f => GetClockInCommand(f.PersonID.Value))
                    .Concat(
                        Students.Select(f => GetCheckInCommand(f.PersonID.Value)));
            }

            /// <summary>
            /// True only when the person has a permit record and it returns a permit whose type is
            /// tandem coach.
            /// </summary>
            internal static bool TandemCoachPermitEqual(AggregateID<BC.Person.Person> personID)
            {
                var person = Projection<PermitProjection>.Instance[personID];
                if (person is null)
                    return false;

                var coachPermit = person.GetPermit(PermitType.TandemCoach);
                if (coachPermit is null)
                    return false;

                return coachPermit.PermitInfo.Type == PermitType.TandemCoach;
            }
        }
    }
}
