using ACL.Sys;
using ACL.Units;
using BC.Config;
using BC.Manifest.LoadSheet;

namespace BC.Manifest.Config
{
	/// <summary>The custom jumps tab: the drop zone's own observer kinds, specialty jumps, AFF levels, instructor training courses and course types.</summary>
	public record CustomJumpTypesConfigInfo(
		RecordMemberArray<ObserverDefinition> ObserverDefinitions,
		RecordMemberArray<SpecialtyJumpDefinition> SpecialtyJumpDefinitions,
		RecordMemberArray<AffDefinition> AffDefinitions,
		RecordMemberArray<TandemInstructorTrainingDefinition> TandemInstructorTrainingDefinitions,
		RecordMemberArray<CourseTypeDefinition> CourseTypeDefinitions) : IConfigInfo
	{
		/// <summary>The seven AFF levels, the first two with two instructors; nothing else defined.</summary>
		public static CustomJumpTypesConfigInfo Default => new(null, null,
			Enumerable.Range(1, 7).Select(level => new AffDefinition(level <= 2 ? 2 : 1, level <= 2 ? 2 : 1, 1, 1,
				$"AFF Level {level}", $"L{level}", null, null, false, false, true)).ToArray(),
			null, null);
	}

	/// <summary>A kind of observer (a passenger who rides along without jumping).</summary>
	public record ObserverDefinition(string FullName, string Abbreviation, bool NoTicketNeeded)
	{
		public static ObserverDefinition Default => new(null, null, false);
	}

	/// <summary>A specialty jump (e.g. a night jump); <see cref="DefaultAltitude"/> null means the manifest's default.</summary>
	public record SpecialtyJumpDefinition(string FullName, string Abbreviation, bool NoTicketNeeded, Altitude? DefaultAltitude)
	{
		public static SpecialtyJumpDefinition Default => new(null, null, false, null);
	}

	/// <summary>A kind of course (webshop courses are of one of these types).</summary>
	public record CourseTypeDefinition(string FullName, string Abbreviation)
	{
		public static CourseTypeDefinition Default => new(null, null);
	}

	/// <summary>A training jump: how many instructors and students it takes.</summary>
	public abstract record TrainingDefinition(int MinInstructors, int MaxInstructors, int MinStudents, int MaxStudents,
		string FullName, string Abbreviation, Altitude? DefaultAltitude);

	/// <summary>
	/// An AFF level. <see cref="PossibleWithCoachPermit"/>: a coach may take it; <see cref="PossibleWithoutPermit"/>: the
	/// student needs no student permit; <see cref="CanBeConvertedTo"/>: a ticket of another level can be changed to this one.
	/// </summary>
	public record AffDefinition(int MinInstructors, int MaxInstructors, int MinStudents, int MaxStudents,
		string FullName, string Abbreviation, Altitude? DefaultAltitude, string TicketGroup,
		bool PossibleWithCoachPermit, bool PossibleWithoutPermit, bool CanBeConvertedTo)
		: TrainingDefinition(MinInstructors, MaxInstructors, MinStudents, MaxStudents, FullName, Abbreviation, DefaultAltitude)
	{
		public static AffDefinition Default => new(1, 1, 1, 1, null, null, null, null, false, false, true);
	}

	/// <summary>A tandem instructor training course jump and the parachute it is made with.</summary>
	public record TandemInstructorTrainingDefinition(int MinInstructors, int MaxInstructors, int MinStudents, int MaxStudents,
		string FullName, string Abbreviation, Altitude? DefaultAltitude, CourseJumpParachuteType ParachuteType, bool IsNoWorkJump)
		: TrainingDefinition(MinInstructors, MaxInstructors, MinStudents, MaxStudents, FullName, Abbreviation, DefaultAltitude)
	{
		public static TandemInstructorTrainingDefinition Default => new(1, 1, 1, 1, null, null, null, CourseJumpParachuteType.Tandem, false);
	}
}
