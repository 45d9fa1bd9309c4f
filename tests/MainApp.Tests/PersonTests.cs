/*
 * Tests the person's contact forms, the login form, and the merging of persons, all against a
 * TestStore. Register puts persons straight on the bus, with an unknown gender and no birth date.
 * The forms are driven through their render functions, and Save clicks their icon-only save
 * button. The merge controller is driven through its two search lists. Each test that changes data
 * checks the projections again after store.Open, and Save is also used by PersonControllerTests.
 */
using ACL.ES;
using ACL.Sys;
using ACL.UI.React;
using ACL.Units;
using BC.Billing.Account;
using BC.Billing.Account.Command;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.License;
using BC.License.Command;
using BC.Manifest.Config;
using BC.Manifest.GroundSchoolClass;
using BC.Manifest.GroundSchoolClass.Command;
using BC.Manifest.Person;
using BC.Manifest.Ticket;
using BC.Manifest.Ticket.Command;
using BC.OrderItems;
using BC.Permit;
using BC.Permit.Command;
using BC.Person;
using BC.Person.Command;
using MainApp.Manifest.Controller.Backend;
using MainApp.Manifest.Controller.Backend.PersonView;
using static BC.Manifest.Person.PersonProjection;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>The person's contact data forms and Setup › Merge persons (the persons screen itself waits in src/Pending.props).</summary>
public class PersonTests
{
	static AggregateID<Person> Register(TestStore store, string firstName, string lastName)
	{
		var id = AggregateID<Person>.Create();
		store.Bus.Send(new RegisterPerson(id, new PersonInfo(null, null, firstName, null, lastName, null, null, Gender.Unknown, default, null, null), false));
		return id;
	}

	/// <summary>Clicks the form's save button (an icon without text).</summary>
	internal static void Save(Func<VNode> render) =>
		All(render()).Last(n => n.Click != null && All(n).Any(c => c.Styles.Any(s => s.ClassNames.Contains("fa-save")))).Click!();

	[Fact]
	public void ContactData_AddedThroughForms_SurvivesRestart()
	{
		using var store = new TestStore();
		var id = Register(store, "Anna", "Berg");

		// Each form gets a new entry ID, a callback that does nothing, and true. The edit of an
		// existing entry further down leaves the true out.
		var phone = new PhoneNumberForm(new PhoneNumberEntry(id, AggregateID<PhoneNumberInfo>.Create()), _ => { }, true);
		Type(phone.Render, "Phone number", "+49 170 1234567");
		Save(phone.Render);
		var email = new EmailAddressForm(new EmailAddressEntry(id, AggregateID<EmailAddressInfo>.Create()), _ => { }, true);
		Type(email.Render, "E-mail", "anna@example.org");
		Save(email.Render);
		var address = new AddressForm(new AddressEntry(id, AggregateID<AddressInfo>.Create()), _ => { }, true);
		Type(address.Render, "Street", "Flugplatz 1");
		Type(address.Render, "ZIP code", "12345");
		Type(address.Render, "City", "Sprunghausen");
		Save(address.Render);
		var contact = new EmergencyContactForm(new EmergencyContactEntry(id, AggregateID<EmergencyContactInfo>.Create()), _ => { }, true);
		Type(contact.Render, "Name", "Bernd Berg");
		Type(contact.Render, "Phone number", "0171 2222");
		Save(contact.Render);

		var person = PersonProjection.Instance[id]!;
		// PhoneNumber and EmailAddress give the single value stored in each list.
		Assert.Equal(("+49 170 1234567", "anna@example.org", "Sprunghausen"), (person.PhoneNumber, person.EmailAddress, person.Addresses.Single().Info?.City));

		// Editing the existing entry replaces its number instead of adding one, which the Single
		// check confirms.
		var changed = new PhoneNumberForm(person.PhoneNumbers.Single(), _ => { });
		Type(changed.Render, "Phone number", "+49 170 7654321");
		Save(changed.Render);
		Assert.Equal("+49 170 7654321", Assert.Single(PersonProjection.Instance[id]!.PhoneNumbers).Info.Number);

		store.Open();
		person = PersonProjection.Instance[id]!;
		Assert.Equal(("Anna Berg", "+49 170 7654321", "anna@example.org", "Flugplatz 1"),
			(person.FirstNameLastName, person.PhoneNumber, person.EmailAddress, person.Addresses.Single().Info?.StreetAddress));
		Assert.Equal("Bernd Berg", person.EmergencyContacts.Single().Info.Name);
		// The search matches the words in any order.
		Assert.Equal(person, Assert.Single(PersonProjection.Instance.Search("berg anna")));
	}

