/*
 * Drives the work compensation screen: base pay entries, payment groups and group rules are added
 * through forms and saved with Apply. Each result is checked in WorkProjection. People are
 * registered through the bus first, so the person search can find them. Pick opens a search by
 * focus, types and clicks a result. TestStore.Open then reloads the store, and the rows must come
 * back with the same IDs. Negative payments and a group rule with no group chosen leave the
 * projection unchanged.
 */
using ACL.ES;
using ACL.UI.React;
using BC.Manifest.Work;
using BC.Person;
using BC.Person.Command;
using MainApp.Manifest.Controller.Backend;
using static MainApp.Tests.Ui;
using Person = BC.Person.Person;

namespace MainApp.Tests;

public class WorkCompensationTests
{
	/// <summary>
	/// The buttons are rendered first, so the "Add …" buttons and Apply sit in the same tree as the
	/// forms.
	/// </summary>
	static Func<VNode> Screen(WorkCompensationController controller) => () => ACL.MUI.DOM.Div(controller.RenderButtons(), controller.Render());

	/// <summary>
	/// Registers a person with only a first and last name and returns the ID used for group members
	/// and payment lookups.
	/// </summary>
	static AggregateID<Person> AddPerson(TestStore store, string first, string last)
	{
		var id = AggregateID<Person>.Create();
		store.Bus.Send(new RegisterPerson(id, new PersonInfo(null, null, first, null, last, null, null, Gender.Unknown, default, null, null), false));
		return id;
	}

	/// <summary>Opens the search field labelled <paramref name="label"/>, types <paramref name="text"/> and picks the result showing <paramref name="pick"/>.</summary>
	static void Pick(Func<VNode> render, string label, string text, string pick)
	{
		// The search input is found by its placeholder. FocusIn is raised on the first node in
		// tree order whose subtree holds that input, then the text is typed and the result showing
		// pick is clicked.
		bool IsSearch(VNode n) => n.Attributes.GetValueOrDefault("placeholder") == label;
		All(render()).First(n => n.FocusIn != null && All(n).Any(IsSearch)).FocusIn!();
		All(render()).First(IsSearch).Change!(text);
		Click(render, pick);
	}

	/// <summary>
	/// The select is found by its "Single person" option. Setting it to "Group" makes the rule
	/// target a group, and the group search then appears.
	/// </summary>
	static void PickTargetGroup(Func<VNode> render, string value) =>
		All(render()).First(n => n.Tag == "select" && n.InnerText.Contains("Single person")).Change!(value);

	[Fact]
	public void PersonSearchCard_ShowsNicknameThenLastName()
	{
		using var store = new TestStore();
		// Tom has the nickname TR. The card shows "TR" then "Rider", and "TRTR" would mean the
		// nickname appeared twice.
		store.Bus.Send(new RegisterPerson(AggregateID<Person>.Create(), new PersonInfo(null, null, "Tom", null, "Rider", null, "TR", Gender.Unknown, default, null, null), false));
		var render = Screen(new WorkCompensationController());

		Click(render, "Add Group");
		Pick(render, "Add Person", "tom", "TRRider");
		Assert.DoesNotContain("TRTR", render().InnerText);
	}

