using ACL.ES;
using ACL.Sys;
using BC.Billing.HolidayCalendar;
using BC.Billing.Order;
using BC.Products;

namespace BC.Billing.ProductCatalog
{
	public static class ProductValidity
	{
		/// <summary>
		/// Whether the product <paramref name="productID"/> can be booked at <paramref name="dateTime"/>: it is valid on the day (enabled, in
		/// its and its catalog's days) and none of its restrictions (days, times, date ranges; holidays of <paramref name="calendarID"/>) forbids it.
		/// </summary>
		public static bool IsNotRestrictedAndValid(this AggregateID<Product> productID, LocalDateTime dateTime, AggregateID<HolidayCalendar.HolidayCalendar> calendarID)
		{
			var entry = ProductCatalogProjection.Instance[productID];
			if (entry == null || !entry.IsValid(dateTime.Date, out _)) return false;
			var calendar = calendarID == default ? null : HolidayCalendarProjection.Instance[calendarID];
			return RestrictionsOf(entry.Product).All(r => r.IsValid(dateTime, calendar));
		}

		static IEnumerable<IRestriction> RestrictionsOf(Product product) => product switch
		{
			JumpProductInfo jump => jump.Restrictions,
			TrainingJumpProduct training => training.Restrictions,
			MultipleJumpsProductInfo multiple => multiple.Restrictions,
			_ => null
		} ?? [];
	}
}
