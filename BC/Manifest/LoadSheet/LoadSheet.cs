using ACL.ES;
using ACL.Sys;
using BC.Manifest.LoadSheet.Command;
using BC.Manifest.LoadSheet.Event;
using PersonAggregate = BC.Person.Person;

namespace BC.Manifest.LoadSheet
{
	/// <summary>
	/// Where a load sits in the day's order: the state it was put in by hand; <c>OnCall</c>/<c>Boarding</c>, <c>TakenOff</c>/<c>Flying</c>
	/// are the load boards' names of the same states.
	/// </summary>
	public enum LoadSheetState
	{
		Inactive,
		FirstCall,
		OnCall = FirstCall,
		Boarding = FirstCall,
		Takeoff,
		TakenOff = Takeoff,
		Flying = Takeoff,
		Landing,
		Landed,
		LandingConfirmed,
		Closed,
	}

	/// <summary>When a load starts: at a planned time, one cycle after another load, or not set yet (a load being built).</summary>
	public interface ILoadSheetStart { }
	public record AbsoluteStart(TimeOnly PlannedStart) : ILoadSheetStart;
	public record AfterLoadsheet(AggregateID<LoadSheet> LoadSheetID) : ILoadSheetStart
	{
		public AggregateID<LoadSheet> LoadsheetID => LoadSheetID;
	}
	public record NoSetStart : ILoadSheetStart;

	/// <summary>
	/// A load: the location and day it flies, its code, how many slots it has (the copilot may take one), its columns on the sheet, pilot
	/// and copilot, its start, the time one cycle takes, the aircraft, a premium and how ride-downs are counted.
	/// </summary>
	public record LoadSheetInfo(
		AggregateID<Location.Location> LocationID,
		string Code,
		int Capacity,
		bool CapacityReducedByCopilot,
		int ColumnCount,
		AggregateID<PersonAggregate> PilotID,
		AggregateID<PersonAggregate> CoPilotID,
		DateOnly Date,
		ILoadSheetStart LoadsheetStart,
		TimeSpan CycleTime,
		IAircraftLink Aircraft,
		string Premium = null,
		BC.LoadSheet.RideDownType RideDownType = default);

	/// <summary>Why a load is held back: no delay, refuelling, waiting (e.g. weather) or stopped.</summary>
	/// <summary>Why a load waits; on a refuel stop the aircraft proceeds without passengers.</summary>
	/// <summary>The timeline's names: <c>None</c>, <c>Positive</c> (a refuel stop, planned), <c>Weather</c> (waiting), <c>Negative</c> (stopped).</summary>
	public enum DelayType { NoDelay, Refuel, Wait, Stop, ProceedsWithoutPassengers = Refuel, None = NoDelay, Positive = Refuel, Weather = Wait, Negative = Stop }

	/// <summary>The manifest settings a load sheet checks jumps against (from <c>ManifestConfigInfo.GetLoadSheetSettings</c>).</summary>
	public record LoadSheetSettings(int MaxObserversPerLoad, bool ObserverUsesCoPilotSlot);

	/// <summary>
	/// A load sheet: opened for an aircraft with a number of slots, jumps are scheduled into its slots (never more than it has, a person
	/// once), grouped and removed; it is put on call, takes off and lands. A landed load is not changed any more.
	/// </summary>
	public partial class LoadSheet : Aggregate
	{
		bool Exists;
		LoadSheetInfo Info;
		LoadSheetState State;
		DelayType DelayType;
		readonly Dictionary<AggregateID<IJump>, IJump> Jumps = new();

		int UsedSlots => Jumps.Values.Sum(j => j.GetNeededSlots());

		IEnumerable<IAggregateMessage> Handle(OpenLoadSheet c)
		{
			Check(!Exists, Tr.LoadSheetExists);
			Validate(c.LoadSheet);
			yield return new LoadSheetOpened(c.ID, c.LoadSheet);
		}

		IEnumerable<IAggregateMessage> Handle(ChangeLoadSheet c)
		{
			CheckOpen();
			Validate(c.LoadSheet);
			Check(UsedSlots <= c.LoadSheet.Capacity, Tr.LoadSheetTooManyJumpersForCapacity);
			yield return new LoadSheetChanged(c.ID, c.LoadSheet);
		}

