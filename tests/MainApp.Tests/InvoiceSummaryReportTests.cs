/*
 * Checks the invoice summary report for a single day. Shirts from two orders are summed into one
 * line and a cancelled item is left out. The printed HTML must be identical after the store is
 * reopened.
 */
using System.Text;
using ACL.ES;
using ACL.Sys;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.OrderItems;
using MainApp.Manifest.Export;
using MainApp.Manifest.Export.Reports.Sysavia;

namespace MainApp.Tests;

/// <summary>Reports › Invoice summary (Sysavia): the items sold in the chosen days, summed per name, as an HTML download.</summary>
public class InvoiceSummaryReportTests
{
	/// <summary>
	/// Prints the report for the day range into memory and decodes it as UTF-8 text for string
	/// checks.
	/// </summary>
	static string Print()
	{
		using var file = new MemoryStream();
		new InvoiceSummaryReport(new DateFilter(DateFilter.RangeMode.Day)).Print(file);
		return Encoding.UTF8.GetString(file.ToArray());
	}

	[Fact]
	public void TodaysItems_SummedPerName_SurviveRestart_CancelledLeftOut()
	{
		using var store = new TestStore();
		SimpleOrderItem Shirts(int count) => new(AggregateID<OrderItem>.Create(), LocalizableString.T("Club shirt"), default, new CharacteristicsInfo(),
			new ValueInfo(PriceInfo.FromGross(23.80m, 0.19m)).ApplyQuantity(count, out var quantity), quantity);
		var cancelled = Shirts(5);
		foreach (var items in new[] { [Shirts(2)], new OrderItem[] { Shirts(1), cancelled } })
			store.Bus.Send(new SubmitOrder(AggregateID<Order>.Create(), new OrderInfo(OrderContactInfo.Default(Languages.en)), items, 10, VoucherCodeProvider.Instance));
		// The order of the cancelled item is looked up through the item's ID.
		store.Bus.Send(new RequestOrderItemCancellation(OrderProjection.Instance[cancelled.OrderItemID]!.OrderID, cancelled.OrderItemID));

		var html = Print();
		// The five cancelled shirts drop out, leaving 2 + 1 = 3 shirts at 23.80, which is 71.40.
		Assert.Contains("3x", html);
		Assert.Contains("Club shirt", html);
		Assert.Contains(71.40m.ToCurrencyString(), html);

		store.Open();
		Assert.Equal(html, Print());
	}
}
