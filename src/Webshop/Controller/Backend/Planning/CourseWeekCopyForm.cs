/*
 * Week copy form for courses, built on WeekCopyFormBase, which calls these methods when a paste
 * button is pressed.
 */
using ACL.ES;
using ACL.MQ;
using ACL.MUI.Form;
using static ACL.Sys.Local;
using BC.Location;
using BC.Webshop;
using BC.Webshop.Course.Command;

namespace MainApp.Webshop.Controller.Backend.Planning;

public class CourseWeekCopyForm : WeekCopyFormBase
{
    public CourseWeekCopyForm(DateOnly sourceStart) : base(sourceStart)
    {
    }

    /// <summary>
    /// Each paste sends CopyCourseDays under a newly created Course aggregate ID. The quick paste
    /// covers daysPerWeek days from targetStart: for example, 5 days from the 3rd end on the 7th.
    /// </summary>
    protected override ICommand GetPasteWeekCommand(int daysPerWeek, DateOnly targetStart) =>
        new CopyCourseDays(AggregateID<BC.Webshop.Course.Course>.Create(), new(SourceStart, daysPerWeek, targetStart, targetStart.AddDays(daysPerWeek - 1)));

    /// <summary>
    /// Advanced paste uses the target range edited in the modal instead.
    /// </summary>
    protected override ICommand GetAdvancedPasteWeekCommand(int daysPerWeek) =>
        new CopyCourseDays(AggregateID<BC.Webshop.Course.Course>.Create(),
            new(SourceStart, daysPerWeek, TargetStart.Value, TargetEnd.Value));
}
