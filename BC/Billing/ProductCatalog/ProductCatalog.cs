using ACL.ES;

namespace BC.Billing.ProductCatalog
{
	// The product catalog's aggregates: written out by the products work (issue "Domain, area 6"); other areas name their ids.
	public class ProductCatalog : Aggregate { }

	public class Product : Aggregate { }
}
