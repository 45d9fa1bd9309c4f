/*
 * Each test builds a ShopBookingTests.Shop for one customer name. It may first change the shop's
 * catalog, package group or location by sending commands on the application bus. It then opens a
 * mode by its query string and clicks, types and checks out as a customer would. Every setup
 * command is sent before the mode is opened. The outcome is read back from the projections:
 * PaidOrder follows the shop's PaymentID to the payment, and that payment's OrderID to the order.
 */
using ACL.ES;
using ACL.Sys;
using BC.Billing.Order;
using BC.Billing.Payment;
using BC.Billing.ProductCatalog;
using BC.Billing.ProductCatalog.Command;
using BC.Location;
using BC.Location.Command;
using BC.Products;

namespace MainApp.Tests;

// The shop modes of RootController for Hurricane, Solbeno and Sysavia (multiple jumps), played over HTTP as in ShopBookingTests.
public class ShopModesTests
{
	/// <summary>
	/// Only usable after a checkout has created a payment. Both lookups end in !, which only
	/// silences the nullable check and asserts nothing of its own.
	/// </summary>
	static OrderEntry PaidOrder(ShopBookingTests.Shop shop, out PaymentProjection.PaymentEntry payment)
	{
		payment = PaymentProjection.Instance[shop.PaymentID]!;
		return OrderProjection.Instance[payment.PaymentInfo.OrderID]!;
	}

