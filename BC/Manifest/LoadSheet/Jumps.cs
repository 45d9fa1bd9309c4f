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
		/// <summary>What the jump counts as on the load sheet (for tickets and reports).</summary>
		BC.LoadSheet.JumpType GetJumpType();
		int GetNeededSlots();
		IEnumerable<AggregateID<PersonAggregate>> GetPersons();

		/// <summary>The persons of the jump in the roles they have on the load, in slot order.</summary>
		internal IEnumerable<JumperEntry> GetJumperEntries(AggregateID<JumpGroup> groupID);
	}

	/// <summary>A group of jumps that exit together (e.g. a tandem with its videographer); as an id it names the group on a load sheet.</summary>
	public record JumpGroup(AggregateID<JumpGroup> GroupID, IJump[] Jumps);

	/// <summary>The person on a jump, the gear they rent and whether they ride down.</summary>
	public record struct JumperInfo(AggregateID<PersonAggregate> PersonID, Gear.GearRentalPaymentType Rental, JumpRideDownType RideDownType = JumpRideDownType.None)
	{
		public JumperInfo() : this(default, Gear.GearRentalPaymentType.Undefined, JumpRideDownType.None) { }

		public bool IsRenting => Rental != Gear.GearRentalPaymentType.Undefined;
	}

	/// <summary>One person in one slot of a load: the jump they belong to, the role they have and how they come down.</summary>
	public record JumperEntry(IJump Jump, JumperType JumperType, SkydivingPerson Person, JumpRideDownType RideDownType, bool IsRenting,
		AggregateID<JumpGroup> JumpGroupID, bool IsFirstInJump, bool IsLastInJump)
	{
		public AggregateID<PersonAggregate> PersonID => Person?.PersonID ?? default;

		/// <summary>The jumper is the first (last) of his jump group as listed, or of his jump if it has no group.</summary>
		public bool IsFirstInGroup { get; init; } = IsFirstInJump;
		public bool IsLastInGroup { get; init; } = IsLastInJump;

		public bool IsTeamJump => Jump is TeamJumpInfo;
		public string TeamName => Jump is TeamJumpInfo t ? Projection<Team.TeamProjection>.Instance[t.TeamID]?.Info.Name : null;

		/// <summary>The staff member was asked for by the customer (a requested tandem instructor or videographer, AFF or course instructor).</summary>
		public bool IsRequest => Jump switch
		{
			TandemJumpInfo t => JumperType == JumperType.TandemInstructor && t.Instructor.IsRequested
				|| JumperType == JumperType.Videographer && t.Videographer.IsRequested,
			AffJumpInfo a => a.InstructorInfo.Instructors.Any(i => i.PersonID == PersonID && PersonID != default && i.IsRequested),
			TandemInstructorTrainingJumpInfo c => c.InstructorInfo.Instructors.Any(i => i.PersonID == PersonID && PersonID != default && i.IsRequested),
			_ => false,
		};

		/// <summary>What this jumper films on a tandem: the hand camera for the instructor, the outside camera for the videographer, both for the student.</summary>
		public PhotoVideoInfo GetPhotoVideoInfo() => Jump is TandemJumpInfo { CameraPackageInfo: { } camera }
			? JumperType switch
			{
				JumperType.TandemInstructor => camera.HandCamera,
				JumperType.Videographer => camera.OutsideCamera,
				JumperType.TandemStudent => new(camera.HandCamera?.WithPhoto == true || camera.OutsideCamera?.WithPhoto == true,
					camera.HandCamera?.WithVideo == true || camera.OutsideCamera?.WithVideo == true),
				_ => null,
			}
			: null;
	}

	/// <summary>A sport jump of one licensed jumper, maybe paid by another person.</summary>
	public record SportJumpInfo(AggregateID<IJump> JumpID, JumperInfo Jumper, Altitude AltitudeInFeet, SportjumperDiscountType Discount,
		SportjumperType? Type, string CustomType, AggregateID<PersonAggregate> PayableBy, object HalfsheetLink) : IJump
	{
		public Altitude JumpAltitude => AltitudeInFeet;
		public BC.LoadSheet.JumpType GetJumpType() => BC.LoadSheet.JumpType.Fun;
		public int GetNeededSlots() => 1;
		public IEnumerable<AggregateID<PersonAggregate>> GetPersons() { yield return Jumper.PersonID; }

		IEnumerable<JumperEntry> IJump.GetJumperEntries(AggregateID<JumpGroup> groupID)
		{
			yield return new JumperEntry(this, JumperType.SportJump, Projection<PersonProjection>.Instance[Jumper.PersonID], Jumper.RideDownType,
				Jumper.IsRenting, groupID, true, true);
		}
	}
}

