/*
 * Lets an order set part of its paid deposit against its items and take such a use back.
 * RequestDepositUsage is checked against the order's state and the deposit the projection still
 * shows as available, then recorded as DepositUsed. CancelDepositUsage records
 * DepositUsageCanceled. The order keeps only the IDs of uses that are still in force, while the
 * projection keeps the full infos, and both add or drop them on the same two events.
 */
using ACL.ES;
using BC.Billing.Order.Command;
using BC.Billing.Order.Event;

namespace BC.Billing.Order
{
	/// <summary>An amount of a paid deposit set against an order item.</summary>
	public record DepositItem(decimal Amount, AggregateID<OrderItem> OrderItemID);

	/// <summary>One use of an order's paid deposit, spread over its items.</summary>
	public record DepositUsageInfo(AggregateID<decimal> DepositUsageID, DepositItem[] DepositItems);

	// A paid deposit is set against the order's items at checkout; the use can be taken back.
	public partial class Order
	{
		readonly HashSet<AggregateID<decimal>> DepositUsages = new();

		IEnumerable<IAggregateMessage> Handle(RequestDepositUsage c)
		{
			Check(Exists, Tr.OrderUnknown);
			Check(!IsCanceled, Tr.OrderCanceled);
			// The pattern rejects a null Info and binds its ID in one step. A default ID or one
			// already in use fails; once a use is cancelled, its ID can be used again.
			Check(c.Info?.DepositUsageID is { } id && id != default && !DepositUsages.Contains(id), Tr.DepositUsageInvalid);
			Check(c.Info.DepositItems is { Length: > 0 } && c.Info.DepositItems.All(i => i.Amount > 0 && Items.ContainsKey(i.OrderItemID) && !Cancelled.Contains(i.OrderItemID)), Tr.DepositUsageInvalid);
			// The available amount comes from the projection, not from this aggregate. An order
			// the projection does not hold counts as having 0 available.
			Check(c.Info.DepositItems.Sum(i => i.Amount) <= (OrderProjection.Instance[c.ID]?.DepositAmountAvailable ?? 0), Tr.DepositNotEnough);
			yield return new DepositUsed(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(CancelDepositUsage c)
		{
			Check(Exists, Tr.OrderUnknown);
			Check(DepositUsages.Contains(c.DepositUsageID), Tr.DepositUsageInvalid);
			yield return new DepositUsageCanceled(c.ID, c.DepositUsageID);
		}

		void On(DepositUsed e) => DepositUsages.Add(e.Info.DepositUsageID);
		void On(DepositUsageCanceled e) => DepositUsages.Remove(e.DepositUsageID);
	}

	public partial class OrderProjection
	{
		void On(DepositUsed e) => Update(e.ID, o => o with { DepositUsages = [..o.DepositUsages, e.Info] });
		void On(DepositUsageCanceled e) => Update(e.ID, o => o with { DepositUsages = o.DepositUsages.Where(u => u.DepositUsageID != e.DepositUsageID).ToArray() });
	}
}

namespace BC.Billing.Order.Command
{
	public record RequestDepositUsage(AggregateID<Order> ID, DepositUsageInfo Info) : AggregateCommand<Order>(ID);
	public record CancelDepositUsage(AggregateID<Order> ID, AggregateID<decimal> DepositUsageID) : AggregateCommand<Order>(ID);
}

namespace BC.Billing.Order.Event
{
	public record DepositUsed(AggregateID<Order> ID, DepositUsageInfo Info) : AggregateEvent<Order>(ID);
	public record DepositUsageCanceled(AggregateID<Order> ID, AggregateID<decimal> DepositUsageID) : AggregateEvent<Order>(ID);
}