	/// <summary>The 2-for-1 product "two": two tandems of the shop for 399, as <paramref name="type"/> (None: as the shop sells them).</summary>
	static void AddTwoForOne(ShopBookingTests.Shop shop, VoucherType type) => ACL.UI.Manager.Application.Bus.Send(new AddProduct(shop.catalogID, AggregateID<Product>.Create(),
		new MultipleJumpsProductInfo(new ProductInfo(LocalizableString.T("Two for one"), null, [], default, default, false), "two", ShopBookingTests.Shop.Price(399), 0, [shop.LocationID],
			new ExpirationDates(), type, [new SubTandemProduct(shop.TandemID, 2, default, default, null, new ExpirationDates())], null, [])));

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
		Assert.Equal(("Anna", 348m, 1, EnginePaymentHandlingType.OnlinePaymentCreditCard),
			(order.Order.Contact.FirstName, payment.PaymentInfo.Amount, order.OrderItemCount, ((EnginePaymentInfo)payment.PaymentInfo).PaymentHandlingType));
	}

	/// <summary>Without a camera package group (a new drop zone) the tandem is offered at its own price.</summary>
	[Fact]
	public async Task SolbenoBooking_NoPackageGroup_OffersTheTandem()
	{
		using var shop = new ShopBookingTests.Shop("Solbeno");
		// Disables the group that WebshopDefault returns before the page is opened, so the start
		// page is built without it. The ! assumes the Solbeno setup has such a group.
		ACL.UI.Manager.Application.Bus.Send(new BC.Package.PackageGroup.Command.DisablePackageGroup(BC.Package.PackageGroup.PackageGroupProjection.Instance.WebshopDefault()!.PackageGroupID));
		await shop.Open("?booking");
		await shop.ClickOn("Tandem");
		Assert.True(shop.Shows("Tandem: 249€"));
	}

	[Fact]
	public async Task SolbenoBooking_AffCourse_CartShowsTheCoursePrice()
	{
		using var shop = new ShopBookingTests.Shop("Solbeno");
		var affID = AggregateID<Product>.Create();
		// An AFF course with two level prices, sold as ticket vouchers: level 1 at 390, and six
		// levels, Stufe 2-7, at 180 each.
		ACL.UI.Manager.Application.Bus.Send(new AddProduct(shop.catalogID, affID, new AffJumpProduct([new(1, "Stufe 1", TrainingLevelType.Level, ShopBookingTests.Shop.Price(390)),
			new(6, "Stufe 2-7", TrainingLevelType.Level, ShopBookingTests.Shop.Price(180))], null, "aff", 0, [VoucherType.Ticket], new ExpirationDates(), [])
			{ ProductInfo = new ProductInfo(LocalizableString.T("AFF"), null, [], default, default, false) }));
		// The course only reaches the start page when the location lists it among its
		// DefaultProducts, so the location is changed to offer both the tandem and the new course.
		ACL.UI.Manager.Application.Bus.Send(new ChangeLocation(shop.LocationID, new LocationInfo("Drop zone", "DZ", DefaultProducts: [shop.TandemID, affID])));
		await shop.Open("?booking");
		await shop.ClickOn("Ausbildung");
		await shop.ClickOn("AFF");
		Assert.True(shop.Shows($"{1470m:N2}€")); // 390 + 6 × 180
	}

	[Fact]
	public async Task SysaviaMultipleJumpsVoucherBooking_TwoVouchers_AreOrdered()
	{
		using var shop = new ShopBookingTests.Shop("Sysavia");
		AddTwoForOne(shop, VoucherType.None);
		await shop.Open("?multiplejumpsvoucherbooking&product=two");
		await shop.Click(ShopBookingTests.Shop.Say("Add voucher", "Gutschein hinzufügen"));
		await shop.CheckOut("anna@example.org");

		var order = PaidOrder(shop, out var payment);
		// Two TandemVoucherOrderItem entries and 597 to pay: 597 − 399 leaves 198 for the two
		// packages.
		Assert.Equal((2, 597m), (order.OrderItems.Count(i => i.OrderItem is BC.OrderItems.TandemVoucherOrderItem), payment.PaymentInfo.Amount)); // 399 and the two packages
	}

	[Fact]
	public async Task SysaviaMultipleJumpsBooking_TwoJumpsOnASlot_AreOrdered()
	{
		using var shop = new ShopBookingTests.Shop("Sysavia");
		// Sold as Appointment, so this time the two tandems are booked onto a time slot.
		AddTwoForOne(shop, VoucherType.Appointment);
		await shop.Open("?multiplejumpsbooking");
		Assert.False(shop.Shows(ShopBookingTests.Shop.Say("Date", "Datum"))); // no ?product=: nothing to book
		// The product is chosen by the short name "two" that AddTwoForOne gives it.
		await shop.Open("?multiplejumpsbooking&product=two");
		await shop.ClickDay();
		await shop.Click("10:00");
		await shop.CheckOut("anna@example.org");

		var order = PaidOrder(shop, out var payment);
		// The payment must equal the sum of the items' gross amounts. The cast assumes each item
		// is an IValueOrderItem and throws on any that is not.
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
		// Shipping by letter and card payment are both checked before the page is read, so the
		// assertions see them kept across the re-render.
		await shop.Check("Gutschein per Post 3.00€");
		await shop.Check("Kartenzahlung");
		Assert.True(shop.Shows("3.00€ (inkl. 0.00€ MwSt.)"));
		Assert.Contains("value=\"Anna\"", shop.Html);
		// The card option's input carries checked="" and is followed by the span holding its name.
		// The pattern ties the checked state to Kartenzahlung, not to any other option.
		Assert.Matches("checked=\"\"[^>]*>\\s*<span[^>]*>Kartenzahlung", shop.Html);
	}

	[Fact]
	public async Task HurricaneBooking_TwoTunnelVouchersByLetter_AreOrderedAndPaid_BankTransferEndsOnThankYou()
	{
		using var shop = new ShopBookingTests.Shop("Hurricane");
		// A tunnel voucher product with a single off-peak price of 60.
		ACL.UI.Manager.Application.Bus.Send(new AddProduct(shop.catalogID, AggregateID<Product>.Create(), new TunnelProductInfo(
			new ProductInfo(LocalizableString.T("Tunnel"), null, [], default, default, false), "tunnel", 2, TimeSpan.FromMinutes(2), [],
			[new TunnelTypePrice(TunnelMinuteType.OffPeak, ShopBookingTests.Shop.Price(60))])));
		await shop.Open("?booking");
		await shop.Click("Gutschein hinzufügen");
		await shop.Click("Weiter zur Kasse");
		// The + raises the voucher count to two.
		await shop.Click("+");
		await shop.Type("First name", "Anna");
		await shop.Type("Last name", "Berg");
		await shop.Type("E-Mail", "anna@example.org");
		await shop.Type("Phone number", "+49 170 1234567");
		await shop.Check("Gutschein per Post 3.00€");
		await shop.Check("Kartenzahlung");
		await shop.Click("Bestellen");
		var order = PaidOrder(shop, out var payment);
		// 123 = 2 × 60 for the vouchers + 3.00 for the letter. The three order items are the two
		// vouchers and one ShippingOrderItem.
		Assert.Equal(("Anna", 123m, 3, 1), (order.Order.Contact.FirstName, payment.PaymentInfo.Amount, order.OrderItemCount, order.OrderItems.Count(i => i.OrderItem is ShippingOrderItem)));

		// Clears the redirect left by the card payment, so the next assertion sees only what the
		// second checkout sets.
		shop.Goto = null;
		await shop.Click("Gutschein hinzufügen");
		await shop.Click("Weiter zur Kasse");
		await shop.Check("Überweisung");
		await shop.Click("Bestellen");
		// Bank transfer sets no Goto; the order ends on the shop's own thank-you text.
		Assert.Null(shop.Goto);
		Assert.True(shop.Shows("Vielen Dank für Ihre Bestellung"));
	}
}
