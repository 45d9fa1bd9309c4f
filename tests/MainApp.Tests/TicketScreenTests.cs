/*
 * Registers persons and orders jump blocks through commands, then checks what the jumper screens
 * show. TicketController lists a person's tickets, and TransferController sends a ticket to
 * another person's account code and lets the recipient accept it. The first test checks both
 * screens and the per-person ticket counts after reopening the store. The second voids a ticket
 * and checks that it appears only under the Voided filter.
 */
using ACL.ES;
using ACL.Sys;
using ACL.Units;
using BC.Billing.Account;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.Manifest.Ticket;
using BC.Manifest.Ticket.Command;
using BC.Manifest.Transfer;
using BC.OrderItems;
using BC.Person;
using BC.Person.Command;
using MainApp.Manifest.Controller.Frontend;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>The jumper's Tickets (TicketController) and the ticket offer of his Transfers screen (TransferController).</summary>
public class TicketScreenTests
{
	/// <summary>
	/// Registers a person with only a first and last name set and returns the new ID for later
	/// commands.
	/// </summary>
	static AggregateID<Person> Register(TestStore store, string first, string last)
	{
		var id = AggregateID<Person>.Create();
		store.Bus.Send(new RegisterPerson(id, new PersonInfo(null, null, first, null, last, null, null, Gender.Unknown, default, null, null), false));
		return id;
	}

	/// <summary>
	/// Submits a one-item order for a jump block whose gross price is 25 per jump at quantity 1.
	/// For example, 2 jumps gives a gross of 50 and two tickets. The order contact name stays the
	/// same whatever person is passed.
	/// </summary>
	static void Order(TestStore store, AggregateID<Person> person, int jumps)
	{
		var contact = OrderContactInfo.Default(Languages.en) with { FirstName = "Anna", LastName = "Alpha" };
		var block = new SportJumpOrderItem(AggregateID<OrderItem>.Create(), LocalizableString.T("Jump block", "Sprungblock"), default,
			new ValueInfo(PriceInfo.FromGross(25m * jumps)).ApplyQuantity(1, out var quantity), quantity, new Altitude(4000), null, person, jumps);
		store.Bus.Send(new SubmitOrder(AggregateID<Order>.Create(), new OrderInfo(contact), [block], 0, VoucherCodeProvider.Instance));
	}

	[Fact]
	public void SoldTicketsShow_OneIsSentToAnotherJumper_SurvivesRestart()
	{
		using var store = new TestStore();
		var (anna, bert) = (Register(store, "Anna", "Alpha"), Register(store, "Bert", "Beta"));
		Order(store, anna, 2);

		var annasTickets = new TicketController(anna);
		Assert.True(Shows(annasTickets.Render(), "Available tickets"));
		Assert.True(Shows(annasTickets.Render(), "Jump block"));
		Assert.False(Shows(new TicketController(bert).Render(), "Jump block"));

		var annas = new TransferController(anna);
		var berts = new TransferController(bert);
		// The recipient is entered as the lower-cased code of their account, looked up by owner.
		Type(annas.Render, "Recipient", AccountProjection.Instance[new PersonAccountOwner(bert)]!.Code.ToLowerInvariant());
		Click(annas.Render, "Send");
		Assert.True(Shows(berts.Render(), "Anna Alpha"));
		Click(berts.Render, "Accept");

		store.Open();
		// After sending one of the two tickets and reopening the store, each person holds one
		// available ticket, and the sender's screen lists the other as Transferred.
		Assert.Equal(1, TicketProjection.Instance.GetJumpTicketEntry(anna)!.AvailableTicketCount);
		Assert.Equal(1, TicketProjection.Instance.GetJumpTicketEntry(bert)!.AvailableTicketCount);
		Assert.True(Shows(new TicketController(anna).Render(), "Transferred"));
		Assert.True(Shows(new TicketController(bert).Render(), "Available tickets"));
	}

	[Fact]
	public void VoidedTicketsShowOnlyUnderTheirFilter()
	{
		using var store = new TestStore();
		var anna = Register(store, "Anna", "Alpha");
		Order(store, anna, 2);
		var voided = TicketProjection.Instance.GetJumpTicketEntry(anna)!.AvailableTickets.First().TicketID;
		store.Bus.Send(new VoidTicket(voided, "sold twice"));
		// A ticket that is already voided cannot be voided a second time.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new VoidTicket(voided, "again")));

		var screen = new TicketController(anna);
		// The void comment stays hidden in the default view. The Voided filter shows it and hides
		// the available-tickets section.
		Assert.False(Shows(screen.Render(), "sold twice"));
		Click(screen.Render, "Voided");
		Assert.True(Shows(screen.Render(), "sold twice"));
		Assert.False(Shows(screen.Render(), "Available tickets"));
	}
}
