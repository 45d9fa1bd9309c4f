namespace BC
{
	// Declared here for the upsell buttons' tandem level filter, with the values that src names; the tandem orders work owns it.

	/// <summary>The level of a tandem jump (training state of the student, or an observer).</summary>
	public enum TandemLevel { NotVerified, Zero, Level1, Level2, Full, Normal, Category2, Observer, Unknown }
}
