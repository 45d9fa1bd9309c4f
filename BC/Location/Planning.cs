using ACL.ContextComponents.UserManagement.BC.User;
using ACL.ES;
using ACL.Sys;
using BC.Billing.Order;
using BC.Location.Command;
using BC.Location.Event;
using BC.Webshop;

namespace BC.Location
{
	/// <summary>The plan of a day at a location: opening hours, booking deadline (days before), the default slot length and the slots.</summary>
	public record DayPlanInfo(LocalDateTime Start, TimeSpan Duration, int DeadlineDays, TimeSpan DefaultSlotDuration, Slot[] Slots = null)
	{
		public IEnumerable<TSlot> GetSlots<TSlot>() where TSlot : Slot => (Slots ?? []).OfType<TSlot>().OrderBy(s => s.StartTime);

		/// <summary>The same plan on another day.</summary>
		public DayPlanInfo On(DateOnly date) => this with { Start = new LocalDateTime(date, Start.Time) };
	}

	/// <summary>A block of <see cref="SourceDays"/> days from <see cref="SourceStart"/>, repeated over the days from <see cref="TargetStart"/> to <see cref="TargetEnd"/>.</summary>
	public record CopyDaysInfo(DateOnly SourceStart, int SourceDays, DateOnly TargetStart, DateOnly TargetEnd);

	/// <summary>An earlier plan of a day, who saved it and when.</summary>
	public record HistoryDayEntry(DayPlanInfo Info, DateTimeOffset Timestamp, AggregateID<User> UserID);

	/// <summary>A planned day of a location, with its slots and the order items booked on it.</summary>
	public abstract record DayEntry(DateOnly Date, DayPlanInfo Info, DateTimeOffset Timestamp, AggregateID<User> UserID, AggregateID<Location> LocationID)
	{
		/// <summary>The plans this day had, the current one first.</summary>
		public HistoryDayEntry[] HistoryEntries { get; init; } = [];

		/// <summary>
		/// Entries are made anew on each read, so match them by the Slot they wrap. A day without a
		/// plan has none.
		/// </summary>
		public IEnumerable<SlotEntry> PlannedTimeSlots => (Info?.Slots ?? []).OrderBy(s => s.StartTime).Select(CreateSlotEntry).ToArray();

		/// <summary>The planned slot that starts at <paramref name="time"/>, if there is one.</summary>
		public SlotEntry? this[TimeOnly time] => PlannedTimeSlots.FirstOrDefault(s => s.StartTime == time);
		/// <summary>Every time slot of the day with its bookings: the planned ones, since each booking falls into one of them (<see cref="SlotAt"/>).</summary>
		public IEnumerable<SlotEntry> AllTimeSlots => PlannedTimeSlots;

		/// <summary>
		/// Only scheduled items whose order is known and not cancelled count. An item the order
		/// projection lacks is left out.
		/// </summary>
		public IEnumerable<ScheduledOrderItemEntry> ScheduledOrderItems
			=> LocationProjection.Instance.GetScheduledOrderItems(LocationID, Date).Where(s => s.IsScheduled && OrderProjection.Instance[s.Info.OrderItemID] is { IsCanceled: false });

		protected abstract SlotEntry CreateSlotEntry(Slot slot);

		/// <summary>The slot that an appointment at <paramref name="time"/> falls into: the last one starting at or before it, else the first.</summary>
		internal Slot? SlotAt(TimeOnly time) => Location.SlotAt(Info, time);
	}

	/// <summary>A day of a tandem location.</summary>
	public record TandemDayEntry(DateOnly Date, DayPlanInfo Info, DateTimeOffset Timestamp, AggregateID<User> UserID, AggregateID<Location> LocationID)
		: DayEntry(Date, Info, Timestamp, UserID, LocationID)
	{
		protected override SlotEntry CreateSlotEntry(Slot slot) => slot is TandemSlot tandem ? new TandemSlotEntry(this, tandem) : new SlotEntry(this, slot);
	}

