/*
 * Checks issuing, reversing and printing invoices through bus commands, and that numbers, flags
 * and items come back after the store is reopened. Numbers come from one monthly range shared by
 * all orders. The test also checks three refused commands: a second reversal, reversing a
 * reversal, and an invoice with no items.
 */
using ACL.ES;
using ACL.Sys;
using BC.Billing.Invoice;
using BC.Billing.Invoice.Command;
using BC.Billing.Order;

namespace MainApp.Tests;

public class InvoiceTests
{
	/// <summary>
	/// A fixed day keeps the month prefix of the expected numbers stable.
	/// </summary>
	static readonly DateOnly Day = new(2026, 12, 10);

	static InvoiceInfo Info(AggregateID<Order> orderID, decimal gross) =>
		new(orderID, Day, [new InvoiceItem(LocalizableString.T("Tandem jump"), null, new(gross / 1.19m, gross), 1, new(gross / 1.19m, gross), UnitType.Pieces, Day)]);

	[Fact]
	public void IssueTwoReverseOnce_SurvivesRestart()
	{
		using var store = new TestStore();
		var (order1, order2) = (AggregateID<Order>.Create(), AggregateID<Order>.Create());
		var (invoice1, invoice2, reversal) = (AggregateID<Invoice>.Create(), AggregateID<Invoice>.Create(), AggregateID<Invoice>.Create());

		store.Bus.Send(new IssueInvoice(invoice1, Info(order1, 119m), MonthInvoiceNumberRangeProvider.Instance));
		store.Bus.Send(new IssueInvoice(invoice2, Info(order2, 238m), MonthInvoiceNumberRangeProvider.Instance));
		// Numbers count up across orders within the month: 0001 for the first order and 0002 for
		// the second.
		Assert.Equal("202612-0001", InvoiceProjection.Instance[order1]!.LatestEntry!.Info.Number);
		Assert.Equal("202612-0002", InvoiceProjection.Instance[order2]!.LatestEntry!.Info.Number);

		// as the order's history offers it: the latest invoice, its lines negated
		var entry = InvoiceProjection.Instance[order1]![invoice1]!;
		var reversalInfo = entry.Info with { Items = entry.Info.Items.Select(BaseInvoiceProcessManager.GetReverseItem).ToArray() };
		store.Bus.Send(new ReverseInvoice(reversal, invoice1, reversalInfo, MonthInvoiceNumberRangeProvider.Instance));
		var reversed = InvoiceProjection.Instance[order1]!.LatestEntry!;
		// The reversal takes the next number, 0003, points back at invoice1 through ParentID and
		// totals -119 gross, because its line is negated.
		Assert.Equal((reversal, true, invoice1, "202612-0003", -119m), (reversed.InvoiceID, reversed.IsReversion, reversed.ParentID, reversed.Info.Number, reversed.Info.GetAmount().GrossAmount));
		// Once it has been reversed, the original is no longer the order's latest entry.
		Assert.False(InvoiceProjection.Instance[order1]![invoice1]!.IsLatestEntry);

		var again = Assert.Throws<CommandRejectedException>(() =>
			store.Bus.Send(new ReverseInvoice(AggregateID<Invoice>.Create(), invoice1, reversalInfo, MonthInvoiceNumberRangeProvider.Instance)));
		Assert.Equal(BC.Tr.InvoiceAlreadyReversed, again.Message);
		// Reversing the reversal itself is refused.
		Assert.Throws<CommandRejectedException>(() =>
			store.Bus.Send(new ReverseInvoice(AggregateID<Invoice>.Create(), reversal, entry.Info, MonthInvoiceNumberRangeProvider.Instance)));
		// An invoice with no items is refused.
		Assert.Throws<CommandRejectedException>(() =>
			store.Bus.Send(new IssueInvoice(AggregateID<Invoice>.Create(), Info(order2, 1m) with { Items = [] }, MonthInvoiceNumberRangeProvider.Instance)));
		// Only invoice2 is printed, so after reopening it alone has IsPrinted set.
		store.Bus.Send(new PrintInvoice(invoice2));

		store.Open();
		var invoices = InvoiceProjection.Instance.SelectMany(o => o.Invoices).Select(e => (e.InvoiceID, e.Info.Number, e.IsReversion, e.IsPrinted));
		Assert.Equal([(invoice1, "202612-0001", false, false), (reversal, "202612-0003", true, false), (invoice2, "202612-0002", false, true)], invoices);
		// The range continues at 0004 after reopening, so the refused commands used no number.
		Assert.Equal("202612-0004", MonthInvoiceNumberRangeProvider.Instance.GetNextNumber(Day));
		Assert.Equal("Tandem jump", (string)InvoiceProjection.Instance[order2]!.LatestEntry!.Info.Items[0].Text);
		// The refusal of a second reversal still holds after the restart.
		Assert.Throws<CommandRejectedException>(() =>
			store.Bus.Send(new ReverseInvoice(AggregateID<Invoice>.Create(), invoice1, reversalInfo, MonthInvoiceNumberRangeProvider.Instance)));
	}
}
