namespace BC.Manifest
{
	/// <summary>The kinds of jump that the manifest puts on a load, one edit window each.</summary>
	public enum JumpType
	{
		Sport,
		Observer,
		Specialty,
		Tandem,
		Aff,
		TandemInstructorTraining,
		Team,
		TandemTraining = TandemInstructorTraining,
	}
}
