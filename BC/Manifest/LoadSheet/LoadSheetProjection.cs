using ACL.ES;
using ACL.Sys;
using ACL.Units;
using BC.Manifest.LoadSheet.Event;
using PersonAggregate = BC.Person.Person;

namespace BC.Manifest.LoadSheet
{
	/// <summary>One person in one slot of a load sheet, as the screens show them.</summary>
	public record JumperWrapper(JumperEntry Jumper, LoadSheetEntry LoadSheet, int Slot) : ISearchable
	{
		/// <summary>A search finds the slot by its person's names.</summary>
		public IEnumerable<string> GetPropertyStrings() => Jumper?.Person switch
		{
			ISearchable s => s.GetPropertyStrings(),
			{ } p => [p.Info.FirstName, p.Info.LastName, p.Info.Nickname],
			null => [],
		};

		/// <summary>
		/// A null jumper is a free slot, and these read false, none or null for it.
		/// </summary>
		public bool IsRenting => Jumper?.IsRenting ?? false;
		/// <summary>
		/// Only Normal and PayingJump ride-downs count as riding down.
		/// </summary>
		public bool IsRideDown => Jumper is { RideDownType: JumpRideDownType.Normal or JumpRideDownType.PayingJump };
		public JumpRideDownType RideDownType => Jumper?.RideDownType ?? JumpRideDownType.None;
		public bool IsRequest => Jumper?.IsRequest ?? false;
		public bool IsTeamJump => Jumper?.IsTeamJump ?? false;
		public string TeamName => Jumper?.TeamName;

		/// <summary>The jumper above belongs to the same group (or the same jump).</summary>
		public bool HasTopConnection => Jumper != null && !Jumper.IsFirstInJump || SameGroupAt(-1);

		/// <summary>The jumper below belongs to the same group (or the same jump).</summary>
		public bool HasBottomConnection => Jumper != null && !Jumper.IsLastInJump || SameGroupAt(1);

		/// <summary>The person's weight on the load's day; a jumper takes a parachute up, one who rides down none (the gear keeps no weight).</summary>
		public WeightInfo GetWeight() => new(
			Jumper?.Person?.GetWeightAt(LoadSheet?.Info.Date ?? Time.Today)?.Weight ?? default,
			default,
			Jumper == null || IsRideDown ? 0 : 1);

		/// <summary>
		/// The neighbour is taken in slot order, so a free slot between two group members breaks
		/// the connection.
		/// </summary>
		bool SameGroupAt(int offset)
		{
			// An ungrouped jumper never connects by group.
			if (LoadSheet == null || Jumper == null || Jumper.JumpGroupID == default) return false;
			var jumpers = LoadSheet.GetSortedJumpers().ToList();
			var index = jumpers.FindIndex(w => w.Jumper == Jumper);
			var other = index + offset;
			return index >= 0 && other >= 0 && other < jumpers.Count && jumpers[other].Jumper?.JumpGroupID == Jumper.JumpGroupID;
		}
	}

	/// <summary>What a jumper (or a load) weighs: the person, the rig, and how many parachutes go up.</summary>
	public record WeightInfo(Weight PersonWeight, Weight RigWeight, int ParachuteCount)
	{
		/// <summary>
		/// The parachute count is not part of the total.
		/// </summary>
		public Weight TotalWeight => PersonWeight + RigWeight;

		public static WeightInfo operator +(WeightInfo a, WeightInfo b) =>
			new(a.PersonWeight + b.PersonWeight, a.RigWeight + b.RigWeight, a.ParachuteCount + b.ParachuteCount);
	}

	/// <summary>A jump in its slot on a load sheet, with the group it exits with.</summary>
	public record ScheduledJump(int Slot, IJump Jump, AggregateID<JumpGroup> GroupID);

	/// <summary>A load sheet: its info, the state it was set to (and when), its jumps in their slots.</summary>
	public record LoadSheetEntry(AggregateID<LoadSheet> LoadSheetID, LoadSheetInfo Info) : ISearchable
	{
		/// <summary>A load is the same load in each of its states (screens keep the loads they show and find them again after a change).</summary>
		public virtual bool Equals(LoadSheetEntry other) => other is not null && other.LoadSheetID == LoadSheetID;
		/// <summary>
		/// The hash uses the id only, to match Equals.
		/// </summary>
		public override int GetHashCode() => LoadSheetID.GetHashCode();

