using ACL.ES;
using ACL.Units;
using BC.Manifest.Config;
using BC.Manifest.Gear;
using BC.Manifest.Person;
using PersonAggregate = BC.Person.Person;

namespace BC.Manifest.LoadSheet
{
	/// <summary>The persons of a jump in their roles, each with the group, as the first and last of the jump.</summary>
	static class JumperEntries
	{
		internal static IEnumerable<JumperEntry> Of(IJump jump, AggregateID<JumpGroup> groupID,
			IEnumerable<(AggregateID<PersonAggregate> PersonID, JumperType Type, JumpRideDownType RideDown, bool IsRenting)> persons)
		{
			var all = persons.ToArray();
			for (var i = 0; i < all.Length; i++)
				yield return new JumperEntry(jump, all[i].Type, Projection<PersonProjection>.Instance[all[i].PersonID], all[i].RideDown,
					all[i].IsRenting, groupID, i == 0, i == all.Length - 1);
		}
	}

	/// <summary>The observer on a load (rides up and down, does not jump).</summary>
	public record ObserverPersonInfo(AggregateID<PersonAggregate> PersonID);

	/// <summary>An observer of one kind (by its name in the configuration), riding up at the default altitude.</summary>
	public record ObserverInfo(AggregateID<IJump> JumpID, ObserverPersonInfo Observer, Altitude JumpAltitude, string FullName, string Abbreviation) : IJump
	{
		public static ObserverInfo FromDefinition(AggregateID<IJump> jumpID, ObserverPersonInfo observer, ObserverDefinition definition) =>
			new(jumpID, observer, Projection<ConfigProjection>.Instance.ManifestConfig.DefaultAltitude, definition?.FullName, definition?.Abbreviation);

		public ObserverDefinition GetDefinition() =>
			Projection<ConfigProjection>.Instance.CustomJumpTypesConfig.ObserverDefinitions?.FirstOrDefault(d => d.FullName == FullName) ?? ObserverDefinition.Default;

		public BC.LoadSheet.JumpType GetJumpType() => BC.LoadSheet.JumpType.Observer;
		public int GetNeededSlots() => 1;
		public IEnumerable<AggregateID<PersonAggregate>> GetPersons() { yield return Observer.PersonID; }

		IEnumerable<JumperEntry> IJump.GetJumperEntries(AggregateID<JumpGroup> groupID) =>
			JumperEntries.Of(this, groupID, [(Observer.PersonID, JumperType.Observer, JumpRideDownType.Normal, false)]);
	}

	/// <summary>A specialty jump of one kind (by its name in the configuration) of one jumper.</summary>
	public record SpecialtyJumpInfo(AggregateID<IJump> JumpID, JumperInfo Jumper, Altitude JumpAltitude, string FullName, string Abbreviation) : IJump
	{
		public static SpecialtyJumpInfo FromDefinition(AggregateID<IJump> jumpID, JumperInfo jumper, Altitude altitude, SpecialtyJumpDefinition definition) =>
			new(jumpID, jumper, altitude, definition?.FullName, definition?.Abbreviation);

		public SpecialtyJumpDefinition GetDefinition() =>
			Projection<ConfigProjection>.Instance.CustomJumpTypesConfig.SpecialtyJumpDefinitions?.FirstOrDefault(d => d.FullName == FullName) ?? SpecialtyJumpDefinition.Default;

		public BC.LoadSheet.JumpType GetJumpType() => BC.LoadSheet.JumpType.Speciality;
		public int GetNeededSlots() => 1;
		public IEnumerable<AggregateID<PersonAggregate>> GetPersons() { yield return Jumper.PersonID; }

		IEnumerable<JumperEntry> IJump.GetJumperEntries(AggregateID<JumpGroup> groupID) =>
			JumperEntries.Of(this, groupID, [(Jumper.PersonID, JumperType.SpecialtyJump, Jumper.RideDownType, Jumper.IsRenting)]);
	}

