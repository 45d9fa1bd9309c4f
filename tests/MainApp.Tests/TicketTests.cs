/*
 * Tests tickets through their commands alone: selling, direct and offered transfer, use, price
 * change, void, conversion, and the tickets created from an ordered jump block. Results are read
 * from TicketProjection both per person (GetJumpTicketEntry) and per ticket ID. The state is
 * checked again after store.Open so that the reopened store must agree with the live one.
 */
using ACL.ES;
using ACL.Sys;
using ACL.Units;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.OrderItems;
using BC.Manifest.Ticket;
using BC.Manifest.Ticket.Command;
using BC.Manifest.Transfer;
using BC.Manifest.Transfer.Command;
using BC.Person;
using BC.Person.Command;
using Ticket = BC.Manifest.Ticket.Ticket;

namespace MainApp.Tests;

/// <summary>
/// Tickets through their commands: their screens (the jumper's Tickets, the person's and team's ticket views) wait for the
/// jumps of the load sheets (IJumpEntry, LoadSheetProjection), the ground school and courses (usage dates) and MainApp.Styles.
/// </summary>
public class TicketTests
{
	/// <summary>
	/// Registers a person with the given first name and a fixed last name and returns the ID.
	/// </summary>
	static AggregateID<Person> Register(TestStore store, string first)
	{
		var id = AggregateID<Person>.Create();
		store.Bus.Send(new RegisterPerson(id, new PersonInfo(null, null, first, null, "Test", null, null, Gender.Unknown, default, null, null), false));
		return id;
	}

	/// <summary>
	/// Sells one ticket with the given info and gross price under a new ID. The description and
	/// usage date stay fixed. The ID is returned for later commands.
	/// </summary>
	static AggregateID<Ticket> Sell(TestStore store, TicketInfo info, decimal price)
	{
		var id = AggregateID<Ticket>.Create();
		store.Bus.Send(new SellTicket(id, info, new TicketAdditionalInfo(LocalizableString.T("Jump 4000", "Sprung 4000"), PriceInfo.FromGross(price), new DateOnly(2026, 5, 1))));
		return id;
	}

	[Fact]
	public void SoldTicketsShowInTheList_AreTransferredAndUsed_SurviveRestart()
	{
		using var store = new TestStore();
		var anna = Register(store, "Anna");
		var bert = Register(store, "Bert");
		var altitude = new Altitude(4000);
		var first = Sell(store, new SportTicket(anna, altitude), 30);
		var second = Sell(store, new SportTicket(anna, altitude), 30);
		var third = Sell(store, new SportTicket(anna, altitude), 30);

		Assert.Equal(3, TicketProjection.Instance.GetJumpTicketEntry(anna)!.AvailableTicketCount);
		// A person without tickets still gets a jump entry with a count of 0, while the gear entry
		// is null.
		Assert.Equal(0, TicketProjection.Instance.GetJumpTicketEntry(bert)!.AvailableTicketCount);
		Assert.Null(TicketProjection.Instance.GetGearEntry(bert));

		// The three tickets leave the list of available tickets in three ways. The first goes by a
		// direct transfer, the second by an offer the recipient accepts, and the third is used.
		// The price change is then applied to a ticket that already has a new owner.
		store.Bus.Send(new TransferTicket(first, bert));
		var offer = AggregateID<Transfer>.Create();
		store.Bus.Send(new RequestTransfer(offer, new TicketTransferInfo(anna, bert, second)));
		store.Bus.Send(new FinishTransfer(offer, TransferFinishType.Accepted));
		store.Bus.Send(new UseTicket(third));
		store.Bus.Send(new ChangeTicketPrice(first, PriceInfo.FromGross(25), "loyal customer"));

		// Runs the same checks before and after reopening the store.
		void Check()
		{
			var annas = TicketProjection.Instance.GetJumpTicketEntry(anna)!;
			var berts = TicketProjection.Instance.GetJumpTicketEntry(bert)!;
			Assert.Equal(0, annas.AvailableTicketCount);
			// Both ID lists are sorted because the projection's order is not part of what is
			// checked.
			Assert.Equal(new[] { first, second }.Order(), annas.TransferredTickets.Select(t => t.TicketID).Order());
			Assert.Equal(third, Assert.Single(annas.ServiceUsages).UsedTicket.TicketID);
			Assert.Equal(new[] { first, second }.Order(), berts.AvailableTickets.Select(t => t.TicketID).Order());
			// The moved ticket names the recipient as owner and the sender as its one previous
			// owner. Its price dropped from 30 to 25 with the given reason.
			var moved = (TicketProjection.PersonTicketEntry)TicketProjection.Instance[first]!;
			Assert.Equal((bert, anna, 25m, "loyal customer"), (moved.Info.PersonID, Assert.Single(moved.TransferRelations).PreviousOwner,
				moved.AdditionalInfo.Price.GrossAmount, moved.LastPriceChangeReason));
			// Reading Info through the base TicketEntry must yield the same owner as the derived
			// entry.
			Assert.Equal(bert, ((PersonTicketInfo)((TicketProjection.TicketEntry)moved).Info).PersonID);
		}
		Check();
		store.Open();
		Check();
	}

