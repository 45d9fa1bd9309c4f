/*
 * Sends person, account and transfer commands through the bus of a fresh TestStore and reads the
 * results back from AccountProjection and TransferProjection. Registering a person gives them an
 * account keyed by a PersonAccountOwner. Refused commands throw CommandRejectedException.
 * store.Open() stands for a restart, after which balances, change lists and transfer outcomes must
 * read the same.
 */
using ACL.ES;
using BC.Billing.Account;
using BC.Billing.Account.Command;
using BC.Manifest.Transfer;
using BC.Manifest.Transfer.Command;
using BC.Person;
using BC.Person.Command;
using MainApp.Billing.Controller;
using Ticket = BC.Manifest.Ticket.Ticket;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>
/// Accounts and transfers through their commands: their screens (Reports › Transfers, the jumper's Account balance and Transfers)
/// still wait for tickets, orders and MainApp.Styles (TransferTests drives them in a scratch build).
/// </summary>
public class AccountTests
{
	/// <summary>
	/// Registers a person with only a first name and the last name "Test"; the tests read that
	/// person's account right after, with no OpenAccount, so registering is what opens it.
	/// </summary>
	static AggregateID<Person> Register(TestStore store, string first)
	{
		var id = AggregateID<Person>.Create();
		store.Bus.Send(new RegisterPerson(id, new PersonInfo(null, null, first, null, "Test", null, null, Gender.Unknown, default, null, null), false));
		return id;
	}

	/// <summary>
	/// The null-forgiving operator holds because every owner looked up here was registered first.
	/// </summary>
	static AccountProjection.AccountEntry Account(AggregateID<Person> person) => AccountProjection.Instance[new PersonAccountOwner(person)]!;

	[Fact]
	public void MovementsAndTransfers_MakeTheBalance_SurviveRestart()
	{
		using var store = new TestStore();
		var (anna, bert) = (Register(store, "Anna"), Register(store, "Bert"));
		var (annas, berts) = (Account(anna).AccountID, Account(bert).AccountID);
		Assert.Equal(0m, Account(anna).Balance);
		// The entry can also be found by its account code in lower case, and Same checks it is the
		// identical object.
		Assert.Same(Account(bert), AccountProjection.Instance[Account(bert).Code.ToLowerInvariant()]);

		store.Bus.Send(new ChangeAccountBalance(annas, new DebitInfo(DebitType.Deposit, 100, null)));
		store.Bus.Send(new ChangeAccountBalance(annas, new DebitInfo(DebitType.Tip, 15, "from a tandem")));
		store.Bus.Send(new ChangeAccountBalance(annas, new CreditInfo(CreditType.Charge, 25, null)));
		// Debits add and credits subtract: 100 + 15 − 25 = 90.
		Assert.Equal(90m, Account(anna).Balance);

		var offer = AggregateID<Transfer>.Create();
		store.Bus.Send(new RequestTransfer(offer, new MoneyTransferInfo(annas, berts, 40)));
		Assert.Equal(offer, Assert.Single(TransferProjection.Instance.GetRelevantOffers(bert)).TransferID);
		// A requested transfer only offers the money, so Anna keeps 90 until it is accepted.
		Assert.Equal(90m, Account(anna).Balance);
		store.Bus.Send(new FinishTransfer(offer, TransferFinishType.Accepted));
		Assert.Empty(TransferProjection.Instance.GetRelevantOffers(bert));
		// Accepting moves the 40: Anna 90 − 40 = 50, Bert 0 + 40 = 40, and the offer leaves Bert's
		// relevant offers.
		Assert.Equal((50m, 40m), (Account(anna).Balance, Account(bert).Balance));

		var withdrawn = AggregateID<Transfer>.Create();
		store.Bus.Send(new RequestTransfer(withdrawn, new MoneyTransferInfo(berts, annas, 10)));
		store.Bus.Send(new FinishTransfer(withdrawn, TransferFinishType.Canceled));
		Assert.Equal((50m, 40m), (Account(anna).Balance, Account(bert).Balance));
		// The projection records the outcome rather than the requested finish: a Canceled request
		// reads Cancelled, and an Accepted one reads Completed after the restart.
		Assert.Equal(TransferFinishType.Cancelled, TransferProjection.Instance[withdrawn]!.FinishType);

		var changes = Account(anna).GetChanges(default, default).Select(c => c.Change).ToArray();
		// Changes come newest first, with credits and outgoing transfers negative: transfer −40,
		// charge −25, tip 15, deposit 100.
		Assert.Equal([-40m, -25m, 15m, 100m], changes.Select(c => c.SignedAmount));
		// A start of tomorrow excludes every change, since all were booked today.
		Assert.Empty(Account(anna).GetChanges(ACL.Sys.Time.Today.AddDays(1), default));

		store.Open();
		Assert.Equal((50m, 40m), (Account(anna).Balance, Account(bert).Balance));
		Assert.Equal(changes, Account(anna).GetChanges(default, default).Select(c => c.Change));
		Assert.Equal([TransferFinishType.Completed, TransferFinishType.Cancelled], TransferProjection.Instance.Select(t => t.FinishType));
	}

