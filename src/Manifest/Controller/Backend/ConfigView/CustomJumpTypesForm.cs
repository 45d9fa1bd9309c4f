/*
 * Edits the custom jump type settings as five lists of per-entry forms: observers, specialty
 * jumps, AFF levels, tandem instructor trainings and course types. Each list is filled from the
 * current config through GetConfig, and each entry form seeds its fields from one definition
 * record. Render lays out every list with reorder, delete and copy controls, plus an Add button
 * that starts a new entry from that type's Default. GetNewConfig reads each entry back through
 * GetInfo to build a fresh CustomJumpTypesConfigInfo. The AFF and tandem instructor training
 * entries share their common fields and layout through an abstract training base form.
 */
using System;
using System.Linq;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.UI.React;
using ACL.Units;
using BC;
using BC.Manifest.Config;
using BC.Manifest.LoadSheet;
using static ACL.MUI.DOM;

namespace MainApp.Manifest.Controller.Backend.ConfigView;

internal partial class CustomJumpTypesForm : ConfigForm<CustomJumpTypesConfigInfo>
{
    /// <summary>
    /// Each list holds one entry form per definition, in display order, and that order is carried
    /// into the saved arrays by GetNewConfig.
    /// </summary>
    private readonly FormList<ObserverDefinitionForm> ObserverDefinitions;
    private readonly FormList<SpecialtyJumpDefinitionForm> SpecialtyJumpDefinitions;
    private readonly FormList<AffDefinitionForm> AffDefinitions;
    private readonly FormList<TandemInstructorTrainingDefinitionForm> TandemInstructorTrainingDefinitions;
    private readonly FormList<CourseTypeDefinitionForm> CourseTypeDefinitions;

    public CustomJumpTypesForm(Func<CustomJumpTypesConfigInfo> getConfig)
        : base(getConfig)
    {
        // The factories are lambdas, so GetConfig is called when FormList invokes them, not while
        // this constructor runs. EmptyIfNull lets a null array in the config show as an empty
        // list.
        ObserverDefinitions = new FormList<ObserverDefinitionForm>(() => GetConfig().ObserverDefinitions.EmptyIfNull().Select(o => new ObserverDefinitionForm(o)));
        SpecialtyJumpDefinitions = new FormList<SpecialtyJumpDefinitionForm>(() => GetConfig().SpecialtyJumpDefinitions.EmptyIfNull().Select(s => new SpecialtyJumpDefinitionForm(s)));
        AffDefinitions = new FormList<AffDefinitionForm>(() => GetConfig().AffDefinitions.Select(a => new AffDefinitionForm(a)));
        TandemInstructorTrainingDefinitions = new FormList<TandemInstructorTrainingDefinitionForm>(() => GetConfig().TandemInstructorTrainingDefinitions.EmptyIfNull().Select(t => new TandemInstructorTrainingDefinitionForm(t)));
        CourseTypeDefinitions = new FormList<CourseTypeDefinitionForm>(() => GetConfig().CourseTypeDefinitions.EmptyIfNull().Select(c => new CourseTypeDefinitionForm(c)));

        RegisterForms(ObserverDefinitions, SpecialtyJumpDefinitions, AffDefinitions, TandemInstructorTrainingDefinitions, CourseTypeDefinitions);
    }

    /// <summary>
    /// Builds the new config from the entries as they now stand, keeping their list order. Four of
    /// the lists become null when they have no entries: deleting every observer row yields null
    /// ObserverDefinitions, which the constructor's EmptyIfNull reads back as an empty list. The
    /// AFF list is passed as an array in every case, with zero length when empty.
    /// </summary>
    protected override CustomJumpTypesConfigInfo GetNewConfig()
    {
        return new CustomJumpTypesConfigInfo(ObserverDefinitions.Count == 0 ? null : ObserverDefinitions.Select(s => s.GetInfo()).ToArray(),
                                             SpecialtyJumpDefinitions.Count == 0 ? null : SpecialtyJumpDefinitions.Select(s => s.GetInfo()).ToArray(),
                                             AffDefinitions.Select(a => a.GetInfo()).ToArray(),
                                             TandemInstructorTrainingDefinitions.Count == 0 ? null : TandemInstructorTrainingDefinitions.Select(t => t.GetInfo()).ToArray(),
                                             CourseTypeDefinitions.Count == 0 ? null : CourseTypeDefinitions.Select(c => c.GetInfo()).ToArray());
    }

