using ACL.ES;

namespace BC.Webshop.Course
{
	// The course aggregate: written out by the courses work (issue "Domain, area 10"); other parts name its id.
	public class Course : Aggregate { }
}
