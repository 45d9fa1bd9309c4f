using ACL.ES;
using ACL.Sys;
using ACL.Units;
using BC.Permit.Command;
using BC.Permit.Event;
using BC.Person.Event;
using PersonAggregate = BC.Person.Person;

namespace BC.Permit
{
	/// <summary>What a permit of some types carries besides its expiration.</summary>
	public interface IAdditionalPermitInfo { }

	public record AffInstructorInfo(Weight MinStudentWeight, Weight MaxStudentWeight) : IAdditionalPermitInfo;
	public record TandemInstructorInfo(bool HandycamCertified, Weight MinStudentWeight, Weight MaxStudentWeight) : IAdditionalPermitInfo;

	/// <summary>A permit as issued; it is valid up to and including <see cref="Expiration"/>, or for good if that is not set.</summary>
	public record PermitInfo(PermitType Type, DateOnly Expiration, IAdditionalPermitInfo AdditionalInfo);

	/// <summary>A permit of a person: what he may do on a jump or at work, until it expires or is voided.</summary>
	public class Permit : Aggregate
	{
		bool Exists, IsVoided;

		IEnumerable<IAggregateMessage> Handle(GivePermit c)
		{
			Check(!Exists, Tr.PermitExists);
			Check(c.PersonID != default, Tr.PermitNeedsPerson);
			Check(c.Info != null && (c.Info.Expiration == default || c.Info.Expiration >= Time.Today), Tr.PermitExpired);
			yield return new PermitGiven(c.ID, c.PersonID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(VoidPermit c)
		{
			Check(Exists, Tr.PermitUnknown);
			Check(!IsVoided, Tr.PermitAlreadyVoided);
			yield return new PermitVoided(c.ID, c.Reason);
		}

		void On(PermitGiven e) => Exists = true;
		void On(PermitVoided e) => IsVoided = true;
	}

	/// <summary>The permits by person.</summary>
	public class PermitProjection : Projection<PermitProjection>
	{
		/// <summary>The permits that let a person work as staff (and so see his work in the front end).</summary>
		static readonly PermitType[] WorkPermits =
		[
			PermitType.TandemInstructor, PermitType.TandemMaster, PermitType.TandemCoach, PermitType.IspTandemInstructor, PermitType.AffInstructor,
			PermitType.AFFInstructor, PermitType.CourseInstructor, PermitType.Camera, PermitType.Videographer, PermitType.Pilot, PermitType.Rigger
		];

		public record PermitEntry(AggregateID<Permit> PermitID, AggregateID<PersonAggregate> PersonID, PermitInfo PermitInfo, bool IsVoided = false)
		{
			public bool IsExpired => PermitInfo.Expiration != default && PermitInfo.Expiration < Time.Today;
			public bool IsValid => !IsVoided && !IsExpired;
		}

		public record PermitPersonEntry(AggregateID<PersonAggregate> PersonID, Dictionary<AggregateID<Permit>, PermitEntry> Permits)
		{
			/// <summary>His permit of <paramref name="type"/>: a valid one, or if <paramref name="validOnly"/> is false, the newest one even if expired.</summary>
			public PermitEntry GetPermit(PermitType type, bool validOnly = true) =>
				Permits.Values.Where(p => p.PermitInfo.Type == type && !p.IsVoided && (!validOnly || p.IsValid))
					.OrderByDescending(p => p.PermitInfo.Expiration == default ? DateOnly.MaxValue : p.PermitInfo.Expiration).FirstOrDefault();

			public bool HasPermit(PermitType type, bool validOnly = true) => GetPermit(type, validOnly) != null;
			/// <summary>His permits that are valid today (not voided, not expired).</summary>
			public IEnumerable<PermitEntry> CurrentPermits => Permits.Values.Where(p => p.IsValid);
			public bool HasWorkPermit => WorkPermits.Any(t => HasPermit(t));
		}

		readonly Dictionary<AggregateID<PersonAggregate>, PermitPersonEntry> Persons = new();
		readonly Dictionary<AggregateID<Permit>, AggregateID<PersonAggregate>> Owners = new();

		public PermitPersonEntry this[AggregateID<PersonAggregate> personID] => Persons.GetValueOrDefault(personID);

		/// <summary>The valid permit of <paramref name="type"/> of each person who holds one.</summary>
		public IEnumerable<PermitEntry> GetPermittedPersons(PermitType type) => Persons.Values.Select(p => p.GetPermit(type)).Where(p => p != null);

		PermitPersonEntry Of(AggregateID<PersonAggregate> personID) =>
			Persons.TryGetValue(personID, out var entry) ? entry : Persons[personID] = new(personID, new());

		void On(PermitGiven e)
		{
			Owners[e.ID] = e.PersonID;
			Of(e.PersonID).Permits[e.ID] = new(e.ID, e.PersonID, e.Info);
		}

		void On(PermitVoided e)
		{
			if (Owners.TryGetValue(e.ID, out var personID) && Of(personID).Permits.TryGetValue(e.ID, out var permit))
				Of(personID).Permits[e.ID] = permit with { IsVoided = true };
		}

		/// <summary>The merged person's permits go to the person he was merged into.</summary>
		void On(PersonMerged e)
		{
			if (!Persons.Remove(e.MergedPersonID, out var merged)) return;
			foreach (var p in merged.Permits.Values)
			{
				Owners[p.PermitID] = e.ID;
				Of(e.ID).Permits[p.PermitID] = p with { PersonID = e.ID };
			}
		}
	}
}

namespace BC.Permit.Command
{
	public record GivePermit(AggregateID<Permit> ID, AggregateID<PersonAggregate> PersonID, PermitInfo Info) : AggregateCommand<Permit>(ID);
	public record VoidPermit(AggregateID<Permit> ID, string Reason) : AggregateCommand<Permit>(ID);
}

namespace BC.Permit.Event
{
	public record PermitGiven(AggregateID<Permit> ID, AggregateID<PersonAggregate> PersonID, PermitInfo Info) : AggregateEvent<Permit>(ID);
	public record PermitVoided(AggregateID<Permit> ID, string Reason) : AggregateEvent<Permit>(ID);
}