    /// <summary>
    /// Renders one row per entry: the up/down reorder control, the entry's own fields, a trash icon
    /// that removes that entry, and a copy button that adds f.Clone() to the same list. The
    /// constraints on T exist so that both Clone and Render can be called on any entry type.
    /// </summary>
    private static VNode RenderForms<T>(FormList<T> list) where T : Form, ICloneableForm<T>, IRenderableForm
    {
        return DOM.Fragment(list.Select(f => DOM.Row(BasicStyles.GoldenRodAlternating,
                                                     list.RenderUpDownHorizontal(f),
                                                     f.Render(),
                                                     ConfigController.RenderTrashIcon(() => list.Remove(f)),
                                                     DOM.IconButton(IconButtonType.ContentCopy, () => list.Add(f.Clone()))
                                                    )
                               )
                           );
    }

    /// <summary>
    /// Builds the five sections in a fixed order, each with a header, its rows and an Add button.
    /// Each Add button creates an entry form from the matching definition type's Default record.
    /// </summary>
    public override VNode Render()
    {
        return DOM.Div(BasicStyles.WidthFitContent,
                       DOM.Div(BasicStyles.ChildContainer,
                               DOM.H4(Tr.Observer.ToString(), Styles.HeaderStyle),
                               RenderForms(ObserverDefinitions),
                               DOM.Button(T.Add, onClick: () => ObserverDefinitions.Add(new ObserverDefinitionForm(ObserverDefinition.Default)))),

                       DOM.Div(BasicStyles.ChildContainer,
                               DOM.H4(Tr.SpecialtyJumps, Styles.HeaderStyle),
                               RenderForms(SpecialtyJumpDefinitions),
                               DOM.Button(T.Add, onClick: () => SpecialtyJumpDefinitions.Add(new SpecialtyJumpDefinitionForm(SpecialtyJumpDefinition.Default)))),

                       DOM.Div(BasicStyles.ChildContainer,
                               DOM.H4(Tr.AffLevels, Styles.HeaderStyle),
                               RenderForms(AffDefinitions),
                               DOM.Button(T.Add, onClick: () => AffDefinitions.Add(new AffDefinitionForm(AffDefinition.Default)))),

                       DOM.Div(BasicStyles.ChildContainer,
                               DOM.H4(Tr.Course, Styles.HeaderStyle),
                               RenderForms(TandemInstructorTrainingDefinitions),
                               DOM.Button(T.Add, onClick: () => TandemInstructorTrainingDefinitions.Add(new TandemInstructorTrainingDefinitionForm(TandemInstructorTrainingDefinition.Default)))),

                       DOM.Div(BasicStyles.ChildContainer,
                               DOM.H4(Tr.CourseType, Styles.HeaderStyle),
                               RenderForms(CourseTypeDefinitions),
                               DOM.Button(T.Add, onClick: () => CourseTypeDefinitions.Add(new CourseTypeDefinitionForm(CourseTypeDefinition.Default)))));
    }

    /// <summary>
    /// A numeric value of zero means no default altitude. For example, 0 in any unit returns null,
    /// while 1200 keeps both the number and its unit. This pairs with the constructors, which show
    /// a null DefaultAltitude as 0 in the default AltitudeUnit, so an unset altitude stays null
    /// after a save.
    /// </summary>
    private static Altitude? GetConfigValue(AltitudeEditField field)
    {
        return field.Value.Value != 0m ? field.Value : null;
    }

    /// <summary>
    /// Entry form for one observer definition. Its fields are seeded from info through getter
    /// lambdas, and GetInfo rebuilds the record from the edited values.
    /// </summary>
    private class ObserverDefinitionForm : Form, ICloneableForm<ObserverDefinitionForm>, IRenderableForm
    {
        private readonly EditField<string> FullName;
        private readonly EditField<string> Abbreviation;
        private readonly BoolEditField NoTicketNeeded;

