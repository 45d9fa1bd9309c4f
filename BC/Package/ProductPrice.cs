using ACL.ES;

namespace BC.Billing.ProductCatalog
{
	// Declared here for the package prices only, as the callers in src shape it; the products work (area 6, products) owns the type and writes it out.

	/// <summary>Which of the two amounts of a price was entered; the other follows from the tax rate.</summary>
	public enum ProductPriceDefinition { Net, Gross }

	/// <summary>A price with its tax rate: the net and the gross amount.</summary>
	public record ProductPrice(ProductPriceDefinition ProductPriceDefinition, AggregateID<TaxRate.TaxRate> TaxRateID, decimal Net, decimal Gross)
	{
		public static ProductPrice Zero => new(ProductPriceDefinition.Gross, default, 0, 0);
	}
}
