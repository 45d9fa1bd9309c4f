using ACL.ES;
using ACL.Sys;
using BC.Billing.HolidayCalendar;
using BC.Billing.Order;
using BC.Products;

namespace BC.Billing.ProductCatalog
{
	/// <summary>Whether a product may be booked at a time: valid on the day, and allowed by each of its restrictions.</summary>
	public static class ProductRestrictionExtensions
	{
		/// <summary>The restrictions of the kinds of products that have them (tandem jumps, training jumps, multiple jumps).</summary>
		public static IEnumerable<IRestriction> GetRestrictions(this Product product) => (product switch
		{
			JumpProductInfo jump => jump.Restrictions,
			TrainingJumpProduct training => training.Restrictions,
			MultipleJumpsProductInfo multiple => multiple.Restrictions,
			_ => null
		}).EmptyIfNull().Where(r => r != null);

		extension(ProductEntry entry)
		{
			/// <summary>Whether the product can be sold at <paramref name="dateTime"/>: valid on its day and not restricted then (holidays as the calendar <paramref name="holidayCalendarID"/> has them).</summary>
			public bool IsNotRestrictedAndValid(LocalDateTime dateTime, AggregateID<HolidayCalendar.HolidayCalendar> holidayCalendarID = default)
			{
				var date = dateTime == default ? Time.Today : dateTime.Date;
				if (!entry.IsValid(date, out _)) return false;
				var calendar = HolidayCalendarProjection.Instance[holidayCalendarID];
				return entry.Product.GetRestrictions().All(r => dateTime == default ? r.IsValid(date, calendar) : r.IsValid(dateTime, calendar));
			}
		}

		extension(AggregateID<Product> productID)
		{
			/// <summary>As for the product's entry; an unknown product is never valid.</summary>
			public bool IsNotRestrictedAndValid(LocalDateTime dateTime, AggregateID<HolidayCalendar.HolidayCalendar> holidayCalendarID = default)
				=> ProductCatalogProjection.Instance[productID] is { } entry && entry.IsNotRestrictedAndValid(dateTime, holidayCalendarID);
		}
	}
}
