namespace BC.Billing.Order;

// Declared by the products work (area 6): products carry their restrictions (days, times, date ranges). The orders
// work (area 8) owns this type, its IsValid members and the restriction records; at the merge its copy replaces this one.
/// <summary>A rule that limits when a product can be booked.</summary>
public interface IRestriction
{
	/// <summary>Whether the product may be booked on <paramref name="date"/> (a day's holiday as <paramref name="calendar"/> gives it).</summary>
	bool IsValid(DateOnly date, HolidayCalendar.HolidayCalendarEntry? calendar = null);

	/// <summary>Whether the product may be booked at <paramref name="dateTime"/>.</summary>
	bool IsValid(ACL.Sys.LocalDateTime dateTime, HolidayCalendar.HolidayCalendarEntry? calendar = null);

	/// <summary>The restriction as a line of text on an order item.</summary>
	string GetDisplayText();
}

/// <summary>The restrictions an order item took over from its product when it was booked.</summary>
public record RestrictionInfo(IRestriction[] Restrictions)
{
	public RestrictionInfo() : this([]) { }
}

/// <summary>An order item that keeps the restrictions of its product.</summary>
public interface IRestrictable
{
	RestrictionInfo RestrictionInfo { get; }
}

public static class RestrictionExtensions
{
	/// <summary>A product's restrictions as an order item keeps them.</summary>
	public static RestrictionInfo ToInfo(this IEnumerable<IRestriction> restrictions) => new(restrictions?.ToArray() ?? []);
}
