using ACL.ES;
using BC.Manifest.JumpRequest;
using BC.Manifest.LoadSheet.Command;
using BC.Manifest.LoadSheet.Event;
using PersonAggregate = BC.Person.Person;

namespace BC.Manifest.LoadSheet
{
	/// <summary>
	/// Moving jumps: within a load to another slot, from one load to another (or copies of them), and a jumper's requested group onto a
	/// load. A moved group stays a group; neither load may have landed or been removed.
	/// </summary>
	public partial class LoadSheet
	{
		IEnumerable<IAggregateMessage> Handle(MoveJumpsInSameLoad c)
		{
			CheckOpen();
			Check(c.JumpID != default && Jumps.ContainsKey(c.JumpID), Tr.JumpNotOnLoad);
			// The jump must fit whole within the capacity: from slot 8, a jump needing 2 slots
			// fits a capacity of 10.
			Check(c.Slot >= 0 && c.Slot + Jumps[c.JumpID].GetNeededSlots() <= Info.Capacity, Tr.JumpSlotInvalid);
			yield return new JumpMovedInSameLoad(c.ID, c.Slot, c.JumpID);
		}

		IEnumerable<IAggregateMessage> Handle(MoveJumps c)
		{
			var jumps = CheckTransfer(c.ID, c.Slot, c.FromLoadSheetID, c.JumpGroups, c.Settings);
			// The jumps leave the source load before they are placed here.
			yield return new JumpsRemoved(c.FromLoadSheetID, jumps.Select(j => j.JumpID).ToArray(), Tr.JumpsMovedToOtherLoad);
			foreach (var e in Place(c.ID, c.Slot, c.JumpGroups.Select(g => (g.GroupID, g.Jumps)))) yield return e;
		}

		IEnumerable<IAggregateMessage> Handle(CopyJumps c)
		{
			// Only tandems linked to a booking, by a link other than a waiver, are refused.
			// Unlinked tandems may be copied.
			Check(!(c.JumpGroups ?? []).SelectMany(g => g.Jumps ?? []).Any(j => j is TandemJumpInfo { TandemJumpLink: not null and not WaiverLink }),
				Tr.BookedTandemCannotBeCopied);
			CheckTransfer(c.ID, c.Slot, c.FromLoadSheetID, c.JumpGroups, c.Settings);
			// Copies get new jump ids. A grouped copy gets a new group, and an ungrouped one stays
			// ungrouped.
			var copies = c.JumpGroups
				.Select(g => (GroupID: g.GroupID == default ? default : AggregateID<JumpGroup>.Create(),
					Jumps: g.Jumps.Select(j => WithJumpID(j, AggregateID<IJump>.Create())).ToArray()));
			// This is made an array so each copy's new ids are created once.
			foreach (var e in Place(c.ID, c.Slot, copies.ToArray())) yield return e;
		}

		IEnumerable<IAggregateMessage> Handle(ScheduleRequestedGroup c)
		{
			CheckOpen();
			Check(Projection<JumpRequestProjection>.Instance[c.JumpRequestID] != null, Tr.JumpRequestUnknown);
			// The request may not already be on a load that is not closed.
			Check(Projection<LoadSheetProjection>.Instance[c.JumpRequestID] == null, Tr.JumpRequestAlreadyOnLoad);
			Check(c.Jumps is { Length: > 0 } && c.Jumps.All(j => j != null && j.JumpID != default), Tr.JumpMissing);
			Check(c.Slot >= 0, Tr.JumpSlotInvalid);
			// Without settings, the observer limit is not checked.
			CheckRoomFor(c.Jumps, null);
			foreach (var e in Place(c.ID, c.Slot, [(c.JumpGroupID, c.Jumps)])) yield return e;
			// This comes after the JumpScheduled events its ids refer to.
			yield return new RequestedGroupScheduled(c.ID, c.JumpRequestID, c.Jumps.Select(j => j.JumpID).ToArray());
		}

