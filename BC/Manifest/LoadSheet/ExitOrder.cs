using ACL.ES;
using ACL.Units;
using BC.Manifest.HalfSheet;
using BC.Manifest.Person;

namespace BC.Manifest.LoadSheet
{
	/// <summary>The jumpers of a load as the load boards list them (the exit orders themselves are the program's: MainApp's IExitOrderCalculationStrategy).</summary>
	public static class ExitOrderExtensions
	{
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
