/*
 * Checks courses end to end through the command bus: a course is opened with its days and seats,
 * an order's item is booked onto it, its days are copied a week on, and the store is reopened to
 * see that CourseProjection reads back the same state. Each test builds its own TestStore. The
 * projections are read right after each Send, so the asserts rely on a sent command being visible
 * at once. A second test shows the commands refused for no seats or for a day before the start,
 * and a third renders the course day view and reads its spreadsheet export.
 */
using ACL.ES;
using ACL.Sys;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.Manifest.Config;
using BC.OrderItems;
using BC.Webshop.Course;
using BC.Webshop.Course.Command;
using MainApp.Webshop.Reports;
using NPOI.XSSF.UserModel;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>
/// Courses with their days and seats. The course screen (CourseController with CourseDayForm and CourseForm) stays out of the
/// build until MainApp.Styles and the schedule's planning types (PlanningController, IDayForm, ICopySource) are in; until then
/// the test sends the commands that its Apply buttons send (OpenCourse, CopyCourseDays) and the one a booking sends.
/// </summary>
public class CourseTests
{
	/// <summary>
	/// The one course type the tests use; after the restart its full name is read back from the
	/// stored course.
	/// </summary>
	static readonly CourseTypeDefinition Aff = new("AFF course", "AFF");

	[Fact]
	public void CourseWithTwoDaysAndSeats_BookedAndCopied_SurvivesRestart()
	{
		using var store = new TestStore();
		var start = Time.Today.AddDays(10);
		var courseID = AggregateID<Course>.Create();
		var days = new[] { new LocalDateTime(start, new TimeOnly(9, 0)), new LocalDateTime(start.AddDays(1), new TimeOnly(10, 0)) };
		// Capacity is 2 here, as read back after the restart; the asserts rest only on that value.
		store.Bus.Send(new OpenCourse(courseID, new CourseInfo("AFF weekend", start, days, 2, 3, Aff)));

		var orderID = AggregateID<Order>.Create();
		var item = new SimpleOrderItem(AggregateID<OrderItem>.Create(), LocalizableString.T("AFF"), default, new CharacteristicsInfo(),
			new ValueInfo(PriceInfo.FromGross(1500m, 0.19m)).ApplyQuantity(1, out var quantity), quantity);
		store.Bus.Send(new SubmitOrder(orderID, new OrderInfo(OrderContactInfo.Default(Languages.en) with { FirstName = "Ann" }), [item], 10, VoucherCodeProvider.Instance));
		// Books the order's single item onto the first day's 9:00 slot; the asserts below show it
		// taken on the course opened above.
		store.Bus.Send(new ScheduleCourseOrderItem(AggregateID<Course>.Create(), new ScheduledCourseItem(orderID, item.OrderItemID, days[0])));

		var entry = Assert.Single(CourseProjection.Instance[start]);
		// With two seats and one booked, used capacity is 1 and available is 1 (2 − 1), so the
		// course is not overbooked.
		Assert.Equal((courseID, 1, 1, false), (entry.CourseID, entry.UsedCapacity, entry.AvailableCapacity, entry.IsOverbooked));
		Assert.Equal(courseID, CourseProjection.Instance[item.OrderItemID]!.CourseID);
		// One slot per seat: the first is taken by the booking, the second stays empty.
		Assert.Equal([CourseProjection.BookingState.Booked, CourseProjection.BookingState.Empty], entry.GetSlots().Select(s => s.BookingState));
		Assert.True(entry.HasSpace(1));
		Assert.False(entry.HasSpace(2));

		// The copy is asserted to land seven days on: days at start and start + 1 become start + 7
		// and start + 8, with no bookings carried over.
		store.Bus.Send(new CopyCourseDays(AggregateID<Course>.Create(), new(start, 7, start.AddDays(7), start.AddDays(13))));
		var copy = Assert.Single(CourseProjection.Instance[start.AddDays(7)]);
		Assert.Equal([start.AddDays(7), start.AddDays(8)], copy.CourseInfo.DateTimes.Select(d => d.Date));
		Assert.Equal(0, copy.UsedCapacity);

		// Reopens the store as a restart would; everything asserted afterwards must come from what
		// was stored.
		store.Open();
		entry = Assert.Single(CourseProjection.Instance[start]);
		Assert.Equal(("AFF weekend", 2, 2, 1, "AFF course"), (entry.CourseInfo.Title, entry.CourseInfo.DateTimes.Length, entry.CourseInfo.Capacity, entry.UsedCapacity, entry.CourseInfo.CourseType.FullName));
		Assert.Equal(days[1], entry.CourseInfo.DateTimes[1]);
		Assert.Single(CourseProjection.Instance[start.AddDays(7)]);
		// Two courses in all: the original and its copy.
		Assert.Equal(2, CourseProjection.Instance.Count);

		// A closed course no longer shows on its start day.
		store.Bus.Send(new CloseCourse(courseID, "weather"));
		Assert.Empty(CourseProjection.Instance[start]);
	}

	[Fact]
	public void CourseWithoutSeats_IsRefused()
	{
		using var store = new TestStore();
		var start = Time.Today.AddDays(3);
		var id = AggregateID<Course>.Create();
		// No seats is refused; the next line refuses a day before the course start even with four
		// seats.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new OpenCourse(id, new CourseInfo("AFF", start, [new(start, default)], 0, 0, Aff))));
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new OpenCourse(id, new CourseInfo("AFF", start, [new(start.AddDays(-1), default)], 4, 0, Aff))));
		// Neither refused command left anything in the projection.
		Assert.Empty(CourseProjection.Instance);
	}

	[Fact]
	public void CourseDayView_ListsTheBookedParticipants()
	{
		using var store = new TestStore();
		var today = Time.Today;
		var courseID = AggregateID<Course>.Create();
		store.Bus.Send(new OpenCourse(courseID, new CourseInfo("AFF level 1", today, [new(today, new TimeOnly(8, 0)), new(today.AddDays(1), new TimeOnly(8, 0))], 4, 0, Aff)));
		var orderID = AggregateID<Order>.Create();
		var item = new AffJumpOrderItem(AggregateID<OrderItem>.Create(), LocalizableString.T("AFF level 1"), default, ValueInfo.Default, 0, IntegerQuantityInfo.Default, [], default);
		store.Bus.Send(new SubmitOrder(orderID, new OrderInfo(OrderContactInfo.Default(Languages.en) with { FirstName = "Ann", LastName = "Lee" }), [item], 10, VoucherCodeProvider.Instance));
		store.Bus.Send(new ScheduleCourseOrderItem(courseID, new ScheduledCourseItem(orderID, item.OrderItemID, new(today, new TimeOnly(8, 0)))));

		var view = new CourseDayView();
		Assert.True(Shows(view.Render(), "Course day view"));
		using var file = new MemoryStream();
		view.GetMimeContent().WriteTo(file);
		// Rewinds the stream so the workbook reads the export from its first byte.
		file.Position = 0;
		var sheet = new XSSFWorkbook(file).GetSheetAt(0);
		Assert.Equal("AFF level 1", sheet.GetRow(0).GetCell(0).StringCellValue);
		// Row 0 holds the course title, and row 3 holds the booked participant's first name, last
		// name and course.
		Assert.Equal(("Ann", "Lee", "AFF level 1"), (sheet.GetRow(3).GetCell(0).StringCellValue, sheet.GetRow(3).GetCell(1).StringCellValue, sheet.GetRow(3).GetCell(2).StringCellValue));
	}
}
