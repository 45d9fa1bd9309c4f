using ACL.ES;
using ACL.Units;
using BC.Manifest.HalfSheet;
using BC.Manifest.Person;

namespace BC.Manifest.LoadSheet
{
	/// <summary>The jumpers of one jump group (or of one jump without a group) who leave the aircraft together.</summary>
	public record ExitGroup(AggregateID<JumpGroup> JumpGroupID, JumperEntry[] Jumpers);

	/// <summary>The groups that exit at one altitude, in their exit order.</summary>
	public record ExitAltitudeGroup(Altitude Altitude, ExitGroup[] Groups);

	/// <summary>How a drop zone orders the exits of a load.</summary>
	public interface IExitOrderCalculationStrategy
	{
		/// <summary>The load's jumpers by altitude (highest first), each altitude's groups in the order they exit.</summary>
		IEnumerable<ExitAltitudeGroup> GetExitOrder(LoadSheetEntry load);
	}

	/// <summary>Exit order shared by the strategies: altitudes from the highest down, groups ordered by <see cref="Rank"/>, then by slot.</summary>
	public abstract class ExitOrderCalculation : IExitOrderCalculationStrategy
	{
		public IEnumerable<ExitAltitudeGroup> GetExitOrder(LoadSheetEntry load)
		{
			var groups = load.ScheduledJumps.OrderBy(j => j.Slot)
				.Select(j => (Scheduled: j, Jumpers: j.Jump.GetJumperEntries(j.GroupID).ToArray()))
				.GroupBy(j => j.Scheduled.GroupID != default ? (object)j.Scheduled.GroupID : j.Scheduled.Jump.JumpID)
				.Select(g => (Slot: g.Min(j => j.Scheduled.Slot), Altitude: g.Max(j => j.Scheduled.Jump.JumpAltitude),
					Group: new ExitGroup(g.First().Scheduled.GroupID, g.SelectMany(j => j.Jumpers).ToArray())))
				.ToArray();
			return groups.GroupBy(g => g.Altitude).OrderByDescending(a => a.Key)
				.Select(a => new ExitAltitudeGroup(a.Key, a.OrderBy(g => Rank(g.Group)).ThenBy(g => g.Slot).Select(g => g.Group).ToArray()))
				.ToArray();
		}

		/// <summary>Lower ranks exit first.</summary>
		protected abstract int Rank(ExitGroup group);

		protected static bool Has(ExitGroup group, params Type[] jumpTypes) => group.Jumpers.Any(j => jumpTypes.Contains(j.Jump?.GetType()));
	}

	/// <summary>Spaceland: the large sport groups first, the smaller ones after them, then AFF and courses, the tandems last.</summary>
	public class SpacelandExitOrderCalculation : ExitOrderCalculation
	{
		protected override int Rank(ExitGroup group) =>
			Has(group, typeof(TandemJumpInfo)) ? 3000
			: Has(group, typeof(AffJumpInfo), typeof(TandemInstructorTrainingJumpInfo)) ? 2000
			: 1000 - group.Jumpers.Length;
	}

	/// <summary>TakeOff: sport jumpers and teams in the order they were put on the load, then AFF and courses, the tandems last.</summary>
	public class TakeOffExitOrderCalculation : ExitOrderCalculation
	{
		protected override int Rank(ExitGroup group) =>
			Has(group, typeof(TandemJumpInfo)) ? 2
			: Has(group, typeof(AffJumpInfo), typeof(TandemInstructorTrainingJumpInfo)) ? 1
			: 0;
	}

	public static class ExitOrderExtensions
	{
		/// <summary>The load's jumpers by altitude and group, in the exit order of <paramref name="strategy"/>.</summary>
		public static IEnumerable<ExitAltitudeGroup> GetExitOrder(this LoadSheetEntry load, IExitOrderCalculationStrategy strategy)
			=> (strategy ?? new SpacelandExitOrderCalculation()).GetExitOrder(load);

		/// <summary>The load's jumpers one per slot, in the exit order of <paramref name="strategy"/>.</summary>
		public static IEnumerable<JumperWrapper> GetExitOrderJumpers(this LoadSheetEntry load, IExitOrderCalculationStrategy strategy)
			=> load.GetExitOrder(strategy).SelectMany(a => a.Groups).SelectMany(g => g.Jumpers).Select((j, i) => new JumperWrapper(j, load, i + 1)).ToArray();

		/// <summary>The jumpers with those of one jump group next to each other (where the group first shows), numbered by slot from 1.</summary>
		public static IEnumerable<JumperWrapper> ConnectJumpGroups(this IEnumerable<JumperWrapper> jumpers)
			=> jumpers.Select((w, i) => (Wrapper: w, Index: i))
				.GroupBy(x => x.Wrapper.Jumper is { JumpGroupID: var g } && g != default ? (object)g : x.Index)
				.SelectMany(g => g.Select(x => x.Wrapper))
				.Select((w, i) => w with { Slot = i + 1 })
				.ToArray();
	}
}

namespace BC.Manifest.HalfSheet
{
	using BC.Manifest.LoadSheet;

	public static class CompanionHalfSheetExtensions
	{
		/// <summary>The companion as a sport jumper at the half-sheet's altitude, in the tandem group he comes along with.</summary>
		public static JumperEntry GetJumperEntry(this SportJumpingCompanionHalfsheetInfo companion)
			=> new(new SportJumpInfo(default, new JumperInfo(companion.PersonID, Gear.GearRentalPaymentType.Undefined, JumpRideDownType.None), companion.Altitude,
					SportjumperDiscountType.None, null, null, default, companion),
				JumperType.Companion, ACL.ES.Projection<PersonProjection>.Instance[companion.PersonID], JumpRideDownType.None, false,
				new AggregateID<JumpGroup>(companion.GroupID.ID), true, true);
	}
}
