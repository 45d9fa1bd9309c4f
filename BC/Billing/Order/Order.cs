using ACL.ES;

namespace BC.Billing.Order
{
	// The order aggregate and the base of its items: written out by the orders work (issue "Domain, area 8"); other parts name them.
	public class Order : Aggregate { }

	public abstract record OrderItem;
}
