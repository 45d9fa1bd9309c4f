using ACL.ES;
using BC.Billing.Order;
using BC.Billing.Order.Event;
using BC.Manifest.LoadSheet;
using BC.Manifest.LoadSheet.Event;
using BC.OrderItems;

namespace BC.Manifest.Ticket
{
	/// <summary>Where a tandem order item was flown: the load sheet and the jump on it.</summary>
	public record TandemTicketUsage(AggregateID<LoadSheet.LoadSheet> LoadSheetID, AggregateID<IJump> JumpID);

	/// <summary>A tandem order item as a ticket of the manifest: the load it was flown on, if any.</summary>
	public record TandemTicketInfo(AggregateID<OrderItem> OrderItemID, TandemTicketUsage? UsedOn)
	{
		public bool IsUsed => UsedOn != null;
		/// <summary>A tandem can go on a load while its order item is open, not expired and not flown yet.</summary>
		public bool CanBeUsed => !IsUsed && OrderProjection.Instance[OrderItemID] is { IsCanceled: false } item
			&& item.GetOrderEntry() is { IsCanceled: false }
			&& (item.OrderItem is not TandemTicketOrderItem ticket || ticket.Expiry == default || ticket.Expiry >= ACL.Sys.Time.Today);
	}

	public record TandemTicketEntry(AggregateID<OrderItem> OrderItemID, TandemTicketInfo Ticket);

	/// <summary>The tandems booked in the webshop (order items linked to tandem jumps on load sheets) and whether they were flown.</summary>
	public class TandemTicketProjection : Projection<TandemTicketProjection>
	{
		readonly Dictionary<AggregateID<OrderItem>, TandemTicketUsage> Used = new();
		readonly Dictionary<AggregateID<IJump>, AggregateID<OrderItem>> ItemOfJump = new();

		/// <summary>The tandem order item, if it is one (a tandem item of an order).</summary>
		public TandemTicketEntry? this[AggregateID<OrderItem> orderItemID]
			=> OrderProjection.Instance[orderItemID]?.OrderItem is BaseTandemOrderItem
				? new(orderItemID, new(orderItemID, Used.GetValueOrDefault(orderItemID)))
				: null;

		/// <summary>Whether the order item is a tandem that may still go on a load.</summary>
		public bool CanOrderItemBeUsed(AggregateID<OrderItem> orderItemID) => this[orderItemID]?.Ticket.CanBeUsed == true;

		void Link(AggregateID<LoadSheet.LoadSheet> loadSheetID, IJump jump)
		{
			Unlink(jump.JumpID);
			if (jump is TandemJumpInfo { TandemJumpLink: WebshopOrderLink link } && link.OrderItemID != default)
			{
				Used[link.OrderItemID] = new(loadSheetID, jump.JumpID);
				ItemOfJump[jump.JumpID] = link.OrderItemID;
			}
		}

		void Unlink(AggregateID<IJump> jumpID)
		{
			if (ItemOfJump.Remove(jumpID, out var orderItemID)) Used.Remove(orderItemID);
		}

		void On(JumpScheduled e) => Link(e.ID, e.Jump);
		void On(JumpChanged e) => Link(e.ID, e.Jump);
		void On(JumpsRemoved e) { foreach (var id in e.JumpIDs) Unlink(id); }
	}
}
