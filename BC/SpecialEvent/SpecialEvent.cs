using ACL.ES;

namespace BC.SpecialEvent
{
	// The special event aggregate: written out by the special events work (issue "Domain, area 10"); other parts name its id.
	public class SpecialEvent : Aggregate { }
}
