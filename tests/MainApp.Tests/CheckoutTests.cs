using ACL.UI.React;
using ACL.ES;
using ACL.Sys;
using BC.Billing.Account;
using BC.Billing.Account.Command;
using BC.Billing.ProductCatalog;
using BC.Billing.ProductCatalog.Command;
using BC.Billing.ProductGrid;
using BC.Billing.ProductGrid.Command;
using BC.Products;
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
		// Submit is not clickable until a person is picked.
		Assert.DoesNotContain(All(render()), n => n.Click != null && n.InnerText == "Submit");

		bool IsSearch(VNode n) => n.Attributes.GetValueOrDefault("placeholder") == "Select a person";
		// The person search is opened by focusing the element around it; its input is found by its
		// placeholder.
		All(render()).First(n => n.FocusIn != null && All(n).Any(IsSearch)).FocusIn!();
		All(render()).First(IsSearch).Change!("cole");
		Click(render, "Cole");
		// InnerText joins the texts without spaces, so the listed items run together in the
		// expected string.
		Assert.Contains("Unpaid jumps1xSport4000 m1xGear rental per jump", render().InnerText);

		Click(render, "+");
		All(render()).First(n => n.Attributes.GetValueOrDefault("placeholder") == "Deposit").Change!("50");
		All(render()).First(n => n.Click != null && n.InnerText == "Cash").Click!();
		// The last field still showing 0.00 is the cash amount; 50 covers the deposit of 50.
		All(render()).Last(n => n.Change != null && n.Attributes.GetValueOrDefault("value") as string == "0.00").Change!("50");
		Click(render, "Submit");

		// The balance is checked again after reopening, so the deposit must have been saved and
		// not only shown.
		Assert.Equal(50m, AccountProjection.Instance[new PersonAccountOwner(carl)]!.Balance);
		store.Open();
		Assert.Equal(50m, AccountProjection.Instance[new PersonAccountOwner(carl)]!.Balance);
	}

	/// <summary>A sport-jump ticket (set up in the catalog without a premium row, and on the checkout's main grid) sold to Carl and paid in cash settles his unpaid sport jump.</summary>
	[Fact]
	public void SportJumpTicketSold_SettlesTheUnpaidJump()
	{
		using var store = new TestStore();
		var (_, carl, _) = JumperSelfServiceTests.FlyLoad(store);
		var render = SportTicketCheckoutForCole(store);
		Assert.Contains("Unpaid jumps1xSport4000 m", render().InnerText);
		Click(render, "Sport ticket");
		All(render()).First(n => n.Click != null && n.InnerText == "Cash").Click!();
		// 30 in cash pays the ticket's gross price of 30.
		All(render()).Last(n => n.Change != null && n.Attributes.GetValueOrDefault("value") as string == "0.00").Change!("30");
		Click(render, "Submit");

		// the checkout starts over; Carl, picked again from the last selected, owes only the gear rental
		Click(render, "Cole");
		Assert.Contains("Unpaid jumps1xGear rental per jump", render().InnerText);
		store.Open();
		Assert.Contains("Unpaid jumps1xGear rental per jump", render().InnerText);
		Assert.DoesNotContain("Sport4000 m", render().InnerText);
	}

	/// <summary>A sport-jump ticket paid from Carl's account balance (500) takes its price (30) from the balance.</summary>
	[Fact]
	public void SportJumpTicketPaidFromTheBalance_LowersIt()
	{
		using var store = new TestStore();
		var (_, carl, _) = JumperSelfServiceTests.FlyLoad(store);
		var account = AccountProjection.Instance[new PersonAccountOwner(carl)]!;
		// 500 goes onto the balance first, so the ticket can be paid from it.
		store.Bus.Send(new ChangeAccountBalance(account.AccountID, new DebitInfo(DebitType.Deposit, 500m, "counter")));
		var render = SportTicketCheckoutForCole(store);
		Click(render, "Sport ticket");
		All(render()).First(n => n.Click != null && n.InnerText == "Account balance").Click!(); // the payment takes the total (30)
		Click(render, "Submit");

		// 500 − 30 = 470. The entry fetched before the payment shows the new balance without being
		// looked up again.
		Assert.Equal(470m, account.Balance);
		store.Open();
		Assert.Equal(470m, AccountProjection.Instance[new PersonAccountOwner(carl)]!.Balance);
	}

	/// <summary>A sport-jump ticket of 30 in the catalog, on the checkout's main grid as the tile "Sport ticket"; the checkout with Carl Cole picked.</summary>
	static Func<VNode> SportTicketCheckoutForCole(TestStore store)
	{
		var (catalog, product, grid) = (AggregateID<ProductCatalog>.Create(), AggregateID<Product>.Create(), AggregateID<ProductGrid>.Create());
		// The catalog runs from yesterday to a year ahead, so today falls inside it.
		store.Bus.Send(new AddProductCatalog(catalog, new ProductCatalogInfo("Manifest", Time.Today.AddDays(-1), Time.Today.AddYears(1))));
		// The only price row is 30 gross at 4000 m, matching Carl's unpaid Sport 4000 m jump.
		store.Bus.Send(new AddProduct(catalog, product, new SportJumpProduct([new AltitudePrice(new ACL.Units.Altitude(4000), new ProductPrice(ProductPriceDefinition.Gross, default, 30, 30))],
			[], 1, "sport") { ProductInfo = new ProductInfo(LocalizableString.T("Sport jump"), null, [], default, default, false) }));
		// A 2×2 grid named "Main"; the tile takes the 1×1 cell at 0,0.
		store.Bus.Send(new OpenProductGrid(grid, new GridInfo(2, 2, "Main")));
		store.Bus.Send(new AddTileProduct(grid, AggregateID<Tile>.Create(), new TileInfo(0, 0, 1, 1, "Sport ticket", null), product));
		// As in the deposit test, the session is current only inside this run, where the cash
		// register selection is read.
		ExecutionContext.Run(ExecutionContext.Capture()!, _ => { _ = new Session(new ACL.UI.Manager.SessionStartupInfo()); _ = RootController.CashRegisterSelection; }, null);
		var checkout = new CheckoutController();
		Func<VNode> render = checkout.Render;

		bool IsSearch(VNode n) => n.Attributes.GetValueOrDefault("placeholder") == "Select a person";
		All(render()).First(n => n.FocusIn != null && All(n).Any(IsSearch)).FocusIn!();
		All(render()).First(IsSearch).Change!("cole");
		Click(render, "Cole");
		return render;
	}
}