namespace BC.Manifest.LoadSheet
{
	/// <summary>A staff member on a jump (an instructor), the gear they rent, whether the customer asked for them, and whether the work is
	/// paid as part of the customer's package (a half-sheet's requested instructor or videographer).</summary>
	public record struct StaffMemberInfo(AggregateID<PersonAggregate> PersonID, Gear.GearRentalPaymentType Rental, bool IsRequested = false, bool PayAsPackage = false)
	{
		/// <summary>No staff member chosen yet.</summary>
		public StaffMemberInfo() : this(default, Gear.GearRentalPaymentType.Undefined) { }
	}

	/// <summary>The instructors of a training jump.</summary>
	public record TrainingInstructorsInfo(StaffMemberInfo[] Instructors);

	/// <summary>The students of a training jump.</summary>
	public record TrainingStudentsInfo(JumperInfo[] Students);

	/// <summary>An AFF jump of one level (by the level's name in the configuration): its students and instructors.</summary>
	public record AffJumpInfo(AggregateID<IJump> JumpID, Altitude JumpAltitude, string FullName, string Abbreviation,
		TrainingInstructorsInfo InstructorInfo, TrainingStudentsInfo StudentInfo) : IJump
	{
		public static AffJumpInfo FromDefinition(AggregateID<IJump> jumpID, Altitude altitude, Config.AffDefinition definition,
			IEnumerable<StaffMemberInfo> instructors, IEnumerable<JumperInfo> students) =>
			new(jumpID, altitude, definition?.FullName, definition?.Abbreviation, new(instructors.ToArray()), new(students.ToArray()));

		/// <summary>The level this jump is of, or the default level if the configuration no longer has it.</summary>
		public Config.AffDefinition GetDefinition() =>
			Projection<Config.ConfigProjection>.Instance.CustomJumpTypesConfig.AffDefinitions?.FirstOrDefault(d => d.FullName == FullName)
				?? Config.AffDefinition.Default;

		public BC.LoadSheet.JumpType GetJumpType() => BC.LoadSheet.JumpType.AffJump;
		public int GetNeededSlots() => InstructorInfo.Instructors.Length + StudentInfo.Students.Length;

		public IEnumerable<AggregateID<PersonAggregate>> GetPersons() =>
			StudentInfo.Students.Select(s => s.PersonID).Concat(InstructorInfo.Instructors.Select(i => i.PersonID));

		IEnumerable<JumperEntry> IJump.GetJumperEntries(AggregateID<JumpGroup> groupID)
		{
			var persons = StudentInfo.Students.Select(s => (s.PersonID, Type: JumperType.AffStudent, s.RideDownType, s.IsRenting))
				.Concat(InstructorInfo.Instructors.Select(i => (i.PersonID, Type: JumperType.AffInstructor, RideDownType: JumpRideDownType.None,
					IsRenting: i.Rental != Gear.GearRentalPaymentType.Undefined)))
				.ToArray();
			for (var i = 0; i < persons.Length; i++)
				yield return new JumperEntry(this, persons[i].Type, Projection<PersonProjection>.Instance[persons[i].PersonID], persons[i].RideDownType,
					persons[i].IsRenting, groupID, i == 0, i == persons.Length - 1);
		}
	}
}

