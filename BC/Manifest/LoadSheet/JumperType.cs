namespace BC.Manifest.LoadSheet
{
	/// <summary>The role a person has in a slot of a load.</summary>
	public enum JumperType
	{
		SportJump,
		Observer,
		SpecialtyJump,
		TandemInstructor,
		TandemStudent,
		Videographer,
		AffInstructor,
		AffStudent,
		TandemInstructorTrainingInstructor,
		TandemInstructorTrainingStudent,
		Team,
	}

	/// <summary>The parachute used on a course jump (tandem instructor training).</summary>
	public enum CourseJumpParachuteType { Tandem, Other, UspaSparc, UspaApparatus }
}
