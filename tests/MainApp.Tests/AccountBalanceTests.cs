using ACL.ES;
using ACL.UI.React;
using BC.Billing.Account;
using BC.Billing.Account.Command;
using BC.Person;
using BC.Person.Command;
using MainApp.Manifest.Controller;
using static MainApp.Tests.Ui;
using ACL.ContextComponents.UserManagement.BC.User;
using ACL.MUI.Components.SidebarModule;

namespace MainApp.Tests;

/// <summary>The jumper's Account balance entry (AccountBalanceController in the FrontendController sidebar): Carl sees the 50 put on his account, with its kind and comment.</summary>
public class AccountBalanceTests
{
	[Fact]
	public void OwnBalanceAndMovements_InTheSidebar()
	{
		using var store = new TestStore();
		var (_, carl, _) = JumperSelfServiceTests.FlyLoad(store);
		var carls = AggregateID<User>.Create();
		store.Bus.Send(new AssignLogin(carl, carls));
		// Shown in the sidebar as "50.00 EUR" below.
		store.Bus.Send(new ChangeAccountBalance(AccountProjection.Instance[new PersonAccountOwner(carl)]!.AccountID, new DebitInfo(DebitType.Deposit, 50m, "counter")));
		// the entry asks the session for its cash register once (kept per thread); the session made for that is current only inside
		ExecutionContext.Run(ExecutionContext.Capture()!, _ => { _ = new Session(new ACL.UI.Manager.SessionStartupInfo()); _ = RootController.CashRegisterSelection; }, null);
		try
		{
			// CurrentUser is static, so the finally resets it for the tests that follow.
			UserProjection.CurrentUser = new UserProjection.UserEntry(carls, "carl", []);
			Func<VNode> render = new FrontendController(new UserAndLogoutEntry(() => "carl", "", () => null, () => { })).RenderFullHeightSidebar;
			All(render()).Last(n => n.Click != null && n.InnerText == "Account balance").Click!();
			Assert.Contains("50.00 EUR", render().InnerText);
			Assert.Contains("Deposit", render().InnerText);
			Assert.Contains("counter", render().InnerText);
			Assert.DoesNotContain("(missing translation)", render().InnerText);

			// The balance must read the same after store.Open(), the restart.
			store.Open();
			Assert.Contains("50.00 EUR", render().InnerText);
		}
		finally { UserProjection.CurrentUser = null; }
	}
}
