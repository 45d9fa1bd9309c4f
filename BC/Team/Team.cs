using ACL.ES;
using ACL.Sys;
using ACL.Units;
using BC.Team.Command;
using BC.Team.Event;

namespace BC.Team
{
	/// <summary>How a team's jumps are paid: each member with their own tickets, or the team with team tickets.</summary>
	public enum TicketPaymentMethod
	{
		Unknown,
		PayPerPerson,
		PayAsTeam
	}

	/// <summary>
	/// A member of a team: the person, whether they jump with the team now (at most the team's size are active), whether they
	/// film the team's jumps, and whether a slot is kept free for them on every team jump.
	/// </summary>
	public record TeamMemberInfo
	{
		public TeamMemberInfo(AggregateID<Person.Person> personID, bool isActive, bool isInternalVideo, bool alwaysHasFreeSlot)
			=> (PersonID, IsActive, IsInternalVideo, AlwaysHasFreeSlot) = (personID, isActive, isInternalVideo, alwaysHasFreeSlot);

		public AggregateID<Person.Person> PersonID { get; init; }
		public bool IsActive { get; init; }
		public bool IsInternalVideo { get; init; }
		public bool AlwaysHasFreeSlot { get; init; }
	}

	/// <summary>A team's name, how many jump together, its members, how its jumps are paid and the altitude it jumps from if not the manifest's default.</summary>
	public record TeamInfo
	{
		public TeamInfo(string name, int size, RecordMemberArray<TeamMemberInfo> teamMembers, TicketPaymentMethod ticketPaymentMethod, Altitude? defaultAltitude)
			=> (Name, Size, TeamMembers, TicketPaymentMethod, DefaultAltitude) = (name, size, teamMembers ?? Array.Empty<TeamMemberInfo>(), ticketPaymentMethod, defaultAltitude);

		public string Name { get; init; }
		public int Size { get; init; }
		public RecordMemberArray<TeamMemberInfo> TeamMembers { get; init; }
		public TicketPaymentMethod TicketPaymentMethod { get; init; }
		public Altitude? DefaultAltitude { get; init; }
	}

	/// <summary>A team of skydivers that jumps together; it can be disabled, and closed with a reason.</summary>
	public class Team : Aggregate
	{
		bool Exists;
		bool IsDisabled;
		bool IsClosed;

		IEnumerable<IAggregateMessage> Handle(RegisterTeam c)
		{
			Check(!Exists, Tr.TeamExists);
			Validate(c.Info);
			yield return new TeamRegistered(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(ChangeTeam c)
		{
			CheckOpen();
			Validate(c.Info);
			yield return new TeamChanged(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(DisableTeam c)
		{
			CheckOpen();
			if (!IsDisabled) yield return new TeamDisabled(c.ID);
		}

		IEnumerable<IAggregateMessage> Handle(EnableTeam c)
		{
			CheckOpen();
			if (IsDisabled) yield return new TeamEnabled(c.ID);
		}

		IEnumerable<IAggregateMessage> Handle(CloseTeam c)
		{
			CheckOpen();
			yield return new TeamClosed(c.ID, c.Reason);
		}

		void CheckOpen()
		{
			Check(Exists, Tr.TeamUnknown);
			Check(!IsClosed, Tr.TeamIsClosed);
		}

		static void Validate(TeamInfo info)
		{
			Check(info != null && !string.IsNullOrWhiteSpace(info.Name), Tr.TeamNeedsName);
			Check(info.Size >= 1, Tr.TeamSizeMustBePositive);
			Check(info.TicketPaymentMethod != TicketPaymentMethod.Unknown && Enum.IsDefined(info.TicketPaymentMethod), Tr.SelectPaymentMethod);
			Check(info.TeamMembers.All(m => m != null && m.PersonID != default), Tr.TeamMemberNeedsPerson);
			Check(info.TeamMembers.Select(m => m.PersonID).Distinct().Count() == info.TeamMembers.Length, Tr.TeamMemberTwice);
			Check(info.TeamMembers.Count(m => m.IsActive) <= info.Size, Tr.TooManyActiveTeamMembers);
		}

		void On(TeamRegistered e) => Exists = true;
		void On(TeamDisabled e) => IsDisabled = true;
		void On(TeamEnabled e) => IsDisabled = false;
		void On(TeamClosed e) => IsClosed = true;
	}

	/// <summary>The teams that are not closed, in the order they were registered.</summary>
	public class TeamProjection : EntryProjection<TeamProjection, Team, TeamProjection.TeamEntry>
	{
		public record TeamEntry
		{
			public TeamEntry(AggregateID<Team> teamID, TeamInfo info) => (TeamID, Info) = (teamID, info);

			public AggregateID<Team> TeamID { get; init; }
			public TeamInfo Info { get; init; }
			public bool IsEnabled { get; init; } = true;

			/// <summary>The name and, in brackets, how many jump together.</summary>
			public string NameAndSize => $"{Info.Name} ({Info.Size})";
		}

		/// <summary>The enabled teams that <paramref name="personID"/> is a member of.</summary>
		public IEnumerable<TeamEntry> this[AggregateID<Person.Person> personID]
			=> Entries.Values.Where(e => e.IsEnabled && e.Info.TeamMembers.Any(m => m.PersonID == personID));

		/// <summary>The enabled teams whose name matches <paramref name="query"/>.</summary>
		public IEnumerable<TeamEntry> Search(string query)
		{
			SearchQuery search = query;
			return Entries.Values.Where(e => e.IsEnabled && search.Matches([e.Info.Name]));
		}

		void On(TeamRegistered e) => Entries[e.ID] = new(e.ID, e.Info);
		void On(TeamChanged e) => Update(e.ID, entry => entry with { Info = e.Info });
		void On(TeamDisabled e) => Update(e.ID, entry => entry with { IsEnabled = false });
		void On(TeamEnabled e) => Update(e.ID, entry => entry with { IsEnabled = true });
		void On(TeamClosed e) => Entries.Remove(e.ID);
	}
}

namespace BC.Team.Command
{
	public record RegisterTeam(AggregateID<Team> ID, TeamInfo Info) : AggregateCommand<Team>(ID);
	public record ChangeTeam(AggregateID<Team> ID, TeamInfo Info) : AggregateCommand<Team>(ID);
	public record DisableTeam(AggregateID<Team> ID) : AggregateCommand<Team>(ID);
	public record EnableTeam(AggregateID<Team> ID) : AggregateCommand<Team>(ID);
	public record CloseTeam(AggregateID<Team> ID, string Reason) : AggregateCommand<Team>(ID);
}

namespace BC.Team.Event
{
	public record TeamRegistered(AggregateID<Team> ID, TeamInfo Info) : AggregateEvent<Team>(ID);
	public record TeamChanged(AggregateID<Team> ID, TeamInfo Info) : AggregateEvent<Team>(ID);
	public record TeamDisabled(AggregateID<Team> ID) : AggregateEvent<Team>(ID);
	public record TeamEnabled(AggregateID<Team> ID) : AggregateEvent<Team>(ID);
	public record TeamClosed(AggregateID<Team> ID, string Reason) : AggregateEvent<Team>(ID);
}
