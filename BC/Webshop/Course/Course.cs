using ACL.ES;
using ACL.Sys;
using BC.Billing.Order;
using BC.Manifest.Config;
using BC.Webshop.Course.Command;
using BC.Webshop.Course.Event;

namespace BC.Webshop.Course
{
	/// <summary>A course: starts on <see cref="StartDate"/>, meets at <see cref="DateTimes"/> (its days), and takes <see cref="Capacity"/> participants;
	/// bookings close <see cref="DeadlineDays"/> days before the first day.</summary>
	public record CourseInfo(string Title, DateOnly StartDate, LocalDateTime[] DateTimes, int Capacity, int DeadlineDays, CourseTypeDefinition CourseType);

	/// <summary>The booking of a course order item for the course that meets first at <see cref="Appointment"/>.</summary>
	public record ScheduledCourseItem(AggregateID<Order> OrderID, AggregateID<OrderItem> OrderItemID, LocalDateTime Appointment) : IScheduledOrderItem;

	/// <summary>A course with its days and seats; course order items book its seats.</summary>
	public class Course : Aggregate
	{
		/// <summary>The courses with their bookings, as <see cref="CourseProjection"/> keeps them.</summary>
		public static CourseProjection Projection => CourseProjection.Instance;

		bool Exists;
		bool IsClosed;
		CourseInfo Info;

