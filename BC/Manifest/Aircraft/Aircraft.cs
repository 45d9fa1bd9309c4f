using ACL.ES;
using ACL.Sys;
using ACL.Units;
using BC.Manifest.Aircraft.Command;
using BC.Manifest.Aircraft.Event;

namespace BC.Manifest.Aircraft
{
	/// <summary>
	/// An aircraft of the drop zone: its name and registration, the colours its load sheets are shown in, how many jumpers it
	/// takes and in how many columns its load sheet is laid out, its weights, the calls before a start and the time of one load.
	/// </summary>
	public record AircraftInfo(
		string Name,
		string LoadsheetCodePrefix,
		string Registration,
		string Type,
		string TextColor,
		string BackColor,
		int Capacity,
		int LoadsheetColumnCount,
		Weight EmptyWeight,
		Weight MaximumTotalWeight,
		TimeSpan FirstcallOffset,
		TimeSpan BoardingCallOffset,
		TimeSpan CycleTime,
		string Premium);

	/// <summary>An aircraft that loads are flown with; it can be disabled, and removed with a reason.</summary>
	public class Aircraft : Aggregate
	{
		bool Exists;
		bool IsDisabled;
		bool IsRemoved;

		IEnumerable<IAggregateMessage> Handle(RegisterAircraft c)
		{
			Check(!Exists, Tr.AircraftExists);
			Validate(c.Info);
			yield return new AircraftRegistered(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(ChangeAircraft c)
		{
			CheckPresent();
			Validate(c.Info);
			yield return new AircraftChanged(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(DisableAircraft c)
		{
			CheckPresent();
			if (!IsDisabled) yield return new AircraftDisabled(c.ID);
		}

		IEnumerable<IAggregateMessage> Handle(EnableAircraft c)
		{
			CheckPresent();
			if (IsDisabled) yield return new AircraftEnabled(c.ID);
		}

		IEnumerable<IAggregateMessage> Handle(RemoveAircraft c)
		{
			CheckPresent();
			yield return new AircraftRemoved(c.ID, c.Reason);
		}

		void CheckPresent()
		{
			Check(Exists, Tr.AircraftUnknown);
			Check(!IsRemoved, Tr.AircraftIsRemoved);
		}

		static void Validate(AircraftInfo info)
		{
			Check(info != null && !string.IsNullOrWhiteSpace(info.Name), Tr.AircraftNeedsName);
			Check(!string.IsNullOrWhiteSpace(info.Registration), Tr.AircraftNeedsRegistration);
			Check(info.Capacity > 0, Tr.AircraftCapacityMustBePositive);
			Check(info.LoadsheetColumnCount > 0, Tr.AircraftColumnCountMustBePositive);
			Check(info.CycleTime > TimeSpan.Zero, Tr.AircraftCycleTimeMustBePositive);
			Check(info.EmptyWeight.Value >= 0 && info.MaximumTotalWeight.Value >= 0, Tr.AircraftWeightMustNotBeNegative);
			Check(info.MaximumTotalWeight.Value == 0 || info.MaximumTotalWeight >= info.EmptyWeight, Tr.AircraftMtomBelowEmptyWeight);
		}

		void On(AircraftRegistered e) => Exists = true;
		void On(AircraftDisabled e) => IsDisabled = true;
		void On(AircraftEnabled e) => IsDisabled = false;
		void On(AircraftRemoved e) => IsRemoved = true;
	}

	/// <summary>The aircraft that are not removed, in the order they were registered.</summary>
	public class AircraftProjection : EntryProjection<AircraftProjection, Aircraft, AircraftProjection.AircraftEntry>
	{
		public record AircraftEntry(AggregateID<Aircraft> AircraftID, AircraftInfo Info, bool IsDisabled = false) : ISearchable
		{
			public IEnumerable<string> GetPropertyStrings() => [Info.Name, Info.Registration, Info.Type, Info.LoadsheetCodePrefix];

			/// <summary>The name and, after it, the registration, as the aircraft is offered for a jump request.</summary>
			public string GetDisplayString() => string.IsNullOrWhiteSpace(Info.Registration) ? Info.Name : $"{Info.Name} ({Info.Registration})";
		}

		/// <summary>The enabled aircraft whose name, registration, type or code prefix match <paramref name="query"/>.</summary>
		public IEnumerable<AircraftEntry> Search(string query)
		{
			SearchQuery search = query;
			return Entries.Values.Where(e => !e.IsDisabled && search.Matches(e.GetPropertyStrings()));
		}

		void On(AircraftRegistered e) => Entries[e.ID] = new(e.ID, e.Info);
		void On(AircraftChanged e) => Update(e.ID, entry => entry with { Info = e.Info });
		void On(AircraftDisabled e) => Update(e.ID, entry => entry with { IsDisabled = true });
		void On(AircraftEnabled e) => Update(e.ID, entry => entry with { IsDisabled = false });
		void On(AircraftRemoved e) => Entries.Remove(e.ID);
	}
}

namespace BC.Manifest.Aircraft.Command
{
	public record RegisterAircraft(AggregateID<Aircraft> ID, AircraftInfo Info) : AggregateCommand<Aircraft>(ID);
	public record ChangeAircraft(AggregateID<Aircraft> ID, AircraftInfo Info) : AggregateCommand<Aircraft>(ID);
	public record DisableAircraft(AggregateID<Aircraft> ID) : AggregateCommand<Aircraft>(ID);
	public record EnableAircraft(AggregateID<Aircraft> ID) : AggregateCommand<Aircraft>(ID);
	public record RemoveAircraft(AggregateID<Aircraft> ID, string Reason) : AggregateCommand<Aircraft>(ID);
}

namespace BC.Manifest.Aircraft.Event
{
	public record AircraftRegistered(AggregateID<Aircraft> ID, AircraftInfo Info) : AggregateEvent<Aircraft>(ID);
	public record AircraftChanged(AggregateID<Aircraft> ID, AircraftInfo Info) : AggregateEvent<Aircraft>(ID);
	public record AircraftDisabled(AggregateID<Aircraft> ID) : AggregateEvent<Aircraft>(ID);
	public record AircraftEnabled(AggregateID<Aircraft> ID) : AggregateEvent<Aircraft>(ID);
	public record AircraftRemoved(AggregateID<Aircraft> ID, string Reason) : AggregateEvent<Aircraft>(ID);
}