	[Fact]
	public void VoidTwice_UseVoided_TransferUnlimited_AreRefused()
	{
		using var store = new TestStore();
		var anna = Register(store, "Anna");
		var bert = Register(store, "Bert");
		var ticket = Sell(store, new SportTicket(anna, new Altitude(4000)), 30);
		store.Bus.Send(new VoidTicket(ticket, "sold twice"));
		// A voided ticket can neither be voided again nor used, and its entry keeps the first void
		// comment.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new VoidTicket(ticket, "again")));
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new UseTicket(ticket)));
		Assert.Equal("sold twice", Assert.Single(TicketProjection.Instance.GetJumpTicketEntry(anna)!.VoidedTickets).VoidComment);

		var unlimited = Sell(store, new UnlimitedJumpsTicket(anna, new DateOnly(2026, 1, 1), new DateOnly(2026, 12, 31)), 900);
		// An unlimited-jumps ticket cannot be transferred. Selling is refused for a default person
		// ID and for a validity period whose end comes before its start. The rejection escapes
		// Sell because the send happens inside it.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new TransferTicket(unlimited, bert)));
		Assert.Throws<CommandRejectedException>(() => Sell(store, new SportTicket(default, new Altitude(4000)), 30));
		Assert.Throws<CommandRejectedException>(() => Sell(store, new UnlimitedJumpsTicket(anna, new DateOnly(2026, 12, 31), new DateOnly(2026, 1, 1)), 900));

		// Converting is refused for an unlimited ticket and for a target that names a different
		// person. A sport ticket of the same person converts, and its Info is replaced.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new ConvertTicket(unlimited, new AffTicket(anna, "Level 1"))));

		var sport = Sell(store, new SportTicket(anna, new Altitude(4000)), 30);
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new ConvertTicket(sport, new AffTicket(bert, "Level 1"))));
		store.Bus.Send(new ConvertTicket(sport, new AffTicket(anna, "Level 1")));
		Assert.Equal(new AffTicket(anna, "Level 1"), TicketProjection.Instance[sport]!.Info);
	}
	[Fact]
	public void AnOrderedBlockSellsItsTickets_FewerPiecesOrCancellingVoidThem()
	{
		using var store = new TestStore();
		var anna = Register(store, "Anna");
		var orderID = AggregateID<Order>.Create();
		var contact = OrderContactInfo.Default(Languages.en) with { FirstName = "Anna", LastName = "Test" };
		// Worked example: a block of 10 jumps at 250 gross each, with quantity 2, yields 20
		// tickets of 25 each (250 / 10).
		var block = new SportJumpOrderItem(AggregateID<OrderItem>.Create(), LocalizableString.T("10 jumps", "10 Sprünge"), default,
			new ValueInfo(PriceInfo.FromGross(250m)).ApplyQuantity(2, out var quantity), quantity, new Altitude(4000), null, anna, 10);
		store.Bus.Send(new SubmitOrder(orderID, new OrderInfo(contact), [block], 0, VoucherCodeProvider.Instance));

		var tickets = TicketProjection.Instance.GetJumpTicketEntry(anna)!.AvailableTickets.ToArray();
		Assert.Equal(20, tickets.Length);
		Assert.All(tickets, t => Assert.Equal((new SportTicket(anna, new Altitude(4000)), 25m), (t.Info, t.AdditionalInfo.Price.GrossAmount)));

		// Lowering the quantity from 2 to 1 voids one block's tickets, which leaves 10 available
		// and 10 voided.
		store.Bus.Send(new RequestOrderItemChange(orderID, block with { QuantityInfo = quantity with { Quantity = 1 } }));
		Assert.Equal((10, 10), (TicketProjection.Instance.GetJumpTicketEntry(anna)!.AvailableTicketCount, TicketProjection.Instance.GetJumpTicketEntry(anna)!.VoidedTicketCount));
		// The store is reopened between the change and the cancellation, so the cancellation acts
		// on the reopened state and voids the remaining 10.
		store.Open();
		store.Bus.Send(new RequestOrderItemCancellation(orderID, block.OrderItemID));
		Assert.Equal((0, 20), (TicketProjection.Instance.GetJumpTicketEntry(anna)!.AvailableTicketCount, TicketProjection.Instance.GetJumpTicketEntry(anna)!.VoidedTicketCount));
	}
}
