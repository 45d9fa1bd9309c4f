using ACL.ES;
using ACL.Sys;
using ACL.Units;
using BC.Manifest.HalfSheet.Command;
using BC.Manifest.HalfSheet.Event;
using BC.Manifest.SchoolTandem;
using BC.OrderItems;
using BC.Webshop;
using PersonAggregate = BC.Person.Person;

namespace BC.Manifest.HalfSheet
{
	/// <summary>Where the tandem of a half-sheet was booked and paid (a webshop order item, ...).</summary>
	public interface IOrderLink;

	public interface IOrderLinkedHalfSheetInfo
	{
		IOrderLink OrderLink { get; }
	}

	public interface IWaiverHalfSheetInfo
	{
		AggregateID<SchoolTandem.SchoolTandem> WaiverID { get; }
	}

	/// <summary>What a half-sheet says: the group it jumps with and the altitude.</summary>
	public abstract record BaseHalfSheetInfo(AggregateID<HalfsheetInfo> GroupID, Altitude Altitude);

	/// <summary>A tandem student's half-sheet: his waiver, the order that pays it, and what he booked.</summary>
	public record HalfsheetInfo(
		AggregateID<SchoolTandem.SchoolTandem> WaiverID,
		IOrderLink OrderLink,
		AggregateID<Billing.Modification.Modification> DiscountID,
		AggregateID<HalfsheetInfo> GroupID,
		Weight Weight,
		Altitude Altitude,
		TandemLevel TandemLevel,
		CameraPackageInfo PackageInfo,
		AggregateID<PersonAggregate> RequestedInstructor,
		AggregateID<PersonAggregate> RequestedVideographer,
		string Remark,
		bool WasRainChecked) : BaseHalfSheetInfo(GroupID, Altitude), IOrderLinkedHalfSheetInfo, IWaiverHalfSheetInfo;

	/// <summary>A sport jumper who jumps along with a tandem group (e.g. a friend of the student).</summary>
	public record SportJumpingCompanionHalfsheetInfo(AggregateID<PersonAggregate> PersonID, AggregateID<HalfsheetInfo> GroupID, Altitude Altitude)
		: BaseHalfSheetInfo(GroupID, Altitude);

	/// <summary>A tandem student (or companion) checked in and waiting to be put on a load.</summary>
	public class HalfSheet : Aggregate
	{
		bool Exists;
		bool IsRemoved;
		bool WentToClass;
		AggregateID<HalfsheetInfo> GroupID;

		IEnumerable<IAggregateMessage> Handle(OpenHalfSheet c)
		{
			Check(!Exists, Tr.HalfSheetExists);
			Validate(c.ID, c.Info);
			yield return new HalfSheetOpened(c.ID, c.Info, c.repeat, Time.NowLocal, Time.Now);
		}

		IEnumerable<IAggregateMessage> Handle(ChangeHalfSheet c)
		{
			CheckOpen();
			Validate(c.ID, c.Info);
			yield return new HalfSheetChanged(c.ID, c.Info);
			if (c.repeat && !WentToClass) yield return new HalfSheetGoneToClass(c.ID, default);
		}

		IEnumerable<IAggregateMessage> Handle(ChangeHalfSheetGroup c)
		{
			CheckOpen();
			Check(c.GroupID != default, Tr.HalfSheetNeedsGroup);
			if (c.GroupID != GroupID) yield return new HalfSheetGroupChanged(c.ID, c.GroupID, c.KeepGroupNumber);
		}

		IEnumerable<IAggregateMessage> Handle(MarkHalfSheetAsGoneToClass c)
		{
			CheckOpen();
			Check(c.InstructorID != default, Tr.ClassNeedsInstructor);
			if (!WentToClass) yield return new HalfSheetGoneToClass(c.ID, c.InstructorID);
		}

		IEnumerable<IAggregateMessage> Handle(RemoveHalfSheet c)
		{
			CheckOpen();
			yield return new HalfSheetRemoved(c.ID);
		}

		void CheckOpen() => Check(Exists && !IsRemoved, Tr.HalfSheetUnknown);

