/*
 * Edits one sport jump on a load sheet: it renders altitude, jump type, skydiver, discount and
 * payer inputs, and turns them into a SportJumpInfo. SportJumpForm holds the editable fields,
 * seeded from an existing jump or from carried-over settings, and the window's render methods read
 * and write those fields directly. Picking a jump type may replace the altitude with that type's
 * configured default, and clearing the type restores the general default only if the altitude
 * still matches. After a save, GetAnotherEditWindow opens the next slot with the same settings but
 * no jumper or discount.
 */
using System.Diagnostics;
using ACL.UI.React;
using BC;
using BC.Manifest;
using BC.Manifest.Config;
using BC.Manifest.LoadSheet;
using BC.Person;
using BC.Permit;
using ACL;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.Units;
using MainApp.Manifest;
using MainApp.Manifest.TranslationExtensions;

namespace MainApp.Manifest.Controller.Backend.ManifestView;

internal class SportJumpEdit : JumpEditWindow
{
    /// <summary>
    /// Read from the config on every access; its order decides the fallback type used in GetInfo.
    /// </summary>
    private static IEnumerable<SportjumperType> EnabledTypes 
        => Projection<ConfigProjection>.Instance.ManifestConfig.GetEnabledSportjumperTypes();


    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly SportJumpForm form;

    public override SportJumpForm Form 
        => form;

    public SportJumpEdit(DateOnly date, JumperWrapper jumperWrapper) 
        : base(date, jumperWrapper)
    {
        // The cast yields null when the existing jump is not a sport jump, so the form then starts
        // from configured defaults.
        form = new SportJumpForm(jumperWrapper.Jumper?.Jump as SportJumpInfo);
        UIContext.SetFocusTo(Form.Jumper.PersonID);
    }

    /// <summary>
    /// Used only by GetAnotherEditWindow to open a follow-up window seeded with the previous jump's
    /// settings.
    /// </summary>
    private SportJumpEdit(DateOnly date, AggregateID<BC.Manifest.LoadSheet.LoadSheet> loadSheetID, AggregateID<IJump> jumpID, 
        AggregateID<IJump> previousJumpIDFromGroup, int slot, SportJumpInfo previousSettings)
        : base(date, loadSheetID, jumpID, previousJumpIDFromGroup, slot)
    {
        form = new SportJumpForm(previousSettings);
        UIContext.SetFocusTo(Form.Jumper.PersonID);
    }

    protected override VNode RenderEditContent()
    {
        return DOM.Div(
            DOM.H3(Tr.SportJump),
            RenderAltitudeSelection(Form.Altitude),
            RenderSportJumpType(),
            RenderPersonField(Form.Jumper, Tr.Skydiver, PermitType.Skydiver, SkydiverChecker),
            RenderDiscount(),
            Form.PaidByOtherPerson.Render(Tr.PaidBy),
            Form.PaidByOtherPerson.Value ? RenderPersonField(Form.PayableBy, Tr.PaidBy) : null,
            RenderButtons()
        );
    }

    /// <summary>
    /// One checkbox per discount except None, acting like radio buttons: ticking selects that
    /// discount and unticking resets to None, so at most one is ticked.
    /// </summary>
    private VNode RenderDiscount()
    {
        return DOM.Div(ManifestStyles.DivWithMarginTop, 
            Enum.GetValues<SportjumperDiscountType>()
                .Where(d => d != SportjumperDiscountType.None)
                .Select(d => DOM.CheckBox(d.T(), 
                    () => Form.DiscountType.Value == d, 
                    b => Form.DiscountType.Value = b ? d : SportjumperDiscountType.None)));
    }

    /// <summary>
    /// Gives null when no list is configured or the altitude found is missing or zero, so callers
    /// keep the altitude they already have.
    /// </summary>
    static Altitude? GetDefaultAltitude(SportjumperType type)
    {
        var altitude = Projection<ConfigProjection>.Instance.ManifestConfig.DefaultSportAltitudes?.FirstOrDefault(a => a.Type == type).DefaultAltitude;
        return altitude.HasValue && altitude.Value.Value != 0 ? altitude.Value : null;
    }