		IEnumerable<IAggregateMessage> Handle(OpenCourse c)
		{
			Check(!IsClosed, Tr.CourseClosed);
			Validate(c.Info);
			yield return Exists ? new CourseChanged(c.ID, c.Info) : new CourseOpened(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(CloseCourse c)
		{
			Check(Exists, Tr.CourseUnknown);
			if (!IsClosed) yield return new CourseClosed(c.ID, c.Reason);
		}

		// Sent to a new id: each course that starts on a source day is opened again (with a new id) on every target day that falls on the same day of the copied span.
		IEnumerable<IAggregateMessage> Handle(CopyCourseDays c)
		{
			var info = c.Info;
			Check(info.DaysPerWeek > 0 && info.TargetEnd >= info.TargetStart, Tr.CourseCopyRangeInvalid);
			Check(info.TargetStart > info.SourceStart.AddDays(info.DaysPerWeek - 1) || info.TargetEnd < info.SourceStart, Tr.CourseCopyOverlapsSource);
			var copies = new List<IAggregateMessage>();
			for (var target = info.TargetStart; target <= info.TargetEnd; target = target.AddDays(1))
			{
				var source = info.SourceStart.AddDays((target.DayNumber - info.TargetStart.DayNumber) % info.DaysPerWeek);
				foreach (var course in CourseProjection.Instance[source])
					copies.Add(new CourseOpened(AggregateID<Course>.Create(), Shift(course.CourseInfo, target)));
			}
			Check(copies.Count > 0, Tr.CourseNothingToCopy);
			return copies;
		}

		// Sent to the course, or to a new id: then the open course that meets first at the appointment takes the item.
		IEnumerable<IAggregateMessage> Handle(ScheduleCourseOrderItem c)
		{
			var item = c.Item;
			var courseID = Exists && !IsClosed ? c.ID
				: CourseProjection.Instance.FirstOrDefault(e => e.FirstLocalDateTime == item.Appointment)?.CourseID ?? default;
			Check(courseID != default, Tr.CourseUnknown);
			Check(OrderProjection.Instance[item.OrderItemID] is { IsCanceled: false } entry && entry.OrderID == item.OrderID
			      && OrderProjection.Instance[item.OrderID] is { IsCanceled: false }, Tr.OrderItemUnknown);
			if (CourseProjection.Instance[item.OrderItemID]?.CourseID != courseID)
				yield return new CourseOrderItemScheduled(courseID, item);
		}

		static void Validate(CourseInfo info)
		{
			Check(!string.IsNullOrWhiteSpace(info.Title), Tr.CourseNeedsTitle);
			Check(info.CourseType != null, Tr.CourseNeedsType);
			Check(info.Capacity > 0, Tr.CourseCapacityMustBePositive);
			Check(info.DeadlineDays >= 0, Tr.CourseDeadlineNegative);
			Check(info.DateTimes is { Length: > 0 }, Tr.CourseNeedsDay);
			Check(info.DateTimes.All(d => d.Date >= info.StartDate), Tr.CourseDayBeforeStart);
			Check(info.DateTimes.Distinct().Count() == info.DateTimes.Length, Tr.CourseDayTwice);
		}

		static CourseInfo Shift(CourseInfo info, DateOnly start)
		{
			var days = start.DayNumber - info.StartDate.DayNumber;
			return info with { StartDate = start, DateTimes = info.DateTimes.Select(d => new LocalDateTime(d.Date.AddDays(days), d.Time)).ToArray() };
		}

		void On(CourseOpened e) => (Exists, Info) = (true, e.Info);
		void On(CourseChanged e) => Info = e.Info;
		void On(CourseClosed e) => IsClosed = true;
	}

	/// <summary>The open courses, each with the order items that booked it.</summary>
	public class CourseProjection : EntryProjection<CourseProjection, Course, CourseProjection.CourseEntry>
	{
		public enum BookingState { Empty, Booked, Overbooked }

		/// <summary>One seat of a course: empty (<see cref="EmptyIndex"/> = how many seats it takes to get to it), or booked by an order item;
		/// seats of one order follow each other.</summary>
		public record CourseSlot(BookingState BookingState, AggregateID<Order> OrderID, AggregateID<OrderItem> OrderItemID, bool HasPrevious, bool HasNext, int EmptyIndex);

		public record CourseDayEntry(AggregateID<Course> ID, CourseInfo Info);

		/// <summary>The courses that start on one day.</summary>
		public record CourseDayInfo(IEnumerable<CourseDayEntry> Courses);

		public record CourseEntry(AggregateID<Course> CourseID, CourseInfo CourseInfo, (AggregateID<Order> OrderID, AggregateID<OrderItem> OrderItemID)[] Orders)
		{
			/// <summary>The bookings whose order item is not cancelled.</summary>
			public IEnumerable<(AggregateID<Order> OrderID, AggregateID<OrderItem> OrderItemID)> ActiveOrders
				=> Orders.Where(o => OrderProjection.Instance[o.OrderItemID] is { IsCanceled: false } && OrderProjection.Instance[o.OrderID] is { IsCanceled: false });

			public int UsedCapacity => ActiveOrders.Count();
			public int AvailableCapacity => Math.Max(0, CourseInfo.Capacity - UsedCapacity);
			public bool IsOverbooked => UsedCapacity > CourseInfo.Capacity;
			public LocalDateTime FirstLocalDateTime => CourseInfo.DateTimes.Min();
			public DateOnly FirstDay => FirstLocalDateTime.Date;

			/// <summary>Whether <paramref name="quantity"/> more participants fit, before the booking deadline.</summary>
			public bool HasSpace(int quantity) => AvailableCapacity >= quantity && Time.Today.AddDays(CourseInfo.DeadlineDays) <= FirstDay;

			/// <summary>The seats in order: the booked ones grouped by order, then the empty ones; bookings beyond the capacity are overbooked.</summary>
			public IEnumerable<CourseSlot> GetSlots()
			{
				var booked = ActiveOrders.GroupBy(o => o.OrderID).SelectMany(g => g).ToArray();
				for (var i = 0; i < booked.Length; i++)
					yield return new CourseSlot(i < CourseInfo.Capacity ? BookingState.Booked : BookingState.Overbooked, booked[i].OrderID, booked[i].OrderItemID,
						i > 0 && booked[i - 1].OrderID == booked[i].OrderID, i + 1 < booked.Length && booked[i + 1].OrderID == booked[i].OrderID, 0);
				for (var i = booked.Length; i < CourseInfo.Capacity; i++)
					yield return new CourseSlot(BookingState.Empty, default, default, false, false, i - booked.Length + 1);
			}
		}

		readonly Dictionary<AggregateID<OrderItem>, AggregateID<Course>> CourseOfItem = new();

		/// <summary>The courses that start on <paramref name="date"/>, by their first time.</summary>
		public IEnumerable<CourseEntry> this[DateOnly date] => Entries.Values.Where(e => e.CourseInfo.StartDate == date).OrderBy(e => e.FirstLocalDateTime);

		/// <summary>The course that an order item booked.</summary>
		public CourseEntry? this[AggregateID<OrderItem> orderItemID] => CourseOfItem.TryGetValue(orderItemID, out var id) ? this[id] : null;

		/// <summary>The courses of a course type that start on <paramref name="date"/>.</summary>
		public IEnumerable<CourseEntry> GetCourses(DateOnly date, string courseType)
			=> this[date].Where(e => string.Equals(e.CourseInfo.CourseType?.FullName, courseType));

		public CourseDayInfo GetCourseDayInfo(DateOnly date) => new(this[date].Select(e => new CourseDayEntry(e.CourseID, e.CourseInfo)).ToArray());

		void On(CourseOpened e) => Entries[e.ID] = new(e.ID, e.Info, []);
		void On(CourseChanged e) => Update(e.ID, entry => entry with { CourseInfo = e.Info });
		void On(CourseClosed e) => Entries.Remove(e.ID);

		void On(CourseOrderItemScheduled e)
		{
			var item = (e.Item.OrderID, e.Item.OrderItemID);
			if (CourseOfItem.TryGetValue(e.Item.OrderItemID, out var previous))
				Update(previous, entry => entry with { Orders = entry.Orders.Where(o => o.OrderItemID != e.Item.OrderItemID).ToArray() });
			CourseOfItem[e.Item.OrderItemID] = e.ID;
			Update(e.ID, entry => entry with { Orders = [.. entry.Orders, item] });
		}
	}
}

namespace BC.Webshop.Course.Command
{
	/// <summary>A cart item that may be booked for a deposit only.</summary>
	public interface IDepositCartItem
	{
		bool IsDepositBooking { get; }
	}

