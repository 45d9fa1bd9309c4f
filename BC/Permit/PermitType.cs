namespace BC.Permit
{
	/// <summary>The kinds of permit a person can hold: what he may do on a jump (the values that the screens and checks name).</summary>
	public enum PermitType
	{
		None,
		Skydiver,
		Student,
		TandemStudent,
		JumpAff,
		Tandem,
		TandemInstructor,
		TandemMaster,
		/// <summary>The tandem master, as the booking screen writes it.</summary>
		Tandemmaster = TandemMaster,
		TandemCoach,
		IspTandemInstructor,
		FasNonIaTi,
		AffInstructor,
		/// <summary>The AFF instructor, as AFF check-in writes it.</summary>
		AFFInstructor = AffInstructor,
		CourseInstructor,
		Camera,
		Videographer,
		Pilot,
		Rigger,
		ManifestOwnRequest,
		SpacelandMember,
		UspaCurrency,
		Instructor,
		License,
		SyllabusBasic,
		IPage,
		IO,
		Professional
	}
}
