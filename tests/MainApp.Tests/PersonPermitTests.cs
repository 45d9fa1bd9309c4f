/*
 * Drives the permit form of one person who was registered directly on the bus. It issues a permit,
 * edits it, and reads it back after store.Open. A past expiration date is rejected, and the test
 * checks which permit tiles are offered. Each test has its own TestStore and a new person ID.
 */
using ACL.ES;
using ACL.UI.React;
using BC.Permit;
using BC.Person;
using BC.Person.Command;
using MainApp.Manifest.Controller.Backend.PersonView;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>The permits tab of a person (PermitForm): a permit is given with an expiration date, edited, and refused once expired.</summary>
public class PersonPermitTests
{
	static AggregateID<Person> Register(TestStore store)
	{
		// A new ID on each call, so every test works on its own person.
		var id = AggregateID<Person>.Create();
		store.Bus.Send(new RegisterPerson(id, new PersonInfo(null, null, "Tom", null, "Hahn", null, null, Gender.Male, new DateOnly(1990, 1, 2), null, null), false));
		return id;
	}

	[Fact]
	public void GiveAndEditPermit_SurvivesRestart()
	{
		using var store = new TestStore();
		var id = Register(store);
		var form = new PermitForm(id);
		Func<VNode> render = () => form.Render(false);

		Click(render, "Tandem instructor");
		// Five years ahead keeps the date in the future whatever day the test runs. The date is
		// typed in yyyy-MM-dd form.
		Type(render, "Expiration date", $"{ACL.Sys.Time.Today.Year + 5}-12-31");
		Type(render, "Handycam certified", "true");
		Click(render, "Issue");
		var permit = PermitProjection.Instance[id]!.GetPermit(PermitType.TandemInstructor)!;
		Assert.Equal(new DateOnly(ACL.Sys.Time.Today.Year + 5, 12, 31), permit.PermitInfo.Expiration);
		Assert.True(Assert.IsType<TandemInstructorInfo>(permit.PermitInfo.AdditionalInfo).HandycamCertified);

		// Editing voids the old permit and issues a new one, so the person then holds two permits,
		// one of them voided. GetPermit returns the current permit.
		Click(render, "Edit");
		Type(render, "Expiration date", $"{ACL.Sys.Time.Today.Year + 4}-06-30");
		Click(render, "Change");
		var permits = PermitProjection.Instance[id]!.Permits.Values;
		Assert.Equal(2, permits.Count);
		Assert.Single(permits, p => p.IsVoided);
		Assert.Equal(new DateOnly(ACL.Sys.Time.Today.Year + 4, 6, 30), PermitProjection.Instance[id]!.GetPermit(PermitType.TandemInstructor)!.PermitInfo.Expiration);

		store.Open();
		Assert.True(PermitProjection.Instance[id]!.HasPermit(PermitType.TandemInstructor));
		Assert.Equal(new DateOnly(ACL.Sys.Time.Today.Year + 4, 6, 30), PermitProjection.Instance[id]!.GetPermit(PermitType.TandemInstructor)!.PermitInfo.Expiration);
		// A tandem instructor permit makes HasWorkPermit true.
		Assert.True(PermitProjection.Instance[id]!.HasWorkPermit);
	}

	[Fact]
	public void ExpiredPermit_IsRefused()
	{
		using var store = new TestStore();
		var id = Register(store);
		var form = new PermitForm(id);
		Func<VNode> render = () => form.Render(false);

		Click(render, "Skydiver");
		// The form flags the past date as soon as it is typed. Issue then stores nothing, so the
		// person has no projection entry.
		Type(render, "Expiration date", "2000-01-01");
		Assert.True(Shows(render(), "The date must not lie in the past"));
		Click(render, "Issue");
		Assert.Null(PermitProjection.Instance[id]);
	}

	/// <summary>Every permit's tile on the permits tab has its name (among them the one a ground-school instructor needs).</summary>
	[Fact]
	public void PermitTiles_HaveTheirNames()
	{
		using var store = new TestStore();
		// Only clickable nodes count as tiles. Their texts go into a set for the subset check.
		var tiles = All(new PermitForm(Register(store)).Render(false)).Where(n => n.Click != null).Select(n => n.InnerText).ToHashSet();
		Assert.Subset(tiles, new HashSet<string> { "Instructor", "License", "Basic syllabus", "IPage", "IO", "Professional" });
	}
}
