using ACL.ES;
using ACL.Sys;
using BC.Billing.Order;
using BC.Location;

namespace BC.Webshop
{
	/// <summary>The tandem bookings of a day, slot by slot, as the planning calendar, the booking overview and the day reports show them.</summary>
	public partial class TandemBookingView
	{
		public static TandemBookingView Instance { get; } = new();

		/// <summary>The day at <paramref name="locationID"/> on <paramref name="date"/> (none given: at every tandem location); without slots when nothing is planned.</summary>
		public TandemBookingDay this[DateOnly date, AggregateID<Location.Location> locationID] => locationID == default
			? this[date, LocationProjection.Instance[ScheduleType.Tandem].OfType<TandemLocationEntry>()]
			: new(date, GetSlots(date, locationID).ToArray());

		/// <summary>The day at all <paramref name="locations"/>, their slots by time.</summary>
		public TandemBookingDay this[DateOnly date, IEnumerable<TandemLocationEntry> locations]
			=> new(date, locations.SelectMany(l => GetSlots(date, l.LocationID)).OrderBy(s => !s.IsDefault).ThenBy(s => s.Time).ToArray());

		static IEnumerable<UITimeSlot> GetSlots(DateOnly date, AggregateID<Location.Location> locationID)
		{
			var day = LocationProjection.Instance[locationID]?[date];
			if (day == null) yield break;
			var unslotted = day.ScheduledOrderItems.Where(s => day.SlotAt(s.Info.Appointment.Time) == null).Select(s => s.Info.OrderItemID).ToArray();
			if (unslotted.Length > 0) yield return new UITimeSlot(null, OrderCards(unslotted), true, date, default, locationID);
			foreach (var slot in day.PlannedTimeSlots)
				yield return new UITimeSlot(slot, OrderCards(slot.OrderItems), false, date, slot.StartTime, locationID);
		}

		static OrderCard[] OrderCards(IEnumerable<AggregateID<OrderItem>> ids) => ids.Select(id => OrderProjection.Instance[id])
			.GroupBy(i => i.OrderID)
			.Select(g => OrderProjection.Instance[g.Key]?.Order.Contact is { } contact
				? new OrderCard(contact.FirstName, contact.LastName, g.ToArray())
				: new OrderCard("", "", g.ToArray()))
			.ToArray();

		/// <summary>The booked order items of one order in a slot, under the order's contact name.</summary>
		public record OrderCard(string FirstName, string LastName, OrderItemEntry[] Appointments);

		/// <summary>How a place of a slot is taken: free, booked within the capacity, or booked beyond it.</summary>
		public enum BlockType { Empty, Full, Overbooked }

		/// <summary>One place of a slot: a booked order item (<see cref="Appointment"/>) or a free place; neighbours of the same order are joined.</summary>
		public record AppointmentSlot(UITimeSlot UITimeSlot, OrderItemEntry Appointment, BlockType BlockType, bool HasPrevious, bool HasNext, bool IsFirstEmptySlot)
		{
			public bool IsAppointment => Appointment != null;
			public AggregateID<OrderItem> ID => Appointment?.OrderItem.OrderItemID ?? default;
			public bool IsUnpaid => Appointment != null && OrderProjection.Instance[Appointment.OrderID] is { UnpaidAmount: > 0 };
		}

		/// <summary>A slot of the day (<see cref="TandemTimeSlot"/>); <see cref="IsDefault"/> holds the bookings that fall into no planned slot.
		/// Two of them are the same slot when location, date and time agree.</summary>
		public record UITimeSlot(SlotEntry TandemTimeSlot, OrderCard[] OrderCards, bool IsDefault, DateOnly Date, TimeOnly Time, AggregateID<Location.Location> LocationID)
		{
			public bool IsEnabled => TandemTimeSlot?.IsEnabled ?? false;
			public bool IsDisabled => !IsDefault && !IsEnabled;
			public int Capacity => TandemTimeSlot?.Capacity ?? 0;
			public int RequiredCapacity => OrderCards.Sum(c => c.Appointments.Length);
			public int Available => Capacity - RequiredCapacity;
			public LocalDateTime LocalDateAndTime => new(Date, Time);

			/// <summary>The places of the slot: the booked items order by order, then the free places.</summary>
			public AppointmentSlot[] Slots
			{
				get
				{
					var booked = OrderCards.SelectMany(card => card.Appointments.Select((item, index) => new AppointmentSlot(this, item, BlockType.Full,
						index > 0, index < card.Appointments.Length - 1, false))).ToArray();
					var places = booked.Select((slot, index) => index < Capacity ? slot : slot with { BlockType = BlockType.Overbooked });
					var free = Enumerable.Range(0, Math.Max(Available, 0)).Select(index => new AppointmentSlot(this, null, BlockType.Empty, false, false, index == 0));
					return places.Concat(free).ToArray();
				}
			}

			public virtual bool Equals(UITimeSlot other) => other is not null && (LocationID, Date, Time, IsDefault) == (other.LocationID, other.Date, other.Time, other.IsDefault);
			public override int GetHashCode() => HashCode.Combine(LocationID, Date, Time, IsDefault);
		}
	}

	/// <summary>A day of <see cref="TandemBookingView"/>: the capacity of its enabled slots and how much of it the bookings use.</summary>
	public record TandemBookingDay(DateOnly Date, TandemBookingView.UITimeSlot[] Slots)
	{
		public int UsedCapacity => Slots.Sum(s => s.RequiredCapacity);
		public int EnabledCapacity => Slots.Where(s => s.IsEnabled).Sum(s => s.Capacity);
		public bool DayIsFilledOverMaxCapacity => UsedCapacity > EnabledCapacity;
		public bool AnyOverbookedSlots => Slots.Any(s => s.IsDefault || s.Available < 0);
		public double PercentFull => EnabledCapacity == 0 ? UsedCapacity > 0 ? 100 : 0 : Math.Min(100.0, 100.0 * UsedCapacity / EnabledCapacity);
	}
}
