/*
 * Builds three orders in a fresh store by sending bus commands, then reloads the store. Each test
 * renders one webshop Excel report over a default DateRange and reads its first sheet back with
 * NPOI. It then checks that exactly one data row remains and that this row names the matching
 * customer. The customers differ only in first name, so the name in a row tells which order the
 * report picked.
 */
using ACL.ES;
using ACL.Sys;
using ACL.Units;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.Location;
using BC.Location.Command;
using BC.OrderItems;
using MainApp.Webshop.Reports;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace MainApp.Tests;

/// <summary>Reports › Webshop downloads over this month: a booked tandem (Ann, with appointment), a tandem ticket without
/// appointment (Bob) and a tandem voucher (Cid); each download lists only its own.</summary>
public class WebshopReportsTests
{
	[Fact]
	public void AppointmentsDownload_HasTheBookedTandemOnly()
	{
		using var store = Bookings();
		// Assert.Single fails on zero rows or on several. It proves both that the booked tandem is
		// listed and that the ticket and the voucher are left out.
		var row = Assert.Single(Download(new AppointmentsExcelReport(new DateRange())));
		Assert.Contains("Ann Lee", row);
		Assert.Contains("Drop zone", row);
	}

	[Fact]
	public void UnscheduledBookingsDownload_HasTheTicketWithoutAppointmentOnly()
	{
		using var store = Bookings();
		var row = Assert.Single(Download(new UnscheduledBookingsExcelReport(new DateRange())));
		Assert.Contains("Bob Lee", row);
		// 250 is the gross price given to every item. Download writes numeric cells in invariant
		// culture, so the cell reads "250".
		Assert.Contains("250", row);
	}

	[Fact]
	public void VouchersDownload_HasTheVoucherOnly()
	{
		using var store = Bookings();
		var row = Assert.Single(Download(new VouchersExcelReport(new DateRange())));
		Assert.Contains("Cid Lee", row);
		Assert.Contains("250", row);
	}

	/// <summary>The three bookings, read back after a restart.</summary>
	static TestStore Bookings()
	{
		var store = new TestStore();
		var location = Location.DefaultLocation;
		// Ann's appointment below is scheduled at this location, and its name "Drop zone" is what
		// the appointment row shows.
		store.Bus.Send(new OpenLocation(location, new LocationInfo("Drop zone", "DZ"), ScheduleType.Main));
		// Every item costs 250 gross at a 0.19 tax rate.
		var price = new ValueInfo(PriceInfo.FromGross(250m, 0.19m));
		var tandem = new TandemInfo(CameraPackageInfo.Default, new Altitude(4000));
		AggregateID<Order> Submit(string firstName, OrderItem item)
		{
			// Each order gets a new ID, and only the first name differs, with the same last name
			// "Lee".
			var orderID = AggregateID<Order>.Create();
			store.Bus.Send(new SubmitOrder(orderID, new OrderInfo(OrderContactInfo.Default(Languages.en) with { FirstName = firstName, LastName = "Lee" }),
				[item], 10, VoucherCodeProvider.Instance));
			return orderID;
		}
		var booked = TandemTicketOrderItem.Default(tandem) with { OrderItemID = AggregateID<OrderItem>.Create(), Text = LocalizableString.T("Tandem"), ValueInfo = price };
		var bookedOrder = Submit("Ann", booked);
		// Only Ann's item gets an appointment, today at 10:00. Bob's ticket stays without one, and
		// Cid's item is a voucher, which gives each report exactly one match.
		store.Bus.Send(new ScheduleOrderItems(location, [new ScheduledOrderItem(booked.OrderItemID, bookedOrder, new LocalDateTime(Time.Today, new TimeOnly(10, 0)), SchedulingType.Time, location)]));
		Submit("Bob", TandemTicketOrderItem.Default(tandem) with { OrderItemID = AggregateID<OrderItem>.Create(), Text = LocalizableString.T("Tandem"), ValueInfo = price });
		Submit("Cid", TandemVoucherOrderItem.Default(tandem) with { OrderItemID = AggregateID<OrderItem>.Create(), Text = LocalizableString.T("Tandem voucher"), ValueInfo = price });
		// Reopening rebuilds the projections from the stored events, so the reports read what was
		// persisted.
		store.Open();
		return store;
	}

	// the data rows of the first sheet, each as the text of its cells
	static string[][] Download(ExcelReport report)
	{
		using var file = new MemoryStream();
		// The report is written into memory, and the position is set back to 0 before NPOI reads.
		// Otherwise reading would start at the end of the stream.
		report.GetMimeContent().WriteTo(file);
		file.Position = 0;
		var sheet = new XSSFWorkbook(file).GetSheetAt(0);
		// Row 0 is the header. Range(1, LastRowNum) yields rows 1 to LastRowNum, so a sheet whose
		// LastRowNum is 1 gives just the one data row.
		return Enumerable.Range(1, sheet.LastRowNum).Select(i => sheet.GetRow(i).Cells
			.Select(c => c.CellType == CellType.Numeric ? c.NumericCellValue.ToString(System.Globalization.CultureInfo.InvariantCulture) : c.ToString() ?? "").ToArray()).ToArray();
	}
}
