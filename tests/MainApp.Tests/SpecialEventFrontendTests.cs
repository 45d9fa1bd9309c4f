/*
 * A logged-in jumper books a special event through the Sysavia frontend, rendered in-process. The
 * store is opened with user management, an event with a registration fee and an included product
 * is opened, and a user is registered and tied to a person. A Session built from a request
 * carrying ?event&specialevent=boogie gives the page its event. The PaymentEngine alias reaches
 * the payment engine, which is set to simulate. A checkout without the terms accepted orders
 * nothing; once they are accepted, one order with the fee and the shirt is placed and paid.
 */
extern alias PaymentEngine;
using ACL.ContextComponents.UserManagement.BC.User;
using ACL.ContextComponents.UserManagement.BC.User.Command;
using ACL.ES;
using ACL.Net;
using ACL.Sys;
using ACL.UI.Manager;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.Payment;
using BC.Billing.ProductCatalog;
using BC.Billing.ProductCatalog.Command;
using BC.OrderItems;
using BC.Person;
using BC.Person.Command;
using BC.Products;
using BC.SpecialEvent;
using BC.SpecialEvent.Command;
using BC.Webshop;
using MainApp.Webshop.Controller.CustomFrontends.Sysavia;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

public class SpecialEventFrontendTests
{
	[Fact]
	public void EventBooking_ByALoggedInJumper_OrdersFeeAndIncludedProduct_OnlyWithTheTermsAccepted()
	{
		using var store = new TestStore();
		var bus = store.OpenWithUsers();
		var catalogID = AggregateID<ProductCatalog>.Create();
		var productID = AggregateID<Product>.Create();
		bus.Send(new AddProductCatalog(catalogID, new ProductCatalogInfo("Shop", default, default)));
		bus.Send(new AddProduct(catalogID, productID, new SimpleProductInfo(
			new ProductInfo(LocalizableString.T("Boogie shirt"), null, [], default, default, false), new ProductCharacteristicsInfo([]), null, new ProductPrice(ProductPriceDefinition.Gross, default, 20, 20))));
		// The blueprint of the included product: 20 gross at a tax rate of 0.
		var shirt = new SimpleOrderItem(default, LocalizableString.T("Boogie shirt"), productID, new CharacteristicsInfo(),
			new ValueInfo(PriceInfo.FromGross(20m, 0m)).ApplyQuantity(1, out var quantity), quantity);
		var info = SpecialEventInfo.Default() with
		{
			Title = LocalizableString.T("Summer boogie"), SiteIdentity = "boogie", AllowedQuantity = 40, RegistrationFee = new ProductPrice(ProductPriceDefinition.Gross, default, 100, 100),
			EventDays = [new EventDay(Time.Today.AddDays(30), [new EventTime(new TimeOnly(9, 0), TimeSpan.FromHours(8))])],
			Products = [new EventProduct(shirt, IncludeOption.Included, 1, null, null, true)],
		};
		bus.Send(new OpenSpecialEvent(AggregateID<SpecialEvent>.Create(), info));
		var userID = AggregateID<User>.Create();
		bus.Send(new RegisterUser(userID, "anna", "secret12", "secret12", []));
		var personID = AggregateID<Person>.Create();
		bus.Send(new RegisterPersonFromContact(personID, ContactInfo.Default(Languages.en) with { FirstName = "Anna", LastName = "Berg", EMail = "anna@example.org" }));
		bus.Send(new AssignLogin(personID, userID));
		PaymentEngine::Payment.Engine.Init(_ => { }, simulate: true);
		_ = new Session(SessionStartupInfo.FromRequest(new HttpRequest { Path = "/", Arguments = new Arguments("?event&specialevent=boogie") }));
		var page = new SysaviaSpecialEventFrontend();
		// Re-renders on every call, so each Type and Click acts on the current tree.
		var render = () => page.Render()!;

		Assert.True(Shows(render(), "Summer boogie"));
		Type(render, "Username", "anna");
		Type(render, "Password", "secret12");
		Click(render, "Login");
		Click(render, "Checkout");
		Assert.Empty(OrderProjection.Instance);

		Type(render, "I have read and accept the terms and conditions", "true");
		Click(render, "Checkout");
		// Reopens the store so the order and payment are read from the replayed events.
		store.OpenWithUsers();
		var order = Assert.Single(OrderProjection.Instance);
		Assert.Equal(2, order.OrderItems.Length);
		Assert.Contains(order.OrderItems, i => i.OrderItem is SpecialEventOrderItem);
		// 120 = the registration fee of 100 + the included shirt at 20.
		Assert.Equal(120m, Assert.Single(PaymentProjection.Instance).PaymentInfo.Amount);
	}

}
