/*
 * Base class for one half-sheet entry inside an edit form. It holds the altitude and repeat-class
 * fields and turns the subclass's info into a half-sheet command. Subclasses supply rendering,
 * order link, person IDs, waiver and class attendance. GetApplyCommand changes an existing half
 * sheet when an ID was given and opens a new one otherwise.
 */
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Form;
using static ACL.MUI.Components.PopperComponent;
using ACL.MUI.Components.Search;
using static ACL.MUI.DOM;
using ACL.Sys;
using ACL.UI;
using ACL.Units;
using BC;
using BC.Manifest;
using BC.Manifest.HalfSheet;
using BC.Manifest.HalfSheet.Command;
using BC.Manifest.Person;
using BC.Manifest.SchoolTandem;
using BC.Person;
using System;
using System.Collections.Generic;
using ACL.UI.React;
using ManifestConfig = BC.Manifest.Config;

namespace MainApp.Manifest.Controller.Backend.HalfSheetView;

abstract class BaseHalfSheetEntryForm : Form
{
    protected readonly AltitudeEditField Altitude;
    protected readonly BoolEditField RepeatClass;

    protected BaseHalfSheetEntryForm(AggregateID<HalfSheet> halfSheetID,
        BaseHalfSheetInfo halfSheet) : base(editMode: false)
    {
        HalfSheetID = halfSheetID;
        // The altitude starts from the half sheet's stored value and is edited in the unit set as
        // default in the manifest config.
        Altitude = new(() => halfSheet.Altitude,
            Projection<ManifestConfig.ConfigProjection>.Instance.ManifestConfig.DefaultAltitudeUnit);
        RepeatClass = new(() => false);
    }

    public bool IsSelected { get; set; }

    public abstract AggregateID<SchoolTandem> WaiverID { get; }

    protected abstract bool WentToClass { get; }

    public abstract VNode Render(VNode bookingSelection, Action remove);
    public abstract IOrderLink? GetOrderLink();
    public abstract IEnumerable<AggregateID<Person>> GetPersonIDs();
    protected AggregateID<HalfSheet> HalfSheetID { get; }

    public ICommand GetApplyCommand(AggregateID<HalfsheetInfo> groupID)
    {
        // A default ID means the entry has no half sheet yet, so a new one is opened under a
        // freshly created ID. Otherwise the existing one is changed with the same info.
        if (HalfSheetID != default)
            return new ChangeHalfSheet(HalfSheetID, GetInfo(groupID), repeat: RepeatsClass());
        return new OpenHalfSheet(AggregateID<HalfSheet>.Create(), GetInfo(groupID), repeat: RepeatsClass());
    }

    /// <summary>
    /// The repeat flag is true only when the RepeatClass field is unchecked and the subclass
    /// reports WentToClass.
    /// </summary>
    private bool RepeatsClass() => !RepeatClass.Value && WentToClass;

    protected abstract BaseHalfSheetInfo GetInfo(AggregateID<HalfsheetInfo> groupID);
}
