namespace BC.Manifest.Person
{
	/// <summary>The e-mail address and phone number of anyone on a load: a registered person's first ones, or those of a tandem student's waiver.</summary>
	public static class SkydivingPersonContact
	{
		extension(SkydivingPerson person)
		{
			public string EmailAddress => person switch
			{
				PersonProjection.PersonEntry p => p.EmailAddress,
				TandemStudentPerson t => t.EmailAddress,
				_ => null,
			};

			public string PhoneNumber => person switch
			{
				PersonProjection.PersonEntry p => p.PhoneNumber,
				TandemStudentPerson t => t.PhoneNumber,
				_ => null,
			};
		}
	}
}
