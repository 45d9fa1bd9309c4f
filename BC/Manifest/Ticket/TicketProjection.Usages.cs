using ACL.ES;
using BC.Manifest.LoadSheet;
using PersonAggregate = BC.Person.Person;

namespace BC.Manifest.Ticket
{
	/// <summary>
	/// The join of tickets and services: every paying jumper on a load sheet that is not closed (sport, observer, specialty, AFF and
	/// course students, team members or the team), every renting jumper (per jump, or once a day) and every student of a ground school
	/// class of a course needs a ticket; a course booked in the webshop uses the course tickets its order item gave. The tickets are
	/// given out in the order the services come (by day, load, slot): each need takes the first valid ticket of its holder that
	/// matches it (an unlimited ticket covers every jump of its days and is not used up); a need without one is unpaid, until a
	/// ticket is sold for it. A sport jump payable by another person takes that person's ticket.
	/// </summary>
	public partial class TicketProjection
	{
		/// <summary>A ticket marked used by hand (outside the manifest): the day and why.</summary>
		public record ImportedUsedInfo(DateOnly DateUsed, string Reason);

		/// <summary>A service usage that is a jump on a load sheet.</summary>
		public interface IJumpEntry
		{
			AggregateID<LoadSheet.LoadSheet> LoadSheetID { get; }
			IJump Jump { get; }
		}

		/// <summary>A service usage that another person may pay (<see cref="PayableBy"/>).</summary>
		public interface IExtendedPersonPayer
		{
			AggregateID<PersonAggregate> PayableBy { get; }
			bool PayableByOtherPerson { get; }
			/// <summary>Paid, by the person himself or by the one who pays for him.</summary>
			bool IsPaidForServiceUser { get; }
		}

		/// <summary>A person's jump (or the gear he rents on it) on a load sheet and the ticket that pays it.</summary>
		public record PersonJumpEntry(TicketInfo NeededTicket, TicketEntry UsedTicket, AggregateID<LoadSheet.LoadSheet> LoadSheetID,
			AggregateID<PersonAggregate> PersonID, AggregateID<PersonAggregate> PayableBy)
			: ServiceUsageEntry(NeededTicket, UsedTicket), IJumpEntry, IExtendedPersonPayer
		{
			public bool PayableByOtherPerson => PayableBy != default && PayableBy != PersonID;
			public bool IsPaidForServiceUser => IsPaid;
		}

		/// <summary>A team's jump paid as a team.</summary>
		public record TeamJumpEntry(TicketInfo NeededTicket, TicketEntry UsedTicket, AggregateID<LoadSheet.LoadSheet> LoadSheetID, AggregateID<BC.Team.Team> TeamID)
			: ServiceUsageEntry(NeededTicket, UsedTicket), IJumpEntry;

		/// <summary>A person's seat in a course of the webshop, paid by the course ticket its order item gave.</summary>
		public record CourseParticipationEntry(TicketInfo NeededTicket, TicketEntry UsedTicket, AggregateID<BC.Webshop.Course.Course> CourseID)
			: ServiceUsageEntry(NeededTicket, UsedTicket);

		/// <summary>A student of a ground school class of a course.</summary>
		public record GroundSchoolParticipationEntry(TicketInfo NeededTicket, TicketEntry UsedTicket,
			AggregateID<GroundSchoolClass.GroundSchoolClass> GroundSchoolClassID)
			: ServiceUsageEntry(NeededTicket, UsedTicket);

		/// <summary>A service that needs a ticket: whose ticket pays it (a person or a team), who uses it, and the usage it becomes.</summary>
		record Need(object Holder, AggregateID<PersonAggregate> User, DateOnly Date, TicketInfo Needed, bool IsForFree, bool IsJump,
			Func<TicketEntry, ServiceUsageEntry> Make, AggregateID<Ticket> GivenTicket = default);

		/// <summary>A usage as given out: whose ticket pays it and who uses it.</summary>
		internal record Usage(object Holder, AggregateID<PersonAggregate> User, ServiceUsageEntry Entry);

		internal record Allocation(Usage[] Usages, HashSet<AggregateID<Ticket>> Consumed);

