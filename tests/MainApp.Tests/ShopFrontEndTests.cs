/*
 * Tests of the BC commands that the shop front ends rely on: registering a person from a typed
 * contact, and a location offering tandems on planned days. Each test sends commands to a fresh
 * TestStore, calls store.Open(), and checks what the projections give back.
 */
using ACL.ES;
using ACL.Sys;
using ACL.Units;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.Billing.ProductCatalog;
using BC.Billing.ProductCatalog.Command;
using BC.Location;
using BC.Location.Command;
using BC.Manifest.Person;
using BC.OrderItems;
using BC.Person;
using BC.Person.Command;
using BC.Products;
using BC.Webshop;

namespace MainApp.Tests;

// The customer shop front ends (booking pages, ticket front end, self-scheduling) wait in src/Pending.props for MainApp.Styles;
// what they ask of BC is driven here through its commands: the contact a customer types in, and the tandems a location offers.
public class ShopFrontEndTests
{
	/// <summary>
	/// The contact's fields come back through GetWebshopContact after a restart. A contact with an
	/// invalid e-mail is rejected.
	/// </summary>
	[Fact]
	public void PersonFromShopContact_GivesBackTheContact_AfterRestart()
	{
		using var store = new TestStore();
		var id = AggregateID<Person>.Create();
		var contact = ContactInfo.Default(Languages.en) with
		{
			FirstName = "Anna", LastName = "Berg", EMail = "anna@example.org", Phone1 = "+49 170 1234567",
			AddressLine1 = "Flugplatz 1", ZIP = "12345", City = "Sprunghausen", Country = "DE", Birthday = new DateOnly(1990, 4, 1),
		};
		store.Bus.Send(new RegisterPersonFromContact(id, contact));

		store.Open();
		var shopContact = PersonProjection.Instance[id]!.GetWebshopContact();
		Assert.Equal(("Anna", "Berg", "anna@example.org", "+49 170 1234567", "Flugplatz 1", "Sprunghausen", new DateOnly(1990, 4, 1)),
			(shopContact.FirstName, shopContact.LastName, shopContact.EMail, shopContact.Phone1, shopContact.AddressLine1, shopContact.City, shopContact.Birthday));
		// The rejection is a CommandRejectedException thrown by Send itself.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new RegisterPersonFromContact(AggregateID<Person>.Create(), contact with { EMail = "no mail" })));
	}

	[Fact]
	public void LocationOffersTandems_OnPlannedDaysWithSpace_AfterRestart()
	{
		using var store = new TestStore();
		var day = Time.Today.AddDays(10);
		var catalogID = AggregateID<ProductCatalog>.Create();
		var tandemID = AggregateID<Product>.Create();
		store.Bus.Send(new AddProductCatalog(catalogID, new ProductCatalogInfo("Shop", Time.Today, Time.Today.AddYears(2))));
		store.Bus.Send(new AddProduct(catalogID, tandemID, new JumpProductInfo(new ProductInfo(LocalizableString.T("Tandem"), null, [], default, default, false),
			"tandem", [new AltitudePrice(new Altitude(4000), ProductPrice.Zero)], default, 0, [], [VoucherType.Ticket], new ExpirationDates(), default, [])));
		var location = Location.DefaultLocation;
		store.Bus.Send(new OpenLocation(location, new LocationInfo("Drop zone", "DZ", DefaultProducts: [tandemID]), ScheduleType.Main));
		store.Bus.Send(new ScheduleDay(location, new DayPlanInfo(new LocalDateTime(day, new TimeOnly(9, 0)), TimeSpan.FromHours(8), 1, TimeSpan.FromMinutes(30),
			[new TandemSlot(new TimeOnly(10, 0), default, null, false, false, 2)])));

		store.Open();
		var entry = LocationProjection.Instance[location]!;
		Assert.True(entry.HasValidTandemProducts(day, VoucherType.Ticket));
		Assert.False(entry.HasValidTandemProducts(day, VoucherType.AFF));
		// "TANDEM" finds the product whose kind is "tandem", while "video" finds none.
		Assert.Equal(tandemID, entry.Info.FirstValidTandemProductID(day, VoucherType.Ticket, new TimeOnly(10, 0), "TANDEM"));
		Assert.Null(entry.Info.FirstValidTandemProductID(day, VoucherType.Ticket, new TimeOnly(10, 0), "video"));
		Assert.Equal(entry, Assert.Single(LocationProjection.Instance[Time.Today]));
		// For two people one slot is offered when the lambda returns 0 and none when it returns 1.
		Assert.Single(LocationProjection.Instance.GetSlots(location, day, 2, _ => 0));
		Assert.Empty(LocationProjection.Instance.GetSlots(location, day, 2, _ => 1));
		Assert.Equal(2, entry[day]![new TimeOnly(10, 0)]!.AvailableCapacity);
		// The slot's capacity is 2, so 2 people fit and 3 do not. The day before has no plan and
		// so offers nothing.
		Assert.True(entry.AnyValidTimeSlotsForExpiration(day, 2));
		Assert.False(entry.AnyValidTimeSlotsForExpiration(day, 3));
		Assert.False(entry.AnyValidTimeSlotsForExpiration(day.AddDays(-1), 1));
	}
}
