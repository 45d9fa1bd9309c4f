namespace BC.Webshop.TandemCheckoutButton
{
	/// <summary>The kinds of order items that an upsell button's product type filter tells apart.</summary>
	public enum ProductType { Tandem, Ticket, Voucher, AffJump }
}
