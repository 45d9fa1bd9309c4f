namespace BC.Manifest.LoadSheet
{
	/// <summary>
	/// The role a person has in a slot of a load. The second names are those of the load boards and the work rotation
	/// (e.g. <c>Tandem</c>/<c>AFFI</c>/<c>STI</c> for the instructors who work the jump, <c>TandemPassenger</c> for the tandem student).
	/// </summary>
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

		/// <summary>A jumper who jumps alone at the start of a training (an AFF level without instructor).</summary>
		Solo,
		/// <summary>A sport jumper who comes along with a tandem (a companion half-sheet).</summary>
		Companion,
		/// <summary>Students of a ground school class working on the load.</summary>
		Students,
		/// <summary>A staff member who plans the exits of the load.</summary>
		Outplaning,
		/// <summary>The rigger who goes up with a team.</summary>
		Rigger,
		/// <summary>Paying jumpers of the load board: on a licence ticket, on a reservation, on a double ticket, on a service.</summary>
		JumperLicense,
		JumperReservation,
		DoubleTicket,
		Service,
		/// <summary>The altitude shown in a slot of the load board (an icon, no person).</summary>
		Altitude,
		/// <summary>The staff roles of the drop zone's permits <c>IPage</c> and <c>IO</c> (the staff list shows their work next to the tandem work).</summary>
		IPage,
		IO,

		Sport = SportJump,
		/// <summary>The jump search's name of the sport jumper (whose jumps it splits by sport jumper type).</summary>
		DashTwo = SportJump,
		Tandem = TandemInstructor,
		TandemPassenger = TandemStudent,
		TandemCustomer = TandemStudent,
		Videocameraman = Videographer,
		AFFI = AffInstructor,
		AFF = AffStudent,
		STI = TandemInstructorTrainingInstructor,
		TandemInstructorTraining = TandemInstructorTrainingStudent,
		Skydiver = SportJump,
		JumpForHire = SpecialtyJump,
		AffJumper = AffStudent,
	}

	/// <summary>The parachute used on a course jump (tandem instructor training).</summary>
	public enum CourseJumpParachuteType { Tandem, Other, UspaSparc, UspaApparatus }
}
