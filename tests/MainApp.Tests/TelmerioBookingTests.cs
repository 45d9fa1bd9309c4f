/*
 * Runs the booking flow of the shop named in ShopBookingTests.Shop, picking a day and the 10:00
 * slot, paying by credit card and checking out. It then follows the payment to its order and
 * checks that the order holds exactly one ServiceFeeItem.
 */
using BC.Billing.Order;
using BC.Billing.Payment;
using BC.OrderItems;

namespace MainApp.Tests;

/// <summary>Booking → Telmerio: the tandem shop of Telmerio, which adds its service fee to every order.</summary>
public class TelmerioBookingTests
{
	[Fact]
	public async Task TandemOnASlot_GetsTheServiceFee_AndIsPaidOnline()
	{
		using var shop = new ShopBookingTests.Shop("Telmerio");
		await shop.Open("?booking");
		await shop.ClickDay();
		await shop.Click("10:00");
		await shop.Check("Credit card (online)");
		await shop.Check("I have read and accept the terms and conditions");
		await shop.Type("First name", "Anna");
		await shop.Type("Last name", "Berg");
		await shop.Type("E-mail", "anna@example.org");
		await shop.Type("Phone number", "+49 170 1234567");
		await shop.Click("Checkout");

		var payment = PaymentProjection.Instance[shop.PaymentID]!;
		var order = OrderProjection.Instance[payment.PaymentInfo.OrderID]!;
		var fee = Assert.Single(order.OrderItems, i => i.OrderItem is ServiceFeeItem).OrderItem;
		// The expected values are a fee of 2 gross, 350 gross across all items and a payment of
		// 350. These show the fee is counted inside the order total and the paid amount, not added
		// on top of it.
		Assert.Equal((2m, 350m, 350m), (((IValueOrderItem)fee).ValueInfo.Amount.GrossAmount, order.OrderItems.Sum(i => ((IValueOrderItem)i.OrderItem).ValueInfo.Amount.GrossAmount), payment.PaymentInfo.Amount));
	}
}
