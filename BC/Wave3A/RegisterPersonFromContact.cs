using ACL.ES;
using BC.Billing.Order;
using BC.Person.Command;
using BC.Person.Event;

namespace BC.Person
{
	public partial class Person
	{
		/// <summary>
		/// A customer of the shop becomes a registered person: his names and birthday, and of his contact the e-mail address, the phone
		/// numbers and the postal address that are valid.
		/// </summary>
		IEnumerable<IAggregateMessage> Handle(RegisterPersonFromContact c)
		{
			Check(!Exists, Tr.PersonExists);
			Check(c.Contact != null, Tr.PersonNeedsName);
			var info = new PersonInfo(null, null, c.Contact.FirstName?.Trim(), null, c.Contact.LastName?.Trim(), null, null, Gender.Unknown, c.Contact.Birthday,
				c.Contact.Company, null);
			Validate(info);
			yield return new PersonRegistered(c.ID, info, false);
			if (IsEmailAddress(c.Contact.EMail))
				yield return new EmailAddressAdded(c.ID, new(AggregateID<EmailAddressInfo>.Create(), EmailAddressKind.Default, c.Contact.EMail.Trim()));
			foreach (var number in new[] { c.Contact.Phone1, c.Contact.Phone2 }.Where(IsPhoneNumber).Select(n => n.Trim()).Distinct())
				yield return new PhoneNumberAdded(c.ID, new(AggregateID<PhoneNumberInfo>.Create(), PhonenumberKind.Default, number));
			if (!string.IsNullOrWhiteSpace(c.Contact.AddressLine1) || !string.IsNullOrWhiteSpace(c.Contact.City))
				yield return new AddressAdded(c.ID, new(AggregateID<AddressInfo>.Create(), AddressKind.Default, c.Contact.AddressLine1, c.Contact.Company,
					c.Contact.ZIP, c.Contact.City, c.Contact.StateRegion, c.Contact.Country, c.Contact.AddressLine2, 0, 0));
		}

		static bool IsPhoneNumber(string number) =>
			!string.IsNullOrWhiteSpace(number) && number.Count(char.IsDigit) >= 3 && number.Trim().All(ch => char.IsDigit(ch) || " +-/()".Contains(ch));

		static bool IsEmailAddress(string address) =>
			!string.IsNullOrWhiteSpace(address) && address.Trim() is var a && a.IndexOf('@') > 0 && a.IndexOf('@') < a.Length - 1 && !a.Any(char.IsWhiteSpace);
	}
}

namespace BC.Person.Command
{
	/// <summary>Registers the person <paramref name="ID"/> from a shop customer's <paramref name="Contact"/>.</summary>
	public record RegisterPersonFromContact(AggregateID<Person> ID, ContactInfo Contact) : AggregateCommand<Person>(ID);
}
