/*
 * Copy source for the course entries of one date, read from the course projection with nulls
 * removed. StartDate is the first entry's first day, or the default date when there are none.
 */
using ACL.ES;
using ACL.MUI;
using BC.Webshop.Course;

namespace MainApp.Webshop.Controller.Backend.Planning;

public class CourseDayCopySource(DateOnly date) : BaseDayCopySouce, ICopySource
{
    public IEnumerable<CourseProjection.CourseEntry> CourseEntries => Projection<CourseProjection>.Instance[date]
        .WhereNotNull();
    public override DateOnly StartDate => CourseEntries.FirstOrDefault()?.FirstDay ?? default;
}
