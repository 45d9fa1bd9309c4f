using ACL.ES;

namespace BC.Person
{
	// The person aggregate: written out by the persons work (issue "Domain, area 7"); other areas name its id.
	public class Person : Aggregate { }
}
