/*
 * Drives the edit window for a tandem-instructor training jump, whose form holds an altitude, a
 * chosen training definition, an examiner list and a candidate list. Picking a definition icon
 * stores it, adapts both person lists to its minimum and maximum counts, applies its default
 * altitude and remembers whether it used the apparatus parachute type. Clicking the selected
 * definition clears it again. Both lists share one permit checker, which picks its currency check
 * from the chosen definition's parachute type. The form rebuilds the jump info from its fields and
 * issues clock-in commands for examiners and check-in commands for candidates.
 */
using System.Collections.Generic;
using System.Linq;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.UI;
using ACL.UI.React;
using BC;
using BC.Manifest.Config;
using BC.Manifest.LoadSheet;
using BC.Manifest.Person;
using BC.Permit;
using JetBrains.Annotations;

namespace MainApp.Manifest.Controller.Backend.ManifestView;

internal class TandemInstructorTrainingJumpEdit : TrainingJumpEdit
{

    /// <summary>
    /// True when the most recently chosen definition uses the apparatus parachute type; the next
    /// selection reads it to build the per-person predicate passed to AdaptPersonSelection.
    /// </summary>
    private bool PreviouslyUsedTandemParachute;

    public TandemInstructorTrainingJumpEdit(DateOnly date, JumperWrapper jumperWrapper) : base(date, jumperWrapper)
    {
        // The `as` cast yields null when there is no jump or the jump is of another type, so the
        // form then starts without an existing entry.
        Form = new(jumperWrapper.Jumper?.Jump as TandemInstructorTrainingJumpInfo);
        // One checker instance serves both examiners and candidates.
        InstructorPermitChecker = StudentPermitChecker = new CourseJumpCurrencyChecker(this);
        // Seeded from the stored definition, so switching away from an existing apparatus jump is
        // handled like switching away from a freshly chosen one.
        PreviouslyUsedTandemParachute = Form.TitDefinition.Value?.ParachuteType == CourseJumpParachuteType.UspaApparatus;
    }

    /// <summary>
    /// The initializer runs before the base constructor, so Form is null until this class's
    /// constructor body assigns it.
    /// </summary>
    public override TandemInstructorTrainingJumpForm Form { get; } = null!;

    protected override VNode RenderEditContent()
    {
        return DOM.Div
        (
            DOM.H3(Tr.CourseJump),
            RenderAltitudeSelection(Form.Altitude),
            RenderJumpSelection(Form.TitDefinition, Form.Instructors, Form.Students),
            RenderInstructors(Form.TitDefinition.Value, Form.Instructors),
            RenderStudents(Form.TitDefinition.Value, Form.Students),
            RenderButtons()
        );
    }

    private VNode RenderInstructors(TandemInstructorTrainingDefinition titDef, FormList<EditWindowWithPersons.StaffMemberSelectionForm> instructors)
    {
        return RenderList
        (
            ListType.Instructor,
            Tr.Examiner,
            Tr.Examiners,
            titDef?.MinInstructors,
            titDef?.MaxInstructors,
            PermitType.TandemInstructor,
            instructors
        );
    }

    private VNode RenderStudents(TandemInstructorTrainingDefinition titDef, FormList<EditWindowWithPersons.JumperSelectionForm> students)
    {
        return RenderList
        (
            ListType.Student,
            Tr.Candidate,
            Tr.Candidates,
            titDef?.MinStudents,
            titDef?.MaxStudents,
            PermitType.TandemInstructor,
            students
        );
    }

    /// <summary>
    /// With a definition set, this renders only that definition as a row that clears it on click.
    /// Otherwise it renders one icon per configured definition, and `?.Select` gives null when none
    /// are configured.
    /// </summary>
    public VNode RenderJumpSelection(EditField<TandemInstructorTrainingDefinition> titDefField, FormList<EditWindowWithPersons.StaffMemberSelectionForm> instructors, FormList<EditWindowWithPersons.JumperSelectionForm> students)
    {
        var jumperType = JumperType.TandemInstructorTraining;
        var titDefinition = titDefField.Value;
        if (titDefinition is not null)
            return DOM.Row(BasicStyles.AlignItemsBaseline, () =>
                {
                    // reset the altitude only if it still holds the default of the chosen definition
                    if (titDefField.Value?.DefaultAltitude == Form.Altitude.Value)
                        Form.Altitude.Value = Projection<BC.Manifest.Config.ConfigProjection>.Instance.ManifestConfig.DefaultAltitude;
                    // Clearing the field makes its validator report the "select a level" error.
                    titDefField.Value = null;
                },
                ManifestController.RenderJumperIcon(jumperType, titDefinition.Abbreviation),
                DOM.Text(titDefinition.FullName, ManifestStyles.JumpTypeSelectionText)
            ).WithTooltip(titDefinition.FullName);

        return DOM.Row
        (
            ManifestStyles.JumpTypeSelection,
            Projection<BC.Manifest.Config.ConfigProjection>.Instance.CustomJumpTypesConfig.TandemInstructorTrainingDefinitions?.Select(l => DOM.Div
            (
                ManifestController.RenderJumperIcon(jumperType, l.Abbreviation, () =>
                    {
                        var needsRemoval = PreviouslyUsedTandemParachute;
                        titDefField.Value = l;
                        AdaptPersonSelection
                        (
                            instructors,
                            l.MinInstructors,
                            l.MaxInstructors,
                            _ => needsRemoval,
                            null
                        );
                        AdaptPersonSelection
                        (
                            students,
                            l.MinStudents,
                            l.MaxStudents,
                            _ => needsRemoval,
                            null
                            );
                        // A definition without a default altitude keeps the current altitude, e.g.
                        // 3500 stays 3500.
                        Form.Altitude.Value = l.DefaultAltitude ?? Form.Altitude.Value;
                        PreviouslyUsedTandemParachute = l.ParachuteType == CourseJumpParachuteType.UspaApparatus;
                    }
                )
            ).WithTooltip(l.FullName))
        );
    }