	/// <summary>Copies the courses of <see cref="DaysPerWeek"/> days from <see cref="SourceStart"/> on, over and over, to the days from <see cref="TargetStart"/> to <see cref="TargetEnd"/>.</summary>
	public record CopyCourseDaysInfo(DateOnly SourceStart, int DaysPerWeek, DateOnly TargetStart, DateOnly TargetEnd);

	/// <summary>Opens a course, or changes it when it is open already.</summary>
	public record OpenCourse(AggregateID<Course> ID, CourseInfo Info) : AggregateCommand<Course>(ID);
	public record CloseCourse(AggregateID<Course> ID, string Reason) : AggregateCommand<Course>(ID);
	public record CopyCourseDays(AggregateID<Course> ID, CopyCourseDaysInfo Info) : AggregateCommand<Course>(ID);
	public record ScheduleCourseOrderItem(AggregateID<Course> ID, ScheduledCourseItem Item) : AggregateCommand<Course>(ID);
}

namespace BC.Webshop.Course.Event
{
	public record CourseOpened(AggregateID<Course> ID, CourseInfo Info) : AggregateEvent<Course>(ID);
	public record CourseChanged(AggregateID<Course> ID, CourseInfo Info) : AggregateEvent<Course>(ID);
	public record CourseClosed(AggregateID<Course> ID, string Reason) : AggregateEvent<Course>(ID);
	public record CourseOrderItemScheduled(AggregateID<Course> ID, ScheduledCourseItem Item) : AggregateEvent<Course>(ID);
}
