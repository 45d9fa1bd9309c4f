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

	/// <summary>A tandem jump of an order item on a load sheet; a tandem that rides down without paying (e.g. for weather) keeps its ticket.</summary>
	public record TandemJumpEntry(AggregateID<LoadSheet.LoadSheet> LoadSheetID, TandemJumpInfo TandemJump) : TicketProjection.IJumpEntry
	{
		public IJump Jump => TandemJump;
		public JumpRideDownType EffectiveRideDown => TandemJump.RideDownType;
		public bool IsFreeRideDown => EffectiveRideDown == JumpRideDownType.Normal;
	}

	/// <summary>A tandem order item and the jumps it was manifested on (in the order they were put on loads).</summary>
	public record TandemTicketEntry(AggregateID<OrderItem> OrderItemID, TandemTicketInfo Ticket)
	{
		public TandemJumpEntry[] Jumps { get; init; } = [];
	}

	/// <summary>The tandems booked in the webshop (order items linked to tandem jumps on load sheets) and whether they were flown.</summary>
	public class TandemTicketProjection : Projection<TandemTicketProjection>
	{
		readonly Dictionary<AggregateID<OrderItem>, List<TandemJumpEntry>> JumpsOfItem = new();
		readonly Dictionary<AggregateID<IJump>, AggregateID<OrderItem>> ItemOfJump = new();

		/// <summary>The tandem order item, if it is one (a tandem item of an order); it is used by its last jump that is no free ride-down.</summary>
		public TandemTicketEntry? this[AggregateID<OrderItem> orderItemID]
		{
			get
			{
				if (OrderProjection.Instance[orderItemID]?.OrderItem is not BaseTandemOrderItem) return null;
				var jumps = JumpsOfItem.GetValueOrDefault(orderItemID)?.ToArray() ?? [];
				var used = jumps.LastOrDefault(j => !j.IsFreeRideDown);
				return new(orderItemID, new(orderItemID, used == null ? null : new(used.LoadSheetID, used.TandemJump.JumpID))) { Jumps = jumps };
			}
		}

		/// <summary>Whether the order item is a tandem that may still go on a load.</summary>
		public bool CanOrderItemBeUsed(AggregateID<OrderItem> orderItemID) => this[orderItemID]?.Ticket.CanBeUsed == true;

		void Link(AggregateID<LoadSheet.LoadSheet> loadSheetID, IJump jump)
		{
			Unlink(jump.JumpID);
			if (jump is TandemJumpInfo { TandemJumpLink: WebshopOrderLink link } tandem && link.OrderItemID != default)
			{
				if (!JumpsOfItem.TryGetValue(link.OrderItemID, out var jumps)) JumpsOfItem[link.OrderItemID] = jumps = [];
				jumps.Add(new(loadSheetID, tandem));
				ItemOfJump[jump.JumpID] = link.OrderItemID;
			}
		}

		void Unlink(AggregateID<IJump> jumpID)
		{
			if (ItemOfJump.Remove(jumpID, out var orderItemID)) JumpsOfItem[orderItemID].RemoveAll(j => j.TandemJump.JumpID == jumpID);
		}

		void On(JumpScheduled e) => Link(e.ID, e.Jump);
		void On(JumpChanged e) => Link(e.ID, e.Jump);
		void On(JumpsRemoved e) { foreach (var id in e.JumpIDs) Unlink(id); }
	}
}