namespace BC.Manifest.LoadSheet
{
	/// <summary>Where a tandem on a load came from: a waiver, or an order of the webshop.</summary>
	public interface ITandemJumpLink { }

	/// <summary>A tandem manifested from a signed waiver (a school tandem).</summary>
	public record WaiverLink(AggregateID<SchoolTandem.SchoolTandem> SchoolTandemID) : ITandemJumpLink;

	/// <summary>A jump manifested from a half-sheet (a tandem student or a sport jumper jumping along with a tandem group).</summary>
	public record HalfsheetLink(AggregateID<HalfSheet.HalfSheet> HalfsheetID) : ITandemJumpLink;


	/// <summary>The tandem student as the waiver or the order gives them.</summary>
	public record TandemStudentInfo(Weight Weight, string FirstName, string LastName, string EmailAddress, string PhoneNumber, DateOnly DateOfBirth, string Remark)
	{
		internal TandemStudentPerson ToPerson() => new(
			new BC.Person.PersonInfo(null, null, FirstName, null, LastName, null, null, default, DateOfBirth, null, Remark),
			Weight, EmailAddress, PhoneNumber);
	}

	/// <summary>
	/// A tandem jump: the student, the instructor and maybe a videographer (staff members), where it came from, the altitude, the
	/// student's level, the camera package, whether it takes an extra slot, and how the student comes down.
	/// </summary>
	public record TandemJumpInfo(AggregateID<IJump> JumpID, TandemStudentInfo Student, StaffMemberInfo Instructor, StaffMemberInfo Videographer,
		ITandemJumpLink TandemJumpLink, Altitude AltitudeInFeet, BC.TandemLevel TandemLevel, OrderItems.CameraPackageInfo CameraPackageInfo,
		bool WithExtraSlot, JumpRideDownType RideDownType) : IJump
	{
		/// <summary>A tandem not filled in yet: no student data, at the default altitude, no camera.</summary>
		public static TandemJumpInfo Default => new(default, new(default, null, null, null, null, default, null), default, default, null,
			Projection<Config.ConfigProjection>.Instance.ManifestConfig.DefaultAltitude, default, OrderItems.CameraPackageInfo.Default, false, JumpRideDownType.None);

		public Altitude JumpAltitude => AltitudeInFeet;

		bool HasVideographer => Videographer.PersonID != default;

		public BC.LoadSheet.JumpType GetJumpType() => BC.LoadSheet.JumpType.Tandem;
		/// <summary>Student and instructor, the videographer if any, and one more if the tandem asked for an extra slot (e.g. a large student).</summary>
		public int GetNeededSlots() => (HasVideographer ? 3 : 2) + (WithExtraSlot ? 1 : 0);

		public IEnumerable<AggregateID<PersonAggregate>> GetPersons() =>
			new[] { Instructor.PersonID, HasVideographer ? Videographer.PersonID : default }.Where(p => p != default);

		IEnumerable<JumperEntry> IJump.GetJumperEntries(AggregateID<JumpGroup> groupID)
		{
			yield return new JumperEntry(this, JumperType.TandemStudent, Student?.ToPerson(), RideDownType, false, groupID, true, false);
			yield return new JumperEntry(this, JumperType.TandemInstructor, Instructor.PersonID == default ? null : Projection<PersonProjection>.Instance[Instructor.PersonID],
				JumpRideDownType.None, Instructor.Rental != Gear.GearRentalPaymentType.Undefined, groupID, false, !HasVideographer);
			if (HasVideographer)
				yield return new JumperEntry(this, JumperType.Videographer, Projection<PersonProjection>.Instance[Videographer.PersonID],
					JumpRideDownType.None, Videographer.Rental != Gear.GearRentalPaymentType.Undefined, groupID, false, true);
		}
	}
}
