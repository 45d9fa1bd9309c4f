using ACL.ES;
using ACL.Sys;
using BC.Billing.Order;
using BC.Billing.Payment;
using BC.Billing.ProductCatalog;
using BC.Billing.ProductCatalog.Command;
using BC.Location;
using BC.Products;

namespace MainApp.Tests;

// The shop modes of RootController for Hurricane, Solbeno and Sysavia (multiple jumps), played over HTTP as in ShopBookingTests.
public class ShopModesTests
{
	static OrderEntry PaidOrder(ShopBookingTests.Shop shop, out PaymentProjection.PaymentEntry payment)
	{
		payment = PaymentProjection.Instance[shop.PaymentID]!;
		return OrderProjection.Instance[payment.PaymentInfo.OrderID]!;
	}

	[Fact]
	public async Task SolbenoBooking_TandemFromStartPage_ThroughCart_IsOrdered()
	{
		using var shop = new ShopBookingTests.Shop("Solbeno");
		await shop.Open("?booking");
		Assert.True(shop.Shows("Geldgutschein"));
		await shop.ClickOn("Tandem");
		await shop.Click("1");
		await shop.Type("Vorname", "Anna");
		await shop.Type("Nachname", "Berg");
		await shop.Click("Weiter");
		await shop.CheckOut("no mail");
		Assert.Null(shop.Goto); // refused: the e-mail address is wrong
		await shop.Type("E-Mail", "anna@example.org");
		await shop.Click("Zur Kasse");

		var order = PaidOrder(shop, out var payment);
		Assert.Equal(("Anna", 348m, 1), (order.Order.Contact.FirstName, payment.PaymentInfo.Amount, order.OrderItemCount));
	}

	[Fact]
	public async Task SysaviaMultipleJumpsBooking_TwoJumpsOnASlot_AreOrdered()
	{
		using var shop = new ShopBookingTests.Shop("Sysavia");
		ACL.UI.Manager.Application.Bus.Send(new AddProduct(shop.catalogID, AggregateID<Product>.Create(), new MultipleJumpsProductInfo(
			new ProductInfo(LocalizableString.T("Two for one"), null, [], default, default, false), "two", ShopBookingTests.Shop.Price(399), 0, [shop.LocationID],
			new ExpirationDates(), VoucherType.Appointment, [new SubTandemProduct(shop.TandemID, 2, default, default, null, new ExpirationDates())], null, [])));
		await shop.Open("?multiplejumpsbooking");
		Assert.False(shop.Shows(ShopBookingTests.Shop.Say("Date", "Datum"))); // no ?product=: nothing to book
		await shop.Open("?multiplejumpsbooking&product=two");
		await shop.Click(shop.Day.Day.ToString("00"));
		await shop.Click("10:00");
		await shop.CheckOut("anna@example.org");

		var order = PaidOrder(shop, out var payment);
		Assert.Equal(("Anna", 2, order.OrderItems.Sum(i => ((IValueOrderItem)i.OrderItem).ValueInfo.Amount.GrossAmount)),
			(order.Order.Contact.FirstName, order.OrderItemCount, payment.PaymentInfo.Amount));
		Assert.Equal(0, LocationProjection.Instance[shop.LocationID]![shop.Day]![new TimeOnly(10, 0)]!.AvailableCapacity); // both jumps on the slot
	}

	[Fact]
	public async Task HurricaneBooking_Checkout_ShippingByLetterAndPaymentMethod()
	{
		using var shop = new ShopBookingTests.Shop("Hurricane");
		await shop.Open("?booking");
		await shop.Click("Weiter zur Kasse");
		await shop.Type("First name", "Anna");
		await shop.Check("Gutschein per Post 3.00€");
		await shop.Check("Kartenzahlung");
		Assert.True(shop.Shows("3.00€ (inkl. 0.00€ MwSt.)"));
		Assert.Contains("value=\"Anna\"", shop.Html);
		Assert.Matches("checked=\"\"[^>]*>\\s*<span[^>]*>Kartenzahlung", shop.Html);
	}
}
