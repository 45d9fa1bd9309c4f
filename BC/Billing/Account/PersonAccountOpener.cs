using ACL.ES;
using BC.Billing.Account.Command;
using BC.Person;
using BC.Person.Event;

namespace BC.Billing.Account
{
	/// <summary>Opens the account of each new person, so that money can be put on it, paid with it and sent to it.</summary>
	class PersonAccountOpener : Listener
	{
		static void On(PersonRegistered e)
		{
			if (AccountProjection.Instance[new PersonAccountOwner(e.ID)] == null)
				ACL.UI.Manager.Application.Bus.Send(new OpenAccount(AggregateID<Account>.Create(), new PersonAccountOwner(e.ID)));
		}
	}
}