        public ObserverDefinitionForm(ObserverDefinition info) : base(false)
        {
            // The identity parser keeps the text exactly as typed, with no trimming, unlike the
            // training forms' ParseAndTrim. ErroneousState.NoWhiteSpaceString is supplied as the
            // field's error state.
            FullName = new EditField<string>(
                                             () => info.FullName,
                                             s => s,
                                             ErroneousState.NoWhiteSpaceString);

            Abbreviation = new EditField<string>(
                                                 () => info.Abbreviation,
                                                 s => s,
                                                 ErroneousState.NoWhiteSpaceString);

            NoTicketNeeded = new BoolEditField(
                                               () => info.NoTicketNeeded);
        }

        public VNode Render()
        {
            return DOM.Row(FullName.Render(Tr.FullName),
                           Abbreviation.Render(Tr.Abbreviation, BasicStyles.W10C),
                           NoTicketNeeded.Render(Tr.NoTicketNeeded));
        }

        /// <summary>
        /// Reads the current field values, including unsaved edits, into a new record. Clone then
        /// seeds a separate form from that snapshot, so the copy and the original can be edited
        /// independently.
        /// </summary>
        public ObserverDefinition GetInfo() => new ObserverDefinition(FullName.Value, Abbreviation.Value, NoTicketNeeded.Value);
        public ObserverDefinitionForm Clone() => new ObserverDefinitionForm(GetInfo());
    }

    /// <summary>
    /// Entry form for a course type. It has the same name and abbreviation handling as the observer
    /// form but no ticket flag.
    /// </summary>
    private class CourseTypeDefinitionForm : Form, ICloneableForm<CourseTypeDefinitionForm>, IRenderableForm
    {
        private readonly EditField<string> FullName;
        private readonly EditField<string> Abbreviation;

        public CourseTypeDefinitionForm(CourseTypeDefinition info) : base(false)
        {
            FullName = new EditField<string>(
                                             () => info.FullName,
                                             s => s,
                                             ErroneousState.NoWhiteSpaceString);

            Abbreviation = new EditField<string>(
                                                 () => info.Abbreviation,
                                                 s => s,
                                                 ErroneousState.NoWhiteSpaceString);
        }

        public VNode Render()
        {
            return DOM.Row(FullName.Render(Tr.FullName),
                           Abbreviation.Render(Tr.Abbreviation, BasicStyles.W10C));
        }

        /// <summary>
        /// Clone round-trips through GetInfo, so a copy starts from the entry's current values
        /// rather than from the values it was loaded with.
        /// </summary>
        public CourseTypeDefinition GetInfo() => new CourseTypeDefinition(FullName.Value, Abbreviation.Value);
        public CourseTypeDefinitionForm Clone() => new CourseTypeDefinitionForm(GetInfo());
    }

    /// <summary>
    /// Entry form for a specialty jump. It has the observer form's fields plus an optional default
    /// altitude.
    /// </summary>
    private class SpecialtyJumpDefinitionForm : Form, ICloneableForm<SpecialtyJumpDefinitionForm>, IRenderableForm
    {
        private readonly EditField<string> FullName;
        private readonly EditField<string> Abbreviation;
        private readonly BoolEditField NoTicketNeeded;
        protected readonly AltitudeEditField DefaultAltitude;

        public SpecialtyJumpDefinitionForm(SpecialtyJumpDefinition info) : base(false)
        {
            FullName = new EditField<string>(
                                             () => info.FullName,
                                             s => s,
                                             ErroneousState.NoWhiteSpaceString);

            Abbreviation = new EditField<string>(
                                                 () => info.Abbreviation,
                                                 s => s,
                                                 ErroneousState.NoWhiteSpaceString);

            NoTicketNeeded = new BoolEditField(
                                               () => info.NoTicketNeeded);

            // A missing altitude is shown as zero in the default AltitudeUnit. The second
            // argument, the configured manifest default altitude unit, is read from the projection
            // when each form is constructed.
            DefaultAltitude = new AltitudeEditField(
                                                    () => info.DefaultAltitude ?? new Altitude(0m, default(AltitudeUnit)),
                                                    Projection<ConfigProjection>.Instance.ManifestConfig.DefaultAltitudeUnit,
                                                    null);
        }

        public VNode Render()
        {
            return DOM.Row(FullName.Render(Tr.FullName),
                           Abbreviation.Render(Tr.Abbreviation, BasicStyles.W10C),
                           NoTicketNeeded.Render(Tr.NoTicketNeeded),
                           DefaultAltitude.Render(Tr.DefaultAltitude, BasicStyles.W8C));
        }

