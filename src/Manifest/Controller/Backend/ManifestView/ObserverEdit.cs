/*
 * Provides the edit window for an observer entry on the manifest for a given date, built on the
 * shared jump editing window. The nested form holds the chosen observer jump definition and the
 * selected person, and turns them into an ObserverInfo plus a check-in command for that person.
 * The window renders a heading, a definition picker, the person field and the buttons, and reports
 * the single observer as its only person.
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

internal class ObserverEdit(DateOnly date, JumperWrapper jumperWrapper) : JumpEditWindow(date, jumperWrapper)
{
    public class ObserverForm : JumpForm<ObserverInfo>, IJumpForm
    {
        public EditField<ObserverDefinition?> JumpDefinition { get; }
        public PersonSelectionForm Observer { get; }

        public ObserverForm(ObserverInfo? info) : base(info)
        {
            // The starting value comes from the existing entry's definition; a null value fails
            // validation with the "select a level" message, so a definition must be chosen before
            // saving.
            JumpDefinition = new(GetOriginalDefinition, validationRule: p => p is null ? new(true, Tr.SelectALevel) : ErroneousState.False);

            // With no existing info, the person ID starts at its default value, meaning no
            // observer is selected yet.
            Observer = new(info?.Observer.PersonID ?? default);

            RegisterForms(Observer);
        }

        /// <summary>
        /// A definition equal to ObserverDefinition.Default is treated as unset (null), so the
        /// picker shows the choices instead of the default.
        /// </summary>
        private ObserverDefinition? GetOriginalDefinition()
            => Entry?.GetDefinition() is { } d && d != ObserverDefinition.Default ? d : null;

        /// <summary>
        /// The null-forgiving operator relies on JumpDefinition's validation having rejected a null
        /// definition.
        /// </summary>
        public override ObserverInfo GetInfo(AggregateID<IJump> jumpID)
            => ObserverInfo.FromDefinition(jumpID, new(Observer.PersonID.Value), JumpDefinition.Value!);

        protected override IEnumerable<ACL.ES.ICommand> GetAttendanceCommands()
            => GetCheckInCommand(Observer.PersonID.Value).Yield();
    }

    public override ObserverForm Form { get; } = new(jumperWrapper.Jumper?.Jump as ObserverInfo);

    protected override IEnumerable<AggregateID<BC.Person.Person>> GetPersons()
    {
        yield return Form.Observer.PersonID.Value;
    }

    protected override VNode RenderEditContent()
    {
        return Div(
            H3(Tr.Observer),
            RenderJumpSelection(),
            RenderPersonField(Form.Observer, Tr.Observer, BC.Permit.PermitType.License, SkydiverChecker),
            RenderButtons()
        );
    }

    private VNode RenderJumpSelection()
    {
        var jumperType = JumperType.Observer;

        // Once a definition is chosen, it is shown as one row, and clicking that row clears the
        // choice to bring the picker back.
        if (Form.JumpDefinition.Value is { } jumperDef)
            return Row(AlignItemsBaseline, () => Form.JumpDefinition.Value = null,
                ManifestController.RenderJumperIcon(jumperType, jumperDef.Abbreviation),
                Text(jumperDef.FullName, ManifestStyles.JumpTypeSelectionText)
            );

        // Otherwise, one icon with a tooltip is shown per configured observer definition, and
        // clicking an icon selects it.
        return Row(ManifestStyles.JumpTypeSelection, Projection<BC.Manifest.Config.ConfigProjection>.Instance.CustomJumpTypesConfig.ObserverDefinitions?.Select(s =>
        {
            return Div(
                ManifestController.RenderJumperIcon(jumperType, s.Abbreviation, () => Form.JumpDefinition.Value = s)
            ).WithTooltip(s.FullName);
        }));
    }
}
