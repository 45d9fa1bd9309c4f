/*
 * Special events are opened, edited and disabled by sending commands straight to the bus. They are
 * then read back from SpecialEventProjection after the store is reopened, so the test checks what
 * survives replay. A second test checks which OpenSpecialEvent commands are rejected. AddProduct
 * creates a catalog holding a zero-priced simple product, and other test classes use it too.
 */
using ACL.ES;
using ACL.Sys;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using BC.Billing.ProductCatalog.Command;
using BC.OrderItems;
using BC.Products;
using BC.SpecialEvent;
using BC.SpecialEvent.Command;

namespace MainApp.Tests;

/// <summary>
/// Special events with their days and products. The event screen (SpecialEventController on BackendSpecialEventController) stays
/// out of the build until RenderHelper (tax rate members, styles) and the order items SportJumpOrderItem and SpecialJumpOrderItem
/// are in; until then the test sends the commands that its Apply and Disable buttons send.
/// </summary>
public class SpecialEventTests
{
	[Fact]
	public void EventWithDayAndProduct_SurvivesRestart()
	{
		using var store = new TestStore();
		var productID = AddProduct(store, "Boogie shirt");
		var shirt = new SimpleOrderItem(default, LocalizableString.T("Boogie shirt"), productID, new CharacteristicsInfo(),
			new ValueInfo(PriceInfo.FromGross(20m, 0.19m)).ApplyQuantity(1, out var quantity), quantity);
		var day = new EventDay(new DateOnly(2027, 6, 5), [new EventTime(new TimeOnly(9, 0), TimeSpan.FromHours(8))]);
		var manager = new EventManager("Eva", "Air", "eva@dz.test", null, EventNotificationType.Email);
		var info = SpecialEventInfo.Default() with
		{
			Title = LocalizableString.T("Summer boogie", "Sommer-Boogie"), SiteIdentity = "boogie", AllowedQuantity = 40,
			EventDays = [day], Products = [new EventProduct(shirt, IncludeOption.Included, 1, null, null, true)], EventManagers = [manager]
		};
		var id = AggregateID<SpecialEvent>.Create();
		store.Bus.Send(new OpenSpecialEvent(id, info));
		// The edit replaces the whole info, raising AllowedQuantity from 40 to 50, and the disable
		// follows it; both must show after replay.
		store.Bus.Send(new EditSpecialEvent(id, info with { AllowedQuantity = 50 }));
		store.Bus.Send(new DisableSpecialEvent(id));

		store.Open();
		var entry = Assert.Single(SpecialEventProjection.Instance.GetAllEventEntries());
		Assert.Equal(("Summer boogie", "boogie", 50, true), (entry.Info.Title.GetText(Languages.English), entry.Info.SiteIdentity, entry.Info.AllowedQuantity, entry.IsDisabled));
		// With a single event day, the start and the end day are both that day.
		Assert.Equal((day.Date, day.Date), (entry.Info.GetStartDay(), entry.Info.GetEndDay()));
		Assert.Equal(TimeSpan.FromHours(8), Assert.Single(Assert.Single(entry.Info.EventDays).EventTimes).Duration);
		var product = Assert.Single(entry.Info.Products);
		Assert.Equal((productID, IncludeOption.Included), (product.OrderItemBlueprint.ProductID, product.IncludeOption));
		Assert.IsType<SimpleOrderItem>(product.OrderItemBlueprint);
		// The manager's address comes back through GetEventManagers.
		Assert.Equal("eva@dz.test", Assert.Single(SpecialEventProjection.Instance.GetEventManagers()).EmailAddress);
	}

	[Fact]
	public void EventWithoutDayOrWithTakenSite_IsRefused()
	{
		using var store = new TestStore();
		var info = SpecialEventInfo.Default() with
		{
			Title = LocalizableString.T("Boogie"), SiteIdentity = "boogie", EventDays = [new EventDay(new DateOnly(2027, 6, 5), [new EventTime(default, TimeSpan.FromHours(1))])]
		};
		// An empty EventDays list is rejected, and no event is stored for it.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new OpenSpecialEvent(AggregateID<SpecialEvent>.Create(), info with { EventDays = [] })));
		store.Bus.Send(new OpenSpecialEvent(AggregateID<SpecialEvent>.Create(), info));
		// The site identity is compared without regard to case: BOOGIE collides with the stored
		// boogie.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new OpenSpecialEvent(AggregateID<SpecialEvent>.Create(), info with { SiteIdentity = "BOOGIE" })));
		// Only the accepted event is in the projection.
		Assert.Single(SpecialEventProjection.Instance);
	}

	/// <summary>
	/// Each call creates its own catalog named Shop, holding one simple product priced
	/// ProductPrice.Zero, and returns that product's ID.
	/// </summary>
	internal static AggregateID<Product> AddProduct(TestStore store, string title)
	{
		var catalogID = AggregateID<ProductCatalog>.Create();
		var productID = AggregateID<Product>.Create();
		store.Bus.Send(new AddProductCatalog(catalogID, new ProductCatalogInfo("Shop", default, default)));
		store.Bus.Send(new AddProduct(catalogID, productID, new SimpleProductInfo(
			new ProductInfo(LocalizableString.T(title), null, [], default, default, false), new ProductCharacteristicsInfo([]), null, ProductPrice.Zero)));
		return productID;
	}
}