    protected override IEnumerable<AggregateID<BC.Person.Person>> GetPersons()
    {
        // The cast to the shared base type lets the staff and jumper forms be concatenated into
        // one sequence of person IDs.
        return Form.Instructors.Cast<EditWindowWithPersons.PersonSelectionForm>().Concat(Form.Students).Select(f => f.PersonID.Value);
    }

    private class CourseJumpCurrencyChecker : EditWindowWithPersons.IPermitChecker
    {
        private TandemInstructorTrainingJumpEdit Window { get; }
        public CourseJumpCurrencyChecker([NotNull] TandemInstructorTrainingJumpEdit window)
        {
            this.Window = window;
        }

        /// <summary>
        /// Re-reads the definition on every call, so a change of selection immediately changes
        /// which check applies.
        /// </summary>
        public PermitCheckResult CheckPermit(PersonProjection.PersonEntry person, PermitProjection.PermitEntry permit)
        {
            // With no definition chosen, the Sparc check is used.
            var parachute = this.Window.Form.TitDefinition.Value?.ParachuteType ?? CourseJumpParachuteType.UspaSparc;
            return parachute switch
            {
                CourseJumpParachuteType.UspaSparc   => UspaCurrencyChecker.Check(person, permit, this.Window.Date),
                CourseJumpParachuteType.UspaApparatus => UspaCurrencyChecker.CheckUspa(person, permit, this.Window.Date),
                _ => throw ThrowHelper.ParachuteInfoTypeNotHandled(parachute)
            };
        }
    }

    #region forms

    public class TandemInstructorTrainingJumpForm : JumpForm<TandemInstructorTrainingJumpInfo>
    {
        private ManifestConfigInfo Config => Projection<BC.Manifest.Config.ConfigProjection>.Instance.ManifestConfig;

        // the additional editfields required

        public AltitudeEditField Altitude { get; }
        public EditField<TandemInstructorTrainingDefinition> TitDefinition { get; }
        public FormList<EditWindowWithPersons.StaffMemberSelectionForm> Instructors { get; }
        public FormList<EditWindowWithPersons.JumperSelectionForm> Students { get; }

        public TandemInstructorTrainingJumpForm(TandemInstructorTrainingJumpInfo info)
            : base(info)
        {
            // Starts from the entry's altitude, or from the configured default for a new jump.
            this.Altitude = new AltitudeEditField(() => this.Entry?.JumpAltitude ?? this.Config.DefaultAltitude, this.Config.DefaultAltitudeUnit);
            // The validator marks a null definition as an error, so the jump cannot pass
            // validation without a level.
            this.TitDefinition = new EditField<TandemInstructorTrainingDefinition>
            (
                GetOriginalTitDefinition,
                null,
                d => d == null ? new ErroneousState(true, Tr.SelectALevel) : ErroneousState.False
            );
            this.Instructors = new FormList<EditWindowWithPersons.StaffMemberSelectionForm>(() => this.Entry?.InstructorInfo.Instructors.Select(s => new EditWindowWithPersons.StaffMemberSelectionForm(s)));
            this.Students = new FormList<EditWindowWithPersons.JumperSelectionForm>(() => this.Entry?.StudentInfo.Students.Select(j => new EditWindowWithPersons.JumperSelectionForm(j)));
            this.RegisterForms(Instructors, Students);
        }

        private TandemInstructorTrainingDefinition GetOriginalTitDefinition()
        {
            var entryDefinition = this.Entry?.GetDefinition();
            // A stored default definition counts as "none chosen", so the window shows the picker
            // and validation asks for a level.
            if (entryDefinition == TandemInstructorTrainingDefinition.Default)
                return null; // no explicit definition chosen
            return entryDefinition;
        }

        /// <summary>
        /// A new jump with no entry uses the default jump ID.
        /// </summary>
        protected override TandemInstructorTrainingJumpInfo GetCurrentEntry() => GetInfo(this.Entry?.JumpID ?? default);

        public override TandemInstructorTrainingJumpInfo GetInfo(AggregateID<IJump> jumpID)
        {
            return TandemInstructorTrainingJumpInfo.FromDefinition
            (
                jumpID,
                Altitude.Value, 
                TitDefinition.Value,
                Instructors.Select(f => f.GetInfo()),
                Students.Select(f => f.GetInfo())
            );
        }

        /// <summary>
        /// Examiners are staff and get clock-in commands; candidates are jumpers and get check-in
        /// commands.
        /// </summary>
        protected override IEnumerable<ICommand> GetAttendanceCommands()
        {
            return
                Instructors.Select(f => GetClockInCommand(f.PersonID.Value))
                .Concat(Students.Select(f => GetCheckInCommand(f.PersonID.Value)));

        }
    }

    #endregion
}
