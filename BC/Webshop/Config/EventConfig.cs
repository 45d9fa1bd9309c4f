using ACL.ES;
using BC.Billing.ProductCatalog;
using BC.Config;

namespace BC.Config.Webshop
{
	/// <summary>The Events tab: the products that special events may offer; none listed = those that fit the event's type.</summary>
	public record EventConfigInfo(AggregateID<Product>[] AllowedProducts) : IConfigInfo
	{
		public static EventConfigInfo Default { get; } = new([]);
	}
}