        /// <summary>
        /// GetConfigValue turns a zero altitude back into null before the record is built.
        /// </summary>
        public SpecialtyJumpDefinition GetInfo() => new SpecialtyJumpDefinition(FullName.Value, Abbreviation.Value, NoTicketNeeded.Value, GetConfigValue(DefaultAltitude));
        public SpecialtyJumpDefinitionForm Clone() => new SpecialtyJumpDefinitionForm(GetInfo());
    }

    /// <summary>
    /// Holds the fields shared by the AFF and tandem instructor training entry forms. Subclasses
    /// add their own fields, place RenderParts inside their Render layout, and pass these protected
    /// fields into their records' constructors in GetInfo.
    /// </summary>
    private abstract class TrainingDefinitionForm : Form
    {
        protected readonly EditField<string> FullName;
        protected readonly EditField<string> Abbreviation;
        protected readonly EditField<int> MinInstructors;
        protected readonly EditField<int> MaxInstructors;
        protected readonly EditField<int> MinStudents;
        protected readonly EditField<int> MaxStudents;
        protected readonly AltitudeEditField DefaultAltitude;

        protected TrainingDefinitionForm(TrainingDefinition info) : base(false)
        {
            // Unlike the other entry forms, training names go through ParseAndTrim, so surrounding
            // whitespace is removed before the value is stored.
            FullName = new EditField<string>(
                                             () => info.FullName,
                                             ParseAndTrim,
                                             ErroneousState.NoWhiteSpaceString);

            Abbreviation = new EditField<string>(
                                                 () => info.Abbreviation,
                                                 ParseAndTrim,
                                                 ErroneousState.NoWhiteSpaceString);

            // The four count fields parse with int.Parse, which throws on text that is not a whole
            // number or is outside the Int32 range, such as "two" or "3000000000". No error state
            // is supplied for these fields.
            MinInstructors = new EditField<int>(
                                                () => info.MinInstructors,
                                                int.Parse,
                                                null);

            MaxInstructors = new EditField<int>(
                                                () => info.MaxInstructors,
                                                int.Parse,
                                                null);

            MinStudents = new EditField<int>(
                                             () => info.MinStudents,
                                             int.Parse,
                                             null);

            MaxStudents = new EditField<int>(
                                             () => info.MaxStudents,
                                             int.Parse,
                                             null);

            DefaultAltitude = new AltitudeEditField(
                                                    () => info.DefaultAltitude ?? new Altitude(0m, default(AltitudeUnit)),
                                                    Projection<ConfigProjection>.Instance.ManifestConfig.DefaultAltitudeUnit,
                                                    null);
        }

        /// <summary>
        /// Blank or whitespace-only text becomes null; any other text is trimmed. For example, "
        /// AFF 1 " becomes "AFF 1".
        /// </summary>
        protected static string? ParseAndTrim(string s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

        /// <summary>
        /// Returns a fragment rather than a row, so each subclass can place these fields inline
        /// with its own extra fields.
        /// </summary>
        public VNode RenderParts()
        {
            return DOM.Fragment(FullName.Render(Tr.FullName),
                                Abbreviation.Render(Tr.Abbreviation, BasicStyles.W10C),
                                MinInstructors.Render(Tr.MinInstructors, BasicStyles.W10C),
                                MaxInstructors.Render(Tr.MaxInstructors, BasicStyles.W10C),
                                MinStudents.Render(Tr.MinStudents, BasicStyles.W10C),
                                MaxStudents.Render(Tr.MaxStudents, BasicStyles.W10C),
                                DefaultAltitude.Render(Tr.DefaultAltitude, BasicStyles.W8C));
        }
    }

    private partial class AffDefinitionForm : TrainingDefinitionForm, ICloneableForm<AffDefinitionForm>, IRenderableForm
    {
        /// <summary>
        /// TicketGroup is given no error state, so a blank entry is accepted and ParseAndTrim
        /// stores it as null.
        /// </summary>
        private readonly EditField<string> TicketGroup;
        private readonly BoolEditField PossibleWithCoachPermit;
        private readonly BoolEditField PossibleWithoutStudentPermit;
        private readonly BoolEditField CanBeConvertedTo;

