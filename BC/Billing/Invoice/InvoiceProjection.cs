using System.Collections;
using ACL.ES;
using BC.Billing.Invoice.Event;

namespace BC.Billing.Invoice;

/// <summary>The invoices and reversals of each order, in the order they were issued.</summary>
public class InvoiceProjection : Projection<InvoiceProjection>, IEnumerable<InvoiceProjection.OrderInvoicesEntry>
{
	/// <summary>An invoice or reversal; <see cref="ParentID"/> is the invoice a reversal reverses; the latest entry of its order is the one in force.</summary>
	public record InvoiceEntry(AggregateID<Invoice> InvoiceID, InvoiceInfo Info, DateTimeOffset Timestamp, bool IsReversion = false, AggregateID<Invoice> ParentID = default,
		bool IsPrinted = false, bool IsLatestEntry = true);

	/// <summary>The invoices of one order.</summary>
	public class OrderInvoicesEntry(AggregateID<Order.Order> orderID)
	{
		internal readonly List<InvoiceEntry> Entries = new();

		public AggregateID<Order.Order> OrderID { get; } = orderID;
		public IEnumerable<InvoiceEntry> Invoices => Entries;
		public InvoiceEntry? LatestEntry => Entries.LastOrDefault();
		public InvoiceEntry? this[AggregateID<Invoice> invoiceID] => Entries.FirstOrDefault(e => e.InvoiceID == invoiceID);
	}

	readonly Dictionary<AggregateID<Order.Order>, OrderInvoicesEntry> Orders = new();
	readonly Dictionary<AggregateID<Invoice>, OrderInvoicesEntry> ByInvoice = new();

	public OrderInvoicesEntry? this[AggregateID<Order.Order> orderID] => Orders.GetValueOrDefault(orderID);

	/// <summary>The invoices and reversals dated from <paramref name="start"/> to <paramref name="end"/> (both included), in the order they were issued.</summary>
	public IEnumerable<InvoiceEntry> GetInvoiceForDateRange(DateOnly start, DateOnly end) =>
		Orders.Values.SelectMany(o => o.Entries).Where(e => e.Info.Date >= start && e.Info.Date <= end).OrderBy(e => e.Timestamp);

	public IEnumerator<OrderInvoicesEntry> GetEnumerator() => Orders.Values.GetEnumerator();
	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

	void On(InvoiceIssued e) => Add(new(e.ID, e.Invoice, e.Timestamp));
	void On(InvoiceReversed e) => Add(new(e.ID, e.Invoice, e.Timestamp, IsReversion: true, ParentID: e.ReversedID));
	void On(InvoicePrinted e) => Update(e.ID, entry => entry with { IsPrinted = true });

	void Add(InvoiceEntry entry)
	{
		if (!Orders.TryGetValue(entry.Info.OrderID, out var order)) Orders[entry.Info.OrderID] = order = new(entry.Info.OrderID);
		if (order.LatestEntry is { } latest) order.Entries[^1] = latest with { IsLatestEntry = false };
		order.Entries.Add(entry);
		ByInvoice[entry.InvoiceID] = order;
	}

	void Update(AggregateID<Invoice> id, Func<InvoiceEntry, InvoiceEntry> change)
	{
		if (!ByInvoice.TryGetValue(id, out var order)) return;
		var index = order.Entries.FindIndex(e => e.InvoiceID == id);
		order.Entries[index] = change(order.Entries[index]);
	}
}