	[Fact]
	public void Login_CreatedOnLoginTab_IsLinkedAfterRestart()
	{
		using var store = new TestStore();
		var id = Register(store, "Anna", "Berg");
		var form = new UserForm(PersonProjection.Instance[id]!);

		Type(form.Render, "Name", "anna.berg");
		Type(form.Render, "Password", "Geheim-2024!");
		Type(form.Render, "Repeat password", "Geheim-2024!");
		Click(form.Render, "Apply");
		// The default UserID means no login is linked.
		var userID = PersonProjection.Instance[id]!.UserID;
		Assert.NotEqual(default, userID);

		store.Open();
		Assert.Equal(userID, PersonProjection.Instance[id]!.UserID);
		// The projection can also be looked up by user ID, which leads back to the person.
		Assert.Equal(id, PersonProjection.Instance[userID]!.PersonID);
	}

	[Fact]
	public void WrongContactData_IsRefusedAndShown()
	{
		using var store = new TestStore();
		var id = Register(store, "Anna", "Berg");

		var email = new EmailAddressForm(new EmailAddressEntry(id, AggregateID<EmailAddressInfo>.Create()), _ => { }, true);
		// The malformed address is shown as invalid and is not stored.
		Type(email.Render, "E-mail", "anna at example");
		Save(email.Render);
		Assert.True(Shows(email.Render(), "Invalid e-mail address"));
		Assert.Empty(PersonProjection.Instance[id]!.EmailAddresses);

		var phone = new PhoneNumberForm(new PhoneNumberEntry(id, AggregateID<PhoneNumberInfo>.Create()), _ => { }, true);
		Type(phone.Render, "Phone number", "call me");
		Save(phone.Render);
		Assert.True(Shows(phone.Render(), "Invalid phone number"));
		Assert.Empty(PersonProjection.Instance[id]!.PhoneNumbers);
	}

	[Fact]
	public void MergePersons_KeepsDataLicensesAndPermits_SurvivesRestart()
	{
		using var store = new TestStore();
		var target = Register(store, "Anna", "Berg");
		// The same name twice creates the duplicate. The third person lets the test check that the
		// search filters it out.
		var duplicate = Register(store, "Anna", "Berg");
		Register(store, "Bert", "Vogel");
		store.Bus.Send(new AddEmailAddress(target, new EmailAddressInfo(AggregateID<EmailAddressInfo>.Create(), EmailAddressKind.Private, "anna@example.org")));
		store.Bus.Send(new AddPhoneNumber(duplicate, new PhoneNumberInfo(AggregateID<PhoneNumberInfo>.Create(), PhonenumberKind.Private, "0170 555")));
		store.Bus.Send(new GiveLicense(AggregateID<License>.Create(), duplicate,
			new LicenseInfo(LicenseType.LicenseA, null, "A-123", new DateOnly(2020, 5, 1), true, default, null)));
		store.Bus.Send(new GivePermit(AggregateID<Permit>.Create(), duplicate, new PermitInfo(PermitType.Skydiver, default, null)));

		var controller = new PersonMergeController();
		var render = controller.Render;
		// The Merge button stays disabled until persons are chosen.
		Assert.True(All(render()).Last(n => n.Tag == "button" && n.InnerText.Contains("Merge")).Attributes.ContainsKey("disabled"));

		// There are two search lists. The person picked in the first list, found by the
		// duplicate's phone number, is merged into the person picked in the second, found by the
		// target's e-mail, as the kept ID shows.
		var searches = All(render()).Where(n => n.Attributes.GetValueOrDefault("placeholder") == "Search").ToArray();
		searches[0].Change!("berg");
		searches[1].Change!("berg");
		Assert.False(Shows(render(), "Vogel"));
		All(render()).First(n => n.Click != null && n.InnerText.Contains("0170 555")).Click!();
		All(render()).Last(n => n.Click != null && n.InnerText.Contains("anna@example.org")).Click!();
		Click(render, "Merge");

		var person = Assert.Single(PersonProjection.Instance, p => p.Info.LastName == "Berg");
		Assert.Equal((target, "anna@example.org", "0170 555"), (person.PersonID, person.EmailAddress, person.PhoneNumber));
		Assert.True(LicenseProjection.Instance[target]!.HasLicense(LicenseType.LicenseA));
		Assert.True(PermitProjection.Instance[target]!.HasPermit(PermitType.Skydiver));

		store.Open();
		person = Assert.Single(PersonProjection.Instance, p => p.Info.LastName == "Berg");
		Assert.Equal((target, "anna@example.org", "0170 555"), (person.PersonID, person.EmailAddress, person.PhoneNumber));
		Assert.Equal("A-123", LicenseProjection.Instance[target]!.GetLicense(LicenseType.LicenseA)!.LicenseInfo.LicenseNumber);
		// The merged duplicate no longer exists.
		Assert.Null(PersonProjection.Instance[duplicate]);
		// Merging a person into itself is rejected.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new MergePerson(target, target)));
	}

