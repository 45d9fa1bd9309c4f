/*
 * Edits one tandem slot and an optional nested rule that enables the slot automatically, then
 * builds a new TandemSlot from the field values. Each edit field reads its starting value from the
 * form's Entry, and the nested rule form is registered as a child through RegisterForms. Render
 * shows the rule controls only on an existing, enabled slot. GetSlot drops the rule and marks the
 * slot disabled when the enabled checkbox is cleared. Removing the slot is left to the owner: the
 * "x" button passes this form to the removeItem callback.
 */
using System;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.React;
using BC.Location;
using BC.Webshop;

namespace MainApp.Webshop.Controller.Backend.Planning.Tandem;

/// <summary>
/// Provides a form for editing a tandem slot: start time, capacity, enabled state and an optional
/// rule that enables the slot automatically.
/// </summary>
public class SkydivingSlotForm : Form<TandemSlot>
{
    /// <summary>
    /// Public, unlike the other fields. Its error state comes from the getErroneousState callback
    /// that the owner supplies with the chosen start time.
    /// </summary>
    public TimeEditField Start { get; }

    /// <summary>
    /// Never rendered. It only carries the entry's duration so that GetSlot can write it back into
    /// the new slot.
    /// </summary>
    private readonly TimeSpanEditField Duration;

    private readonly EditField<int> Capacity;

    /// <summary>
    /// Called by the "x" delete button with this form as its argument. The owner decides what
    /// removal means.
    /// </summary>
    private readonly Action<SkydivingSlotForm> RemoveItem;

    private readonly AutomaticEnableRuleForm AutomaticEnableRule;

    /// <summary>
    /// Shown as "enabled", so it holds the inverse of Entry.IsDisabled.
    /// </summary>
    private readonly BoolEditField IsEnabled;

    /// <summary>
    /// Only rendered while the slot is disabled, and GetSlot only keeps it in that case.
    /// </summary>
    private readonly BoolEditField IsManuallyDisabled;

    /// <summary>
    /// Starts from a blank slot: default start and duration, no rule, not disabled, not manually
    /// disabled, capacity 0.
    /// </summary>
    public SkydivingSlotForm(Func<System.TimeOnly, ErroneousState> getErroneousState, Action<SkydivingSlotForm> removeItem) : this(new TandemSlot(default, default, null, false, false, 0), getErroneousState, removeItem)
    {

    }

    public SkydivingSlotForm(TandemSlot slot, Func<System.TimeOnly, ErroneousState> getErroneousState, Action<SkydivingSlotForm> removeItem) : base(slot, false, false, null)
    {
        Start = new TimeEditField(() => this.Entry.StartTime, getErroneousState);
        Duration = new TimeSpanEditField(() => this.Entry.Duration);
        Capacity = new EditField<int>(() => this.Entry.Capacity, int.Parse, ErroneousState.NoLower1Number);
        this.RemoveItem = removeItem;
        // Receives slot.AutomaticEnableRule as it is, which may be null. The nested form's getters
        // cope with null by falling back to defaults.
        this.AutomaticEnableRule = new AutomaticEnableRuleForm(slot.AutomaticEnableRule);
        this.IsEnabled = new BoolEditField(() => !this.Entry.IsDisabled);
        this.IsManuallyDisabled = new BoolEditField(() => this.Entry.IsManuallyDisabled);
        this.RegisterForms([this.AutomaticEnableRule]);
    }

    public VNode Render(bool isAddSlotForm = false)
    {
        // The rule checkbox and rule fields appear only when editing an existing slot that is
        // enabled. Example: clearing the enabled box hides both and shows the "not affected by
        // rule" checkbox instead.
        var showAutomaticRule = !isAddSlotForm && this.IsEnabled.Value;
        // The add form gets sub-card styling and an empty placeholder where other rows have the
        // delete "x".
        return DOM.Div(isAddSlotForm ? BasicStyles.CardSubChild : BasicStyles.CardChild,
            DOM.Row(
                Start.Render(Translation.Start, BasicStyles.W8C & TandemStyles.InputPadding),
                Capacity.Render(Translation.Capacity, BasicStyles.W5C),
                DOM.Col(
                    IsEnabled.Render(T.Enabled),
                    this.IsEnabled.Value ? null : this.IsManuallyDisabled.Render(Translation.NotAffectedByRule),
                    !showAutomaticRule ?  null : AutomaticEnableRule.RenderCheckBox()),
                isAddSlotForm ? DOM.Div(Styles.DeleteButtonPlaceholder) : DOM.Text("x", Styles.DeleteButton, () => RemoveItem(this))
            ),
            !showAutomaticRule ? null : AutomaticEnableRule.Render());
    }

    /// <summary>
    /// Worked cases. Disabled with the manual box ticked gives rule null, IsDisabled true and
    /// manual true. Enabled gives the rule from GetNewEntry (null if its checkbox is off),
    /// IsDisabled false and manual false, whatever the manual checkbox holds.
    /// </summary>
    public TandemSlot GetSlot() => new TandemSlot(Start.Value, Duration.Value, !IsEnabled.Value ? null : AutomaticEnableRule.GetNewEntry(), !IsEnabled.Value, !IsEnabled.Value && IsManuallyDisabled.Value, Capacity.Value);

    /// <summary>
    /// A default id yields "Default". Otherwise the title is looked up in LocationProjection, and
    /// an unknown id yields null despite the non-nullable return type.
    /// </summary>
    internal static string Title(AggregateID<Location> id) => id == default ? "Default" : Projection<LocationProjection>.Instance[id]?.Info.Title ?? null!;

