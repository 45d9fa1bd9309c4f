using BC.Permit;

namespace BC.Manifest.Person
{
	/// <summary>How a holder of a permit shows that he is there: a jumper checks in, staff clocks in, some do either.</summary>
	public enum AttendanceType
	{
		None,
		CheckIn,
		ClockIn,
		Both,
	}

	public static class PermitAttendance
	{
		/// <summary>How the holder of a permit of <paramref name="type"/> attends: jumpers check in, staff (instructors, pilots, riggers)
		/// clocks in, camera flyers (who jump for fun as well) do either.</summary>
		public static AttendanceType GetAttendanceType(this PermitType type) => type switch
		{
			PermitType.Skydiver or PermitType.Student or PermitType.TandemStudent or PermitType.JumpAff or PermitType.Tandem
				or PermitType.ManifestOwnRequest or PermitType.SpacelandMember or PermitType.UspaCurrency => AttendanceType.CheckIn,
			PermitType.TandemInstructor or PermitType.TandemMaster or PermitType.TandemCoach or PermitType.IspTandemInstructor or PermitType.FasNonIaTi
				or PermitType.AffInstructor or PermitType.AFFInstructor or PermitType.CourseInstructor or PermitType.Pilot or PermitType.Rigger => AttendanceType.ClockIn,
			PermitType.Camera or PermitType.Videographer => AttendanceType.Both,
			_ => AttendanceType.None,
		};
	}
}