		IEnumerable<IAggregateMessage> Handle(SetLoadSheetState c)
		{
			Check(Exists, Tr.LoadSheetUnknown);
			Check(State != c.State, Tr.LoadSheetAlreadyInState);
			Check(State != LoadSheetState.Landed, Tr.LoadSheetLanded);
			Check(State != LoadSheetState.Closed, Tr.LoadSheetClosed);
			Check(c.State is LoadSheetState.Inactive or LoadSheetState.FirstCall or LoadSheetState.Takeoff or LoadSheetState.Landed, Tr.LoadSheetStateNotSettable);
			Check(c.State != LoadSheetState.Landed || State == LoadSheetState.Takeoff, Tr.LoadSheetLandsOnlyAfterTakeoff);
			Check(c.State != LoadSheetState.Takeoff || UsedSlots > 0, Tr.LoadSheetTakesOffEmpty);
			yield return new LoadSheetStateSet(c.ID, c.State, c.Time);
		}

		IEnumerable<IAggregateMessage> Handle(ScheduleJump c)
		{
			CheckOpen();
			Check(c.Jump != null && c.Jump.JumpID != default, Tr.JumpMissing);
			Check(!Jumps.ContainsKey(c.Jump.JumpID), Tr.JumpAlreadyOnLoad);
			Check(c.Slot >= 0, Tr.JumpSlotInvalid);
			Check(UsedSlots + c.Jump.GetNeededSlots() <= Info.Capacity, Tr.LoadSheetFull);
			var persons = c.Jump.GetPersons().Where(p => p != default).ToArray();
			Check(persons.Distinct().Count() == persons.Length
				&& !Jumps.Values.SelectMany(j => j.GetPersons()).Intersect(persons).Any(), Tr.PersonAlreadyOnLoad);
			if (c.Jump.GetJumpType() == BC.LoadSheet.JumpType.Observer && c.Settings is { MaxObserversPerLoad: >= 0 } s)
				Check(Jumps.Values.Count(j => j.GetJumpType() == BC.LoadSheet.JumpType.Observer) < s.MaxObserversPerLoad, Tr.TooManyObservers);
			yield return new JumpScheduled(c.ID, c.Slot, c.Jump);
		}

		IEnumerable<IAggregateMessage> Handle(ChangeJump c)
		{
			CheckOpen();
			Check(c.Jump != null && Jumps.ContainsKey(c.Jump.JumpID), Tr.JumpNotOnLoad);
			var others = Jumps.Values.Where(j => j.JumpID != c.Jump.JumpID).ToArray();
			Check(others.Sum(j => j.GetNeededSlots()) + c.Jump.GetNeededSlots() <= Info.Capacity, Tr.LoadSheetFull);
			var persons = c.Jump.GetPersons().Where(p => p != default).ToArray();
			Check(persons.Distinct().Count() == persons.Length
				&& !others.SelectMany(j => j.GetPersons()).Intersect(persons).Any(), Tr.PersonAlreadyOnLoad);
			yield return new JumpChanged(c.ID, c.Jump);
		}

		IEnumerable<IAggregateMessage> Handle(RemoveJumps c)
		{
			CheckOpen();
			Check(c.JumpIDs is { Length: > 0 } && c.JumpIDs.All(Jumps.ContainsKey), Tr.JumpNotOnLoad);
			yield return new JumpsRemoved(c.ID, c.JumpIDs, c.Reason);
		}

		IEnumerable<IAggregateMessage> Handle(GroupJumps c)
		{
			CheckOpen();
			Check(c.JumpIDs is { Length: > 1 } && c.JumpIDs.All(Jumps.ContainsKey), Tr.JumpGroupNeedsTwoJumps);
			var scheduled = Projection<LoadSheetProjection>.Instance[c.ID].ScheduledJumps;
			var groupIDs = scheduled.Where(j => j.GroupID != default && c.JumpIDs.Contains(j.Jump.JumpID)).Select(j => j.GroupID).ToArray();
			var jumpIDs = c.JumpIDs.Union(scheduled.Where(j => groupIDs.Contains(j.GroupID)).Select(j => j.Jump.JumpID)).ToArray();
			yield return new JumpsGrouped(c.ID, groupIDs.FirstOrDefault(AggregateID<JumpGroup>.Create()), jumpIDs, c.IsManual);
		}