		/// <summary>A search finds the load by its code and the names of the persons on it.</summary>
		public IEnumerable<string> GetPropertyStrings() => GetSortedJumpers().SelectMany(w => w.GetPropertyStrings()).Prepend(EffectiveCode);

		public LoadSheetState ManualState { get; init; }
		public TimeOnly? CallTime { get; init; }
		public TimeOnly? TakeOffTime { get; init; }
		public DelayType DelayType { get; init; }
		public TimeSpan Delay { get; init; }
		public ScheduledJump[] ScheduledJumps { get; init; } = [];

		/// <summary>
		/// A load on an unregistered aircraft gives the default id.
		/// </summary>
		public AggregateID<Aircraft.Aircraft> AircraftID => (Info.Aircraft as AircraftIDLink)?.AircraftID ?? default;
		public IEnumerable<IJump> Jumps => ScheduledJumps.Select(j => j.Jump);
		public int UsedSlots => ScheduledJumps.Sum(j => j.Jump.GetNeededSlots());
		public int RemainingSlots => Info.Capacity - UsedSlots;
		public TimeSpan FirstCallOffset => Projection<Aircraft.AircraftProjection>.Instance[AircraftID]?.Info.FirstcallOffset ?? default;
		public bool NoPlannedStart => Info.LoadsheetStart is NoSetStart && TakeOffTime == null && CallTime == null;
		/// <summary>The load's code: the aircraft's prefix and the code given, or the load's number of the day.</summary>
		public string EffectiveCode => EffectiveCodeParts.Prefix + EffectiveCodeParts.ID;

		/// <summary>
		/// With no known aircraft the prefix is empty. A blank code falls back to the load's number
		/// of the day.
		/// </summary>
		public (string Prefix, string ID) EffectiveCodeParts => (
			Projection<Aircraft.AircraftProjection>.Instance[AircraftID]?.Info.LoadsheetCodePrefix ?? "",
			string.IsNullOrWhiteSpace(Info.Code) ? Projection<LoadSheetProjection>.Instance.GetNumberOfDay(this).ToString() : Info.Code);

		/// <summary>The persons on the loads of the same day and location right before and after this one (they may not make it).</summary>
		public AggregateID<PersonAggregate>[] GetSurroundingPersons()
		{
			// Closed loads are left out, and the rest are in projected start order.
			var day = Projection<LoadSheetProjection>.Instance.GetLoadSheetsForDay(Info.Date).Where(l => l.Info.LocationID == Info.LocationID).ToList();
			var index = day.FindIndex(l => l.LoadSheetID == LoadSheetID);
			// A closed load is not in the list and so has no neighbours.
			if (index < 0) return [];
			// A person on both neighbouring loads is listed once.
			return new[] { index - 1, index + 1 }.Where(i => i >= 0 && i < day.Count)
				.SelectMany(i => day[i].GetJumpers()).Distinct().ToArray();
		}

		/// <summary>The persons on the load in the order their jumps were put on it.</summary>
		public IEnumerable<JumperWrapper> GetSortedJumpersByManifestOrder() => ScheduledJumps
			.SelectMany(j => j.Jump.GetJumperEntries(j.GroupID).Select((jumper, i) => new JumperWrapper(jumper, this, j.Slot + i)));

		/// <summary>The jump with this id, or the jumps of the group with this id.</summary>
		public IJump this[AggregateID<IJump> jumpID] => ScheduledJumps.FirstOrDefault(j => j.Jump.JumpID == jumpID)?.Jump;
		/// <summary>
		/// The default id matches no group, so ungrouped jumps are never gathered as one group.
		/// </summary>
		public IEnumerable<AggregateID<IJump>> this[AggregateID<JumpGroup> groupID] =>
			ScheduledJumps.Where(j => j.GroupID == groupID && groupID != default).Select(j => j.Jump.JumpID);

		/// <summary>When the load starts: its take-off, its call, or its planned start put back by its delay.</summary>
		public TimeOnly ProjectedStartTime => TakeOffTime ?? CallTime ?? NonDelayedStartTime.Add(Delay);

		/// <summary>A load that starts one cycle after another one (a turning aircraft).</summary>
		public bool IsTurning => Info.LoadsheetStart is AfterLoadsheet;

		/// <summary>The highest altitude any jump of the load goes to.</summary>
		public Altitude LargestAltitude => Jumps.Select(j => j.JumpAltitude).DefaultIfEmpty().Max();

