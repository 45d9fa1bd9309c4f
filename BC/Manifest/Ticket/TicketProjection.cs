using ACL.ES;
using BC.Billing.Invoice;
using BC.Manifest.Ticket.Event;
using BC.Manifest.Transfer;
using BC.Manifest.Transfer.Event;
using BC.Person.Event;
using BC.Team.Event;

namespace BC.Manifest.Ticket
{
	/// <summary>
	/// All tickets, and per person and team what they hold: available, used (their service usages), voided, and transferred
	/// away. A person's tickets are kept apart as jump tickets (<see cref="PersonEntry"/>), rental gear
	/// (<see cref="PersonGearEntry"/>) and courses (<see cref="PersonCourseEntry"/>); a team's in its <see cref="TeamEntry"/>.
	/// A finished ticket transfer (<see cref="TransferFinished"/>, completed) moves the ticket to its recipient.
	/// </summary>
	public partial class TicketProjection : EntryProjection<TicketProjection, Ticket, TicketProjection.TicketEntry>
	{
		public record TicketEntry(AggregateID<Ticket> TicketID, TicketInfo Info, TicketAdditionalInfo AdditionalInfo, string Comment)
		{
			public bool IsUsed { get; init; }
			public bool IsVoided { get; init; }
			public string VoidComment { get; init; }
			public DateOnly LastPriceChangeDate { get; init; }
			public string LastPriceChangeReason { get; init; }
			public AggregateID<BC.TransferSystem.TransferSystem> TransferredToSystem { get; init; }
			/// <summary>Set when the ticket was marked used by hand with a reason (not by a service of the manifest).</summary>
			public ImportedUsedInfo ImportedUsedInfo { get; init; }

			/// <summary>Neither used, voided nor handed to another system.</summary>
			public bool IsAvailable => !IsUsed && !IsVoided && TransferredToSystem == default;
		}

		/// <summary>A person's ticket, with the persons it went through (oldest first).</summary>
		public record PersonTicketEntry(AggregateID<Ticket> TicketID, PersonTicketInfo Info, TicketAdditionalInfo AdditionalInfo, string Comment)
			: TicketEntry(TicketID, Info, AdditionalInfo, Comment)
		{
			public new PersonTicketInfo Info { get => (PersonTicketInfo)base.Info; init => base.Info = value; }
			public PersonTicketTransferRelation[] TransferRelations { get; init; } = [];
		}

		public record TeamTicketEntry(AggregateID<Ticket> TicketID, TeamTicket Info, TicketAdditionalInfo AdditionalInfo, string Comment)
			: TicketEntry(TicketID, Info, AdditionalInfo, Comment)
		{
			public new TeamTicket Info { get => (TeamTicket)base.Info; init => base.Info = value; }
		}

		/// <summary>A ticket went from <see cref="PreviousOwner"/> to <see cref="NewOwner"/> on <see cref="Date"/>.</summary>
		public record PersonTicketTransferRelation(AggregateID<BC.Person.Person> PreviousOwner, AggregateID<BC.Person.Person> NewOwner, DateOnly Date);

		/// <summary>A ticket needed by a service (a jump, a course, rental gear) and the ticket that paid it, if any.</summary>
		public record ServiceUsageEntry(TicketInfo NeededTicket, TicketEntry UsedTicket)
		{
			public bool IsForFree { get; init; }
			public bool IsRepeatService { get; init; }
			/// <summary>The jump on the load sheet, for a jump (see <see cref="IJumpEntry"/>).</summary>
			public BC.Manifest.LoadSheet.IJump Jump { get; init; }
			public bool IsPaid => UsedTicket != null || IsForFree;
		}

		/// <summary>Who holds and uses tickets: a person (by kind of ticket) or a team.</summary>
		public interface IServiceUserEntry
		{
			IEnumerable<TicketEntry> AvailableTickets { get; }
			int AvailableTicketCount { get; }
			IEnumerable<TicketEntry> VoidedTickets { get; }
			int VoidedTicketCount { get; }
			IEnumerable<TicketEntry> TransferredTickets { get; }
			int TransferredTicketCount { get; }
			IEnumerable<ServiceUsageEntry> ServiceUsages { get; }
			IEnumerable<ServiceUsageEntry> UnpaidServiceUsages { get; }
			/// <summary>The services of other persons that this holder's tickets pay.</summary>
			IEnumerable<ServiceUsageEntry> PayingForOthers { get; }
			IEnumerable<TicketEntry> ImportedUsedTickets { get; }
			int ImportedUsedTicketCount { get; }
		}

