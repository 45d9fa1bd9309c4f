/*
 * Prices come from PriceHelperBC.GetValueInfo, which takes a product, the tandem's altitude and
 * camera package, alterations and an order item ID. The test builds a catalog, a video package at
 * 99 in a package group, and a tandem with a price per altitude. It then traces how the price is
 * split and discounted, how a booked item keeps its price after the catalog changes and after
 * replay, and how UnDiscountable stops a discount. A second test checks that a tunnel booking
 * needs at least one flight and keeps its flights, flyers, remarks and code through replay.
 */
using ACL.ES;
using ACL.Sys;
using ACL.Units;
using BC;
using BC.Billing.Invoice;
using BC.Billing.Modification;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.Billing.ProductCatalog;
using BC.Billing.ProductCatalog.Command;
using BC.OrderItems;
using BC.Package.Package;
using BC.Package.Package.Command;
using BC.Package.PackageGroup;
using BC.Package.PackageGroup.Command;
using BC.Products;
using BC.Webshop;

namespace MainApp.Tests;

/// <summary>The prices of tandem jumps (jump at its altitude plus camera package) and tunnel bookings on an order.</summary>
public class TandemPriceTests
{
	/// <summary>
	/// Gives both amount arguments the same value.
	/// </summary>
	static ProductPrice Gross(decimal amount) => new(ProductPriceDefinition.Gross, default, amount, amount);

	/// <summary>
	/// A tandem with prices for 4000 and 3000, the given package group and ticket vouchers. It is
	/// called again with new prices to change the product.
	/// </summary>
	internal static JumpProductInfo Tandem(AggregateID<PackageGroup> groupID, decimal price4000, decimal price3000) => new(
		new ProductInfo(LocalizableString.T("Tandem"), null, [], default, default, false), "tandem",
		[new AltitudePrice(new Altitude(4000), Gross(price4000)), new AltitudePrice(new Altitude(3000), Gross(price3000))],
		groupID, 0, [], [VoucherType.Ticket], new ExpirationDates(), TandemLevel.NotVerified, []);

	[Fact]
	public void TandemPrice_FromCatalogAndPackage_KeptAsBooked_DiscountsOnlyWhereAllowed()
	{
		using var store = new TestStore();
		var catalogID = AggregateID<ProductCatalog>.Create();
		store.Bus.Send(new AddProductCatalog(catalogID, new ProductCatalogInfo("Tandems", DateOnly.MinValue, DateOnly.MaxValue)));
		var packageID = AggregateID<Package>.Create();
		store.Bus.Send(new CreatePackage(packageID, new PackageInfo(LocalizableString.T("Video"), null, new PhotoVideoInfo(false, true), new PhotoVideoInfo(), "V")));
		var groupID = AggregateID<PackageGroup>.Create();
		store.Bus.Send(new CreatePackageGroup(groupID, new PackageGroupInfo(LocalizableString.T("Standard"), [new PackagePrice(packageID, Gross(99))])));
		var productID = AggregateID<Product>.Create();
		var tandem = Tandem(groupID, 249, 199);
		store.Bus.Send(new AddProduct(catalogID, productID, tandem));

		// The camera package is the video package as priced in the group, at 99.
		var tandemInfo = new TandemInfo(packageID.GetCameraPackageInfo(groupID, null), new Altitude(4000));
		var discount = new AlterationItem(default, LocalizableString.T("Friends"), new AbsoluteAlteration(20, ModificationType.Discount));
		var value = PriceHelperBC.GetValueInfo(productID, tandemInfo, [discount], default);
		// The sub-amounts split the jump at 249 from the package at 99; with the discount of 20,
		// 249 + 99 − 20 = 328.
		Assert.Equal((249m, 99m, 328m), (value.SubAmounts[0].PriceInfo.GrossAmount, value.SubAmounts[1].PriceInfo.GrossAmount, value.Amount.GrossAmount));
		// With the last argument true, jump and package come as one sub-amount: 249 + 99 = 348.
		Assert.Equal(348m, Assert.Single(PriceHelperBC.GetValueInfo(productID, tandemInfo, [], default, true).SubAmounts).PriceInfo.GrossAmount);
		// 5000 is not among the product's altitudes, so no price is found.
		Assert.False(PriceHelperBC.TryGetPrices(tandem, new Altitude(5000), null, default, productID, out _));

		// booked at today's price; then the catalog's price rises
		var orderID = AggregateID<Order>.Create();
		var ticket = TandemTicketOrderItem.Default(tandemInfo) with { OrderItemID = AggregateID<OrderItem>.Create(), ProductID = productID, ValueInfo = value };
		store.Bus.Send(new SubmitOrder(orderID, new OrderInfo(OrderContactInfo.Default(Languages.en)), [ticket], 10, VoucherCodeProvider.Instance));
		var dearer = Tandem(groupID, 279, 199);
		store.Bus.Send(new ChangeProduct(catalogID, productID, dearer));
		// Passing the booked ticket's ID keeps the price it was booked at, 328, though the 4000
		// price rose to 279.
		Assert.Equal(328m, PriceHelperBC.GetValueInfo(productID, tandemInfo, [discount], ticket.OrderItemID).Amount.GrossAmount);

		store.Open();
		Assert.Equal(328m, PriceHelperBC.GetValueInfo(productID, tandemInfo, [discount], ticket.OrderItemID).Amount.GrossAmount);
		// Without an order item ID the new price applies: 279 + 99 = 378.
		Assert.Equal(378m, PriceHelperBC.GetValueInfo(productID, tandemInfo, [], default).Amount.GrossAmount);
		// With the ticket's ID but another altitude, the 3000 price applies: 199 + 99 = 298.
		Assert.Equal(298m, PriceHelperBC.GetValueInfo(productID, tandemInfo with { Altitude = new Altitude(3000) }, [], ticket.OrderItemID).Amount.GrossAmount);

		store.Bus.Send(new ChangeProduct(catalogID, productID, dearer with { ProductInfo = dearer.ProductInfo with { UnDiscountable = true } }));
		// With UnDiscountable set, the discount of 20 is dropped, and the price stays 378.
		Assert.Equal(378m, PriceHelperBC.GetValueInfo(productID, tandemInfo, [discount], default).Amount.GrossAmount);
	}

