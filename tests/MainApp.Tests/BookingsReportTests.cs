/*
 * Submits and cancels a tandem order, reopens the store, and reads the bookings Excel download
 * back through NPOI to check that the order's row has the contact, ZIP, price, cancellation reason
 * and reversion date.
 */
using ACL.ES;
using ACL.Sys;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.OrderItems;
using MainApp.Webshop.Reports;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace MainApp.Tests;

public class BookingsReportTests
{
	[Fact]
	public void BookingsDownload_HasTheTandemWithItsContactPriceAndCancellation_AfterRestart()
	{
		using var store = new TestStore();
		var orderID = AggregateID<Order>.Create();
		var contact = OrderContactInfo.Default(Languages.en) with { FirstName = "Ben", LastName = "Brook", ZIP = "35578", EMail = "ben@example.com" };
		var tandem = TandemTicketOrderItem.Default(new TandemInfo(CameraPackageInfo.Default, default)) with
		{
			OrderItemID = AggregateID<OrderItem>.Create(), Text = LocalizableString.T("Tandem jump", "Tandemsprung"),
			ValueInfo = new ValueInfo(PriceInfo.FromGross(250m, 0.19m))
		};
		store.Bus.Send(new SubmitOrder(orderID, new OrderInfo(contact), [tandem], 10, VoucherCodeProvider.Instance));
		store.Bus.Send(new RequestOrderCancellation(orderID, "weather"));

		store.Open();
		// With a default DateRange, the one order must come out as the single data row.
		var cells = Download(new BookingsExcelReport(new DateRange()));
		Assert.Single(cells);
		Assert.Contains("Ben Brook", cells[0]);
		Assert.Contains("35578", cells[0]);
		Assert.Contains("250", cells[0]);
		Assert.Contains("weather", cells[0]);
		Assert.Contains(OrderProjection.Instance[orderID]!.ReversionDate.ToShortDateString(), cells[0]);
	}

	// the data rows of the first sheet, each as the text of its cells
	static string[][] Download(ExcelReport report)
	{
		// Row 0 is the header. Because LastRowNum is zero-based, Range(1, LastRowNum) takes rows 1
		// through LastRowNum, so a header plus one order gives one row. Numeric cells use the
		// invariant culture, so the price reads "250".
		using var file = new MemoryStream();
		report.GetMimeContent().WriteTo(file);
		file.Position = 0;
		var sheet = new XSSFWorkbook(file).GetSheetAt(0);
		return Enumerable.Range(1, sheet.LastRowNum).Select(i => sheet.GetRow(i).Cells
			.Select(c => c.CellType == CellType.Numeric ? c.NumericCellValue.ToString(System.Globalization.CultureInfo.InvariantCulture) : c.ToString() ?? "").ToArray()).ToArray();
	}
}
