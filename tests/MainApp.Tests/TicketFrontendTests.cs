/*
 * Exercises the public ticket booking front end (TicketFrontend), which reads its query arguments
 * from a Session built just before it. The first test sets up a catalog with an AFF product, a
 * user login linked to a person, and a simulated payment engine. It shows that checkout creates no
 * order before login and accepting the terms, and that the order and its person survive a restart.
 * The second test builds the product through the backend AffJumpProductForm with a course row and
 * opens a matching course a week ahead. It then picks that day and time in the shop's appointment
 * view.
 */
extern alias PaymentEngine;
using ACL.ES;
using ACL.Net;
using ACL.Sys;
using ACL.UI.Manager;
using ACL.ContextComponents.UserManagement.BC.User.Command;
using BC.Billing.Order;
using BC.Config.Command;
using BC.Manifest.Config;
using BC.Webshop.Course;
using BC.Webshop.Course.Command;
using MainApp.Controller.ProductView.Manifest;
using BC.Billing.Payment;
using BC.Billing.ProductCatalog;
using BC.Billing.ProductCatalog.Command;
using BC.OrderItems;
using BC.Person;
using BC.Person.Command;
using BC.Products;
using BC.Webshop;
using MainApp.Webshop.Controller.CustomFrontends.TicketFrontend;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

public class TicketFrontendTests
{
	[Fact]
	public void AffCourseTicket_BoughtByALoggedInJumper_IsOrdered_AfterRestart()
	{
		using var store = new TestStore();
		var bus = store.OpenWithUsers();
		var catalogID = AggregateID<ProductCatalog>.Create();
		bus.Send(new AddProductCatalog(catalogID, new ProductCatalogInfo("Shop", Time.Today, Time.Today.AddYears(1))));
		// The gross price of 1500 is the one expected later on screen, as the order's payment
		// amount and in the product's course row.
		var price = new ProductPrice(ProductPriceDefinition.Gross, default, 1500, 1500);
		// The string "aff" is the product's website ID, which the session query below selects with
		// product=aff.
		bus.Send(new AddProduct(catalogID, AggregateID<Product>.Create(), new AffJumpProduct([new TrainingJumpPrice(1, "AFF course", TrainingLevelType.Course, price)],
			price, "aff", 0, [VoucherType.AFF], new ExpirationDates(), []) { ProductInfo = new ProductInfo(LocalizableString.T("AFF course"), null, [], default, default, false) }));
		var userID = AggregateID<ACL.ContextComponents.UserManagement.BC.User.User>.Create();
		bus.Send(new RegisterUser(userID, "anna", "secret12", "secret12", []));
		var personID = AggregateID<Person>.Create();
		bus.Send(new RegisterPersonFromContact(personID, ContactInfo.Default(Languages.en) with { FirstName = "Anna", LastName = "Berg", EMail = "anna@example.org" }));
		bus.Send(new AssignLogin(personID, userID));
		// The payment engine is set up in simulation before checkout, and the later assertion of a
		// Registered payment depends on it.
		PaymentEngine::Payment.Engine.Init(_ => { }, simulate: true);
		var session = new Session(SessionStartupInfo.FromRequest(new HttpRequest { Path = "/", Arguments = new Arguments("?ticketbooking&product=aff") }));
		var shop = new TicketFrontend();
		var render = () => shop.Render()!;

		Click(render, "Add tickets");
		// Either form is accepted because the thousands separator depends on number formatting.
		Assert.True(Shows(render(), "1,500.00") || Shows(render(), "1500.00"));
		Click(render, "Checkout");
		// A checkout attempt before logging in must not create an order.
		Assert.Empty(OrderProjection.Instance);

		Type(render, "Username", "anna");
		Type(render, "Password", "secret12");
		Click(render, "Login");
		Type(render, "I have read and accept the terms and conditions", "true");
		Click(render, "Checkout");
		var order = Assert.Single(OrderProjection.Instance);
		// The "is var p" pattern always matches and only serves to pull amount and state out of
		// the single payment belonging to this order.
		Assert.Equal((1500m, PaymentState.Registered), Assert.Single(PaymentProjection.Instance, p => p.PaymentInfo.OrderID == order.OrderID) is var p ? (p.PaymentInfo.Amount, p.State) : default);
		// A successful checkout leaves a redirect URL on the session.
		Assert.NotNull(session.TakeGotoUrl());
		// The store is reopened with users, and the order item must still be an AffJumpOrderItem
		// tied to the person that owns the login.
		store.OpenWithUsers();
		order = Assert.Single(OrderProjection.Instance);
		var item = Assert.IsType<AffJumpOrderItem>(Assert.Single(order.OrderItems).OrderItem);
		Assert.Equal(personID, item.PersonID);
	}

	[Fact]
	public void AffProductWithItsCourseRow_OpensInTheShop_AndPutsACourseSlotInTheCart()
	{
		using var store = new TestStore();
		// The configured course type is what the form's Add Course offers, and the course opened
		// below uses the same definition so the shop can match it to the product.
		store.Bus.Send(new SetConfig(ConfigProjection.Instance.CustomJumpTypesConfig with { CourseTypeDefinitions = [new CourseTypeDefinition("AFF course", "AFF")] }));
		var catalogID = AggregateID<ProductCatalog>.Create();
		store.Bus.Send(new AddProductCatalog(catalogID, new ProductCatalogInfo("Shop", Time.Today, Time.Today.AddYears(1))));
		var form = new AffJumpProductForm(catalogID);
		var product = () => form.Render(() => { });
		Type(product, "Title", "AFF");
		Type(product, "Product ID on the website", "aff");
		Click(product, "Add Course");
		Click(product, "AFF course");
		// Index 1 targets the course row's Title and Gross fields rather than the product's own.
		Type(product, "Title", "Level 1", 1);
		Type(product, "Gross", "1500", 1);
		Click(product, "Apply");
		var day = Time.Today.AddDays(7);
		store.Bus.Send(new OpenCourse(AggregateID<Course>.Create(), new CourseInfo("AFF weekend", day, [new LocalDateTime(day, new TimeOnly(9, 0))], 4, 0, new CourseTypeDefinition("AFF course", "AFF"))));
		// The appointment flag in the query makes the shop show the day and time picker used
		// below.
		_ = new Session(SessionStartupInfo.FromRequest(new HttpRequest { Path = "/", Arguments = new Arguments("?ticketbooking&product=aff&appointment") }));
		var shop = new TicketFrontend();
		var render = () => shop.Render()!;

		// ClickExactly is used because the day number as text could also appear inside other
		// labels.
		SelfBookingTests.ClickExactly(render, day.Day.ToString());
		SelfBookingTests.ClickExactly(render, "09:00");
		Assert.True(Shows(render(), "Checkout"));
	}
}
