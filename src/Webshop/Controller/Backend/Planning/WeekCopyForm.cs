/*
 * Week copy form for one location's days, built on WeekCopyFormBase.
 */
using ACL.ES;
using ACL.MQ;
using BC.Location;
using BC.Location.Command;

namespace MainApp.Webshop.Controller.Backend.Planning;

public class WeekCopyForm : WeekCopyFormBase
{
    private readonly AggregateID<Location> locationID;

    public WeekCopyForm(DateOnly sourceStart, AggregateID<Location> locationID) : base(sourceStart) =>
        this.locationID = locationID;

    /// <summary>
    /// Quick paste sends CopyDays for daysPerWeek days starting at targetStart. For example, 7 days
    /// from Monday the 10th end on Sunday the 16th.
    /// </summary>
    protected override ICommand GetPasteWeekCommand(int daysPerWeek, DateOnly targetStart) =>
        new CopyDays(locationID, new(SourceStart, daysPerWeek, targetStart, targetStart.AddDays(daysPerWeek - 1)));

    /// <summary>
    /// Advanced paste sends the target range edited by the user in the modal.
    /// </summary>
    protected override ICommand GetAdvancedPasteWeekCommand(int daysPerWeek) =>
        new CopyDays(locationID,
            new(SourceStart, daysPerWeek, TargetStart.Value, TargetEnd.Value));
}