		/// <summary>Every service that needs a ticket, in the order tickets are given out.</summary>
		IEnumerable<Need> GetNeeds()
		{
			var dailyGear = new HashSet<(AggregateID<PersonAggregate>, DateOnly)>();
			foreach (var load in LoadSheetProjection.Instance.Where(l => l.ManualState != LoadSheetState.Closed).OrderBy(l => l.Info.Date))
			{
				var date = load.Info.Date;
				var premium = load.Info.Premium;
				var id = load.LoadSheetID;

				Need Jump(IJump jump, AggregateID<PersonAggregate> person, TicketInfo needed, AggregateID<PersonAggregate> payer = default, bool free = false)
					=> new(payer != default ? payer : person, person, date, needed, free, true,
						t => new PersonJumpEntry(needed, t, id, person, payer) { Jump = jump });

				IEnumerable<Need> Rental(IJump jump, AggregateID<PersonAggregate> person, Manifest.Gear.GearRentalPaymentType rental)
				{
					if (person == default) yield break;
					if (rental == Manifest.Gear.GearRentalPaymentType.PerJump)
						yield return Jump(jump, person, new PerJumpGearRentalTicket(person)) with { IsJump = false };
					else if (rental == Manifest.Gear.GearRentalPaymentType.PerDay && dailyGear.Add((person, date)))
						yield return Jump(jump, person, new DailyGearRentalTicket(person)) with { IsJump = false };
				}

				// each student of a training jump needs his ticket (unless he rides down) and his rental
				IEnumerable<Need> Students(IJump jump, Manifest.LoadSheet.TrainingStudentsInfo students, Func<AggregateID<PersonAggregate>, TicketInfo> ticket)
				{
					foreach (var student in students.Students.Where(p => p.PersonID != default))
					{
						if (student.RideDownType != JumpRideDownType.Normal)
							yield return Jump(jump, student.PersonID, ticket(student.PersonID));
						foreach (var need in Rental(jump, student.PersonID, student.Rental)) yield return need;
					}
				}

				foreach (var scheduled in load.ScheduledJumps.OrderBy(j => j.Slot))
				{
					var needs = new List<Need>();
					switch (scheduled.Jump)
					{
						case SportJumpInfo s when s.Jumper.PersonID != default:
							var payer = s.PayableBy != default ? s.PayableBy : s.Jumper.PersonID;
							if (s.Jumper.RideDownType != JumpRideDownType.Normal)
								needs.Add(Jump(s, s.Jumper.PersonID, new SportTicket(payer, s.JumpAltitude, premium), s.PayableBy, s.Discount.IsJumpForFree()));
							needs.AddRange(Rental(s, s.Jumper.PersonID, s.Jumper.Rental));
							break;
						case ObserverInfo o when o.Observer.PersonID != default:
							needs.Add(Jump(o, o.Observer.PersonID, new ObserverTicket(o.Observer.PersonID, o.FullName, premium)));
							break;
						case SpecialtyJumpInfo s when s.Jumper.PersonID != default:
							if (s.Jumper.RideDownType != JumpRideDownType.Normal)
								needs.Add(Jump(s, s.Jumper.PersonID, new SpecialtyJumpTicket(s.Jumper.PersonID, s.FullName, premium)));
							needs.AddRange(Rental(s, s.Jumper.PersonID, s.Jumper.Rental));
							break;
						case AffJumpInfo a:
							needs.AddRange(Students(a, a.StudentInfo, student => new AffTicket(student, a.FullName)));
							break;
						case TandemInstructorTrainingJumpInfo c:
							needs.AddRange(Students(c, c.StudentInfo, student => new TandemInstructorTrainingTicket(student, c.FullName)));
							break;
						case TeamJumpInfo t:
							var members = t.TeamMembers.Where(m => !m.FreeSlot && m.PersonID != default).ToArray();
							if (t.PaymentMethod == BC.Team.TicketPaymentMethod.PayAsTeam)
							{
								var needed = new TeamTicket(t.TeamID, t.TeamMembers.Length, t.JumpAltitude, premium);
								needs.Add(new(t.TeamID, default, date, needed, false, true, u => new TeamJumpEntry(needed, u, id, t.TeamID) { Jump = t }));
							}
							else
								needs.AddRange(members.Where(m => m.RideDownType != JumpRideDownType.Normal)
									.Select(m => Jump(t, m.PersonID, new PersonalTeamTicket(m.PersonID, t.JumpAltitude, premium))));
							foreach (var m in members)
								needs.AddRange(Rental(t, m.PersonID, m.GearInfo?.Rental ?? Manifest.Gear.GearRentalPaymentType.Undefined));
							break;
					}
					foreach (var need in needs) yield return need;
				}
			}

			foreach (var gsc in GroundSchoolClass.GroundSchoolClassProjection.Instance.Where(c => c.Info.CourseType != null).OrderBy(c => c.Date))
				foreach (var student in gsc.Info.Students ?? [])
				{
					var needed = new CourseTicketInfo(student, gsc.Info.CourseType.FullName);
					yield return new(student, student, gsc.Date, needed, false, false, t => new GroundSchoolParticipationEntry(needed, t, gsc.GroundSchoolClassID));
				}

			foreach (var course in BC.Webshop.Course.CourseProjection.Instance)
				foreach (var (_, orderItemID) in course.ActiveOrders)
					foreach (var ticket in GetTicketsOfOrderItem(orderItemID).Where(t => t.Info is CourseTicketInfo))
					{
						var info = (CourseTicketInfo)ticket.Info;
						yield return new(info.PersonID, info.PersonID, course.FirstDay, info, false, false,
							t => new CourseParticipationEntry(info, t, course.CourseID), ticket.TicketID);
					}
		}

