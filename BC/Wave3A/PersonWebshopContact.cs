using BC.Manifest.Person;

namespace BC.Billing.Order
{
	public static class PersonWebshopContact
	{
		/// <summary>A registered person's data as an order's contact: names, first address, e-mail address and phone numbers, birthday.</summary>
		public static OrderContactInfo GetWebshopContact(this PersonProjection.PersonEntry person)
		{
			if (person == null) return null;
			var info = person.Info;
			var address = person.Addresses.FirstOrDefault()?.Info;
			var phones = person.PhoneNumbers.Select(p => p.Info?.Number).Where(n => !string.IsNullOrWhiteSpace(n)).ToArray();
			return new OrderContactInfo(info?.FirstName, info?.LastName, address?.Company ?? info?.Organization, person.EmailAddress,
				phones.ElementAtOrDefault(0), phones.ElementAtOrDefault(1), address?.StreetAddress, address?.AdditionalDetail, info?.DateOfBirth ?? default,
				address?.ZipCode, address?.City, address?.Country, address?.Region);
		}
	}
}