	/// <summary>A day of a wind tunnel: first-timer, proflyer and peak times.</summary>
	public record TunnelDayEntry(DateOnly Date, DayPlanInfo Info, DateTimeOffset Timestamp, AggregateID<User> UserID, AggregateID<Location> LocationID)
		: DayEntry(Date, Info, Timestamp, UserID, LocationID)
	{
		protected override SlotEntry CreateSlotEntry(Slot slot) => new(this, slot);
	}

	/// <summary>A planned slot of a day and the order items booked into it; bookings use up its capacity.</summary>
	public record SlotEntry(DayEntry Day, Slot Slot)
	{
		public TimeOnly StartTime => Slot.StartTime;
		public LocalDateTime StartDateTime => new(Day.Date, StartTime);
		public virtual int Capacity => 0;
		public virtual bool IsEnabled => true;

		/// <summary>The booked, not cancelled order items whose appointment falls into this slot.</summary>
		public AggregateID<OrderItem>[] OrderItems => Day.ScheduledOrderItems
			.Where(s => Day.SlotAt(s.Info.Appointment.Time) == Slot)
			.Select(s => s.Info.OrderItemID).ToArray();

		public int UsedCapacity => OrderItems.Length;
		/// <summary>
		/// This is negative when a slot holds more bookings than its capacity. Slots that are not
		/// tandem slots have capacity 0.
		/// </summary>
		public int FreeCapacity => Capacity - UsedCapacity;
	}

	/// <summary>A tandem slot: open when it is enabled, or when its governing automatic rule sees too little space left.</summary>
	public record TandemSlotEntry(DayEntry Day, TandemSlot TandemSlot) : SlotEntry(Day, TandemSlot)
	{
		public new TandemSlot Slot => TandemSlot;
		public override int Capacity => TandemSlot.Capacity;
		/// <summary>
		/// &amp;&amp; binds before ||. A slot that is not disabled is open. A disabled one opens by
		/// a rule only when it was not disabled by hand.
		/// </summary>
		public override bool IsEnabled => !TandemSlot.IsDisabled || !TandemSlot.IsManuallyDisabled && OpenedByRule();

		bool OpenedByRule()
		{
			var slots = Day.PlannedTimeSlots.OfType<TandemSlotEntry>().ToArray();
			var index = Array.FindIndex(slots, s => s.Slot == Slot);
			// Rules before this slot must point Later to govern it, and rules after it must point
			// Earlier.
			return RuleOpens(slots, index, -1, Direction.Later) || RuleOpens(slots, index, 1, Direction.Earlier);
		}

		/// <summary>Looks from <paramref name="index"/> in <paramref name="step"/> for the nearest rule that points back (<paramref name="pointing"/>)
		/// and checks the space of the enabled slots it governs (up to the next rule pointing the same way).</summary>
		static bool RuleOpens(TandemSlotEntry[] slots, int index, int step, Direction pointing)
		{
			var ruleIndex = index + step;
			while (ruleIndex >= 0 && ruleIndex < slots.Length && !Points(slots[ruleIndex], pointing)) ruleIndex += step;
			// The search starts at the neighbour, so a slot is never its own rule. With no rule on
			// that side, nothing opens it from there.
			if (ruleIndex < 0 || ruleIndex >= slots.Length) return false;
			var rule = slots[ruleIndex].TandemSlot.AutomaticEnableRule;
			var governed = new List<TandemSlotEntry>();
			// This walks from the rule towards and past this slot, up to the next rule pointing
			// the same way. For a slot at 3, rules at 1 and 4 both pointing Later govern 1 to 3.
			// Disabled slots add no space, and that includes this one.
			for (var i = ruleIndex; i >= 0 && i < slots.Length && (i == ruleIndex || !Points(slots[i], pointing)); i -= step)
				if (!slots[i].TandemSlot.IsDisabled) governed.Add(slots[i]);
			var free = governed.Select(s => Math.Max(s.FreeCapacity, 0)).ToArray();
			// Overbooked slots count as no space. For example, free spaces 1 and 2 with
			// MinimumSpaceAvailable 4 sum to 3, so the slot opens. With no enabled slot governed,
			// the largest space is 0, below any valid minimum.
			return free.Sum() < rule.MinimumSpaceAvailable || free.DefaultIfEmpty().Max() < rule.MinimumSmallestSpaceInSlotAvailable;
		}