		/// <summary>A tandem half-sheet comes from a waiver or an order, each used by one half-sheet only; a companion names a person.</summary>
		static void Validate(AggregateID<HalfSheet> id, BaseHalfSheetInfo info)
		{
			Check(info != null && info.GroupID != default, Tr.HalfSheetNeedsGroup);
			var halfSheets = Projection<HalfSheetProjection>.Instance;
			switch (info)
			{
				case HalfsheetInfo h:
					Check(h.WaiverID != default || h.OrderLink != null, Tr.HalfSheetNeedsWaiverOrOrder);
					Check(h.WaiverID == default || Projection<SchoolTandemProjection>.Instance[h.WaiverID] != null, Tr.WaiverUnknown);
					Check(h.Weight.Value >= 0, Tr.WeightMustNotBeNegative);
					var byOrder = h.OrderLink == null ? null : halfSheets[h.OrderLink];
					Check(byOrder == null || byOrder.HalfSheetID == id, Tr.BookingAlreadyUsed);
					var byWaiver = h.WaiverID == default ? null : halfSheets.ByWaiver(h.WaiverID);
					Check(byWaiver == null || byWaiver.HalfSheetID == id, Tr.WaiverAlreadyUsed);
					break;
				case SportJumpingCompanionHalfsheetInfo s:
					Check(s.PersonID != default, Tr.SelectPerson);
					break;
			}
		}

		void On(HalfSheetOpened e) { Exists = true; WentToClass = e.WentToClass; GroupID = e.Info.GroupID; }
		void On(HalfSheetChanged e) => GroupID = e.Info.GroupID;
		void On(HalfSheetGroupChanged e) => GroupID = e.GroupID;
		void On(HalfSheetGoneToClass e) => WentToClass = true;
		void On(HalfSheetRemoved e) => IsRemoved = true;
	}

	/// <summary>An open half-sheet; <see cref="HalfSheet"/> is what it says, <see cref="SortTimestamp"/> when it was opened.</summary>
	public record HalfSheetEntry(AggregateID<HalfSheet> HalfSheetID, BaseHalfSheetInfo HalfSheet, bool WentToClass, bool IsManifested,
		LocalDateTime CheckedInAt, DateTimeOffset SortTimestamp, AggregateID<PersonAggregate> ClassInstructor = default);

	/// <summary>The half-sheets that jump together; <see cref="GroupNumber"/> is the number the group was given at check-in.</summary>
	public record HalfSheetGroupEntry(AggregateID<HalfsheetInfo> GroupID, int GroupNumber, HalfSheetEntry[] Entries)
	{
		public IEnumerable<HalfSheetEntry> UnmanifestedEntries => Entries.Where(e => !e.IsManifested);
	}

	public class HalfSheetProjection : EntryProjection<HalfSheetProjection, HalfSheet, HalfSheetEntry>
	{
		readonly Dictionary<AggregateID<HalfsheetInfo>, int> GroupNumbers = new();
		int LastGroupNumber;

		/// <summary>The open half-sheet that uses the booking <paramref name="orderLink"/>.</summary>
		public HalfSheetEntry? this[IOrderLink orderLink]
			=> orderLink == null ? null : Entries.Values.FirstOrDefault(e => e.HalfSheet is IOrderLinkedHalfSheetInfo o && Equals(o.OrderLink, orderLink));

		/// <summary>The group <paramref name="groupID"/> with its open half-sheets; null if none is left.</summary>
		public HalfSheetGroupEntry? this[AggregateID<HalfsheetInfo> groupID] => AllGroups.FirstOrDefault(g => g.GroupID == groupID);

		/// <summary>The open half-sheet made from the waiver <paramref name="waiverID"/>.</summary>
		public HalfSheetEntry? ByWaiver(AggregateID<SchoolTandem.SchoolTandem> waiverID)
			=> Entries.Values.FirstOrDefault(e => e.HalfSheet is IWaiverHalfSheetInfo w && w.WaiverID == waiverID);

		/// <summary>The groups of all open half-sheets, in the order they checked in.</summary>
		public IEnumerable<HalfSheetGroupEntry> AllGroups => Entries.Values
			.OrderBy(e => e.SortTimestamp)
			.GroupBy(e => e.HalfSheet.GroupID)
			.Select(g => new HalfSheetGroupEntry(g.Key, GroupNumbers.GetValueOrDefault(g.Key), g.ToArray()));

		/// <summary>The groups that still have someone to put on a load.</summary>
		public IEnumerable<HalfSheetGroupEntry> UnmanifestedGroups => AllGroups.Where(g => g.UnmanifestedEntries.Any());

		void Number(AggregateID<HalfsheetInfo> groupID, int? number = null)
		{
			if (!GroupNumbers.ContainsKey(groupID)) GroupNumbers[groupID] = number ?? ++LastGroupNumber;
		}