    private VNode RenderSportJumpType()
    {
        var type = Form.SportJumpType.Value;
        var jumperType = JumperType.Skydiver;

        // With a type chosen, only that type is shown, and the row's action clears the choice.
        if (type != null)
        {
            return 
                DOM.Row(BasicStyles.AlignItemsBaseline,
                    () =>
                    {
                        var defaultAltitude = GetDefaultAltitude(type.Value);
                        // Resets only an altitude the user left at the type default: with a type
                        // default of 4000, an altitude of 4000 becomes the general default, while
                        // 3500 is kept.
                        if (defaultAltitude == Form.Altitude.Value)
                            Form.Altitude.Value = Projection<ConfigProjection>.Instance.ManifestConfig.DefaultAltitude;
                        Form.SportJumpType.Value = null;
                    },
                    ManifestController.RenderJumperIcon(jumperType, type.Value.I()),
                    DOM.Text(type.Value.T(), ManifestStyles.JumpTypeSelectionText),
                    type.Value != SportjumperType.Other ? null : Form.CustomType.Render(Tr.CustomType)
                    )
            .WithTooltip(type.Value.T());
        }

        // With no type chosen, one clickable icon is offered per enabled type.
        return 
            DOM.Row(ManifestStyles.JumpTypeSelection,
                EnabledTypes.Select(jt =>
                    DOM.Div(
                            ManifestController.RenderJumperIcon(jumperType, jt.I(), () => 
                                {
                                    Form.SportJumpType.Value = jt;
                                    // When the type has no default altitude, the current altitude
                                    // is kept.
                                    Form.Altitude.Value = GetDefaultAltitude(jt) ?? Form.Altitude.Value;
                                }))
                        .WithTooltip(jt.T())));
    }

    /// <summary>
    /// Only the skydiver is returned, not the payer.
    /// </summary>
    protected override IEnumerable<AggregateID<BC.Person.Person>> GetPersons() 
        => Form.Jumper.PersonID.Value.Yield();

    /// <summary>
    /// The follow-up jump gets no ID of its own yet, takes the current jump as its group
    /// predecessor and uses the next slot; altitude, type and payer carry over.
    /// </summary>
    protected override EditWindow GetAnotherEditWindow(AggregateID<IJump> currentJumpID) 
        => new SportJumpEdit(Date, LoadSheetID, default, currentJumpID, Slot + 1, 
            Form.GetInfo(default) with { Jumper = default, Discount = SportjumperDiscountType.None });

    public class SportJumpForm : JumpForm<SportJumpInfo>, IJumpForm
    {
        private ManifestConfigInfo Config 
            => Projection<ConfigProjection>.Instance.ManifestConfig;

        public AltitudeEditField Altitude { get; }

        public EditField<SportjumperDiscountType> DiscountType { get; }

        public EditField<SportjumperType?> SportJumpType { get; }

        public EditWindowWithPersons.JumperSelectionForm Jumper { get; }

        public EditField<string?> CustomType { get; }

        public BoolEditField PaidByOtherPerson { get; }

        public EditWindowWithPersons.PersonSelectionForm PayableBy { get; }

        /// <summary>
        /// A null info leaves every field on its default, with altitude taken from the config.
        /// </summary>
        public SportJumpForm(SportJumpInfo? info) : base(info)
        {
            Altitude = 
                new(() => info?.JumpAltitude ?? Config.DefaultAltitude, Config.DefaultAltitudeUnit);

            DiscountType = 
                new(() => info?.Discount ?? SportjumperDiscountType.None);

            SportJumpType = 
                new(() => info?.Type);

            Jumper 
                = new(info?.Jumper ?? default);

            CustomType 
                = new(() => info?.CustomType, s => s);

            // Ticked initially when the jump already has a payer; ticking it while the discount is
            // a free jump marks the field as erroneous.
            PaidByOtherPerson = 
                new(() => (info?.PayableBy ?? default) != default, 
                    b => (b && DiscountType.Value.IsJumpForFree()) ? ErroneousState.True : ErroneousState.False);

            PayableBy =
                new(info?.PayableBy ?? default);

            // The two person sub-forms are registered so the base form handles them together with
            // this form.
            RegisterForms(new ACL.MUI.Form.Form[] { Jumper, PayableBy });
        }

        /// <summary>
        /// A missing type falls back to the first enabled type, and a payer is stored only while
        /// the checkbox is ticked, so a payer chosen and then unticked is dropped.
        /// </summary>
        public override SportJumpInfo GetInfo(AggregateID<IJump> jumpID) =>
            new(jumpID, Jumper.GetInfo(), Altitude.Value, DiscountType.Value,
                SportJumpType.Value ?? EnabledTypes.FirstOrDefault(), CustomType.Value,
                    PaidByOtherPerson.Value ? PayableBy.PersonID.Value : default,
                    Entry?.HalfsheetLink);

        /// <summary>
        /// Only the skydiver is checked in; the payer gets no attendance command.
        /// </summary>
        protected override IEnumerable<ICommand> GetAttendanceCommands() =>
            GetCheckInCommand(Jumper.PersonID.Value).Yield();
    }
}