		public interface IPersonServiceUserEntry : IServiceUserEntry
		{
			AggregateID<BC.Person.Person> PersonID { get; }
		}

		public interface ITeamServiceUserEntry : IServiceUserEntry
		{
			AggregateID<BC.Team.Team> TeamID { get; }
		}

		/// <summary>The tickets one holder has held and the services he uses or pays, computed from the projection's tickets and the allocation.</summary>
		public abstract class ServiceUserEntry(TicketEntry[] held, TicketEntry[] transferred, ServiceUsageEntry[] own, ServiceUsageEntry[] forOthers,
			IReadOnlySet<AggregateID<Ticket>> consumed) : IServiceUserEntry
		{
			public IEnumerable<TicketEntry> AvailableTickets => held.Where(t => t.IsAvailable && !consumed.Contains(t.TicketID));
			public int AvailableTicketCount => AvailableTickets.Count();
			public IEnumerable<TicketEntry> VoidedTickets => held.Where(t => t.IsVoided);
			public int VoidedTicketCount => VoidedTickets.Count();
			public IEnumerable<TicketEntry> TransferredTickets => transferred.Concat(held.Where(t => t.TransferredToSystem != default));
			public int TransferredTicketCount => TransferredTickets.Count();

			/// <summary>The tickets used by hand without reason, then the services the holder uses (paid by whomever).</summary>
			public IEnumerable<ServiceUsageEntry> ServiceUsages => held.Where(t => t.IsUsed && !t.IsVoided && t.ImportedUsedInfo == null)
				.Select(t => new ServiceUsageEntry(t.Info, t))
				.Concat(own);

			/// <summary>What this holder has to pay: his own services that nobody else pays, and those he pays for others.</summary>
			public IEnumerable<ServiceUsageEntry> UnpaidServiceUsages => ServiceUsages.Where(u => !u.IsPaid && u is not IExtendedPersonPayer { PayableByOtherPerson: true })
				.Concat(PayingForOthers.Where(u => !u.IsPaid));

			public IEnumerable<ServiceUsageEntry> PayingForOthers => forOthers;
			public IEnumerable<TicketEntry> ImportedUsedTickets => held.Where(t => t.IsUsed && !t.IsVoided && t.ImportedUsedInfo != null);
			public int ImportedUsedTicketCount => ImportedUsedTickets.Count();
		}

		/// <summary>A person's jump tickets.</summary>
		public class PersonEntry(AggregateID<BC.Person.Person> personID, TicketEntry[] held, TicketEntry[] transferred, ServiceUsageEntry[] own,
			ServiceUsageEntry[] forOthers, IReadOnlySet<AggregateID<Ticket>> consumed)
			: ServiceUserEntry(held, transferred, own, forOthers, consumed), IPersonServiceUserEntry
		{
			public AggregateID<BC.Person.Person> PersonID => personID;
		}

		/// <summary>A person's rental gear tickets.</summary>
		public class PersonGearEntry(AggregateID<BC.Person.Person> personID, TicketEntry[] held, TicketEntry[] transferred, ServiceUsageEntry[] own,
			ServiceUsageEntry[] forOthers, IReadOnlySet<AggregateID<Ticket>> consumed)
			: ServiceUserEntry(held, transferred, own, forOthers, consumed), IPersonServiceUserEntry
		{
			public AggregateID<BC.Person.Person> PersonID => personID;
		}

		/// <summary>A person's course tickets.</summary>
		public class PersonCourseEntry(AggregateID<BC.Person.Person> personID, TicketEntry[] held, TicketEntry[] transferred, ServiceUsageEntry[] own,
			ServiceUsageEntry[] forOthers, IReadOnlySet<AggregateID<Ticket>> consumed)
			: ServiceUserEntry(held, transferred, own, forOthers, consumed), IPersonServiceUserEntry
		{
			public AggregateID<BC.Person.Person> PersonID => personID;
		}

		/// <summary>A team's tickets.</summary>
		public class TeamEntry(AggregateID<BC.Team.Team> teamID, TicketEntry[] held, ServiceUsageEntry[] own, IReadOnlySet<AggregateID<Ticket>> consumed)
			: ServiceUserEntry(held, [], own, [], consumed), ITeamServiceUserEntry
		{
			public AggregateID<BC.Team.Team> TeamID => teamID;
		}

		readonly Dictionary<AggregateID<BC.Billing.Order.OrderItem>, List<AggregateID<Ticket>>> TicketsOfOrderItem = new();

		/// <summary>The persons and teams that have a (jump) ticket account, with or without tickets: all registered and not deleted.</summary>
		readonly HashSet<AggregateID<BC.Person.Person>> Persons = new();
		readonly HashSet<AggregateID<BC.Team.Team>> Teams = new();