		/// <summary>What all persons of the load weigh, or nothing while it is empty.</summary>
		public WeightInfo GetTotalWeight() => GetSortedJumpers().Select(w => w.GetWeight()).Aggregate((WeightInfo)null, (sum, w) => sum == null ? w : sum + w);

		/// <summary>The planned time, or one cycle after the load it follows, without the load's own delay.</summary>
		public TimeOnly NonDelayedStartTime => Info.LoadsheetStart switch
		{
			AbsoluteStart a => a.PlannedStart,
			AfterLoadsheet after when Projection<LoadSheetProjection>.Instance[after.LoadSheetID] is { } previous
				=> previous.ProjectedStartTime.Add(previous.Info.CycleTime),
			_ => Info.Date == Time.Today ? Time.NowTime : default,
		};

		/// <summary>The state shown: a load that took off is landing once its cycle time has passed, until the landing is confirmed.</summary>
		public LoadSheetState EffectiveState => ManualState == LoadSheetState.Takeoff && TakeOffTime is { } takeOff
			&& (Info.Date < Time.Today || Info.Date == Time.Today && Time.NowTime >= takeOff.Add(Info.CycleTime))
				? LoadSheetState.Landing
				: ManualState;

		/// <summary>The persons of one jump in their roles (e.g. a jump request not on a load yet).</summary>
		public static IEnumerable<JumperEntry> GetJumpersOfJump(IJump jump, AggregateID<JumpGroup> groupID) => jump.GetJumperEntries(groupID);

		/// <summary>The persons of the jump <paramref name="jumpID"/> of this load in their roles (none if it is not on the load).</summary>
		public IEnumerable<JumperEntry> GetJumpersOfJump(AggregateID<IJump> jumpID) => ScheduledJumps
			.Where(j => j.Jump.JumpID == jumpID)
			.SelectMany(j => j.Jump.GetJumperEntries(j.GroupID));

		/// <summary>Every slot of the load in slot order: the person in it, or no jumper where the slot is free.</summary>
		public IEnumerable<JumperWrapper> GetSortedJumpers()
		{
			// A jump's persons take consecutive slots from its own: a tandem at slot 4 with two
			// persons fills 4 and 5. The lookup keeps every person that lands on one slot.
			var occupied = ScheduledJumps
				.SelectMany(j => j.Jump.GetJumperEntries(j.GroupID).Select((jumper, i) => new JumperWrapper(jumper, this, j.Slot + i)))
				.ToLookup(w => w.Slot);
			// Rows run to the capacity, or further to the last occupied slot: capacity 10 with a
			// person at slot 11 gives 12 rows.
			var end = Math.Max(Info.Capacity, occupied.Count == 0 ? 0 : occupied.Max(g => g.Key) + 1);
			// A free slot shows as a wrapper without a jumper.
			return Enumerable.Range(0, end).SelectMany(slot => occupied.Contains(slot) ? occupied[slot] : [new JumperWrapper(null, this, slot)]);
		}

		/// <summary>The persons of all jumps on the load.</summary>
		public IEnumerable<AggregateID<PersonAggregate>> GetJumpers() => Jumps.SelectMany(j => j.GetPersons()).Where(p => p != default);

		/// <summary>The loads that start after this one, directly or down a chain of loads each starting after the one before.</summary>
		public IEnumerable<AggregateID<LoadSheet>> GetRelativeAttachedLoads()
		{
			// This takes a snapshot of all loads, including closed ones.
			var all = Projection<LoadSheetProjection>.Instance.ToArray();
			var found = new List<AggregateID<LoadSheet>>();
			var next = new Queue<AggregateID<LoadSheet>>([LoadSheetID]);
			while (next.TryDequeue(out var id))
				foreach (var l in all.Where(l => l.Info.LoadsheetStart is AfterLoadsheet a && a.LoadSheetID == id && !found.Contains(l.LoadSheetID)))
				{
					found.Add(l.LoadSheetID);
					next.Enqueue(l.LoadSheetID);
				}
			return found;
		}

		/// <summary>The persons of the other jumps on the load (all but <paramref name="exceptJumpID"/>).</summary>
		public IEnumerable<AggregateID<PersonAggregate>> GetJumpers(AggregateID<IJump> exceptJumpID) =>
			Jumps.Where(j => j.JumpID != exceptJumpID).SelectMany(j => j.GetPersons()).Where(p => p != default);
	}

