using ACL.ES;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.Order.Event;
using BC.Manifest.Ticket;
using BC.Manifest.Ticket.Command;
using BC.OrderItems;

namespace BC.Manifest.Ordering
{
	/// <summary>
	/// Sells the tickets of the ticket order items (<see cref="TicketOrderItem"/>, the manifest's checkout and the shops): each piece
	/// of an item gives its block of tickets, each at its share of the piece's price. When an item is changed to fewer pieces, is
	/// cancelled or its order is cancelled, its unused tickets are voided (as many as it no longer gives); more pieces sell more.
	/// </summary>
	class TicketSeller : Listener
	{
		static void On(OrderSubmitted e)
		{
			foreach (var item in e.OrderItems.OfType<TicketOrderItem>()) Adjust(item, e.Timestamp);
		}

		static void On(OrderItemAdded e) => Adjust(e.OrderItem as TicketOrderItem, e.Timestamp);
		static void On(OrderItemChanged e) => Adjust(e.OrderItem as TicketOrderItem, e.Timestamp);
		static void On(OrderItemCancelled e) => VoidUnused(e.OrderItemID, int.MaxValue);

		static void On(OrderCanceled e)
		{
			foreach (var item in OrderProjection.Instance[e.ID]?.AllOrderItems ?? []) VoidUnused(item.OrderItem.OrderItemID, int.MaxValue);
		}

		/// <summary>Sells the tickets that <paramref name="item"/> gives and its order item has not yet, or voids those it no longer gives.</summary>
		static void Adjust(TicketOrderItem item, DateTimeOffset at)
		{
			if (item == null) return;
			var tickets = GetTickets(item).ToArray();
			var sold = TicketProjection.Instance.GetTicketsOfOrderItem(item.OrderItemID).Count(t => !t.IsVoided);
			var comment = (item as PersonTicketOrderItem)?.Comment ?? (item as TeamTicketOrderItem)?.Comment;
			foreach (var (info, price) in tickets.Skip(sold))
				ACL.UI.Manager.Application.Bus.Send(new SellTicket(AggregateID<Ticket.Ticket>.Create(), info,
					new TicketAdditionalInfo(item.Text, price, DateOnly.FromDateTime(at.LocalDateTime)), comment, item.OrderItemID));
			if (sold > tickets.Length) VoidUnused(item.OrderItemID, sold - tickets.Length);
		}

		static void VoidUnused(AggregateID<OrderItem> orderItemID, int count)
		{
			foreach (var ticket in TicketProjection.Instance.GetTicketsOfOrderItem(orderItemID).Where(t => t.IsAvailable).Reverse().Take(count).ToArray())
				ACL.UI.Manager.Application.Bus.Send(new VoidTicket(ticket.TicketID, Tr.OrderItemCancelled));
		}

		/// <summary>The tickets of all pieces of <paramref name="item"/>, with the price of each.</summary>
		static IEnumerable<(TicketInfo Info, PriceInfo Price)> GetTickets(TicketOrderItem item)
		{
			var pieces = item.QuantityInfo?.Quantity ?? 1;
			var piecePrice = item.QuantityInfo?.SingleItemAmount ?? PriceInfo.Zero;
			IEnumerable<(TicketInfo, PriceInfo)> Block(TicketInfo info, int count) =>
				Enumerable.Repeat((info, count <= 1 ? piecePrice : piecePrice * (1m / count)), Math.Max(count, 1) * pieces);
			return item switch
			{
				SportJumpOrderItem i => Block(new SportTicket(i.PersonID, i.Altitude, i.Premium), i.TicketQuantity),
				SpecialJumpOrderItem i => Block(new SpecialtyJumpTicket(i.PersonID, i.JumpName, i.Premium), i.TicketQuantity),
				ObserverOrderItem i => Block(new ObserverTicket(i.PersonID, i.ObserverType, i.Premium), i.TicketQuantity),
				PersonalTeamTicketOrderItem i => Block(new PersonalTeamTicket(i.PersonID, i.Altitude, i.Premium), i.TicketQuantity),
				TeamTicketOrderItem i => Block(new TeamTicket(i.TeamID, i.TeamSize, i.Altitude, i.Premium), i.TicketQuantity),
				UnlimitedJumpsOrderItem i => Block(new UnlimitedJumpsTicket(i.PersonID, i.StartDate, i.EndDate), 1),
				UnlimitedSportJumpsOrderItem i => Block(new UnlimitedSportJumpsTicket(i.PersonID, i.StartDate, i.EndDate), 1),
				PerJumpGearRentalOrderItem i => Block(new PerJumpGearRentalTicket(i.PersonID), i.TicketQuantity),
				DailyGearRentalOrderItem i => Block(new DailyGearRentalTicket(i.PersonID), i.TicketQuantity),
				DailyGearRentalPackingOrderItem i => Block(new DailyGearRentalPackingTicket(i.PersonID), i.TicketQuantity),
				BaseTrainingOrderItem i => Enumerable.Range(0, pieces).SelectMany(_ => (i.Levels ?? []).SelectMany(l => Enumerable.Repeat(
					((TicketInfo)(i is AffJumpOrderItem ? new AffTicket(i.PersonID, l.LevelName) : new TandemInstructorTrainingTicket(i.PersonID, l.LevelName)),
						l.Quantity <= 1 ? l.Price : l.Price * (1m / l.Quantity)), Math.Max(l.Quantity, 1)))),
				_ => []
			};
		}
	}
}
