/*
 * Covers money transfers between person accounts on two screens. On the backend,
 * AccountBalanceTransferController completes a transfer at once. On the front end,
 * TransferController creates an offer that stays Pending until the recipient accepts it or the
 * sender cancels it. Accounts are found through AccountProjection by their person owner and funded
 * with deposits. Balances are checked after each step and again after reopening the store. Sending
 * more than the balance, or sending to the same account, leaves no transfer.
 */
using ACL.ES;
using ACL.UI.React;
using BC.Billing.Account;
using BC.Billing.Account.Command;
using BC.Manifest.Transfer;
using BC.Person;
using BC.Person.Command;
using MainApp.Manifest.Controller.Backend;
using MainApp.Manifest.Controller.Frontend;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>Reports › Transfers (AccountBalanceTransferController) and the jumper's own Transfers screen (TransferController).</summary>
public class TransferTests
{
	static AggregateID<Person> Register(TestStore store, string first, string last)
	{
		var id = AggregateID<Person>.Create();
		store.Bus.Send(new RegisterPerson(id, new PersonInfo(null, null, first, null, last, null, null, Gender.Unknown, default, null, null), false));
		return id;
	}

	/// <summary>
	/// Looks up a person's account by owner. The tests call it right after Register, so registering
	/// a person is enough for an account to exist.
	/// </summary>
	static AccountProjection.AccountEntry Account(AggregateID<Person> person) => AccountProjection.Instance[new PersonAccountOwner(person)]!;

	/// <summary>
	/// A Deposit debit raises the balance by the amount, for example 100 before the transfer of 30
	/// that leaves 70.
	/// </summary>
	static void Deposit(TestStore store, AggregateID<Person> person, decimal amount) =>
		store.Bus.Send(new ChangeAccountBalance(Account(person).AccountID, new DebitInfo(DebitType.Deposit, amount, null)));

	/// <summary>Searches in the account field <paramref name="field"/> and picks <paramref name="name"/> from its matches (the first ones:
	/// the stand-in's search fields of one form share their text, so the other field may list the same matches below).</summary>
	static void PickPerson(Func<VNode> render, string field, string search, string name)
	{
		All(render()).First(n => n.Attributes.GetValueOrDefault("placeholder") == field).Change!(search);
		All(render()).First(n => n.Click != null && n.InnerText.Contains(name)).Click!();
	}

	[Fact]
	public void BackendTransfer_MovesBalance_SurvivesRestart()
	{
		using var store = new TestStore();
		var (anna, bert) = (Register(store, "Anna", "Alpha"), Register(store, "Bert", "Beta"));
		Deposit(store, anna, 100);
		var controller = new AccountBalanceTransferController();
		// Header and body are rendered into one tree so that clicks and lookups reach controls in
		// either part.
		Func<VNode> render = () => ACL.MUI.DOM.Div(controller.RenderHeader(), controller.Render());

		Click(render, "Transfer");
		PickPerson(render, "Sender", "anna", "Anna Alpha");
		PickPerson(render, "Recipient", "bert", "Bert Beta");
		Type(render, "Amount", "30");
		Click(render, "Send");

		var transfer = Assert.Single(TransferProjection.Instance);
		Assert.Equal(TransferFinishType.Completed, transfer.FinishType);
		Assert.Equal(new MoneyTransferInfo(Account(anna).AccountID, Account(bert).AccountID, 30), transfer.TransferInfo);
		// The balances were 100 and 0 before, so 30 moved gives 70 and 30.
		Assert.Equal((70m, 30m), (Account(anna).Balance, Account(bert).Balance));
		Assert.True(Shows(render(), "Completed"));

		store.Open();
		Assert.Equal((70m, 30m), (Account(anna).Balance, Account(bert).Balance));
		Assert.Equal(TransferFinishType.Completed, Assert.Single(TransferProjection.Instance).FinishType);
		// After reopening, the sender's first listed account change is a Transfer credit of 30
		// that carries the recipient's account code.
		Assert.Equal(new CreditInfo(CreditType.Transfer, 30, Account(bert).Code), Account(anna).GetChanges(default, default).First().Change);
	}

