/*
 * A tandem booked at 10:30 on a chosen day, with a tag on its order, is read back after the store
 * is reopened. The day view is set to that date, and its download is parsed as an Excel workbook
 * with NPOI. The row mixes two sources: the jumper's names come from the order item's contact, the
 * phone from the order's contact.
 */
using ACL.ES;
using ACL.Sys;
using ACL.Units;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.Location;
using BC.Location.Command;
using BC.OrderItems;
using BC.Tag;
using BC.Tag.Command;
using MainApp.Webshop.Reports;
using NPOI.XSSF.UserModel;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

public class TandemDayViewTests
{
	[Fact]
	public void BookedTandem_OnTheChosenDay_InTheDownload_SurvivesRestart()
	{
		using var store = new TestStore();
		var location = Location.DefaultLocation;
		store.Bus.Send(new OpenLocation(location, new LocationInfo("Drop zone", "DZ"), ScheduleType.Main));
		var date = new DateOnly(2027, 5, 3);
		var orderID = AggregateID<Order>.Create();
		var camera = CameraPackageInfo.Default with { PackageName = LocalizableString.T("HV OP", "HV OP") };
		var tandem = TandemTicketOrderItem.Default(new TandemInfo(camera, new Altitude(4000))) with
		{
			OrderItemID = AggregateID<OrderItem>.Create(), Contact = ContactInfo.Default() with { FirstName = "Ann", LastName = "Lee" }
		};
		store.Bus.Send(new SubmitOrder(orderID, new OrderInfo(OrderContactInfo.Default(Languages.en) with { FirstName = "Bob", LastName = "Lee", Phone1 = "555" }),
			[tandem], 10, VoucherCodeProvider.Instance));
		// The booking is at 10:30, yet the row checked below shows 10:00.
		store.Bus.Send(new ScheduleOrderItems(location, [new ScheduledOrderItem(tandem.OrderItemID, orderID, new LocalDateTime(date, new TimeOnly(10, 30)), SchedulingType.Time, location)]));
		var tagID = AggregateID<Tag>.Create();
		store.Bus.Send(new OpenTag(tagID, new TagInfo("VIP", "#f00")));
		store.Bus.Send(new ToggleOrderTag(tagID, orderID));
		// Toggling a tag on an order that does not exist is rejected.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new ToggleOrderTag(tagID, AggregateID<Order>.Create())));

		store.Open();
		var report = new TandemDayView();
		Type(report.Render, "Date", date.ToString("yyyy-MM-dd"));
		using var file = new MemoryStream();
		report.GetMimeContent().WriteTo(file);
		// Rewinds the stream so the workbook is read from its start.
		file.Position = 0;
		var sheet = new XSSFWorkbook(file).GetSheetAt(0);
		var row = sheet.GetRow(2);
		// Ann and Lee come from the item's contact, and 555 from Bob Lee's order contact; column 4
		// is not checked.
		Assert.Equal(("10:00", "Ann", "Lee", "555", "P", "V"), (row.GetCell(0).StringCellValue, row.GetCell(1).StringCellValue, row.GetCell(2).StringCellValue,
			row.GetCell(3).StringCellValue, row.GetCell(5).StringCellValue, row.GetCell(6).StringCellValue));
		Assert.Equal("VIP", Assert.Single(TagProjection.Instance[orderID]).Info.Name);
	}
}
