using ACL.ES;

namespace BC.Package.Package
{
	// Named by the discounts work (area 6: a product discount names the discounted packages); the packages work writes the aggregate out.
	public class Package : Aggregate { }
}
