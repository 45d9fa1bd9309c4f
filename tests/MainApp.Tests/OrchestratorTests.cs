using ACL.UI.React;
using BC.Billing.Order;
using BC.OrderItems;
using MainApp.Webshop.Controller.Backend.Orchestrator;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>The Booking screen (Orchestrator): a new order with a money voucher, saved through the order form, found by the search.</summary>
public class OrchestratorTests
{
	[Fact]
	public void NewOrderWithMoneyVoucher_IsSaved_AndFoundBySearch()
	{
		using var store = new TestStore();
		_ = new Session(new ACL.UI.Manager.SessionStartupInfo());
		var orchestrator = new Orchestrator();
		VNode Render() => ACL.MUI.DOM.Div(orchestrator.RenderTopBar(), orchestrator.Render());

		Click(Render, "New order");
		All(Render()).First(n => n.Tag == "select" && n.InnerText.Contains("Money voucher")).Change!(nameof(OrderForm.OrderItemType.MoneyVoucher));
		Click(Render, "Add");
		Type(Render, "Last name", "Lee");
		Type(Render, "Price", "100");
		Assert.True(Shows(Render(), "Must not be empty")); // the e-mail address
		Assert.Throws<InvalidOperationException>(() => Click(Render, "Save"));
		Type(Render, "E-mail", "lee@example.com");
		Click(Render, "Save");
		var order = Assert.Single(OrderProjection.Instance);
		Assert.Equal("Lee", order.Order.Contact.LastName);
		Assert.Equal(100m, Assert.IsType<MoneyVoucherOrderItem>(Assert.Single(order.OrderItems).OrderItem).Amount);

		store.Open();
		orchestrator = new Orchestrator();
		var search = All(Render()).First(n => n.Tag == "input" && n.Change != null);
		search.Change!("nobody");
		Assert.False(Shows(Render(), "Lee"));
		search.Change!("lee@");
		Assert.True(Shows(Render(), "Lee"));
	}
}
