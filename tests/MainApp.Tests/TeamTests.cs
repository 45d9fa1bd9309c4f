/*
 * Sends team commands straight over store.Bus and checks TeamProjection in four ways: by team ID,
 * by person ID (the teams a person is in), through Search and by enumerating it. The first test
 * walks a team through register, change, disable, enable and close, and it checks a second, closed
 * team. It then compares the projection before and after reopening the store. The second test
 * shows that malformed TeamInfo values are rejected. The third uses the backend TeamController to
 * untick a member and save.
 */
using ACL.ES;
using ACL.Units;
using BC.Team;
using BC.Team.Command;
using Person = BC.Person.Person;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>
/// The team screen (Manifest/Controller/Backend/TeamController.cs) still waits for persons (BC.Manifest.Person), tickets
/// (BC.Manifest.Ticket, the shared ticket view) and the order and jump-log views, so these tests send the commands it sends.
/// </summary>
public class TeamTests
{
	/// <summary>
	/// Only the person and the active flag vary between members, and tests switch other flags with
	/// a with-expression where needed.
	/// </summary>
	static TeamMemberInfo Member(AggregateID<Person> person, bool active) => new(personID: person, isActive: active, isInternalVideo: false, alwaysHasFreeSlot: false);

	[Fact]
	public void RegisterChangeDisableClose_SurvivesRestart()
	{
		using var store = new TestStore();
		var (anna, ben, cleo) = (AggregateID<Person>.Create(), AggregateID<Person>.Create(), AggregateID<Person>.Create());
		var falcons = AggregateID<Team>.Create();
		store.Bus.Send(new RegisterTeam(falcons, new TeamInfo("Falcons", 2, [Member(anna, true), Member(ben, true)], TicketPaymentMethod.PayAsTeam, null)));
		var entry = Assert.Single(TeamProjection.Instance);
		// NameAndSize joins the team name and the declared size, for example "Falcons" with size 2
		// gives "Falcons (2)".
		Assert.Equal(("Falcons (2)", 2, true), (entry.NameAndSize, entry.Info.TeamMembers.Length, entry.IsEnabled));
		Assert.Equal(falcons, Assert.Single(TeamProjection.Instance[anna]).TeamID);
		// The third person is not a member yet, so the lookup by person ID returns an empty list.
		Assert.Empty(TeamProjection.Instance[cleo]);

		var changed = new TeamInfo("Falcons 4-way", 4, [Member(anna, true), Member(ben, false) with { IsInternalVideo = true }, Member(cleo, true)],
			TicketPaymentMethod.PayPerPerson, new Altitude(4000));
		store.Bus.Send(new ChangeTeam(falcons, changed));
		Assert.Equal(changed, TeamProjection.Instance[falcons]!.Info);
		Assert.Equal(falcons, Assert.Single(TeamProjection.Instance.Search("4-way")).TeamID);

		store.Bus.Send(new DisableTeam(falcons));
		// A disabled team is still found by its ID, with IsEnabled false, but it drops out of the
		// per-person lookup and out of Search.
		Assert.False(TeamProjection.Instance[falcons]!.IsEnabled);
		Assert.Empty(TeamProjection.Instance[cleo]);
		Assert.Empty(TeamProjection.Instance.Search("falcons"));
		store.Bus.Send(new EnableTeam(falcons));
		// The third person joined through ChangeTeam, so enabling the team puts it back into that
		// person's list.
		Assert.Single(TeamProjection.Instance[cleo]);

		var eagles = AggregateID<Team>.Create();
		store.Bus.Send(new RegisterTeam(eagles, new TeamInfo("Eagles", 1, [Member(cleo, true)], TicketPaymentMethod.PayPerPerson, null)));
		store.Bus.Send(new CloseTeam(eagles, "split up"));
		// A closed team is gone from the projection, and later commands for it are rejected,
		// including after the restart below.
		Assert.Null(TeamProjection.Instance[eagles]);
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new EnableTeam(eagles)));
		// The first team is disabled again before the snapshot, so the reopened store must restore
		// a disabled team with the changed info.
		store.Bus.Send(new DisableTeam(falcons));
		var before = TeamProjection.Instance.ToArray();

		store.Open();
		Assert.Equal(before, TeamProjection.Instance.ToArray());
		Assert.Equal(changed, Assert.Single(TeamProjection.Instance).Info);
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new ChangeTeam(eagles, changed)));
	}

	[Fact]
	public void WrongInput_IsRefused()
	{
		using var store = new TestStore();
		var (anna, ben) = (AggregateID<Person>.Create(), AggregateID<Person>.Create());
		var id = AggregateID<Team>.Create();
		// The four cases cover a size smaller than the member list, TicketPaymentMethod.Unknown, a
		// default person ID and a blank name. All reuse one team ID, and the final Assert.Empty
		// shows that no attempt stored anything.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new RegisterTeam(id, new TeamInfo("Falcons", 1, [Member(anna, true), Member(ben, true)], TicketPaymentMethod.PayAsTeam, null))));
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new RegisterTeam(id, new TeamInfo("Falcons", 2, [], TicketPaymentMethod.Unknown, null))));
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new RegisterTeam(id, new TeamInfo("Falcons", 2, [Member(default, false)], TicketPaymentMethod.PayAsTeam, null))));
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new RegisterTeam(id, new TeamInfo(" ", 2, [], TicketPaymentMethod.PayAsTeam, null))));
		Assert.Empty(TeamProjection.Instance);
	}

	[Fact]
	public void MemberUnticked_Saves()
	{
		using var store = new TestStore();
		var anna = AggregateID<Person>.Create();
		var falcons = AggregateID<Team>.Create();
		store.Bus.Send(new RegisterTeam(falcons, new TeamInfo("Falcons", 2, [Member(anna, true)], TicketPaymentMethod.PayAsTeam, null)));
		var render = new MainApp.Manifest.Controller.Backend.TeamController().Render;
		Click(render, "Falcons");
		// The team's only member row is set inactive on the screen, and saving must keep the
		// member with IsActive false rather than drop it.
		Type(render, "Active", "false");
		Click(render, "Save");
		Assert.False(Assert.Single(TeamProjection.Instance[falcons]!.Info.TeamMembers).IsActive);
	}
}