		static bool Matches(TicketEntry ticket, Need need)
		{
			if (ticket.AdditionalInfo is { NotUsableBefore: var notBefore } && notBefore != default && need.Date < notBefore) return false;
			return ticket.Info switch
			{
				UnlimitedTicket u when need.IsJump && need.Needed is PersonTicketInfo p && p.PersonID == u.PersonID
					&& u.StartDate <= need.Date && need.Date <= u.EndDate
					=> u is UnlimitedJumpsTicket || need.Needed is SportTicket,
				var info => info == need.Needed,
			};
		}

		/// <summary>Gives out the tickets to the services (see the class), computed from the tickets and the load sheets, classes and courses.</summary>
		internal Allocation Allocate()
		{
			var usages = new List<Usage>();
			var consumed = new HashSet<AggregateID<Ticket>>();
			var candidates = Entries.Values.Where(t => t.IsAvailable).ToArray();
			foreach (var need in GetNeeds())
			{
				TicketEntry ticket = null;
				if (need.GivenTicket != default)
					ticket = this[need.GivenTicket] is { IsAvailable: true } given && !consumed.Contains(given.TicketID) ? given : null;
				else if (!need.IsForFree)
					ticket = candidates.FirstOrDefault(t => !consumed.Contains(t.TicketID) && Matches(t, need));
				if (ticket != null && ticket.Info is not UnlimitedTicket) consumed.Add(ticket.TicketID);
				usages.Add(new(need.Holder, need.User, need.Make(ticket) with { IsForFree = need.IsForFree }));
			}
			return new(usages.ToArray(), consumed);
		}

		/// <summary>The jumps of one load sheet that need tickets (or rental gear), each with the ticket that pays it.</summary>
		public record LoadSheetUsagesEntry(AggregateID<LoadSheet.LoadSheet> LoadSheetID, ServiceUsageEntry[] Jumps);

		/// <summary>The ticket usages of the load sheet's jumps (null for an unknown load sheet).</summary>
		public LoadSheetUsagesEntry this[AggregateID<LoadSheet.LoadSheet> loadSheetID]
			=> LoadSheetProjection.Instance[loadSheetID] == null ? null
				: new(loadSheetID, Allocate().Usages.Select(u => u.Entry).Where(e => e is IJumpEntry j && j.LoadSheetID == loadSheetID).ToArray());

		/// <summary>Whether a service (a jump, a class, a course) uses the ticket.</summary>
		public bool IsUsedByService(AggregateID<Ticket> ticketID) => Allocate().Consumed.Contains(ticketID);
	}
}
