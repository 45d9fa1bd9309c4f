using BC.Billing.Account;

namespace BC.Person
{
	/// <summary>The owner of a person's account.</summary>
	public record PersonAccountOwner(ACL.ES.AggregateID<Person> PersonID) : IAccountOwner;
}
