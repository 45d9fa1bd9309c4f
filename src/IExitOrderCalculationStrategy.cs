using ACL.ES;
using ACL.Units;
using BC.Manifest.LoadSheet;
using JumpType = BC.LoadSheet.JumpType;

namespace MainApp;

/// <summary>The jumpers of one group (a jump group, or a jump of its own) that leave the aircraft together.</summary>
internal record ExitJumpGroup(AggregateID<JumpGroup> JumpGroupID, JumperEntry[] Jumpers);

/// <summary>The groups that leave the aircraft at one altitude, in their exit order.</summary>
internal record ExitAltitudeGroup(Altitude Altitude, ExitJumpGroup[] Groups);

/// <summary>How a drop zone orders the jumpers of a load for the exit (the load sheet print-out and the load view use it).</summary>
internal interface IExitOrderCalculationStrategy
{
	/// <summary>The altitude groups, lowest first (the aircraft climbs), each with its groups in exit order.</summary>
	IEnumerable<ExitAltitudeGroup> GetExitOrder(LoadSheetEntry loadSheet);
}

/// <summary>The common part: jumps grouped by altitude and jump group; the drop zone decides the order of the groups at one altitude.</summary>
internal abstract class ExitOrderCalculation : IExitOrderCalculationStrategy
{
	/// <summary>
	/// Sorting by slot first keeps jumps in slot order inside each group. Altitudes run from lowest
	/// to highest.
	/// </summary>
	public IEnumerable<ExitAltitudeGroup> GetExitOrder(LoadSheetEntry loadSheet) => loadSheet.ScheduledJumps
		.OrderBy(j => j.Slot)
		.GroupBy(j => j.Jump.JumpAltitude)
		.OrderBy(a => a.Key)
		.Select(a => new ExitAltitudeGroup(a.Key, Order(a
			.GroupBy(j => j.GroupID != default ? (object)j.GroupID : j.Jump.JumpID)
			.Select(g => new ExitGroup(g.ToArray())))
			.Select(g => new ExitJumpGroup(g.Jumps[0].GroupID, g.Jumps.SelectMany(j => LoadSheetEntry.GetJumpersOfJump(j.Jump, j.GroupID)).ToArray()))
			.Where(g => g.Jumpers.Length > 0)
			.ToArray()));

	/// <summary>The groups of one altitude in the order they leave the aircraft.</summary>
	protected abstract IEnumerable<ExitGroup> Order(IEnumerable<ExitGroup> groups);

	protected record ExitGroup(ScheduledJump[] Jumps)
	{
		/// <summary>
		/// Counts needed slots, not jumps, so a jump needing several slots weighs more.
		/// </summary>
		public int Size => Jumps.Sum(j => j.Jump.GetNeededSlots());
		public int FirstSlot => Jumps.Min(j => j.Slot);
		public bool Has(params JumpType[] types) => Jumps.Any(j => types.Contains(j.Jump.GetJumpType()));
	}
}

/// <summary>Spaceland: large groups first (they need the most separation), then the smaller ones, students after them, tandems last.</summary>
internal class SpacelandExitOrderCalculation : ExitOrderCalculation
{
	/// <summary>
	/// A group with any tandem ranks 2 even if it also holds students. For example, a 4-way fun
	/// group, a 2-way and an AFF jump exit in that order.
	/// </summary>
	protected override IEnumerable<ExitGroup> Order(IEnumerable<ExitGroup> groups) => groups
		.OrderBy(g => g.Has(JumpType.Tandem) ? 2 : g.Has(JumpType.AffJump, JumpType.CourseJump) ? 1 : 0)
		.ThenByDescending(g => g.Size)
		.ThenBy(g => g.FirstSlot);
}

/// <summary>TakeOff: the groups in the order they were put on the load, tandems last.</summary>
internal class TakeOffExitOrderCalculation : ExitOrderCalculation
{
	/// <summary>
	/// Groups that include a tandem go last; the rest keep the order of their first slot.
	/// </summary>
	protected override IEnumerable<ExitGroup> Order(IEnumerable<ExitGroup> groups) => groups
		.OrderBy(g => g.Has(JumpType.Tandem) ? 1 : 0)
		.ThenBy(g => g.FirstSlot);
}

internal static class ExitOrderExtensions
{
	/// <summary>The load's jumpers by altitude and group, in the exit order the drop zone uses.</summary>
	public static IEnumerable<ExitAltitudeGroup> GetExitOrder(this LoadSheetEntry loadSheet, IExitOrderCalculationStrategy strategy) =>
		strategy.GetExitOrder(loadSheet);

	/// <summary>The load's jumpers one after another in exit order, numbered from the first to leave.</summary>
	public static IEnumerable<JumperWrapper> GetExitOrderJumpers(this LoadSheetEntry loadSheet, IExitOrderCalculationStrategy strategy) =>
		strategy.GetExitOrder(loadSheet)
			.SelectMany(a => a.Groups)
			.SelectMany(g => g.Jumpers)
			.Select((jumper, i) => new JumperWrapper(jumper, loadSheet, i));
}