	[Fact]
	public void WrongMovementsAndTransfers_AreRefused()
	{
		using var store = new TestStore();
		var (anna, bert) = (Register(store, "Anna"), Register(store, "Bert"));
		var (annas, berts) = (Account(anna).AccountID, Account(bert).AccountID);
		store.Bus.Send(new ChangeAccountBalance(annas, new DebitInfo(DebitType.Deposit, 30, null)));

		// Refused in turn: a zero amount, a movement of type Transfer booked directly, an unknown
		// account, and a second account for an owner who already has one.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new ChangeAccountBalance(annas, new DebitInfo(DebitType.Deposit, 0, null))));
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new ChangeAccountBalance(annas, new DebitInfo(DebitType.Transfer, 5, null))));
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new ChangeAccountBalance(AggregateID<BC.Billing.Account.Account>.Create(), new DebitInfo(DebitType.Deposit, 5, null))));
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new OpenAccount(AggregateID<BC.Billing.Account.Account>.Create(), new PersonAccountOwner(anna))));

		// Refused: more than the balance (31 against 30), an account to itself, and zero.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new RequestTransfer(AggregateID<Transfer>.Create(), new MoneyTransferInfo(annas, berts, 31))));
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new RequestTransfer(AggregateID<Transfer>.Create(), new MoneyTransferInfo(annas, annas, 10))));
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new RequestTransfer(AggregateID<Transfer>.Create(), new MoneyTransferInfo(annas, berts, 0))));
		Assert.Empty(TransferProjection.Instance);

		// offered while the money was there, accepted after it was spent
		var offer = AggregateID<Transfer>.Create();
		// The 20 fits the balance of 30, but the charge leaves 5, so accepting is refused; Denied
		// still ends the offer, and an ended offer can't be canceled, leaving balances of 5 and 0.
		store.Bus.Send(new RequestTransfer(offer, new MoneyTransferInfo(annas, berts, 20)));
		store.Bus.Send(new ChangeAccountBalance(annas, new CreditInfo(CreditType.Charge, 25, null)));
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new FinishTransfer(offer, TransferFinishType.Accepted)));
		store.Bus.Send(new FinishTransfer(offer, TransferFinishType.Denied));
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new FinishTransfer(offer, TransferFinishType.Canceled)));
		Assert.Equal((5m, 0m), (Account(anna).Balance, Account(bert).Balance));

		var ticket = AggregateID<Ticket>.Create();
		// The same ticket can't be offered twice, nor to oneself; afterwards the ticket offer is
		// the only one Bert sees.
		store.Bus.Send(new RequestTransfer(AggregateID<Transfer>.Create(), new TicketTransferInfo(anna, bert, ticket)));
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new RequestTransfer(AggregateID<Transfer>.Create(), new TicketTransferInfo(anna, bert, ticket))));
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new RequestTransfer(AggregateID<Transfer>.Create(), new TicketTransferInfo(anna, anna, AggregateID<Ticket>.Create()))));
		Assert.IsType<TicketTransferInfo>(Assert.Single(TransferProjection.Instance.GetRelevantOffers(bert)).TransferInfo);
	}

	[Fact]
	public void TipOfPayment_GoesToTheInstructorsAccount()
	{
		using var store = new TestStore();
		var bert = Register(store, "Bert");
		var tips = new TipAccountForm();
		tips.AddAccount(bert, "Tandem guest");
		ACL.UI.React.VNode Render() => tips.Render();

		// A negative tip yields no commands; 12.5 yields commands whose debit carries the label
		// passed to AddAccount.
		Type(Render, "Tip", "-5");
		Assert.Empty(tips.TipCommands);
		Type(Render, "Tip", "12.5");
		foreach (var command in tips.TipCommands) store.Bus.Send(command);

		Assert.Equal(12.5m, tips.TipAmount);
		Assert.Equal(new DebitInfo(DebitType.Tip, 12.5m, "Tandem guest"), Assert.Single(Account(bert).GetChanges(default, default)).Change);
		store.Open();
		Assert.Equal(12.5m, Account(bert).Balance);
	}
}
