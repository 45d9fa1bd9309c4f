using ACL.Sys;

namespace BC.Billing.Order;

/// <summary>Who an order or a voucher is for: name, e-mail, phones, address, birthday, language.</summary>
public record ContactInfo(string FirstName, string LastName, string Company, string EMail, string Phone1, string Phone2,
	string AddressLine1, string AddressLine2, DateOnly Birthday, string ZIP, string City, string Country, string StateRegion, Languages Language)
{
	/// <summary>An empty contact in <paramref name="language"/>.</summary>
	public static ContactInfo Default(Languages language = default) => new(null, null, null, null, null, null, null, null, default, null, null, null, null, language);

	/// <summary>Whether this contact is the person <paramref name="c"/>: same e-mail, or same first and last name (and birthday, where both know it).</summary>
	public bool Contains(ContactInfo c)
	{
		if (c == null) return false;
		if (!string.IsNullOrWhiteSpace(c.EMail) && string.Equals(c.EMail.Trim(), EMail?.Trim(), StringComparison.OrdinalIgnoreCase))
			return true;
		return !string.IsNullOrWhiteSpace(c.LastName)
			&& string.Equals(c.FirstName?.Trim(), FirstName?.Trim(), StringComparison.OrdinalIgnoreCase)
			&& string.Equals(c.LastName.Trim(), LastName?.Trim(), StringComparison.OrdinalIgnoreCase)
			&& (c.Birthday == default || Birthday == default || c.Birthday == Birthday);
	}

	/// <summary>A contact of which only name, e-mail and phone are known.</summary>
	public static ContactInfo FromLimitedInfo(string firstName, string lastName, string eMail = null, string phone = null, Languages language = default)
		=> Default(language) with { FirstName = firstName, LastName = lastName, EMail = eMail, Phone1 = phone };

	/// <summary>This contact as an order's contact; <paramref name="optOutOfSms"/>: no text messages to it.</summary>
	public OrderContactInfo ToOrderContact(bool optOutOfSms) => new(FirstName, LastName, Company, EMail, Phone1, Phone2, AddressLine1, AddressLine2,
		Birthday, ZIP, City, Country, StateRegion, Language, optOutOfSms, null);
}

/// <summary>The contact of an order, with whether it gets text messages and the initials of who took the order; a shop that does
/// not tell the customer's language (an imported order) leaves it undetermined.</summary>
public record OrderContactInfo(string FirstName, string LastName, string Company, string EMail, string Phone1, string Phone2,
	string AddressLine1, string AddressLine2, DateOnly Birthday, string ZIP, string City, string Country, string StateRegion, Languages Language = Languages.Undetermined,
	bool OptOutOfSms = false, string Initials = null)
	: ContactInfo(FirstName, LastName, Company, EMail, Phone1, Phone2, AddressLine1, AddressLine2, Birthday, ZIP, City, Country, StateRegion, Language)
{
	public new static OrderContactInfo Default(Languages language = default) => ContactInfo.Default(language).ToOrderContact(false);
}
