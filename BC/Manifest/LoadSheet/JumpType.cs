namespace BC.Manifest.LoadSheet
{
	/// <summary>
	/// The kinds of jump that the manifest puts on a load, one edit window each (what a jump counts as for tickets is
	/// <see cref="BC.LoadSheet.JumpType"/>, from <see cref="IJump.GetJumpType"/>).
	/// </summary>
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
