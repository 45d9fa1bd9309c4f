using ACL.ES;
using ACL.Sys;
using BC.Billing.Invoice.Command;
using BC.Billing.Order;
using BC.Billing.Order.Event;

namespace BC.Billing.Invoice;

/// <summary>What issuing and reversing invoices share: the lines of a reversal.</summary>
public abstract class BaseInvoiceProcessManager : Listener
{
	/// <summary>The line that cancels <paramref name="item"/>: the same line with negated quantity and total (at its tax rate); none for an empty line.</summary>
	public static InvoiceItem? GetReverseItem(InvoiceItem? item) =>
		item is null || item.Quantity == 0 && item.TotalAmount.GrossAmount == 0 && item.TotalAmount.NetAmount == 0
			? null
			: item with { Quantity = -item.Quantity, TotalAmount = item.TotalAmount with { NetAmount = -item.TotalAmount.NetAmount, GrossAmount = -item.TotalAmount.GrossAmount } };
}

/// <summary>
/// Issues and reverses the invoices of orders with the number range the program was started with. When an order asks for its
/// invoice (<see cref="InvoiceRequested"/>), the invoice in force is reversed if its lines are no longer the order's, and a new
/// one is issued from the order's items (none for a cancelled order or one without items). As a listener it reacts to new events
/// only: after a restart the invoices stand as they were stored.
/// </summary>
public class InvoiceProcessManager : BaseInvoiceProcessManager
{
	/// <summary>The invoice number range in force, chosen at start (per month, or per year for the tandem shop).</summary>
	public static IInvoiceNumberProvider StaticNumberProvider { get; set; }

	void On(InvoiceRequested e)
	{
		var order = OrderProjection.Instance[e.ID];
		if (order == null) return;
		var lines = order.IsCanceled ? [] : order.OrderItems.Select(GetInvoiceItem).Where(i => i != null).ToArray();
		var inForce = InvoiceProjection.Instance[e.ID]?.LatestEntry is { IsReversion: false } latest ? latest : null;
		if (inForce != null && inForce.Info.Items.SequenceEqual(lines)) return;
		var bus = ACL.UI.Manager.Application.Bus;
		var today = Time.Today;
		if (inForce != null)
			bus.Send(new ReverseInvoice(AggregateID<Invoice>.Create(), inForce.InvoiceID,
				new InvoiceInfo(e.ID, today, inForce.Info.Items.Select(GetReverseItem).Where(i => i != null).ToArray()), StaticNumberProvider));
		if (lines.Length > 0)
			bus.Send(new IssueInvoice(AggregateID<Invoice>.Create(), new InvoiceInfo(e.ID, today, lines), StaticNumberProvider));
	}

	/// <summary>The line of an item with a value: its quantity and single price where it has pieces, the day it is scheduled for; a business
	/// invoice line as it was entered (a quantity that may be a fraction, its unit, the day of service).</summary>
	static InvoiceItem? GetInvoiceItem(OrderItemEntry entry)
	{
		if (entry.OrderItem is not IValueOrderItem value) return null;
		var quantity = (entry.OrderItem as IIntegerQuantityOrderItem)?.QuantityInfo;
		var dateOfService = Location.LocationProjection.Instance[entry.OrderItemID]?.Info.Appointment.Date ?? default;
		if (entry.OrderItem is BusinessInvoiceOrderItem line)
			return new InvoiceItem(line.Text, line.OrderItemID, line.QuantityInfo.SingleItemAmount, line.QuantityInfo.Quantity, value.ValueInfo.Amount, line.UnitType, line.DateOfService);
		return quantity is { Quantity: > 0 }
			? new InvoiceItem(entry.OrderItem.Text, entry.OrderItemID, quantity.SingleItemAmount, quantity.Quantity, value.ValueInfo.Amount, UnitType.Pieces, dateOfService)
			: new InvoiceItem(entry.OrderItem.Text, entry.OrderItemID, value.ValueInfo.Amount, 1, value.ValueInfo.Amount, UnitType.None, dateOfService);
	}
}