		/// <summary>The jumps to move or copy from <paramref name="fromID"/>: all on that load, which is still open, and room for them here.</summary>
		IJump[] CheckTransfer(AggregateID<LoadSheet> id, int slot, AggregateID<LoadSheet> fromID, JumpGroup[] groups, LoadSheetSettings settings)
		{
			CheckOpen();
			Check(fromID != default && fromID != id, Tr.JumpsMoveToOtherLoad);
			var from = Projection<LoadSheetProjection>.Instance[fromID];
			// The source load must exist and be neither landed nor closed.
			Check(from != null && from.ManualState is not (LoadSheetState.Landed or LoadSheetState.Closed), Tr.LoadSheetLanded);
			var jumps = (groups ?? []).SelectMany(g => g.Jumps ?? []).ToArray();
			Check(jumps.Length > 0 && jumps.All(j => j != null && from[j.JumpID] != null), Tr.JumpNotOnLoad);
			// The jumps must fit from the given slot on. CheckRoomFor then tests the free slots of
			// the whole load.
			Check(slot >= 0 && slot + jumps.Sum(j => j.GetNeededSlots()) <= Info.Capacity, Tr.JumpSlotInvalid);
			CheckRoomFor(jumps, settings);
			return jumps;
		}

		/// <summary>The jumps fit into the free slots, none of their persons is on this load, and the observers stay within the limit.</summary>
		void CheckRoomFor(IJump[] jumps, LoadSheetSettings settings)
		{
			// This counts all slots in use anywhere on the load, not only those from the target
			// slot.
			Check(UsedSlots + jumps.Sum(j => j.GetNeededSlots()) <= Info.Capacity, Tr.LoadSheetFull);
			var persons = jumps.SelectMany(j => j.GetPersons()).Where(p => p != default).ToArray();
			// No person may appear twice among the jumps or already be on this load. Empty roles
			// with default ids are ignored.
			Check(persons.Distinct().Count() == persons.Length
				&& !Jumps.Values.SelectMany(j => j.GetPersons()).Intersect(persons).Any(), Tr.PersonAlreadyOnLoad);
			Check(jumps.All(j => !Jumps.ContainsKey(j.JumpID)), Tr.JumpAlreadyOnLoad);
			// A negative limit means no observer limit.
			if (settings is { MaxObserversPerLoad: >= 0 } s)
				Check(Jumps.Values.Concat(jumps).Count(j => j.GetJumpType() == BC.LoadSheet.JumpType.Observer) <= s.MaxObserversPerLoad, Tr.TooManyObservers);
		}

		/// <summary>The jumps one after another from <paramref name="slot"/>; a group of more than one jump is grouped again.</summary>
		IEnumerable<IAggregateMessage> Place(AggregateID<LoadSheet> id, int slot, IEnumerable<(AggregateID<JumpGroup> GroupID, IJump[] Jumps)> groups)
		{
			foreach (var (groupID, jumps) in groups)
			{
				foreach (var jump in jumps)
				{
					yield return new JumpScheduled(id, slot, jump);
					// Each jump takes the slots after the one before it: from slot 3, jumps
					// needing 2 and 1 slots go to 3 and 5.
					slot += jump.GetNeededSlots();
				}
				// A single jump is not grouped.
				if (groupID != default && jumps.Length > 1)
					yield return new JumpsGrouped(id, groupID, jumps.Select(j => j.JumpID).ToArray(), false);
			}
		}

		/// <summary>The same jump under another id (a copy on another load).</summary>
		static IJump WithJumpID(IJump jump, AggregateID<IJump> id) => jump switch
		{
			SportJumpInfo j => j with { JumpID = id },
			AffJumpInfo j => j with { JumpID = id },
			TandemJumpInfo j => j with { JumpID = id },
			ObserverInfo j => j with { JumpID = id },
			SpecialtyJumpInfo j => j with { JumpID = id },
			TandemInstructorTrainingJumpInfo j => j with { JumpID = id },
			TeamJumpInfo j => j with { JumpID = id },
			_ => throw Reject(Tr.JumpCannotBeCopied),
		};
	}

	public partial class LoadSheetProjection
	{
		readonly Dictionary<AggregateID<JumpRequest.JumpRequest>, AggregateID<IJump>[]> RequestJumps = new();

		/// <summary>The load that the jumps of the request <paramref name="requestID"/> are on (null while none is on a load).</summary>
		public LoadSheetEntry? this[AggregateID<JumpRequest.JumpRequest> requestID] => RequestJumps.TryGetValue(requestID, out var ids)
			? Entries.Values.FirstOrDefault(l => l.ManualState != LoadSheetState.Closed && l.ScheduledJumps.Any(j => ids.Contains(j.Jump.JumpID)))
			: null;

		void On(RequestedGroupScheduled e) => RequestJumps[e.JumpRequestID] = e.JumpIDs;

