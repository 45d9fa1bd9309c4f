using ACL.ES;
using ACL.Sys;
using BC.Billing.Order;
using BC.Location.Command;
using BC.Location.Event;

namespace BC.Location
{
	/// <summary>Why an order item got its appointment (or lost it).</summary>
	public enum SchedulingType
	{
		Time, Created, TandemFlight, TandemAppointment, Other, Unscheduled, InboundCancellation, NotArrived, InternalReschedule, CurrentlyActive, JumpRequestDelayed,
		/// <summary>The booking screen started the item's rescheduling / completed it.</summary>
		Started, Completion
	}

	/// <summary>An order item's appointment at a location, with why it was changed; an appointment of <c>default</c> takes the item off the schedule.</summary>
	public record ScheduledOrderItem(AggregateID<OrderItem> OrderItemID, AggregateID<Order> OrderID, LocalDateTime Appointment, SchedulingType SchedulingType,
		AggregateID<Location> LocationID, string Reason = null) : IScheduledOrderItem;

	/// <summary>An order item's current appointment, and when it was set.</summary>
	public record ScheduledOrderItemEntry(ScheduledOrderItem Info, DateTimeOffset Scheduled)
	{
		public bool IsScheduled => Info.Appointment != default;
		public bool HasAppointment => IsScheduled;
		/// <summary>When the appointment was last set or taken away.</summary>
		public DateTimeOffset LastChangeTimeStamp => Scheduled;
		/// <summary>Where the item had its first appointment (none while it never had one).</summary>
		public AggregateID<Location> FirstAppointmentLocation { get; init; }
		/// <summary>The appointment the item had before its latest scheduling, if it had one.</summary>
		public LocalDateTime PreviousAppointment { get; init; }
		public bool HasPreviousAppointment => PreviousAppointment != default;
		/// <summary>The item was moved off an appointment on (or after) that appointment's day: the jump did not happen then (e.g. for the weather).</summary>
		public bool WasRainChecked { get; init; }
	}

	// Order items are scheduled at a location (issue "Domain, area 8"): the location checks that the items exist in open orders.
	public partial class Location
	{
		IEnumerable<IAggregateMessage> Handle(ScheduleOrderItems c)
		{
			Check(Exists, Tr.LocationUnknown);
			Check(!IsDisabled || c.ScheduledOrderItems.All(i => i.Appointment == default), Tr.LocationDisabled);
			Check(c.ScheduledOrderItems is { Length: > 0 } && c.ScheduledOrderItems.All(i => i.LocationID == c.ID), Tr.ScheduleItemsElsewhere);
			foreach (var item in c.ScheduledOrderItems)
				Check(OrderProjection.Instance[item.OrderItemID] is { IsCanceled: false } entry && entry.OrderID == item.OrderID
				      && OrderProjection.Instance[item.OrderID] is { IsCanceled: false }, Tr.OrderItemUnknown);
			yield return new OrderItemsScheduled(c.ID, c.ScheduledOrderItems);
		}
	}

	public partial class LocationProjection
	{
		readonly Dictionary<AggregateID<OrderItem>, ScheduledOrderItemEntry> Scheduled = new();

		/// <summary>The appointment of an order item, if it ever got one.</summary>
		public ScheduledOrderItemEntry? this[AggregateID<OrderItem> orderItemID] => Scheduled.GetValueOrDefault(orderItemID);

		/// <summary>The items that have an appointment at <paramref name="locationID"/> on <paramref name="date"/>.</summary>
		public IEnumerable<ScheduledOrderItemEntry> GetScheduledOrderItems(AggregateID<Location> locationID, DateOnly date)
			=> Scheduled.Values.Where(s => s.Info.LocationID == locationID && s.Info.Appointment.Date == date);

		void On(OrderItemsScheduled e)
		{
			foreach (var item in e.ScheduledOrderItems)
			{
				var before = Scheduled.GetValueOrDefault(item.OrderItemID);
				var first = before?.FirstAppointmentLocation ?? default;
				if (first == default && item.Appointment != default) first = item.LocationID;
				var previous = before == null ? default : before.Info.Appointment != default ? before.Info.Appointment : before.PreviousAppointment;
				var rainChecked = before != null && (before.WasRainChecked
					|| before.Info.Appointment != default && before.Info.Appointment != item.Appointment
						&& DateOnly.FromDateTime(e.Timestamp.LocalDateTime) >= before.Info.Appointment.Date);
				Scheduled[item.OrderItemID] = new(item, e.Timestamp) { FirstAppointmentLocation = first, PreviousAppointment = previous, WasRainChecked = rainChecked };
			}
		}
	}
}

namespace BC.Location.Command
{
	public record ScheduleOrderItems(AggregateID<Location> ID, ScheduledOrderItem[] ScheduledOrderItems) : AggregateCommand<Location>(ID);
}

namespace BC.Location.Event
{
	public record OrderItemsScheduled(AggregateID<Location> ID, ScheduledOrderItem[] ScheduledOrderItems) : AggregateEvent<Location>(ID);
}