		void On(HalfSheetOpened e)
		{
			Number(e.Info.GroupID);
			Entries[e.ID] = new(e.ID, e.Info, e.WentToClass, false, e.CheckedInAt, e.Opened);
		}

		void On(HalfSheetChanged e)
		{
			Number(e.Info.GroupID);
			Update(e.ID, entry => entry with { HalfSheet = e.Info });
		}

		void On(HalfSheetGroupChanged e)
		{
			var old = this[e.ID];
			Number(e.GroupID, e.KeepGroupNumber && old != null ? GroupNumbers.GetValueOrDefault(old.HalfSheet.GroupID) : null);
			Update(e.ID, entry => entry with { HalfSheet = entry.HalfSheet with { GroupID = e.GroupID } });
		}

		void On(HalfSheetGoneToClass e) => Update(e.ID, entry => entry with { WentToClass = true, ClassInstructor = e.InstructorID });
		void On(HalfSheetRemoved e) => Entries.Remove(e.ID);

		/// <summary>The half-sheets whose jump is on a load (by the jump), so that they count as manifested.</summary>
		readonly Dictionary<AggregateID<LoadSheet.IJump>, AggregateID<HalfSheet>> HalfSheetOfJump = new();

		static AggregateID<HalfSheet>? HalfSheetOf(LoadSheet.IJump jump) => jump switch
		{
			LoadSheet.TandemJumpInfo { TandemJumpLink: LoadSheet.HalfsheetLink link } => link.HalfsheetID,
			LoadSheet.SportJumpInfo { HalfsheetLink: LoadSheet.HalfsheetLink link } => link.HalfsheetID,
			_ => null,
		};

		void On(LoadSheet.Event.JumpScheduled e)
		{
			if (HalfSheetOf(e.Jump) is not { } id) return;
			HalfSheetOfJump[e.Jump.JumpID] = id;
			Update(id, entry => entry with { IsManifested = true });
		}

		void On(LoadSheet.Event.JumpsRemoved e)
		{
			foreach (var jumpID in e.JumpIDs)
				if (HalfSheetOfJump.Remove(jumpID, out var id) && !HalfSheetOfJump.ContainsValue(id))
					Update(id, entry => entry with { IsManifested = false });
		}
	}
}

namespace BC.Manifest.HalfSheet.Command
{
	/// <summary><paramref name="repeat"/>: the student already went to class (he carries it over and needs none).</summary>
	public record OpenHalfSheet(AggregateID<HalfSheet> ID, BaseHalfSheetInfo Info, bool repeat = false) : AggregateCommand<HalfSheet>(ID);
	/// <summary><paramref name="repeat"/>: the student already went to class (he carries it over and needs none).</summary>
	public record ChangeHalfSheet(AggregateID<HalfSheet> ID, BaseHalfSheetInfo Info, bool repeat = false) : AggregateCommand<HalfSheet>(ID);
	/// <summary>Moves a half-sheet to the group <paramref name="GroupID"/>; a new group keeps the old group's number if <paramref name="KeepGroupNumber"/>.</summary>
	public record ChangeHalfSheetGroup(AggregateID<HalfSheet> ID, AggregateID<HalfsheetInfo> GroupID, bool KeepGroupNumber) : AggregateCommand<HalfSheet>(ID);
	public record MarkHalfSheetAsGoneToClass(AggregateID<HalfSheet> ID, AggregateID<PersonAggregate> InstructorID) : AggregateCommand<HalfSheet>(ID);
	public record RemoveHalfSheet(AggregateID<HalfSheet> ID) : AggregateCommand<HalfSheet>(ID);
}

namespace BC.Manifest.HalfSheet.Event
{
	public record HalfSheetOpened(AggregateID<HalfSheet> ID, BaseHalfSheetInfo Info, bool WentToClass, LocalDateTime CheckedInAt, DateTimeOffset Opened) : AggregateEvent<HalfSheet>(ID);
	public record HalfSheetChanged(AggregateID<HalfSheet> ID, BaseHalfSheetInfo Info) : AggregateEvent<HalfSheet>(ID);
	public record HalfSheetGroupChanged(AggregateID<HalfSheet> ID, AggregateID<HalfsheetInfo> GroupID, bool KeepGroupNumber) : AggregateEvent<HalfSheet>(ID);
	public record HalfSheetGoneToClass(AggregateID<HalfSheet> ID, AggregateID<PersonAggregate> InstructorID) : AggregateEvent<HalfSheet>(ID);
	public record HalfSheetRemoved(AggregateID<HalfSheet> ID) : AggregateEvent<HalfSheet>(ID);
}
