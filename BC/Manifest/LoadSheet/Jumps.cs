using ACL.ES;
using ACL.Units;
using BC.Manifest.Person;
using PersonAggregate = BC.Person.Person;

namespace BC.Manifest.LoadSheet
{
	/// <summary>How a jumper comes down: jumping, riding down in the aircraft, or riding down and paying the jump.</summary>
	public enum JumpRideDownType { None, Normal, PayingJump }

	/// <summary>A discount a sport jumper gets on a jump; a load organizer jumps for free.</summary>
	public enum SportjumperDiscountType { None, LoadOrganizer }

	public static class SportjumperDiscountTypeExtensions
	{
		public static bool IsJumpForFree(this SportjumperDiscountType type) => type == SportjumperDiscountType.LoadOrganizer;
	}

	/// <summary>A jump on a load sheet: it takes slots and one or more persons, at an altitude.</summary>
	public interface IJump
	{
		AggregateID<IJump> JumpID { get; }
		Altitude JumpAltitude { get; }
		JumpType GetJumpType();
		int GetNeededSlots();
		IEnumerable<AggregateID<PersonAggregate>> GetPersons();

		/// <summary>The persons of the jump in the roles they have on the load, in slot order.</summary>
		internal IEnumerable<JumperEntry> GetJumperEntries(AggregateID<JumpGroup> groupID);
	}

	/// <summary>A group of jumps that exit together (e.g. a tandem with its videographer); as an id it names the group on a load sheet.</summary>
	public record JumpGroup(AggregateID<JumpGroup> GroupID, IJump[] Jumps);

	/// <summary>The person on a jump, the gear they rent and whether they ride down.</summary>
	public record JumperInfo(AggregateID<PersonAggregate> PersonID, Gear.GearRentalPaymentType Rental, JumpRideDownType RideDownType)
	{
		public bool IsRenting => Rental != Gear.GearRentalPaymentType.Undefined;
	}

	/// <summary>One person in one slot of a load: the jump they belong to, the role they have and how they come down.</summary>
	public record JumperEntry(IJump Jump, JumperType JumperType, SkydivingPerson Person, JumpRideDownType RideDownType, bool IsRenting,
		AggregateID<JumpGroup> JumpGroupID, bool IsFirstInJump, bool IsLastInJump)
	{
		public AggregateID<PersonAggregate> PersonID => Person?.PersonID ?? default;
	}

	/// <summary>A sport jump of one licensed jumper, maybe paid by another person.</summary>
	public record SportJumpInfo(AggregateID<IJump> JumpID, JumperInfo Jumper, Altitude JumpAltitude, SportjumperDiscountType Discount,
		SportjumperType? Type, string CustomType, AggregateID<PersonAggregate> PayableBy, object HalfsheetLink) : IJump
	{
		public JumpType GetJumpType() => JumpType.Sport;
		public int GetNeededSlots() => 1;
		public IEnumerable<AggregateID<PersonAggregate>> GetPersons() { yield return Jumper.PersonID; }

		IEnumerable<JumperEntry> IJump.GetJumperEntries(AggregateID<JumpGroup> groupID)
		{
			yield return new JumperEntry(this, JumperType.SportJump, Projection<PersonProjection>.Instance[Jumper.PersonID], Jumper.RideDownType,
				Jumper.IsRenting, groupID, true, true);
		}
	}
}