	/// <summary>The load sheets of all days, as their events left them.</summary>
	public partial class LoadSheetProjection : EntryProjection<LoadSheetProjection, LoadSheet, LoadSheetEntry>
	{
		/// <summary>How many load sheets the day has, closed ones too (the booking screen prepares a day's manifest only once).</summary>
		public int GetLoadSheetCount(DateOnly date) => Entries.Values.Count(l => l.Info.Date == date);

		/// <summary>
		/// Closed loads are left out.
		/// </summary>
		public IEnumerable<LoadSheetEntry> GetLoadSheetsForDay(DateOnly date) =>
			Entries.Values.Where(l => l.Info.Date == date && l.ManualState != LoadSheetState.Closed).OrderBy(l => l.ProjectedStartTime);

		/// <summary>The loads of a day per aircraft (the hangar clock and the timeline show one row each), each in start order.</summary>
		public IEnumerable<(AggregateID<Aircraft.Aircraft> Aircraft, Aircraft.AircraftProjection.AircraftEntry Entry, LoadSheetEntry[] Loadsheets)> GetLoadSheetsForDay2(DateOnly date) =>
			GetLoadSheetsForDay(date)
				.GroupBy(l => l.AircraftID)
				.Select(g => (g.Key, Projection<Aircraft.AircraftProjection>.Instance[g.Key], g.ToArray()));

		/// <summary>The registered aircraft that fly the loads of <paramref name="date"/>.</summary>
		public IEnumerable<AggregateID<Aircraft.Aircraft>> GetAircraftForDay(DateOnly date) =>
			GetLoadSheetsForDay(date).Select(l => l.Info.Aircraft).OfType<AircraftIDLink>().Select(a => a.AircraftID).Distinct();

		/// <summary>Whether the person is also on another load of the same day that is in the air at the same time (starts within one cycle of this one).</summary>
		public bool IsPersonFlyingTwice(AggregateID<LoadSheet> loadSheetID, AggregateID<PersonAggregate> personID)
		{
			// An unknown load or the default person never counts as flying twice.
			if (personID == default || this[loadSheetID] is not { } load) return false;
			// Landed and closed loads are ignored, and the window is the longer of the two cycles.
			// With cycles of 20 and 30 minutes, starts 25 minutes apart count and starts 30
			// minutes apart do not.
			return GetLoadSheetsForDay(load.Info.Date).Any(l => l.LoadSheetID != loadSheetID
				&& l.ManualState is not (LoadSheetState.Landed or LoadSheetState.Closed)
				&& l.GetJumpers().Contains(personID)
				&& Math.Abs((l.ProjectedStartTime.ToTimeSpan() - load.ProjectedStartTime.ToTimeSpan()).TotalMinutes) < Math.Max(load.Info.CycleTime.TotalMinutes, l.Info.CycleTime.TotalMinutes));
		}

		/// <summary>The loads a person was on, with their slots.</summary>
		public IEnumerable<JumperWrapper> GetJumps(AggregateID<PersonAggregate> personID) =>
			Entries.Values.SelectMany(l => l.GetSortedJumpers()).Where(w => w.Jumper?.PersonID == personID && personID != default);

		/// <summary>The day of the person's last load that took off.</summary>
		public DateOnly? GetLastJumpDate(AggregateID<PersonAggregate> personID) => Entries.Values
			.Where(l => l.ManualState is LoadSheetState.Takeoff or LoadSheetState.Landed && l.GetJumpers().Contains(personID))
			.Select(l => (DateOnly?)l.Info.Date)
			.Max();

		/// <summary>The number of a load among the loads of its day and location (1 for the first opened).</summary>
		internal int GetNumberOfDay(LoadSheetEntry entry) =>
			Entries.Values.Where(l => l.Info.Date == entry.Info.Date && l.Info.LocationID == entry.Info.LocationID)
				.TakeWhile(l => l.LoadSheetID != entry.LoadSheetID).Count() + 1;

		/// <summary>
		/// Opening replaces any entry with the same id.
		/// </summary>
		void On(LoadSheetOpened e) => Entries[e.ID] = new(e.ID, e.LoadSheet);
		void On(LoadSheetChanged e) => Update(e.ID, l => l with { Info = e.LoadSheet });

		/// <summary>
		/// Inactive clears both times. FirstCall keeps the earlier call time when none is given and
		/// clears take-off. Takeoff without a time uses the current time. Other states keep both
		/// times.
		/// </summary>
		void On(LoadSheetStateSet e) => Update(e.ID, l => e.State switch
		{
			LoadSheetState.Inactive => l with { ManualState = e.State, CallTime = null, TakeOffTime = null },
			LoadSheetState.FirstCall => l with { ManualState = e.State, CallTime = e.Time ?? l.CallTime, TakeOffTime = null },
			LoadSheetState.Takeoff => l with { ManualState = e.State, TakeOffTime = e.Time ?? Time.NowTime },
			_ => l with { ManualState = e.State },
		});