		IEnumerable<IAggregateMessage> Handle(RemoveJumpsFromGroup c)
		{
			CheckOpen();
			Check(c.JumpIDs is { Length: > 0 } && c.JumpIDs.All(Jumps.ContainsKey), Tr.JumpNotOnLoad);
			yield return new JumpsRemovedFromGroup(c.ID, c.JumpIDs);
		}

		IEnumerable<IAggregateMessage> Handle(SetLoadSheetDelayType c)
		{
			CheckOpen();
			if (c.DelayType != DelayType) yield return new LoadSheetDelayTypeSet(c.ID, c.DelayType);
		}

		IEnumerable<IAggregateMessage> Handle(AddLoadSheetDelay c)
		{
			CheckOpen();
			Check(c.Delay > TimeSpan.Zero, Tr.LoadSheetDelayMustBePositive);
			yield return new LoadSheetDelayAdded(c.ID, c.Delay);
		}

		IEnumerable<IAggregateMessage> Handle(RemoveLoadSheetDelay c)
		{
			CheckOpen();
			Check(c.Delay > TimeSpan.Zero, Tr.LoadSheetDelayMustBePositive);
			yield return new LoadSheetDelayRemoved(c.ID, c.Delay);
		}

		IEnumerable<IAggregateMessage> Handle(ClearLoadSheetDelay c)
		{
			CheckOpen();
			yield return new LoadSheetDelayCleared(c.ID);
		}

		IEnumerable<IAggregateMessage> Handle(CloseLoadSheet c)
		{
			CheckOpen();
			Check(State is LoadSheetState.Inactive or LoadSheetState.FirstCall, Tr.LoadSheetFlownCannotBeClosed);
			yield return new LoadSheetClosed(c.ID, c.Reason);
		}

		void CheckOpen()
		{
			Check(Exists, Tr.LoadSheetUnknown);
			Check(State != LoadSheetState.Landed, Tr.LoadSheetLanded);
			Check(State != LoadSheetState.Closed, Tr.LoadSheetClosed);
		}

		static void Validate(LoadSheetInfo info)
		{
			Check(info != null && info.LocationID != default, Tr.LoadSheetNeedsLocation);
			Check(info.Capacity > 0, Tr.LoadSheetCapacityMustBePositive);
			Check(info.Date != default, Tr.LoadSheetNeedsDate);
			Check(info.LoadsheetStart != null, Tr.LoadSheetNeedsStart);
		}

		void On(LoadSheetOpened e) { Exists = true; Info = e.LoadSheet; }
		void On(LoadSheetChanged e) => Info = e.LoadSheet;
		void On(LoadSheetStateSet e) => State = e.State;
		void On(LoadSheetDelayTypeSet e) => DelayType = e.DelayType;
		void On(LoadSheetClosed e) => State = LoadSheetState.Closed;
		void On(JumpScheduled e) => Jumps[e.Jump.JumpID] = e.Jump;
		void On(JumpChanged e) => Jumps[e.Jump.JumpID] = e.Jump;
		void On(JumpsRemoved e) { foreach (var id in e.JumpIDs) Jumps.Remove(id); }
	}
}

