/*
 * Entry form for a sport-jumping companion. The user picks exactly one person through a dropdown
 * search, can set an altitude unless config hides it, and gets a permit warning for that person.
 * GetInfo packs the person, group and altitude into a SportJumpingCompanionHalfsheetInfo. There is
 * no waiver or order link, and WentToClass is false, so the repeat flag sent by the base class is
 * always false.
 */
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using static ACL.MUI.Components.PopperComponent;
using ACL.MUI.Components.Search;
using static ACL.MUI.DOM;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI;
using ACL.UI.React;
using ACL.Units;
using BC;
using BC.Manifest.HalfSheet;
using BC.Manifest.Person;
using BC.Manifest.SchoolTandem;
using BC.Person;
using static MainApp.Manifest.Controller.Backend.ManifestView.TeamJumpEdit;
using MainApp.Manifest.Controller.Backend.PersonView;
using System;
using System.Collections.Generic;
using ManifestConfig = BC.Manifest.Config;

namespace MainApp.Manifest.Controller.Backend.HalfSheetView;

class SportJumpingCompanionHalfSheetEntryForm : BaseHalfSheetEntryForm
{
    private readonly EditField<AggregateID<Person>> PersonID;
    readonly PersonController PersonController = new();
    readonly FormStateChecker PermitChecker;

    public override AggregateID<SchoolTandem> WaiverID => default;

    protected override bool WentToClass => false;

    /// <summary>
    /// With the default half-sheet ID, applying this form opens a new half sheet. The altitude
    /// starts at the configured default.
    /// </summary>
    public SportJumpingCompanionHalfSheetEntryForm()
        : this(default, new(default, default, Projection<ManifestConfig.ConfigProjection>.Instance.ManifestConfig.DefaultAltitude)) { }

    public SportJumpingCompanionHalfSheetEntryForm(AggregateID<HalfSheet> halfSheetID,
        SportJumpingCompanionHalfsheetInfo halfSheet) : base(halfSheetID, halfSheet)
    {
        // The validator reports an error with the select-person text while PersonID is still
        // default.
        PersonID = new(() => halfSheet.PersonID,
            v: id => id == default ? new(true, Tr.SelectPerson) : ErroneousState.False);
        // The permit check runs against whatever person is currently selected and today's date.
        // Its error text is shown beneath the entry row.
        PermitChecker = new FormStateChecker(() => TeamJumpMemberSelectionForm.CheckPermits(PersonID.Value, Time.Today));
    }

    public override IOrderLink? GetOrderLink() => null;

    public override IEnumerable<AggregateID<Person>> GetPersonIDs()
    {
        // Yields nothing until a person is chosen, so an empty entry adds no person IDs.
        if (PersonID.Value != default) yield return PersonID.Value;
    }

    public override VNode Render(VNode bookingSelection, Action remove)
    {
        // The row shows the search dropdown while no person is set and the selected person once
        // one is. The altitude field is left out when the half-sheet config hides it.
        return DOM.Div(BasicStyles.CardChild & BasicStyles.Section & BasicStyles.W100,
            PersonController.RenderOnlyModal(),
            DOM.Row(
                PersonID.Value == default ? RenderPersonSelection() : RenderSelectedPerson(PersonID.Value),
                Projection<ManifestConfig.ConfigProjection>.Instance.ProgramConfig.Halfsheet.HideAltitude ? null :
                Altitude.Render(Tr.Altitude, BasicStyles.W8C),
                DOM.IconButton(IconButtonType.Delete, remove, HalfSheetStyles.HalfSheetRemoveButton)
            ),
            DOM.Text(PermitChecker.ErrorText, BasicStyles.DangerText)
        );
    }

    protected override BaseHalfSheetInfo GetInfo(AggregateID<HalfsheetInfo> groupID)
    {
        return new SportJumpingCompanionHalfsheetInfo(PersonID.Value, groupID, Altitude.Value);
    }

    private ACL.UI.React.VNode RenderPersonSelection()
    {
        // Picking a search result sets PersonID, so the next render switches to
        // RenderSelectedPerson.
        return DropdownSearchComponent<PersonProjection.PersonEntry>.Use(Tr.SelectPerson,
            s => Projection<PersonProjection>.Instance.Search(s),
            p => DOM.Text(p.NickLastName),
            p => PersonID.Value = p.PersonID,
            Placement.Right
        );
    }

    private ACL.UI.React.VNode RenderSelectedPerson(AggregateID<Person> personID)
    {
        // The person may be absent from the projection, so the name and modal button get a
        // possibly null entry. The delete button resets PersonID to default, which brings the
        // search back.
        var person = Projection<PersonProjection>.Instance[personID];
        return DOM.Row(BasicStyles.CardSubChild,
            DOM.Text(person?.NickLastName),
            PersonController.RenderOnlyModalOpenButton(person),
            DOM.IconButton(IconButtonType.Delete, () => PersonID.Value = default)
        );
    }
}
