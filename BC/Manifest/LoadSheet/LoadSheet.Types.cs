namespace BC
{
	/// <summary>
	/// The load sheet's kinds of jump and of ride-down, written <c>LoadSheet.JumpType</c> by the callers that import only
	/// <c>BC</c> and <c>BC.Manifest</c> (so <c>LoadSheet</c> is a type of namespace BC, not the namespace BC.Manifest.LoadSheet).
	/// </summary>
	public partial class LoadSheet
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

		/// <summary>Why someone rides down in the aircraft instead of jumping.</summary>
		public enum RideDownType
		{
			NoRideDowns,
			Coach
		}
	}
}
