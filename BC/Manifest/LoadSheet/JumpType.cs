namespace BC.Manifest.LoadSheet
{
	/// <summary>The kind of a jump on a load sheet, as the ticket rules tell them apart.</summary>
	public enum JumpType
	{
		NoRental,
		Fun,
		Tandem,
		AffJump,
		CourseJump,
		Team,
		Observer,
		Speciality
	}

	/// <summary>Who rides down in the aircraft instead of jumping.</summary>
	public enum RideDownType
	{
		NoRideDowns,
		Coach
	}
}
