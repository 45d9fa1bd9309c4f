using ACL.UI.React;
using BC.Billing.Account;
using BC.Person;
using MainApp.Manifest.Controller.Backend;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>
/// Checkout › Manifest (CheckoutController): nothing can be submitted before a person is picked; Carl is picked, his unpaid sport
/// jump and gear rental are listed, a deposit of 50 paid in cash goes onto his account.
/// </summary>
public class CheckoutTests
{
	[Fact]
	public void DepositPaidInCash_OntoThePersonsAccount()
	{
		using var store = new TestStore();
		var (_, carl, _) = JumperSelfServiceTests.FlyLoad(store);
		// the checkout asks the session for its cash register once (kept per thread); the session made for that is current only inside
		ExecutionContext.Run(ExecutionContext.Capture()!, _ => { _ = new Session(new ACL.UI.Manager.SessionStartupInfo()); _ = RootController.CashRegisterSelection; }, null);
		var checkout = new CheckoutController();
		Func<VNode> render = checkout.Render;
		Assert.DoesNotContain(All(render()), n => n.Click != null && n.InnerText == "Submit");

		bool IsSearch(VNode n) => n.Attributes.GetValueOrDefault("placeholder") == "Select a person";
		All(render()).First(n => n.FocusIn != null && All(n).Any(IsSearch)).FocusIn!();
		All(render()).First(IsSearch).Change!("cole");
		Click(render, "Cole");
		Assert.Contains("Unpaid jumps1xSport4000 m1xGear rental per jump", render().InnerText);

		Click(render, "+");
		All(render()).First(n => n.Attributes.GetValueOrDefault("placeholder") == "Deposit").Change!("50");
		All(render()).First(n => n.Click != null && n.InnerText == "Cash").Click!();
		All(render()).Last(n => n.Change != null && n.Attributes.GetValueOrDefault("value") as string == "0.00").Change!("50");
		Click(render, "Submit");

		Assert.Equal(50m, AccountProjection.Instance[new PersonAccountOwner(carl)]!.Balance);
		store.Open();
		Assert.Equal(50m, AccountProjection.Instance[new PersonAccountOwner(carl)]!.Balance);
	}
}
