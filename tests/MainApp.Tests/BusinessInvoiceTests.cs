using ACL.UI.React;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.OrderItems;
using MainApp.Webshop.Controller.Backend;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>Business (BusinessInvoiceController): an order of free invoice lines, entered on the screen, gets its invoice with the lines as entered;
/// a line taken off a saved order is cancelled with the next invoice.</summary>
public class BusinessInvoiceTests
{
	[Fact]
	public void NewBusinessOrder_CreatesItsInvoiceWithTheLinesAsEntered_QuantityZeroRefused()
	{
		using var store = new TestStore();
		_ = new Session(new ACL.UI.Manager.SessionStartupInfo());
		InvoiceProcessManager.StaticNumberProvider = MonthInvoiceNumberRangeProvider.Instance; // as the program chooses at start
		var controller = new BusinessInvoiceController();
		VNode Render() => ACL.MUI.DOM.Div(controller.RenderHeader(), controller.Render());

		Click(Render, "New order");
		Type(Render, "Last name", "Acme");
		Type(Render, "E-mail", "office@acme.example");
		Click(Render, "Add");
		Type(Render, "Name", "Beratung"); // the line's name in each language the picker offers
		Click(Render, "EN");
		Type(Render, "Name", "Consulting");
		Type(Render, "Quantity", "0");
		Type(Render, "Single price - Net", "100");
		Type(Render, "Vat percent", "0.19"); // the field holds the rate as a fraction, as the tax rates give it
		Click(Render, "Create invoice");
		// A quantity of 0 is refused on the screen: no order is saved, and the message shows
		// instead.
		Assert.Empty(OrderProjection.Instance);
		Assert.True(Shows(Render(), "Quantity cannot be 0"));

		Type(Render, "Quantity", "2");
		Click(Render, "Create invoice");
		var order = Assert.Single(OrderProjection.Instance);
		Assert.Equal((PointOfSale.BusinessInvoice, "Acme"), (order.Order.PointOfSale, order.Order.Contact.LastName));
		// 2 pieces at 100 net make 200 net; with VAT at 0.19 that adds 38, so the gross total is
		// 238.
		Assert.Equal(238m, order.TotalAmount.GrossAmount);
		var invoice = InvoiceProjection.Instance[order.OrderID]!.LatestEntry;
		var line = Assert.Single(invoice.Info.Items); // as entered: 2 pieces at 100 net each
		Assert.Equal((2m, 100m, 200m, UnitType.Pieces), (line.Quantity, line.SingleAmount.NetAmount, line.TotalAmount.NetAmount, line.UnitType));

		// After the store is opened again, the order total and the invoice id must come back as
		// they were before.
		store.Open();
		Assert.Equal(238m, Assert.Single(OrderProjection.Instance).TotalAmount.GrossAmount);
		Assert.Equal(invoice.InvoiceID, InvoiceProjection.Instance[order.OrderID]!.LatestEntry.InvoiceID);
		Assert.True(Shows(Render(), "Acme"));
	}

	[Fact]
	public void SavedOrder_LineRemoved_IsCancelledAndLeftOffTheNewInvoice()
	{
		using var store = new TestStore();
		_ = new Session(new ACL.UI.Manager.SessionStartupInfo());
		InvoiceProcessManager.StaticNumberProvider = MonthInvoiceNumberRangeProvider.Instance;
		var controller = new BusinessInvoiceController();
		VNode Render() => ACL.MUI.DOM.Div(controller.RenderHeader(), controller.Render());
		Click(Render, "New order");
		Type(Render, "Last name", "Acme");
		Type(Render, "E-mail", "office@acme.example");
		// The row index passed to Type picks the field of that line, so each name and price goes
		// to its own line.
		foreach (var (line, name, price) in new[] { (0, "Consulting", "100"), (1, "Training", "50") })
		{
			Click(Render, "Add");
			Type(Render, "Name", name, line);
			Type(Render, "Single price - Net", price, line);
		}
		Click(Render, "Create invoice");
		// 100 + 50 = 150 gross: no VAT rate is typed, so gross equals net, and each line counts
		// once.
		Assert.Equal(150m, Assert.Single(OrderProjection.Instance).TotalAmount.GrossAmount);

		// Clicking the contact's name opens the saved order again for editing.
		Click(Render, "Acme");
		Click(Render, "✕"); // the last line's
		Click(Render, "Create invoice");
		var order = Assert.Single(OrderProjection.Instance);
		// Only Consulting is left, so the new total is its 100, and the removed line is absent
		// from the latest invoice.
		Assert.Equal(100m, order.TotalAmount.GrossAmount);
		Assert.Equal("Consulting", Assert.Single(InvoiceProjection.Instance[order.OrderID]!.LatestEntry.Info.Items).Text.ToString());
	}
}