		/// <summary>
		/// A disabled slot carries no rule. Direction is tested as flags, so one rule may point
		/// both ways.
		/// </summary>
		static bool Points(TandemSlotEntry slot, Direction direction)
			=> !slot.TandemSlot.IsDisabled && slot.TandemSlot.AutomaticEnableRule is { } rule && (rule.Direction & direction) != 0;
	}

	public partial record LocationEntry
	{
		/// <summary>The planned day at <paramref name="date"/>, if there is one.</summary>
		public DayEntry? this[DateOnly date] => LocationProjection.Instance.GetDay(LocationID, date);

		public IEnumerable<SlotEntry> GetSlotsByDate(DateOnly date) => this[date]?.PlannedTimeSlots ?? [];

		/// <summary>All planned days of the location, by date.</summary>
		public IEnumerable<DayEntry> GetAllDays() => LocationProjection.Instance.GetDays(LocationID);

		/// <summary>Whether <paramref name="date"/> is the first day of its month that has slots.</summary>
		public bool IsFirstDayInMonthWithSlots(DateOnly date) => GetAllDays()
			.Where(d => d.Date.Year == date.Year && d.Date.Month == date.Month && d.PlannedTimeSlots.Any())
			.Select(d => d.Date).DefaultIfEmpty().Min() == date;
	}

	// Days are planned at a location: slots may not start twice nor outside the day, each takes at least one,
	// and a new plan may not give a slot less capacity than it has bookings. A plan (a day or a block of days) is copied to other days.
	public partial class Location
	{
		readonly Dictionary<DateOnly, DayPlanInfo> Days = new();

		IEnumerable<IAggregateMessage> Handle(ScheduleDay c)
		{
			Check(Exists, Tr.LocationUnknown);
			Validate(c.ID, c.Info);
			yield return new DayScheduled(c.ID, c.Info, CurrentUserID);
		}

		IEnumerable<IAggregateMessage> Handle(CopyDays c)
		{
			Check(Exists, Tr.LocationUnknown);
			var info = c.Info;
			// SourceDays must be positive, since the source day is found by a remainder on it.
			Check(info != null && info.SourceDays > 0 && info.TargetEnd >= info.TargetStart, Tr.CopyDaysInvalid);
			var sourceEnd = info.SourceStart.AddDays(info.SourceDays - 1);
			// The target days lie wholly before or after the source block, so a copy never reads a
			// day it also writes.
			Check(info.TargetEnd < info.SourceStart || info.TargetStart > sourceEnd, Tr.CopyDaysOntoSource);
			var days = new List<DayPlanInfo>();
			for (var date = info.TargetStart; date <= info.TargetEnd; date = date.AddDays(1))
			{
				// The block repeats from TargetStart on. Copying source days 1st to 3rd onto the
				// 10th to 14th takes the 1st, 2nd, 3rd, 1st and 2nd.
				var source = info.SourceStart.AddDays((date.DayNumber - info.TargetStart.DayNumber) % info.SourceDays);
				// A source day without a plan leaves its target day as it was.
				if (Days.TryGetValue(source, out var plan)) days.Add(plan.On(date));
			}
			// Every day is checked before the event, so one failing day rejects the whole copy.
			// Bookings are checked against each target date.
			foreach (var day in days) Validate(c.ID, day);
			if (days.Count > 0) yield return new DaysCopied(c.ID, info, days.ToArray(), CurrentUserID);
		}

		static AggregateID<User> CurrentUserID => UserProjection.CurrentUser?.UserID ?? default;