namespace BC.Manifest.LoadSheet.Command
{
	public record OpenLoadSheet(AggregateID<LoadSheet> ID, LoadSheetInfo LoadSheet) : AggregateCommand<LoadSheet>(ID);
	public record ChangeLoadSheet(AggregateID<LoadSheet> ID, LoadSheetInfo LoadSheet, LoadSheetSettings Settings) : AggregateCommand<LoadSheet>(ID);
	/// <summary>Puts a load on call (with the call time), takes it off (with the take-off time), cancels either, or confirms its landing.</summary>
	public record SetLoadSheetState(AggregateID<LoadSheet> ID, LoadSheetState State, TimeOnly? Time) : AggregateCommand<LoadSheet>(ID);
	public record ScheduleJump(AggregateID<LoadSheet> ID, int Slot, IJump Jump, LoadSheetSettings Settings) : AggregateCommand<LoadSheet>(ID);
	/// <summary>Puts the changed jump (same jump id) in place of the jump on the load, in its slot and group.</summary>
	public record ChangeJump(AggregateID<LoadSheet> ID, IJump Jump) : AggregateCommand<LoadSheet>(ID);
	public record RemoveJumps(AggregateID<LoadSheet> ID, AggregateID<IJump>[] JumpIDs, string Reason = null) : AggregateCommand<LoadSheet>(ID);
	public record GroupJumps(AggregateID<LoadSheet> ID, AggregateID<IJump>[] JumpIDs, bool IsManual) : AggregateCommand<LoadSheet>(ID);
	public record RemoveJumpsFromGroup(AggregateID<LoadSheet> ID, AggregateID<IJump>[] JumpIDs) : AggregateCommand<LoadSheet>(ID);
	public record SetLoadSheetDelayType(AggregateID<LoadSheet> ID, DelayType DelayType) : AggregateCommand<LoadSheet>(ID);
	public record AddLoadSheetDelay(AggregateID<LoadSheet> ID, TimeSpan Delay) : AggregateCommand<LoadSheet>(ID);
	public record RemoveLoadSheetDelay(AggregateID<LoadSheet> ID, TimeSpan Delay) : AggregateCommand<LoadSheet>(ID);
	public record ClearLoadSheetDelay(AggregateID<LoadSheet> ID) : AggregateCommand<LoadSheet>(ID);
	/// <summary>Takes a load that has not flown off the day.</summary>
	public record CloseLoadSheet(AggregateID<LoadSheet> ID, string Reason) : AggregateCommand<LoadSheet>(ID);
}

namespace BC.Manifest.LoadSheet.Event
{
	public record LoadSheetOpened(AggregateID<LoadSheet> ID, LoadSheetInfo LoadSheet) : AggregateEvent<LoadSheet>(ID);
	public record LoadSheetChanged(AggregateID<LoadSheet> ID, LoadSheetInfo LoadSheet) : AggregateEvent<LoadSheet>(ID);
	public record LoadSheetStateSet(AggregateID<LoadSheet> ID, LoadSheetState State, TimeOnly? Time) : AggregateEvent<LoadSheet>(ID);
	public record JumpScheduled(AggregateID<LoadSheet> ID, int Slot, IJump Jump) : AggregateEvent<LoadSheet>(ID);
	public record JumpChanged(AggregateID<LoadSheet> ID, IJump Jump) : AggregateEvent<LoadSheet>(ID);
	public record JumpsRemoved(AggregateID<LoadSheet> ID, AggregateID<IJump>[] JumpIDs, string Reason) : AggregateEvent<LoadSheet>(ID);
	public record JumpsGrouped(AggregateID<LoadSheet> ID, AggregateID<JumpGroup> GroupID, AggregateID<IJump>[] JumpIDs, bool IsManual) : AggregateEvent<LoadSheet>(ID);
	public record JumpsRemovedFromGroup(AggregateID<LoadSheet> ID, AggregateID<IJump>[] JumpIDs) : AggregateEvent<LoadSheet>(ID);
	public record LoadSheetDelayTypeSet(AggregateID<LoadSheet> ID, DelayType DelayType) : AggregateEvent<LoadSheet>(ID);
	public record LoadSheetDelayAdded(AggregateID<LoadSheet> ID, TimeSpan Delay) : AggregateEvent<LoadSheet>(ID);
	public record LoadSheetDelayRemoved(AggregateID<LoadSheet> ID, TimeSpan Delay) : AggregateEvent<LoadSheet>(ID);
	public record LoadSheetDelayCleared(AggregateID<LoadSheet> ID) : AggregateEvent<LoadSheet>(ID);
	public record LoadSheetClosed(AggregateID<LoadSheet> ID, string Reason) : AggregateEvent<LoadSheet>(ID);
}
