using ACL.ES;
using BC.Manifest.Gear.Command;
using BC.Manifest.Gear.Event;
using BC.Person.Event;
using PersonAggregate = BC.Person.Person;

namespace BC.Manifest.Gear
{
	/// <summary>How a person pays for the drop zone's rental gear: not at all (own gear), per jump or per day.</summary>
	public enum GearRentalPaymentType { Undefined, PerJump, PerDay }

	/// <summary>Gear of a person: his rental arrangement or a rig of his own.</summary>
	public interface IGearInfo { }

	public record RentalInfo(GearRentalPaymentType PaymentType) : IGearInfo;

	/// <summary>A parachute whose reserve was last packed on <see cref="ReserveRepackDate"/> (the manifest checks it against the reserve's expiration).</summary>
	public abstract record ParachuteInfo(DateOnly ReserveRepackDate) : IGearInfo;

	/// <summary>A rig of the person's own.</summary>
	public record PersonalParachuteInfo(string Name, string Code, DateOnly ReserveRepackDate, DateOnly AadServiceDate) : ParachuteInfo(ReserveRepackDate);

	public class Gear : Aggregate
	{
		bool Exists, IsRemoved;

		IEnumerable<IAggregateMessage> Handle(RegisterGear c)
		{
			Check(!Exists, Tr.GearExists);
			Check(c.PersonID != default, Tr.GearNeedsPerson);
			Validate(c.Info);
			yield return new GearRegistered(c.ID, c.Info, c.PersonID);
		}

		IEnumerable<IAggregateMessage> Handle(ChangeGear c)
		{
			Check(Exists && !IsRemoved, Tr.GearUnknown);
			Validate(c.Info);
			yield return new GearChanged(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(RemoveGear c)
		{
			Check(Exists && !IsRemoved, Tr.GearUnknown);
			yield return new GearRemoved(c.ID, c.Reason);
		}

		static void Validate(IGearInfo info) =>
			Check(info is RentalInfo || info is PersonalParachuteInfo p && (!string.IsNullOrWhiteSpace(p.Name) || !string.IsNullOrWhiteSpace(p.Code)), Tr.RigNeedsName);

		void On(GearRegistered e) => Exists = true;
		void On(GearRemoved e) => IsRemoved = true;
	}

	/// <summary>The gear by person.</summary>
	public class GearProjection : Projection<GearProjection>
	{
		public record GearEntry(AggregateID<Gear> GearID, AggregateID<PersonAggregate> PersonID, IGearInfo GearInfo);

		readonly Dictionary<AggregateID<Gear>, GearEntry> Entries = new();

		/// <summary>The gear of <paramref name="personID"/>, in the order registered.</summary>
		public IEnumerable<GearEntry> this[AggregateID<PersonAggregate> personID] => Entries.Values.Where(e => e.PersonID == personID);

		/// <summary>How <paramref name="personID"/> rents gear; <see cref="GearRentalPaymentType.Undefined"/> if he does not.</summary>
		public GearRentalPaymentType GetRental(AggregateID<PersonAggregate> personID) =>
			this[personID].Select(e => e.GearInfo).OfType<RentalInfo>().LastOrDefault()?.PaymentType ?? GearRentalPaymentType.Undefined;

		void On(GearRegistered e) => Entries[e.ID] = new(e.ID, e.PersonID, e.Info);
		void On(GearChanged e)
		{
			if (Entries.TryGetValue(e.ID, out var entry)) Entries[e.ID] = entry with { GearInfo = e.Info };
		}
		void On(GearRemoved e) => Entries.Remove(e.ID);

		/// <summary>The merged person's gear goes to the person he was merged into.</summary>
		void On(PersonMerged e)
		{
			foreach (var entry in Entries.Values.Where(g => g.PersonID == e.MergedPersonID).ToArray())
				Entries[entry.GearID] = entry with { PersonID = e.ID };
		}
	}
}

namespace BC.Manifest.Gear.Command
{
	public record RegisterGear(AggregateID<Gear> ID, IGearInfo Info, AggregateID<PersonAggregate> PersonID) : AggregateCommand<Gear>(ID);
	public record ChangeGear(AggregateID<Gear> ID, IGearInfo Info) : AggregateCommand<Gear>(ID);
	public record RemoveGear(AggregateID<Gear> ID, string Reason) : AggregateCommand<Gear>(ID);
}

namespace BC.Manifest.Gear.Event
{
	public record GearRegistered(AggregateID<Gear> ID, IGearInfo Info, AggregateID<PersonAggregate> PersonID) : AggregateEvent<Gear>(ID);
	public record GearChanged(AggregateID<Gear> ID, IGearInfo Info) : AggregateEvent<Gear>(ID);
	public record GearRemoved(AggregateID<Gear> ID, string Reason) : AggregateEvent<Gear>(ID);
}