        public AffDefinitionForm(AffDefinition info) : base(info)
        {
            TicketGroup = new EditField<string>(
                                                () => info.TicketGroup,
                                                ParseAndTrim,
                                                null);

            PossibleWithCoachPermit = new BoolEditField(
                                                        () => info.PossibleWithCoachPermit);

            // Seeded from info.PossibleWithoutPermit. GetInfo passes this value back as the
            // AffDefinition argument after PossibleWithCoachPermit.
            PossibleWithoutStudentPermit = new BoolEditField(
                                                             () => info.PossibleWithoutPermit);

            CanBeConvertedTo = new BoolEditField(
                                                 () => info.CanBeConvertedTo);
        }

        /// <summary>
        /// The first row holds the shared training fields followed by the ticket group. The second
        /// row holds the three permission flags.
        /// </summary>
        public VNode Render()
        {
            return DOM.Div(DOM.Row(RenderParts(),
                                   TicketGroup.Render(Tr.TicketGroup, BasicStyles.W12C)),
                           DOM.Row(BasicStyles.H2C & BasicStyles.AlignItemsCenter,
                                   PossibleWithCoachPermit.Render(Tr.PossibleWithCoachPermit),
                                   PossibleWithoutStudentPermit.Render(Tr.PossibleWithoutStudentPermit),
                                   CanBeConvertedTo.Render(Tr.CanBeConvertedTo)));
        }

        /// <summary>
        /// The argument order is the four counts, then name, abbreviation, default altitude, ticket
        /// group and the three flags. It must stay aligned with the AffDefinition constructor,
        /// because a swap between fields of the same type would still compile.
        /// </summary>
        public AffDefinition GetInfo() => new AffDefinition(MinInstructors.Value, MaxInstructors.Value,
            MinStudents.Value, MaxStudents.Value, FullName.Value, Abbreviation.Value, GetConfigValue(DefaultAltitude), TicketGroup.Value,
            PossibleWithCoachPermit.Value, PossibleWithoutStudentPermit.Value, CanBeConvertedTo.Value);
        public AffDefinitionForm Clone() => new AffDefinitionForm(GetInfo());
    }

    private partial class TandemInstructorTrainingDefinitionForm : TrainingDefinitionForm, ICloneableForm<TandemInstructorTrainingDefinitionForm>, IRenderableForm
    {
        private readonly BoolEditField UsesTandemParachute;
        private readonly BoolEditField IsNoWorkJump;

        public TandemInstructorTrainingDefinitionForm(TandemInstructorTrainingDefinition info) : base(info)
        {
            // The parachute type is edited as a checkbox that is true only when the stored type is
            // Tandem. On save, GetInfo maps false to Other, so any other non-Tandem type comes
            // back as Other.
            UsesTandemParachute = new BoolEditField(
                                                    () => info.ParachuteType == CourseJumpParachuteType.Tandem);

            IsNoWorkJump = new BoolEditField(
                                             () => info.IsNoWorkJump);
        }

        public VNode Render()
        {
            return DOM.Div(DOM.Row(RenderParts()),
                           DOM.Row(UsesTandemParachute.Render(Tr.TandemParachute),
                                   IsNoWorkJump.Render(Tr.IsNotAWorkJump)));
        }

        /// <summary>
        /// Rebuilds the record from the shared training fields plus the parachute checkbox and the
        /// no-work-jump flag.
        /// </summary>
        public TandemInstructorTrainingDefinition GetInfo() => new TandemInstructorTrainingDefinition(MinInstructors.Value, MaxInstructors.Value,
            MinStudents.Value, MaxStudents.Value, FullName.Value, Abbreviation.Value, GetConfigValue(DefaultAltitude),
            UsesTandemParachute.Value ? CourseJumpParachuteType.Tandem : CourseJumpParachuteType.Other, IsNoWorkJump.Value);
        public TandemInstructorTrainingDefinitionForm Clone() => new TandemInstructorTrainingDefinitionForm(GetInfo());
    }

    /// <summary>
    /// Lets RenderForms copy entries without knowing their concrete type. T is the form's own type,
    /// so the clone can be added to the same FormList.
    /// </summary>
    private interface ICloneableForm<T>
    {
        T Clone();
    }

    /// <summary>
    /// Lets RenderForms call Render on any entry form in a list.
    /// </summary>
    private interface IRenderableForm
    {
        VNode Render();
    }
}