		static void Validate(AggregateID<Location> id, DayPlanInfo info)
		{
			// The day must end by midnight: starting at 20:00, a duration of 4 hours passes and 5
			// hours does not.
			Check(info != null && info.Duration > TimeSpan.Zero && info.Start.Time.ToTimeSpan() + info.Duration <= TimeSpan.FromDays(1), Tr.DayDurationInvalid);
			var slots = info.Slots ?? [];
			// Start times must differ among slots of one type, but slots of different types may
			// share one.
			Check(slots.GroupBy(s => s.GetType()).All(g => g.Select(s => s.StartTime).Distinct().Count() == g.Count()), Tr.SlotsOverlap);
			Check(slots.All(s => s.StartTime >= info.Start.Time && s.StartTime.ToTimeSpan() < info.Start.Time.ToTimeSpan() + info.Duration), Tr.SlotStartOutsideDay);
			foreach (var slot in slots.OfType<TandemSlot>())
			{
				Check(slot.Capacity >= 1, Tr.SlotCapacityTooSmall);
				Check(slot.AutomaticEnableRule is not { } rule || Enum.IsDefined(rule.Direction) && rule.MinimumSpaceAvailable >= 1 && rule.MinimumSmallestSpaceInSlotAvailable >= 1, Tr.SlotRuleInvalid);
			}
			// Bookings are grouped by the slot they fall into under the new plan. With no slots
			// the key is null, and those bookings go unchecked.
			var booked = LocationProjection.Instance.GetScheduledOrderItems(id, info.Start.Date)
				.Where(s => s.IsScheduled && OrderProjection.Instance[s.Info.OrderItemID] is { IsCanceled: false })
				.GroupBy(s => SlotAt(info, s.Info.Appointment.Time)).Where(g => g.Key != null);
			foreach (var group in booked)
				Check(group.Key is not TandemSlot tandem || tandem.Capacity >= group.Count(), Tr.SlotCapacityBelowBookings);
		}

		internal static Slot? SlotAt(DayPlanInfo info, TimeOnly time)
		{
			var slots = info?.Slots?.OrderBy(s => s.StartTime).ToArray() ?? [];
			// A time before every slot falls into the first slot. A plan without slots gives none.
			return slots.LastOrDefault(s => s.StartTime <= time) ?? slots.FirstOrDefault();
		}

		void On(DayScheduled e) => Days[e.Info.Start.Date] = e.Info;

		void On(DaysCopied e)
		{
			foreach (var day in e.Days) Days[day.Start.Date] = day;
		}
	}

	public partial class LocationProjection
	{
		readonly Dictionary<(AggregateID<Location>, DateOnly), DayEntry> Days = new();

		internal DayEntry? GetDay(AggregateID<Location> locationID, DateOnly date) => Days.GetValueOrDefault((locationID, date));

		internal IEnumerable<DayEntry> GetDays(AggregateID<Location> locationID) => Days.Values.Where(d => d.LocationID == locationID).OrderBy(d => d.Date);

		void On(DayScheduled e) => Plan(e.ID, e.Info, e.Timestamp, e.UserID);

		void On(DaysCopied e)
		{
			foreach (var day in e.Days) Plan(e.ID, day, e.Timestamp, e.UserID);
		}

		void Plan(AggregateID<Location> locationID, DayPlanInfo info, DateTimeOffset timestamp, AggregateID<User> userID)
		{
			var date = info.Start.Date;
			// The new plan goes first, ahead of the earlier history of that date.
			var history = new HistoryDayEntry[] { new(info, timestamp, userID) }.Concat(Days.GetValueOrDefault((locationID, date))?.HistoryEntries ?? []).ToArray();
			// The entry kind follows the location's schedule type at planning time. An unknown
			// location gets tandem days.
			Days[(locationID, date)] = this[locationID]?.ScheduleType == ScheduleType.Tunnel
				? new TunnelDayEntry(date, info, timestamp, userID, locationID) { HistoryEntries = history }
				: new TandemDayEntry(date, info, timestamp, userID, locationID) { HistoryEntries = history };
		}
	}
}

namespace BC.Location.Command
{
	public record ScheduleDay(AggregateID<Location> ID, DayPlanInfo Info) : AggregateCommand<Location>(ID);
	public record CopyDays(AggregateID<Location> ID, CopyDaysInfo Info) : AggregateCommand<Location>(ID);
}

namespace BC.Location.Event
{
	public record DayScheduled(AggregateID<Location> ID, DayPlanInfo Info, AggregateID<User> UserID) : AggregateEvent<Location>(ID);
	public record DaysCopied(AggregateID<Location> ID, CopyDaysInfo Info, DayPlanInfo[] Days, AggregateID<User> UserID) : AggregateEvent<Location>(ID);
}