	/// <summary>A tandem instructor training course jump of one kind: its instructors and students; some kinds are no work of the instructors.</summary>
	public record TandemInstructorTrainingJumpInfo(AggregateID<IJump> JumpID, Altitude JumpAltitude, string FullName, string Abbreviation, bool IsNoWorkJump,
		TrainingInstructorsInfo InstructorInfo, TrainingStudentsInfo StudentInfo) : IJump
	{
		public static TandemInstructorTrainingJumpInfo FromDefinition(AggregateID<IJump> jumpID, Altitude altitude, TandemInstructorTrainingDefinition definition,
			IEnumerable<StaffMemberInfo> instructors, IEnumerable<JumperInfo> students) =>
			new(jumpID, altitude, definition?.FullName, definition?.Abbreviation, definition?.IsNoWorkJump ?? false, new(instructors.ToArray()), new(students.ToArray()));

		public TandemInstructorTrainingDefinition GetDefinition() =>
			Projection<ConfigProjection>.Instance.CustomJumpTypesConfig.TandemInstructorTrainingDefinitions?.FirstOrDefault(d => d.FullName == FullName)
				?? TandemInstructorTrainingDefinition.Default;

		public BC.LoadSheet.JumpType GetJumpType() => BC.LoadSheet.JumpType.CourseJump;
		public int GetNeededSlots() => InstructorInfo.Instructors.Length + StudentInfo.Students.Length;

		public IEnumerable<AggregateID<PersonAggregate>> GetPersons() =>
			StudentInfo.Students.Select(s => s.PersonID).Concat(InstructorInfo.Instructors.Select(i => i.PersonID));

		IEnumerable<JumperEntry> IJump.GetJumperEntries(AggregateID<JumpGroup> groupID) => JumperEntries.Of(this, groupID,
			StudentInfo.Students.Select(s => (s.PersonID, JumperType.TandemInstructorTrainingStudent, s.RideDownType, s.IsRenting))
				.Concat(InstructorInfo.Instructors.Select(i => (i.PersonID, JumperType.TandemInstructorTrainingInstructor, JumpRideDownType.None,
					i.Rental != GearRentalPaymentType.Undefined))));
	}

	/// <summary>The gear a customer jumps with: rented (and how it is paid) or his own.</summary>
	public record CustomerGearInfo(GearRentalPaymentType Rental)
	{
		public bool IsRenting => Rental != GearRentalPaymentType.Undefined;
		public static implicit operator CustomerGearInfo(GearRentalPaymentType rental) => new(rental);
	}

	/// <summary>A member of a team on a team jump: his gear, how he comes down, whether he films the team, whether his slot is free.</summary>
	public record TeamJumpMemberInfo(AggregateID<PersonAggregate> PersonID, CustomerGearInfo GearInfo, JumpRideDownType RideDownType,
		bool IsInternalVideographer, bool FreeSlot);

	/// <summary>A jump of a team: its members, the altitude, how the team pays its tickets.</summary>
	public record TeamJumpInfo(AggregateID<IJump> JumpID, AggregateID<Team.Team> TeamID, TeamJumpMemberInfo[] TeamMembers, Altitude JumpAltitude,
		Team.TicketPaymentMethod PaymentMethod, object HalfsheetLink) : IJump
	{
		public BC.LoadSheet.JumpType GetJumpType() => BC.LoadSheet.JumpType.Team;
		public int GetNeededSlots() => TeamMembers.Length;
		public IEnumerable<AggregateID<PersonAggregate>> GetPersons() => TeamMembers.Select(m => m.PersonID);

		IEnumerable<JumperEntry> IJump.GetJumperEntries(AggregateID<JumpGroup> groupID) => JumperEntries.Of(this, groupID,
			TeamMembers.Select(m => (m.PersonID, m.IsInternalVideographer ? JumperType.Videographer : JumperType.Team, m.RideDownType, m.GearInfo?.IsRenting ?? false)));
	}
}