	[Fact]
	public void BackendTransfer_AboveBalanceOrToOneself_IsRefused()
	{
		using var store = new TestStore();
		var (anna, bert) = (Register(store, "Anna", "Alpha"), Register(store, "Bert", "Beta"));
		Deposit(store, anna, 50);
		var controller = new AccountBalanceTransferController();
		Func<VNode> render = () => ACL.MUI.DOM.Div(controller.RenderHeader(), controller.Render());

		Click(render, "Transfer");
		PickPerson(render, "Sender", "anna", "Anna Alpha");
		PickPerson(render, "Recipient", "bert", "Bert Beta");
		Type(render, "Amount", "80");
		Click(render, "Send");
		// 80 exceeds the balance of 50, so the form shows the error and no transfer is stored.
		Assert.True(Shows(render(), "Not enough money on the account"));
		Assert.Empty(TransferProjection.Instance);

		Click(render, "Cancel");
		Click(render, "Transfer");
		PickPerson(render, "Sender", "anna", "Anna Alpha");
		// Choosing the same person as sender and recipient is refused too, and both balances stay
		// at 50 and 0.
		PickPerson(render, "Recipient", "anna", "Anna Alpha");
		Type(render, "Amount", "10");
		Click(render, "Send");
		Assert.Empty(TransferProjection.Instance);
		Assert.Equal((50m, 0m), (Account(anna).Balance, Account(bert).Balance));
	}

	[Fact]
	public void FrontendOffer_AcceptedByRecipient_MovesBalance()
	{
		using var store = new TestStore();
		var (anna, bert) = (Register(store, "Anna", "Alpha"), Register(store, "Bert", "Beta"));
		Deposit(store, anna, 100);
		var annas = new TransferController(anna);
		var berts = new TransferController(bert);

		Type(annas.Render, "Amount", "40");
		Type(annas.Render, "Recipient", Account(bert).Code.ToLowerInvariant());
		Click(annas.Render, "Send Money");
		// A front-end offer moves no money while it is Pending, so the balances stay at 100 and 0
		// until acceptance.
		Assert.Equal(TransferFinishType.Pending, Assert.Single(TransferProjection.Instance).FinishType);
		Assert.Equal((100m, 0m), (Account(anna).Balance, Account(bert).Balance));
		Assert.True(Shows(berts.Render(), "Anna Alpha"));

		Click(berts.Render, "Accept");
		Assert.Equal(TransferFinishType.Completed, Assert.Single(TransferProjection.Instance).FinishType);
		Assert.Equal((60m, 40m), (Account(anna).Balance, Account(bert).Balance));
		// Once the transfer is completed, the recipient no longer sees an Accept button.
		Assert.False(Shows(berts.Render(), "Accept"));

		Type(annas.Render, "Amount", "70");
		// 70 exceeds the remaining 60, and the error shows as soon as the amount is typed.
		Assert.True(Shows(annas.Render(), "Not enough money on the account"));
		Type(annas.Render, "Amount", "20");
		Click(annas.Render, "Send Money");
		// The sender cancels the offer for 20, so it ends Cancelled and the balances stay at 60
		// and 40, also after the restart.
		Click(annas.Render, "Cancel");
		Assert.Equal(TransferFinishType.Cancelled, TransferProjection.Instance.Last().FinishType);

		store.Open();
		Assert.Equal((60m, 40m), (Account(anna).Balance, Account(bert).Balance));
		// The transfers come back in the order they were created: the completed one, then the
		// cancelled one.
		Assert.Equal([TransferFinishType.Completed, TransferFinishType.Cancelled], TransferProjection.Instance.Select(t => t.FinishType));
	}
}
