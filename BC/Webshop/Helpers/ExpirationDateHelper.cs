using ACL.ES;
using ACL.Sys;
using BC.Billing.ExpirationDate;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using BC.Products;

namespace BC.Webshop.Helpers;

/// <summary>Until when a ticket or voucher can be used: by its product's expiration date, else the default one for tickets or vouchers.</summary>
public static class ExpirationDateHelper
{
	/// <summary>The expiry that <paramref name="expirationDateID"/> gives an item sold on <paramref name="soldOn"/> (today if none); an item's own <paramref name="existing"/> expiry stays.</summary>
	public static DateOnly GetNewExpiration(AggregateID<ExpirationDate> expirationDateID, DateOnly soldOn, DateOnly existing)
	{
		if (existing != default) return existing;
		var entry = ExpirationDateProjection.Instance[expirationDateID];
		return entry == null ? default : entry.Info.GetExpiration(soldOn == default ? Time.Today : soldOn);
	}

	/// <summary>The expiry of a new item of <paramref name="productID"/> handed out as <paramref name="voucherType"/>; an <paramref name="existing"/> expiry stays.</summary>
	public static DateOnly GetNewExpiry(VoucherType voucherType, AggregateID<Product> productID, DateOnly existing = default)
	{
		if (existing != default) return existing;
		var isTicket = voucherType is VoucherType.Ticket or VoucherType.AFF;
		var dates = ProductCatalogProjection.Instance[productID]?.Product switch
		{
			JumpProductInfo jump => jump.ExpirationDates,
			AffJumpProduct aff => aff.ExpirationDates,
			MultipleJumpsProductInfo multiple => multiple.ExpirationDates,
			_ => null
		};
		var expirationDateID = dates == null ? default : isTicket ? dates.TicketExpiration : dates.VoucherExpiration;
		if (expirationDateID == default)
			expirationDateID = (isTicket ? ExpirationDateProjection.Instance.TicketDefault : ExpirationDateProjection.Instance.VoucherDefault)?.ExpirationDateID ?? default;
		return GetNewExpiration(expirationDateID, Time.Today, default);
	}

	/// <summary>The expiry an item's form starts with: a new item's from its product, an existing item's own.</summary>
	public static DateOnly GetInitialExpiry(IValueOrderItem orderItem, VoucherType voucherType, bool isNewItem, AggregateID<Product> productID, DateOnly existing)
		=> isNewItem || existing == default ? GetNewExpiry(voucherType, productID) : existing;
}
