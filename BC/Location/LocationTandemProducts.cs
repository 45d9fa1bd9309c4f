using ACL.ES;
using ACL.Sys;
using BC.Billing.ProductCatalog;
using BC.Products;

namespace BC.Location
{
	public static class LocationTandemProducts
	{
		/// <summary>
		/// The tandem products a location offers at <paramref name="date"/> <paramref name="time"/> for the kind of voucher and the student's
		/// level: its default products (all enabled ones if it names none) that are tandem jumps sold as that kind, of that level (any level
		/// for <see cref="TandemLevel.NotVerified"/>), valid and not restricted then (holidays as the location's calendar has them). None for no location.
		/// </summary>
		public static IEnumerable<AggregateID<Product>>? AllValidTandemProductIDs(this LocationInfo? info, DateOnly date, VoucherType voucherType, TimeOnly time,
			TandemLevel tandemLevel = default)
		{
			if (info == null) return null;
			// A location that names no default products offers every enabled one. Named ids that
			// the catalog cannot resolve are dropped.
			var candidates = info.DefaultProducts is { Count: > 0 } defaults
				? defaults.Select(id => ProductCatalogProjection.Instance[id]).WhereNotNull()
				: ProductCatalogProjection.Instance.GetAllEnabledProducts();
			// A jump product that lists no voucher types is sold as any kind. A product reached
			// twice is returned once.
			return candidates
				.Where(p => p.Product is JumpProductInfo jump
					&& (jump.VoucherTypes is not { Count: > 0 } types || types.Contains(voucherType))
					&& (tandemLevel == TandemLevel.NotVerified || jump.TandemLevel == tandemLevel)
					&& p.IsNotRestrictedAndValid(new LocalDateTime(date, time), info.HolidayCalendarID))
				.Select(p => p.ProductID)
				.Distinct()
				.ToArray();
		}
	}
}