	[Fact]
	public void TunnelBooking_NeedsFlightTime_KeepsFlightsFlyersAndCode()
	{
		using var store = new TestStore();
		var flyer = ContactInfo.Default(Languages.en) with { FirstName = "Tom" };
		var price = PriceInfo.FromGross(120m);
		var tunnel = new ProTunnelOrderItem(AggregateID<OrderItem>.Create(), LocalizableString.T("Tunnel"), default, new ValueInfo(price), new IntegerQuantityInfo(1, price),
			[flyer], new SimpleTunnelDuration { FlightDuration = TimeSpan.FromMinutes(2), NumberOfFligths = 3 }, TunnelMinuteType.Peak, SpecialTunnelType.None, default, null) { Remarks = "Coach" };
		// The same booking with no flights, which SubmitOrder must reject.
		var noFlights = tunnel with { Duration = new SimpleTunnelDuration { FlightDuration = TimeSpan.FromMinutes(2), NumberOfFligths = 0 } };
		var contact = OrderContactInfo.Default(Languages.en);
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new SubmitOrder(AggregateID<Order>.Create(), new OrderInfo(contact), [noFlights], 10, VoucherCodeProvider.Instance)));

		var orderID = AggregateID<Order>.Create();
		store.Bus.Send(new SubmitOrder(orderID, new OrderInfo(contact), [tunnel], 10, VoucherCodeProvider.Instance));
		store.Open();
		var stored = Assert.IsType<ProTunnelOrderItem>(OrderProjection.Instance[tunnel.OrderItemID]!.OrderItem);
		// 3 flights × 2 minutes give 6 minutes of flight time.
		Assert.Equal((TimeSpan.FromMinutes(6), "Coach", "Tom", TunnelMinuteType.Peak), (stored.Duration.GetFullDuration(), stored.Remarks, stored.Contacts[0].FirstName, stored.MinuteType));
		// The item has a code once the order is submitted and replayed.
		Assert.False(stored.Code.IsEmpty);
		Assert.Equal(120m, OrderProjection.Instance[orderID]!.TotalAmount.GrossAmount);
	}
}
