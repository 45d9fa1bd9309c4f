/*
 * Renders the course planning calendar and builds the form for editing one course day. For each
 * date it reads that day's course entries from the course projection, adds up their capacity and
 * used places, and draws a utilization bar; dates without entries show nothing. The bar is one
 * solid colour when any course is overbooked (red if every course is, orange otherwise), and
 * otherwise a green part and a gray part sized by the fill percentage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ACL.ES;
using ACL.MUI;
using ACL.UI.React;
using BC.Location;
using BC.Webshop.Course;
using MainApp.Webshop.Controller.Backend.Planning.Tandem;

namespace MainApp.Webshop.Controller.Backend.Planning.Course;

public class CourseController : PlanningController<CourseDayForm>
{
    /// <summary>
    /// Only the default location is offered, and the predicate passed in returns false for every
    /// input.
    /// </summary>
    public override LocationSelectionModule Locations => new(ScheduleType.Course, () => Location.DefaultLocation.Yield(), ids => false);

    protected override VNode RenderCalendarDayContent(DateOnly dayDate)
    {
        IEnumerable<CourseProjection.CourseEntry>? entries = CourseProjection.Instance[dayDate];
        var capacity = entries?.Sum(s => s.CourseInfo.Capacity) ?? 0;
        var used = entries?.Sum(s => s.UsedCapacity) ?? 0;
        var overbooked = entries?.Any(a => a.IsOverbooked) ?? false;
        // The explicit Any check keeps this false for an empty day, since All on an empty sequence
        // is true.
        var allOverbooked = entries != null && entries.Any() && entries?.All(a => a.IsOverbooked) == true;
        // A null or empty entry list leaves the calendar cell empty, so the sums above matter only
        // when at least one course exists.
        if (entries?.Any() != true)
            return null;

        // For example, 15 used of 20 gives 75, so green takes 75% and gray 25%; zero capacity
        // yields 0 instead of dividing by zero.
        var fillStatus = capacity == 0 ? 0 : (decimal)used / capacity * 100;
        var style = allOverbooked ? TandemStyles.RedBar : TandemStyles.OrangeBar;
        var text = DOM.Text($"{used} / {capacity}", TandemStyles.TextInBar);
        // FormattableString.Invariant keeps the CSS percentage written with a '.' decimal point
        // whatever the current culture.
        return DOM.Fragment(overbooked
                                ? DOM.Div(style & TandemStyles.Bar, text)
                                : DOM.Row(TandemStyles.Bar,
                                          DOM.Div(TandemStyles.GreenBar).WithCustomStyle(FormattableString.Invariant($"width: {fillStatus}%;")),
                                          DOM.Div(TandemStyles.GrayBar).WithCustomStyle(FormattableString.Invariant($"width: {100 - fillStatus}%;")),
                                          text));
    }

    protected override CourseDayForm CreateDayForm(DateOnly dayDate)
    {
        var info = CourseProjection.Instance.GetCourseDayInfo(dayDate);
        // A date with courses gets a form filled from the projection's day info; otherwise an
        // empty form for just that date.
        return info.Courses.Any() ? new CourseDayForm(info) : new CourseDayForm(dayDate);
    }
}