	[Fact]
	public void PayRulesAndGroup_SurviveRestart()
	{
		using var store = new TestStore();
		var anna = AddPerson(store, "Anna", "Adler");
		var ben = AddPerson(store, "Ben", "Berg");
		var render = Screen(new WorkCompensationController());

		Click(render, "Add Base entry");
		Type(render, "Name", "Standard");
		Type(render, "Payment", "25");
		// Index 1 picks the second field labelled "Base payment". The stored value shows it is the
		// tandem instructor's base payment.
		Type(render, "Base payment", "80", 1);
		Type(render, "AFF Level 1", "40");
		Click(render, "Apply");
		// A base entry saves 25 as the pilot payment, 80 as the tandem instructor base payment and
		// 40 as AFF level 1, with no ApplicationRestriction.
		var standard = Assert.Single(WorkProjection.Instance.PaymentEntries).Info;
		Assert.Equal(("Standard", 25m, 80m, 40m, null), (standard.Name, standard.Payment.Pilot.Payment, standard.Payment.TandemInstructor.BasePayment,
			standard.Payment.Aff.Levels[0].Payment, standard.ApplicationRestriction));

		Click(render, "Add Group");
		Type(render, "Name", "Seniors");
		// The search text "anna" finds Anna, and the result is picked by its "Adler" text.
		Pick(render, "Add Person", "anna", "Adler");
		Click(render, "Apply");
		var group = Assert.Single(WorkProjection.Instance.WorkPaymentGroupEntries);
		Assert.Equal(("Seniors", anna), (group.GroupInfo.Name, Assert.Single(group.GroupInfo.Members)));

		Click(render, "Add Entry");
		Type(render, "Name", "Seniors rate");
		PickTargetGroup(render, "Group");
		Pick(render, "Select a group", "sen", "Seniors");
		Type(render, "Payment", "30");
		Click(render, "Apply");
		// Two entries: the Standard base entry and the group rule.
		Assert.Equal(2, WorkProjection.Instance.PaymentEntriesCount);
		var today = ACL.Sys.Time.Today;
		// Anna is in Seniors, so today her effective payment is the group rule at 30. Ben is in no
		// group and falls back to Standard.
		Assert.Equal(("Seniors rate", 30m), (WorkProjection.Instance.GetEffectivePayment(anna, today)!.Info.Name,
			WorkProjection.Instance.GetEffectivePayment(anna, today)!.Info.Payment.Pilot.Payment));
		Assert.Equal("Standard", WorkProjection.Instance.GetEffectivePayment(ben, today)!.Info.Name);
		Assert.True(Shows(render(), "Seniors rate"));

		// Joins the IDs, names, payments, restrictions and members of every entry and group into
		// two strings. The tuple compares by content, so Equal after Open shows that the reload
		// rebuilt the same rows with the same IDs.
		object Rows() => (
			string.Join(";", WorkProjection.Instance.PaymentEntries.Select(e => (e.WorkPaymentID, e.Info.Name, e.Info.Payment.Pilot.Payment, e.Info.ApplicationRestriction))),
			string.Join(";", WorkProjection.Instance.WorkPaymentGroupEntries.Select(g => (g.WorkPaymentGroupID, g.GroupInfo.Name, string.Join(",", g.GroupInfo.Members)))));
		var before = Rows();
		store.Open();
		Assert.Equal(before, Rows());
		Assert.Equal("Seniors rate", WorkProjection.Instance.GetEffectivePayment(anna, today)!.Info.Name);
	}

	[Fact]
	public void WrongInput_IsRefused()
	{
		using var store = new TestStore();
		var render = Screen(new WorkCompensationController());

		Click(render, "Add Base entry");
		Type(render, "Name", "Standard");
		Type(render, "Payment", "-5");
		// The payment -5 shows this message, and the checks below confirm that Apply is disabled
		// and nothing is stored.
		Assert.True(Shows(render(), "Must not be negative"));
		Assert.True(All(render()).Single(n => n.Tag == "button" && n.InnerText.Contains("Apply")).Attributes.ContainsKey("disabled"));
		Assert.Empty(WorkProjection.Instance.PaymentEntries);

		// Typing a valid amount into the same field clears the error, so Apply saves the entry.
		Type(render, "Payment", "5");
		Click(render, "Apply");
		Assert.Single(WorkProjection.Instance.PaymentEntries);

		// a rule for a group with no group chosen: the rule is refused
		Click(render, "Add Entry");
		Type(render, "Name", "Group rate");
		PickTargetGroup(render, "Group");
		Click(render, "Apply");
		// Still only the base entry from above, so the rule with no group did not reach the
		// projection.
		Assert.Single(WorkProjection.Instance.PaymentEntries);
	}
}
