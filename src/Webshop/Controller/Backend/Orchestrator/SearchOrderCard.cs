using ACL.Sys;
using BC.Billing.Order;
using BC.Location;

namespace MainApp.Webshop.Controller.Backend.Orchestrator;

/// <summary>What an order's card in the booking screen's lists shows: the contact's name, when it was ordered, its first appointment.</summary>
public class SearchOrderCard(OrderEntry order)
{
	public OrderEntry OrderEntry { get; } = order;

	public string FirstName => OrderEntry.Order.Contact?.FirstName;
	public string LastName => OrderEntry.Order.Contact?.LastName;
	/// <summary>
	/// Blank parts are dropped and the rest trimmed. A first name " Anna" with no last name gives
	/// "Anna", and no contact gives an empty string.
	/// </summary>
	public string FullName => string.Join(" ", new[] { FirstName, LastName }.Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n.Trim()));

	public DateTimeOffset Submitted => OrderEntry.Submitted;

	/// <summary>The earliest appointment of the order's items; none while no item has one.</summary>
	public LocalDateTime ScheduleTime => OrderEntry.OrderItems
		.Select(i => LocationProjection.Instance[i.OrderItemID])
		.Where(s => s is { IsScheduled: true })
		.Select(s => s.Info.Appointment)
		.OrderBy(a => a)
		.FirstOrDefault();
}