	[Fact]
	public void MergePersons_MovesTicketsBalanceOrdersAndJumps()
	{
		using var store = new TestStore();
		// FlyLoad returns a tuple, and its middle element is the jumper who flew.
		var (_, carl, _) = JumperSelfServiceTests.FlyLoad(store); // Carl's sport jump on load 7
		// A second person with the same name, who has an e-mail address and receives everything in
		// the merge.
		var kept = Register(store, "Carl", "Cole");
		store.Bus.Send(new AddEmailAddress(kept, new EmailAddressInfo(AggregateID<EmailAddressInfo>.Create(), EmailAddressKind.Private, "carl@example.org")));
		// The jumper gets a ticket, a deposit of 50, an order and a seat in a ground-school class,
		// so that each of them can be checked after the move.
		store.Bus.Send(new SellTicket(AggregateID<Ticket>.Create(), new SportTicket(carl, new Altitude(4000)), new TicketAdditionalInfo(null, PriceInfo.FromGross(30), Time.Today)));
		store.Bus.Send(new ChangeAccountBalance(AccountProjection.Instance[new PersonAccountOwner(carl)]!.AccountID, new DebitInfo(DebitType.Deposit, 50m, null)));
		store.Bus.Send(new SubmitOrder(AggregateID<Order>.Create(), new OrderInfo(OrderContactInfo.Default(Languages.en), RegisteredPersonExtraOrderInfo.FromPersonID(carl)),
			[SportJumpOrderItem.Default with { OrderItemID = AggregateID<OrderItem>.Create(), PersonID = carl }], 0, VoucherCodeProvider.Instance));
		var gsc = AggregateID<GroundSchoolClass>.Create();
		store.Bus.Send(new OpenGroundSchoolClass(gsc, Time.Today));
		store.Bus.Send(new SetGroundSchoolClassInfo(gsc, new(new CourseTypeDefinition("Canopy course", "CC"), default, [carl])));

		var render = new PersonMergeController().Render;
		foreach (var search in All(render()).Where(n => n.Attributes.GetValueOrDefault("placeholder") == "Search").ToArray()) search.Change!("cole");
		// The exact name text without an e-mail picks, in the first list, the person who flew. The
		// e-mail then picks the kept person in the second list.
		All(render()).First(n => n.Click != null && n.InnerText == "CarlCole").Click!();
		All(render()).Last(n => n.Click != null && n.InnerText.Contains("carl@example.org")).Click!();
		Click(render, "Merge");

		// The same checks run before and after the reopen.
		void IsKeptPersons()
		{
			Assert.True(Assert.Single(TicketProjection.Instance.GetJumpTicketEntry(kept)!.ServiceUsages).IsPaid); // his jump, paid by his ticket
			Assert.Equal(50m, AccountProjection.Instance[new PersonAccountOwner(kept)]!.Balance);
			var order = Assert.Single(OrderProjection.Instance);
			Assert.Equal((kept, kept), (((RegisteredPersonExtraOrderInfo)order.Order.ExtraInfo).Customer, ((PersonTicketOrderItem)order.OrderItems[0].OrderItem).PersonID));
			Assert.Equal([kept], GroundSchoolClassProjection.Instance[gsc]!.Info.Students); // his class: its card, and his unpaid course in his Tickets tab and the checkout
		}
		IsKeptPersons();
		store.Open();
		IsKeptPersons();
	}
}