		/// <summary>The tickets that the order item gave, in the order they were sold.</summary>
		internal IEnumerable<TicketEntry> GetTicketsOfOrderItem(AggregateID<BC.Billing.Order.OrderItem> orderItemID)
			=> TicketsOfOrderItem.GetValueOrDefault(orderItemID)?.Select(id => this[id]).Where(t => t != null) ?? [];

		static bool IsGear(TicketInfo info) => info is PerJumpGearRentalTicket or DailyGearRentalTicket or DailyGearRentalPackingTicket;
		static bool IsCourse(TicketInfo info) => info is CourseTicketInfo;

		/// <summary>
		/// The person's tickets of one kind (null if the person never held one, uses or pays no service of that kind and, for jump tickets,
		/// is not registered): those held now, those given away, the services he uses and those he pays for others.
		/// </summary>
		T GetPersonEntry<T>(AggregateID<BC.Person.Person> personID, Func<TicketInfo, bool> kind,
			Func<AggregateID<BC.Person.Person>, TicketEntry[], TicketEntry[], ServiceUsageEntry[], ServiceUsageEntry[], IReadOnlySet<AggregateID<Ticket>>, T> create,
			bool account = false)
			where T : class
		{
			if (personID == default) return null;
			var held = this.OfType<PersonTicketEntry>().Where(t => kind(t.Info) && t.Info.PersonID == personID).ToArray<TicketEntry>();
			var transferred = this.OfType<PersonTicketEntry>()
				.Where(t => kind(t.Info) && t.Info.PersonID != personID && t.TransferRelations.Any(r => r.PreviousOwner == personID))
				.ToArray<TicketEntry>();
			var allocation = Allocate();
			var usages = allocation.Usages.Where(u => kind(u.Entry.NeededTicket)).ToArray();
			var own = usages.Where(u => u.User == personID).Select(u => u.Entry).ToArray();
			var forOthers = usages.Where(u => u.User != personID && u.Holder is AggregateID<BC.Person.Person> h && h == personID).Select(u => u.Entry).ToArray();
			return held.Length == 0 && transferred.Length == 0 && own.Length == 0 && forOthers.Length == 0 && !(account && Persons.Contains(personID))
				? null
				: create(personID, held, transferred, own, forOthers, allocation.Consumed);
		}

		public PersonEntry GetJumpTicketEntry(AggregateID<BC.Person.Person> personID)
			=> GetPersonEntry(personID, i => !IsGear(i) && !IsCourse(i), (p, h, t, o, f, c) => new PersonEntry(p, h, t, o, f, c), account: true);

		public PersonGearEntry GetGearEntry(AggregateID<BC.Person.Person> personID)
			=> GetPersonEntry(personID, IsGear, (p, h, t, o, f, c) => new PersonGearEntry(p, h, t, o, f, c));

		public PersonCourseEntry GetPersonCourseEntry(AggregateID<BC.Person.Person> personID)
			=> GetPersonEntry(personID, IsCourse, (p, h, t, o, f, c) => new PersonCourseEntry(p, h, t, o, f, c));

		public TeamEntry GetJumpTicketEntry(AggregateID<BC.Team.Team> teamID)
		{
			if (teamID == default) return null;
			var held = this.OfType<TeamTicketEntry>().Where(t => t.Info.TeamID == teamID).ToArray<TicketEntry>();
			var allocation = Allocate();
			var own = allocation.Usages.Where(u => u.Holder is AggregateID<BC.Team.Team> h && h == teamID).Select(u => u.Entry).ToArray();
			return held.Length == 0 && own.Length == 0 && !Teams.Contains(teamID) ? null : new TeamEntry(teamID, held, own, allocation.Consumed);
		}

		/// <summary>The person's jump, gear and course tickets, those that exist.</summary>
		public IEnumerable<IPersonServiceUserEntry> GetPersonEntries(AggregateID<BC.Person.Person> personID)
			=> new IPersonServiceUserEntry[] { GetJumpTicketEntry(personID), GetGearEntry(personID), GetPersonCourseEntry(personID) }.Where(e => e != null);

		/// <summary>Every person who holds or held a ticket or uses or pays a service, with his entries.</summary>
		public IEnumerable<IGrouping<AggregateID<BC.Person.Person>, IPersonServiceUserEntry>> GetPersonEntries()
			=> this.OfType<PersonTicketEntry>()
				.SelectMany(t => t.TransferRelations.Select(r => r.PreviousOwner).Append(t.Info.PersonID))
				.Concat(Allocate().Usages.SelectMany(u => new[] { u.User }.Concat(u.Holder is AggregateID<BC.Person.Person> h ? [h] : [])))
				.Where(p => p != default)
				.Distinct()
				.SelectMany(p => GetPersonEntries(p))
				.GroupBy(e => e.PersonID);

