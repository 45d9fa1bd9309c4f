using ACL.Units;
using BC.Person;

namespace BC.Manifest.Person
{
	/// <summary>A tandem student on a load: not a registered person, known by the name, weight and contact of the waiver or order.</summary>
	public record TandemStudentPerson(PersonInfo Info, Weight Weight, string EmailAddress, string PhoneNumber) : SkydivingPerson(default, Info)
	{
		public override PersonWeight GetWeightAt(DateOnly date) => Weight.Value == 0 ? null : new(Weight, date);

		/// <summary>The student as the waiver or the order names him.</summary>
		public static TandemStudentPerson FromTandemStudent(LoadSheet.TandemStudentInfo student) => student?.ToPerson();
	}
}
