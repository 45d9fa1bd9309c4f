/*
 * Provides the edit window for a specialty jump entry on a given date, built on the shared jump
 * editing window. The nested form holds the altitude, the chosen specialty definition and the
 * jumper, and turns them into a SpecialtyJumpInfo plus a check-in command for the jumper. The
 * definition picker and the altitude are linked: choosing a definition applies its default
 * altitude, and clearing it can put the configured default altitude back.
 */
namespace MainApp.Manifest.Controller.Backend.ManifestView;

using BC.Manifest.LoadSheet;
using BC.Manifest.Config;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.UI.React;
using MainApp.Manifest.Controller.Backend.ManifestView;
using static ACL.MUI.DOM;
using static ACL.MUI.BasicStyles;
using Tr = BC.Tr;

internal class SpecialtyJumpEdit(DateOnly date, JumperWrapper jumperWrapper) : JumpEditWindow(date, jumperWrapper)
{
    public class SpecialtyJumpForm : JumpForm<SpecialtyJumpInfo>, IJumpForm
    {
        // Configuration
        BC.Manifest.Config.ManifestConfigInfo Config => Projection<BC.Manifest.Config.ConfigProjection>.Instance.ManifestConfig;

        // Source data fields
        public AltitudeEditField Altitude { get; }
        public EditField<SpecialtyJumpDefinition?> JumpDefinition { get; }

        // Form groups
        public JumperSelectionForm Jumper { get; }

        public SpecialtyJumpForm(SpecialtyJumpInfo? info) : base(info)
        {
            // The altitude starts from the existing jump, or from the manifest config default when
            // there is no info, and uses the configured default unit.
            Altitude = new(() => info?.JumpAltitude ?? Config.DefaultAltitude, Config.DefaultAltitudeUnit);
            // A null definition fails validation, which is why GetInfo can use the null-forgiving
            // operator.
            JumpDefinition = new(GetOriginalDefinition, validationRule: p => p is null ? new(true, Tr.SelectALevel) : ErroneousState.False);

            Jumper = new(info?.Jumper ?? new());

            RegisterForms(Jumper);
        }

        /// <summary>
        /// SpecialtyJumpDefinition.Default counts as no selection, so such entries open with the
        /// picker shown.
        /// </summary>
        private SpecialtyJumpDefinition? GetOriginalDefinition()
            => Entry?.GetDefinition() is { } d && d != SpecialtyJumpDefinition.Default ? d : null;

        public override SpecialtyJumpInfo GetInfo(AggregateID<IJump> jumpID)
            => SpecialtyJumpInfo.FromDefinition(jumpID, Jumper.GetInfo(), Altitude.Value, JumpDefinition.Value!);

        protected override IEnumerable<ACL.ES.ICommand> GetAttendanceCommands()
            => GetCheckInCommand(Jumper.PersonID.Value).Yield();
    }

    /// <summary>
    /// The cast gives null when the jumper's jump is missing or is not a specialty jump, so the
    /// form then starts empty.
    /// </summary>
    public override SpecialtyJumpForm Form { get; } = new(jumperWrapper.Jumper?.Jump as SpecialtyJumpInfo);

    protected override IEnumerable<AggregateID<BC.Person.Person>> GetPersons()
    {
        yield return Form.Jumper.PersonID.Value;
    }

    protected override VNode RenderEditContent()
    {
        return Div(
            H3(Tr.SpecialtyJump),
            RenderAltitudeSelection(Form.Altitude),
            RenderJumpSelection(),
            RenderPersonField(Form.Jumper, Tr.Skydiver, BC.Permit.PermitType.SyllabusBasic, SkydiverChecker),
            RenderButtons()
        );
    }

    private VNode RenderJumpSelection()
    {
        var jumperType = JumperType.JumpForHire;

        if (Form.JumpDefinition.Value is { } jumperDef)
            return Row(AlignItemsBaseline, () =>
            {
                // The altitude is reset only if it still equals the definition's default. For
                // example, with a default of 4000 and an altitude of 4000, clearing resets it to
                // the config default, but if the user changed it to 3500, it stays at 3500.
                if (Form.Altitude.Value == Form.JumpDefinition.Value?.DefaultAltitude)
                    Form.Altitude.Value = Projection<BC.Manifest.Config.ConfigProjection>.Instance.ManifestConfig.DefaultAltitude;
                Form.JumpDefinition.Value = null;
            }, ManifestController.RenderJumperIcon(jumperType, jumperDef.Abbreviation),
                Text(jumperDef.FullName, ManifestStyles.JumpTypeSelectionText)
            );

        return Row(ManifestStyles.JumpTypeSelection, Projection<BC.Manifest.Config.ConfigProjection>.Instance.CustomJumpTypesConfig.SpecialtyJumpDefinitions?.Select(s =>
        {
            return Div(
                ManifestController.RenderJumperIcon(jumperType, s.Abbreviation, () =>
                {
                    Form.JumpDefinition.Value = s;
                    // A definition without a default altitude keeps whatever altitude is already
                    // entered.
                    Form.Altitude.Value = s.DefaultAltitude ?? Form.Altitude.Value;
                })
            ).WithTooltip(s.FullName);
        }));
    }
}