		void On(LoadSheetDelayTypeSet e) => Update(e.ID, l => l with { DelayType = e.DelayType });
		/// <summary>
		/// Delays add up, and a removal subtracts the given amount.
		/// </summary>
		void On(LoadSheetDelayAdded e) => Update(e.ID, l => l with { Delay = l.Delay + e.Delay });
		void On(LoadSheetDelayRemoved e) => Update(e.ID, l => l with { Delay = l.Delay - e.Delay });
		void On(LoadSheetDelayCleared e) => Update(e.ID, l => l with { Delay = TimeSpan.Zero });
		/// <summary>
		/// A closed load stays in the projection, and queries filter it out where needed.
		/// </summary>
		void On(LoadSheetClosed e) => Update(e.ID, l => l with { ManualState = LoadSheetState.Closed });

		/// <summary>
		/// A scheduled jump starts ungrouped, and a later JumpsGrouped event sets its group.
		/// </summary>
		void On(JumpScheduled e) => Update(e.ID, l => l with { ScheduledJumps = l.ScheduledJumps.Append(new(e.Slot, e.Jump, default)).ToArray() });
		void On(JumpChanged e) => Update(e.ID, l => l with { ScheduledJumps = l.ScheduledJumps.Select(j => j.Jump.JumpID == e.Jump.JumpID ? j with { Jump = e.Jump } : j).ToArray() });
		void On(JumpsRemoved e) => Update(e.ID, l => l with { ScheduledJumps = l.ScheduledJumps.Where(j => !e.JumpIDs.Contains(j.Jump.JumpID)).ToArray() });
		void On(JumpsGrouped e) => Update(e.ID, l => l with
		{
			ScheduledJumps = l.ScheduledJumps.Select(j => e.JumpIDs.Contains(j.Jump.JumpID) ? j with { GroupID = e.GroupID } : j).ToArray()
		});
		/// <summary>The merged person's jumps become those of the person he was merged into.</summary>
		void On(BC.Person.Event.PersonMerged e)
		{
			// The merged person's id becomes the surviving one, the event's id. Other ids stay as
			// they are.
			AggregateID<PersonAggregate> P(AggregateID<PersonAggregate> p) => p == e.MergedPersonID ? e.ID : p;
			JumperInfo J(JumperInfo j) => j with { PersonID = P(j.PersonID) };
			StaffMemberInfo S(StaffMemberInfo s) => s with { PersonID = P(s.PersonID) };
			// Jump types not listed here keep their persons unchanged.
			IJump Of(IJump jump) => jump switch
			{
				SportJumpInfo s => s with { Jumper = J(s.Jumper), PayableBy = P(s.PayableBy) },
				AffJumpInfo a => a with { InstructorInfo = new(a.InstructorInfo.Instructors.Select(S).ToArray()), StudentInfo = new(a.StudentInfo.Students.Select(J).ToArray()) },
				TandemInstructorTrainingJumpInfo t => t with { InstructorInfo = new(t.InstructorInfo.Instructors.Select(S).ToArray()), StudentInfo = new(t.StudentInfo.Students.Select(J).ToArray()) },
				TandemJumpInfo t => t with { Instructor = S(t.Instructor), Videographer = S(t.Videographer) },
				ObserverInfo o => o with { Observer = new(P(o.Observer.PersonID)) },
				SpecialtyJumpInfo s => s with { Jumper = J(s.Jumper) },
				TeamJumpInfo t => t with { TeamMembers = t.TeamMembers.Select(m => m with { PersonID = P(m.PersonID) }).ToArray() },
				_ => jump
			};
			// Every load is rewritten, whether or not the merged person is on it.
			foreach (var load in Entries.Values.ToArray())
				Update(load.LoadSheetID, l => l with { ScheduledJumps = l.ScheduledJumps.Select(j => j with { Jump = Of(j.Jump) }).ToArray() });
		}

		void On(JumpsRemovedFromGroup e) => Update(e.ID, l => l with
		{
			ScheduledJumps = l.ScheduledJumps.Select(j => e.JumpIDs.Contains(j.Jump.JumpID) ? j with { GroupID = default } : j).ToArray()
		});
	}
}
