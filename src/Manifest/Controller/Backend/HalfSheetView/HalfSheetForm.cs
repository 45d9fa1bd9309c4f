/*
 * Builds an editable list of half-sheet entry forms, one per added waiver, and turns them into a
 * single batch command when applied. Subclasses supply the entry form type, each entry's booking
 * button, optional grouping and selection checkboxes, and any webshop commands, which run ahead of
 * the entry commands. A state checker flags duplicates among the selected order links, waivers and
 * persons. Edit mode blocks adding and removing entries.
 */
using System.Linq;
using System.Collections.Generic;
using static ACL.MUI.DOM;
using static ACL.MUI.T;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.UI.React;
using ACL.NUI;
using BC;
using BC.Manifest.HalfSheet;
using BC.Manifest.SchoolTandem;
using System;

namespace MainApp.Manifest.Controller.Backend.HalfSheetView;

internal abstract class HalfSheetForm : Form
{
    protected readonly FormList<BaseHalfSheetEntryForm> Entries;
    /// <summary>
    /// Checks order links first, then waivers, then persons, and reports only the first duplicate
    /// kind found; for example, two entries with the same waiver yield the waiver message.
    /// </summary>
    protected readonly FormStateChecker DuplicateWaiversOrOrderItems;
    public BaseHalfSheetEntryForm CurrentBookingAssignee;

    protected abstract BaseHalfSheetEntryForm NewEntryForm(SchoolTandemEntry waiver);
    protected abstract VNode RenderBookingButton(BaseHalfSheetEntryForm entryForm);

    protected virtual bool ShowSelectionCheckboxes => false;
    /// <summary>
    /// By default each entry forms its own group, so each renders in its own block with a bottom
    /// margin.
    /// </summary>
    protected virtual IEnumerable<IEnumerable<BaseHalfSheetEntryForm>> GetGroupedEntries() => Entries.Select(e => e.Yield());

    /// <summary>
    /// An error reported by several entries is shown once.
    /// </summary>
    protected string Error => string.Join(", ", Errors.Distinct());
    public bool IsEditMode { get; protected set; }

    public IEnumerable<IOrderLink> SelectedOrderItemIDs
        => Entries
           .Select(e => e.GetOrderLink())
           .WhereNotNull();

    public IEnumerable<AggregateID<SchoolTandem>> SelectedWaiverIDs
        => Entries
           .Select(e => e.WaiverID)
           .Where(w => w != default);

    public IEnumerable<AggregateID<BC.Person.Person>> SelectedPersonIDs
        => Entries
           .SelectMany(e => e.GetPersonIDs());

    /// <summary>
    /// Created once per form instance and passed to every entry's apply command, so all entries
    /// applied together share it.
    /// </summary>
    protected AggregateID<HalfsheetInfo> GroupID = AggregateID<HalfsheetInfo>.Create();

    public HalfSheetForm() : base(false)
    {
        Entries = new FormList<BaseHalfSheetEntryForm>(() => null);
        DuplicateWaiversOrOrderItems = new FormStateChecker(
            () =>
            {
                if (SelectedOrderItemIDs.Distinct().Count() != SelectedOrderItemIDs.Count())
                    return new ErroneousState(true, Tr.DuplicateOrderItemsSelected);
                if (SelectedWaiverIDs.Distinct().Count() != SelectedWaiverIDs.Count())
                    return new ErroneousState(true, Tr.DuplicateWaiversSelected);
                if (SelectedPersonIDs.Distinct().Count() != SelectedPersonIDs.Count())
                    return new ErroneousState(true, Tr.PersonSelectedMultipleTimes);
                return ErroneousState.False;
            });
        RegisterForms(Entries);
    }

    public void Add(SchoolTandemEntry waiver)
    {
        if (IsEditMode) return;
        Entries.Add(NewEntryForm(waiver));
    }

    private void Remove(BaseHalfSheetEntryForm entry)
    {
        if (IsEditMode) return;
        Entries.Remove(entry);
        // Clears the assignee when it is the removed entry, so it never points to a form that is
        // no longer in the list.
        if (CurrentBookingAssignee == entry) CurrentBookingAssignee = null;
    }

    public VNode Render(Action cleanup)
        => ScrollContainer(null,
            Div(Styles.WFit,
                Fragment(GetGroupedEntries().Select(g => 
                    Div(Styles.MB6, g.Select(e => 
                        Row(
                            ShowSelectionCheckboxes ? CheckBox(null, () => e.IsSelected, b => e.IsSelected = b) : null, 
                            e.Render(RenderBookingButton(e), () =>
                            {
                                // In edit mode the entry's remove action closes the whole form,
                                // since Remove would do nothing there.
                                if (IsEditMode) cleanup();
                                else Remove(e);
                            })
                        )
                    ))
                ))
            ),
            Row(BasicStyles.AlignItemsBaseline,
                Entries.Count == 0 ? null : Button(T.Apply, ButtonType.Primary, () => new CommandAction(Apply(), e => cleanup(), cleanup)),
                Button(Add2(Tr.SportJump), ButtonType.Info, () => Entries.Add(new SportJumpingCompanionHalfSheetEntryForm())),
                Button(Tr.Cancel, ButtonType.Default, cleanup),
                Text(Error, BasicStyles.DangerText)
            )
        );

    public ICommand Apply()
    {
        ApplyForm();
        // Returns null when any registered form, including the duplicate checker, has errors.
        if (HasErrors) return null;
        return new BatchCommand(true,
            ApplyToWebshop()
                .Concat(Entries.Items
                        .Select(e => e.GetApplyCommand(GroupID)))
                .ToArray());
    }

    protected virtual IEnumerable<ICommand> ApplyToWebshop() => Enumerable.Empty<ICommand>();

    public virtual VNode RenderExtraButtons() => null;
}