		/// <summary>The team's entry, none for no team.</summary>
		public IEnumerable<TeamEntry> GetTeamEntries(AggregateID<BC.Team.Team> teamID)
			=> GetJumpTicketEntry(teamID) is { } e ? [e] : [];

		/// <summary>Every team that holds a ticket or has a jump paid as a team.</summary>
		public IEnumerable<TeamEntry> GetTeamEntries()
			=> this.OfType<TeamTicketEntry>().Select(t => t.Info.TeamID)
				.Concat(Allocate().Usages.Select(u => u.Holder).OfType<AggregateID<BC.Team.Team>>())
				.Distinct().Select(GetJumpTicketEntry);

		void On(TicketSold e)
		{
			Entries[e.ID] = e.Info switch
			{
				PersonTicketInfo p => new PersonTicketEntry(e.ID, p, e.AdditionalInfo, e.Comment),
				TeamTicket t => new TeamTicketEntry(e.ID, t, e.AdditionalInfo, e.Comment),
				_ => new TicketEntry(e.ID, e.Info, e.AdditionalInfo, e.Comment)
			};
			if (e.OrderItemID != default)
			{
				if (!TicketsOfOrderItem.TryGetValue(e.OrderItemID, out var ids)) TicketsOfOrderItem[e.OrderItemID] = ids = [];
				ids.Add(e.ID);
			}
		}

		void On(PersonRegistered e) => Persons.Add(e.ID);
		void On(PersonDeleted e) => Persons.Remove(e.ID);
		void On(TeamRegistered e) => Teams.Add(e.ID);
		void On(TeamClosed e) => Teams.Remove(e.ID);

		void On(TicketUsed e) => Update(e.ID, t => t with
		{
			IsUsed = true,
			ImportedUsedInfo = e.Reason == null ? null : new(e.DateUsed != default ? e.DateUsed : DateOnly.FromDateTime(e.Timestamp.LocalDateTime), e.Reason)
		});
		void On(TicketVoided e) => Update(e.ID, t => t with { IsVoided = true, VoidComment = e.Reason });
		void On(TicketTransferredToOtherSystem e) => Update(e.ID, t => t with { TransferredToSystem = e.OtherWebshopID });
		void On(TicketPriceChanged e) => Update(e.ID, t => t with
		{
			AdditionalInfo = (t.AdditionalInfo ?? new TicketAdditionalInfo(null, null, default)) with { Price = e.Price },
			LastPriceChangeDate = DateOnly.FromDateTime(e.Timestamp.LocalDateTime),
			LastPriceChangeReason = e.Reason
		});

		/// <summary>The merged person's tickets go to the person he was merged into.</summary>
		void On(PersonMerged e)
		{
			foreach (var t in this.OfType<PersonTicketEntry>().Where(t => t.Info.PersonID == e.MergedPersonID).ToArray())
				Update(t.TicketID, _ => t with { Info = t.Info with { PersonID = e.ID } });
		}

		void On(TicketConverted e) => Update(e.ID, t => t is PersonTicketEntry p ? p with { Info = e.NewInfo } : t);

		void On(TicketTransferred e) => MoveTo(e.ID, e.PreviousOwner, e.NewOwner, e.Timestamp);

		/// <summary>A ticket offered through a transfer goes to its recipient when the transfer is completed, if it is still available.</summary>
		void On(TransferFinished e)
		{
			if (e.FinishType == TransferFinishType.Completed && TransferProjection.Instance[e.ID]?.TransferInfo is TicketTransferInfo info)
				MoveTo(info.TicketID, info.Sender, info.Recipient, e.Timestamp);
		}

		void MoveTo(AggregateID<Ticket> ticketID, AggregateID<BC.Person.Person> from, AggregateID<BC.Person.Person> to, DateTimeOffset at)
			=> Update(ticketID, t => t is PersonTicketEntry p && p.IsAvailable && p.Info.PersonID == from && to != default
				? p with
				{
					Info = p.Info with { PersonID = to },
					TransferRelations = [.. p.TransferRelations, new PersonTicketTransferRelation(from, to, DateOnly.FromDateTime(at.LocalDateTime))]
				}
				: t);
	}
}

namespace BC
{
	public static partial class ProjectionStore
	{
		public static BC.Manifest.Ticket.TicketProjection Tickets => BC.Manifest.Ticket.TicketProjection.Instance;
	}
}
