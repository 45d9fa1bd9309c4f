using ACL.MUI;
using ACL.UI.React;
using BC.Config.Command;
using BC.License;
using BC.Manifest.Config;
using BC.Manifest.Person;
using MainApp.Manifest.Controller.Backend.PersonView;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>The persons screen: a person is added with a licence, found by the search and read back after a restart.</summary>
public class PersonControllerTests
{
	/// <summary>
	/// A person is added with a licence, found by the search, and read back after the store is
	/// reopened.
	/// </summary>
	[Fact]
	public void AddPersonWithLicense_FindBySearch_SurvivesRestart()
	{
		using var store = new TestStore();
		// Offers LicenseA, the type whose "A license" tile is clicked on the Licenses tab below.
		store.Bus.Send(new SetConfig(new LicensesAndPermitsConfigInfo([LicenseType.LicenseA], null, null, new())));
		UseCashRegisterSelectionOfASession();
		var controller = new PersonController();
		Func<VNode> render = () => ACL.MUI.DOM.Div(controller.RenderHeader(), controller.Render());
		Func<VNode> form = controller.Render; // without the header, whose sort picker also offers "First name" and "Last name"

		// The first "Add" opens an empty person form. The second "Add" submits it.
		Click(render, "Add");
		Type(form, "First name", "Lena");
		Type(form, "Last name", "Adler");
		Click(render, "Add");
		var person = Assert.Single(PersonProjection.Instance);
		Assert.Equal("Lena Adler", person.FirstNameLastName);

		Click(render, "Licenses");
		Click(render, "A license");
		Type(form, "License number", "A-4711");
		// Five years ahead, so the date is never in the past whenever the test runs; the permit
		// form refuses past dates.
		Type(form, "Expiration date", $"{ACL.Sys.Time.Today.Year + 5}-12-31");
		Click(render, "Issue");
		var license = LicenseProjection.Instance[person.PersonID]!.GetLicense(LicenseType.LicenseA)!;
		Assert.Equal(("A-4711", new DateOnly(ACL.Sys.Time.Today.Year + 5, 12, 31)), (license.LicenseInfo.LicenseNumber, license.LicenseInfo.ExpirationDate));

		Click(render, "✕"); // closes the person's window, whose title names him
		// The node is read from one render, and its Change is used for both searches below.
		var search = All(render()).First(n => n.Attributes.GetValueOrDefault("placeholder") == "Search");
		search.Change!("vogel");
		// A query that matches no one must hide the person.
		Assert.False(Shows(render(), "Lena Adler"));
		search.Change!("adler");
		Assert.True(Shows(render(), "Lena Adler"));

		// Reopens the store. Everything asserted below comes from what was persisted, not from the
		// objects built above.
		store.Open();
		person = Assert.Single(PersonProjection.Instance);
		Assert.Equal(("Lena", "Adler"), (person.Info.FirstName, person.Info.LastName));
		Assert.True(LicenseProjection.Instance[person.PersonID]!.HasLicense(LicenseType.LicenseA));
	}

	[Fact]
	public void PersonWithoutName_IsRefused()
	{
		using var store = new TestStore();
		var controller = new PersonController();
		Func<VNode> render = () => ACL.MUI.DOM.Div(controller.RenderHeader(), controller.Render());

		Click(render, "Add");
		Type(controller.Render, "Organization", "Aeroclub");
		Click(render, "Add");
		Assert.Empty(PersonProjection.Instance);
	}

	[Fact]
	public void NewPhoneNumberAndEmail_SavedOnTheDataTab()
	{
		using var store = new TestStore();
		UseCashRegisterSelectionOfASession();
		var controller = new PersonController();
		Func<VNode> render = () => ACL.MUI.DOM.Div(controller.RenderHeader(), controller.Render());
		Click(render, "Add");
		Type(controller.Render, "Last name", "Adler");
		Click(render, "Add");

		Click(render, "Add Phone number");
		Type(controller.Render, "Phone number", "+49 170 1234567");
		PersonTests.Save(controller.Render);
		Click(render, "Add E-mail address");
		Type(controller.Render, "E-mail", "lena@example.org");
		PersonTests.Save(controller.Render);
		var person = Assert.Single(PersonProjection.Instance);
		Assert.Equal(("+49 170 1234567", "lena@example.org"), (person.PhoneNumber, person.EmailAddress));
		Assert.Contains(All(render()), n => n.Attributes.GetValueOrDefault("value") as string == "lena@example.org");
	}

	/// <summary>The person form asks for the cash register chosen in the browser session (kept per thread): it is taken once inside a
	/// session, which is built on another thread so that it does not stay the current one (the tabs keep their state outside sessions).</summary>
	private static void UseCashRegisterSelectionOfASession()
	{
		// Blocking on Result is the wait for the session built on the pool thread.
		var session = Task.Run(() => new Session(new ACL.UI.Manager.SessionStartupInfo())).Result;
		// Reading the property once inside the session is all that is needed; the value is
		// discarded.
		session.Invoke(() => _ = RootController.CashRegisterSelection);
	}
}