    /// <summary>
    /// Child form that edits the AutomaticEnableRule. It also carries its own on/off checkbox, so
    /// the rule can be set back to null.
    /// </summary>
    private class AutomaticEnableRuleForm : Form<AutomaticEnableRule>
    {
        private readonly EditField<Direction> Direction;

        private readonly EditField<int> MinimumSpaceAvailable;

        private readonly EditField<int> MinimumSmallestSpaceInSlotAvailable;

        private readonly BoolEditField UseAutomaticEnableRule;

        /// <summary>
        /// Controls the info modal: the icon button sets it and closing the modal clears it.
        /// </summary>
        private bool ShowInfo = false;

        public AutomaticEnableRuleForm(AutomaticEnableRule entry) : base(entry, false, false, null)
        {
            // Starts checked exactly when a rule was passed in. All the getters here close over
            // the constructor's entry argument rather than this.Entry.
            this.UseAutomaticEnableRule = new BoolEditField(() => entry != null);
            // No parser is given. The enum is cast to int so that it goes through the same
            // at-least-one check as the numeric fields.
            this.Direction = new EditField<Direction>(() => entry?.Direction ?? default, null, (Direction d) => AtLeastOneIfRuleEnabled((int)d));
            this.MinimumSpaceAvailable = new EditField<int>(() => entry?.MinimumSpaceAvailable ?? default, int.Parse, AtLeastOneIfRuleEnabled);
            this.MinimumSmallestSpaceInSlotAvailable = new EditField<int>(() => entry?.MinimumSmallestSpaceInSlotAvailable ?? default, int.Parse, AtLeastOneIfRuleEnabled);
        }

        /// <summary>
        /// With the rule checkbox off, every value passes, so the zero defaults of an absent rule
        /// never flag the form. With the checkbox on, NoLowerOrEqual0Number decides.
        /// </summary>
        private ErroneousState AtLeastOneIfRuleEnabled(int i)
            => !this.UseAutomaticEnableRule.Value ? ErroneousState.False :
            ErroneousState.NoLowerOrEqual0Number(i);

        // We need a separate on/off checkbox for the automatic rule because it wouldn't work if there is no component to set the rule to null.
        public VNode RenderCheckBox() => DOM.Row(ACL.NUI.Styles.ItemsCenter,
            this.UseAutomaticEnableRule.Render(Translation.UseAutomaticEnablingRules),
            DOM.Modal(
                ShowInfo,
                title: InternationalString.T("Info", "Info"),
                RenderInfo,
                size: DOM.ModalSize.Large,
                onClose: () => ShowInfo = false),
            DOM.IconButton("fas fa-info", () => ShowInfo = true));

        /// <summary>
        /// Returns null when the rule is off, leaving only the checkbox row. The red exclamation
        /// icon sits beside the direction picker when Direction is erroneous.
        /// </summary>
        public VNode? Render() => !this.UseAutomaticEnableRule.Value ? null : DOM.Row(BasicStyles.AlignItemsBaseline,
            DOM.EnumPicker(this.Direction, popperPlacement: ACL.MUI.Components.PopperComponent.Placement.Bottom),
            this.Direction.IsErroneous ? DOM.Icon("fas fa-exclamation", Styles.RedText) : null,
            this.MinimumSpaceAvailable.Render(Translation.MinimumSpaceAvailable, Styles.W7Point7C),
            this.MinimumSmallestSpaceInSlotAvailable.Render(Translation.AtLeastOneSlotWithXAmountOfSpaceAvailable, Styles.W7Point7C)
        );

        /// <summary>
        /// Body of the info modal. Each help text is given in English and German through
        /// InternationalString.T.
        /// </summary>
        private VNode RenderInfo() => DOM.Col(
            DOM.H4(InternationalString.T("Direction", "Richtung")),
            DOM.Text(InternationalString.T(
                "Rule is applied to earlier slots, later slots or slots in both directions. Each rule checks the defined directions until it hits the next rule for the same direction",
                "Regel ist gültig für frühere Slots, spätere Slots oder Slots in beiden Richtungen. Jede Regel schaut sich die Slots in definierter Richtung an, bis eine andere Regel in gleicher Richtung gefunden wird.").Str,
            ACL.NUI.Styles.MB2 & BasicStyles.TextOverflowMultiLine
            ),
            DOM.H4(Translation.MinimumSpaceAvailable),
            DOM.Text(InternationalString.T(
                "Minimum amount of available tandem slots in the defined direction. This will count in both directions separately if \"Bidirectional\" is selected.",
                "Minimaler Platz, der in definierter Richtung verfügbar sein soll. Wenn Regel für beide Richtung zählt, dann wird in beide Richtungen einzeln gezählt.").Str,
            ACL.NUI.Styles.MB2 & BasicStyles.TextOverflowMultiLine
            ),
            DOM.H4(Translation.AtLeastOneSlotWithXAmountOfSpaceAvailable),
            DOM.Text(InternationalString.T(
                "When the rule checks the defined direction at least 1 slot has to to have \"x\" amount of space available to enable customers to book for \"x\" amount of people at once.",
                "Wenn die Regel in definierter Richtung die verfügbaren Slots überprüft, muss mindestens 1 Slot \"x\" Platz haben.").Str,
            BasicStyles.TextOverflowMultiLine
            )
        );

        /// <summary>
        /// Returning null when the checkbox is off is what removes the rule from the slot built by
        /// GetSlot.
        /// </summary>
        public AutomaticEnableRule? GetNewEntry() => !this.UseAutomaticEnableRule.Value ? null : new AutomaticEnableRule(this.Direction.Value, this.MinimumSpaceAvailable.Value, this.MinimumSmallestSpaceInSlotAvailable.Value);
    }
}
