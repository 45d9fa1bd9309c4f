namespace BC.Billing.ProductCatalog
{
	// Declared here for the upsell buttons' product type filter only, with the values their callers name; the products work
	// (area 6, products) owns the type and writes it out with all product types.

	/// <summary>The kind of a product.</summary>
	public enum ProductType { Tandem, Ticket, Voucher, AffJump }
}
