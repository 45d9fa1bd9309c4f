namespace BC.License
{
	/// <summary>The kinds of license a person can hold (the values that the screens and checks name).</summary>
	public enum LicenseType
	{
		None,
		Skydiver,
		LicenseA,
		Jump,
		Tandem,
		Uspa,
		USPA,
		GroundSchool,
		Packing,
		PackingCert,
		PackingClass,
		Sailpass,
		Airships,
		Waiver,
		LicenseIcon,
		Custom,
		Invalid
	}
}