		/// <summary>The jump takes the slot; the jumps from there on move down behind it as far as they would overlap.</summary>
		void On(JumpMovedInSameLoad e) => Update(e.ID, l =>
		{
			var moved = l.ScheduledJumps.FirstOrDefault(j => j.Jump.JumpID == e.JumpID);
			// A jump no longer on the load leaves the load unchanged.
			if (moved == null) return l;
			var others = l.ScheduledJumps.Where(j => j != moved).OrderBy(j => j.Slot).ToList();
			var before = others.Where(j => j.Slot < e.Slot);
			var after = others.Where(j => j.Slot >= e.Slot);
			var result = new List<ScheduledJump>(before);
			// Jumps before the target keep their slots, and later ones only move down. With A at 0
			// needing 2 and B at 3, moving C to slot 1 puts C at 2, since A still holds 1, and B
			// stays at 3.
			var next = before.Select(j => j.Slot + j.Jump.GetNeededSlots()).Append(e.Slot).Max();
			foreach (var j in after.Prepend(moved with { Slot = e.Slot }))
			{
				var slot = Math.Max(j.Slot, next);
				result.Add(j with { Slot = slot });
				next = slot + j.Jump.GetNeededSlots();
			}
			return l with { ScheduledJumps = result.OrderBy(j => j.Slot).ToArray() };
		});
	}
}

namespace BC.Manifest.LoadSheet.Command
{
	/// <summary>Moves a jump of the load to another slot of the same load.</summary>
	public record MoveJumpsInSameLoad(AggregateID<LoadSheet> ID, int Slot, AggregateID<IJump> JumpID) : AggregateCommand<LoadSheet>(ID);
	/// <summary>Moves the jumps (in their groups) from the load <paramref name="FromLoadSheetID"/> to this load, from <paramref name="Slot"/> on.</summary>
	public record MoveJumps(AggregateID<LoadSheet> ID, int Slot, AggregateID<LoadSheet> FromLoadSheetID, JumpGroup[] JumpGroups, LoadSheetSettings Settings)
		: AggregateCommand<LoadSheet>(ID);
	/// <summary>Puts copies of the jumps (in their groups) of the load <paramref name="FromLoadSheetID"/> on this load; the originals stay.</summary>
	public record CopyJumps(AggregateID<LoadSheet> ID, int Slot, AggregateID<LoadSheet> FromLoadSheetID, JumpGroup[] JumpGroups, LoadSheetSettings Settings)
		: AggregateCommand<LoadSheet>(ID);
	/// <summary>Puts the jumps of a jumper's request on this load, as one group.</summary>
	public record ScheduleRequestedGroup(AggregateID<LoadSheet> ID, int Slot, AggregateID<JumpRequest.JumpRequest> JumpRequestID,
		AggregateID<JumpGroup> JumpGroupID, IJump[] Jumps) : AggregateCommand<LoadSheet>(ID);
}

namespace BC.Manifest.LoadSheet.Event
{
	public record JumpMovedInSameLoad(AggregateID<LoadSheet> ID, int Slot, AggregateID<IJump> JumpID) : AggregateEvent<LoadSheet>(ID);
	/// <summary>The jumps of the request (scheduled by the events before this one) are on this load.</summary>
	public record RequestedGroupScheduled(AggregateID<LoadSheet> ID, AggregateID<JumpRequest.JumpRequest> JumpRequestID, AggregateID<IJump>[] JumpIDs)
		: AggregateEvent<LoadSheet>(ID);
}

namespace BC.Manifest.LoadSheet
{
	public static class JumperEntryGroupExtensions
	{
		/// <summary>The jumpers with those of one jump group next to each other (where the group first shows), each marked as first or last of
		/// its group (or of its jump, without a group).</summary>
		public static IEnumerable<JumperEntry> ConnectJumpGroups(this IEnumerable<JumperEntry> jumpers)
		{
			// Ungrouped jumpers are keyed by their index, so each stands alone. GroupBy keeps the
			// order in which keys first appear.
			var groups = jumpers.Select((e, i) => (Entry: e, Index: i))
				.GroupBy(x => x.Entry.JumpGroupID != default ? (object)x.Entry.JumpGroupID : x.Index)
				.Select(g => g.Select(x => x.Entry).ToArray());
			// Ungrouped entries keep their first and last flags as they were.
			foreach (var group in groups)
				for (var i = 0; i < group.Length; i++)
					yield return group[i].JumpGroupID == default
						? group[i]
						: group[i] with { IsFirstInGroup = i == 0, IsLastInGroup = i == group.Length - 1 };
		}
	}
}
