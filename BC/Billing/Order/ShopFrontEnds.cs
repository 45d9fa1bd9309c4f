using ACL.ES;
using ACL.Sys;
using BC.Billing.HolidayCalendar;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using BC.Person.Command;
using BC.Person.Event;
using BC.Products;

// What the customer shop front ends (booking pages, ticket front end, self-scheduling) ask of orders, locations and persons.

namespace BC.Billing.Order
{
	/// <summary>Where an order was placed: the shop's booking pages (the default) or the ticket front end.</summary>
	public enum OrderSource { Shop, Tickets }

	/// <summary>Whether the items of an order are taken from a stock (e.g. the places of an event), or not at all (the default).</summary>
	public enum StockOperationHandlingType { None, Stock }

	public partial class OrderProjection
	{
		/// <summary>The order item with the voucher or ticket code <paramref name="code"/> among those that <paramref name="isWanted"/> accepts.</summary>
		public OrderItemEntry GetOrderItemByVoucherCode(string code, Func<OrderItem, bool> isWanted) => string.IsNullOrWhiteSpace(code) ? null
			: Entries.Values.SelectMany(o => o.AllOrderItems).FirstOrDefault(i =>
				string.Equals(i.OrderItem.GetCode(), code.Trim(), StringComparison.OrdinalIgnoreCase) && (isWanted == null || isWanted(i.OrderItem)));
	}

	/// <summary>
	/// A null item, or one without restrictions, is valid at any time, because All over an empty
	/// list is true.
	/// </summary>
	public static class RestrictableExtensions
	{
		/// <summary>Whether all restrictions an order item took over from its product allow <paramref name="dateTime"/>.</summary>
		public static bool IsValid(this IRestrictable item, LocalDateTime dateTime, HolidayCalendar.HolidayCalendarEntry? calendar = null)
			=> (item?.RestrictionInfo?.Restrictions ?? []).All(r => r.IsValid(dateTime, calendar));
	}

	public static class ShippingMethodTranslation
	{
		public static string T(this ShippingMethod method) => method switch
		{
			ShippingMethod.Shipping => Tr.ShippingMethodShipping,
			ShippingMethod.Delivery => Tr.ShippingMethodDelivery,
			ShippingMethod.Dispatch => Tr.ShippingMethodDispatch,
			ShippingMethod.Customer => Tr.ShippingMethodCustomer,
			ShippingMethod.Organizer => Tr.ShippingMethodOrganizer,
			_ => method.ToString(),
		};
	}
}

namespace BC.Location
{
	public partial record LocationEntry
	{
		/// <summary>Whether the location sells a tandem on <paramref name="date"/> (as <paramref name="voucherType"/>, any kind if null).</summary>
		public bool HasValidTandemProducts(DateOnly date, VoucherType? voucherType = null)
			=> !IsDisabled && Info.GetValidTandemProducts(date, voucherType).Any();

		/// <summary>Whether a slot with space for <paramref name="quantity"/> is still open from now until <paramref name="latestDate"/>.</summary>
		public bool AnyValidTimeSlotsForExpiration(DateOnly latestDate, int quantity)
		{
			// Now is read once, so every day and slot is compared against the same instant. Days
			// run from today to latestDate, both included. A latestDate before today gives false.
			var now = Time.NowLocal;
			return GetAllDays().Where(d => d.Date >= now.Date && d.Date <= latestDate)
				.SelectMany(d => d.PlannedTimeSlots)
				.Any(s => s.IsEnabled && s.StartDateTime > now && s.HasSpace(quantity));
		}
	}

	public partial class LocationProjection
	{
		/// <summary>The enabled locations that have a slot planned on <paramref name="from"/> or later.</summary>
		public IEnumerable<LocationEntry> this[DateOnly from] =>
			Entries.Values.Where(e => !e.IsDisabled && GetDays(e.LocationID).Any(d => d.Date >= from && d.PlannedTimeSlots.Any()));

		/// <summary>
		/// The enabled slots of <paramref name="locationID"/> on <paramref name="date"/> that start later than now and still have space for
		/// <paramref name="quantity"/> besides what <paramref name="usedLocally"/> tells is already taken by the customer's cart.
		/// </summary>
		public IEnumerable<SlotEntry> GetSlots(AggregateID<Location> locationID, DateOnly date, int quantity, Func<SlotEntry, int> usedLocally)
		{
			// A null usedLocally counts as 0. For example, with FreeCapacity 5 and 2 places in the
			// cart, a slot is offered for a quantity of 3 (5 − 2 = 3) but not for 4.
			var now = Time.NowLocal;
			return (GetDay(locationID, date)?.PlannedTimeSlots ?? [])
				.Where(s => s.IsEnabled && s.StartDateTime > now && s.FreeCapacity - (usedLocally?.Invoke(s) ?? 0) >= quantity);
		}
	}

	public static class TandemProductsOfLocation
	{
		extension(SlotEntry slot)
		{
			/// <summary>The places of the slot that are not booked yet.</summary>
			public int AvailableCapacity => slot.FreeCapacity;

			/// <summary>Whether <paramref name="quantity"/> more can be booked into the slot.</summary>
			public bool HasSpace(int quantity) => slot.FreeCapacity >= quantity;
		}

		/// <summary>
		/// The tandem products (of the location's products) that can be sold on <paramref name="date"/> as <paramref name="voucherType"/>
		/// (any kind if null), whose restrictions allow the day (at <paramref name="time"/>, if given) under the location's holidays.
		/// </summary>
		public static IEnumerable<ProductEntry> GetValidTandemProducts(this LocationInfo info, DateOnly date, VoucherType? voucherType = null, TimeOnly? time = null)
		{
			// An unknown calendar ID is passed on as it is to each restriction.
			var calendar = HolidayCalendarProjection.Instance[info.HolidayCalendarID];
			// A location without default products offers no tandem.
			return (info.DefaultProducts ?? new RecordMemberArray<AggregateID<Product>>([]))
				.Select(id => ProductCatalogProjection.Instance[id])
				.Where(p => p != null && p.IsValid(date, out _) && p.Product is JumpProductInfo jump
					&& (voucherType == null || jump.VoucherTypes is not { Length: > 0 } || jump.VoucherTypes.Contains(voucherType.Value))
					&& (jump.Restrictions ?? new RecordMemberArray<IRestriction>([])).All(r => time is { } t ? r.IsValid(new LocalDateTime(date, t), calendar) : r.IsValid(date, calendar)));
		}

		/// <summary>
		/// The first tandem product of the location that can be sold at <paramref name="date"/> <paramref name="time"/> as <paramref name="voucherType"/>;
		/// with <paramref name="preferredProductType"/>, only the one with that website identity. None if there is no such product.
		/// An undated item (a voucher, no appointment) takes the products sold today.
		/// </summary>
		public static AggregateID<Product>? FirstValidTandemProductID(this LocationInfo info, DateOnly date, VoucherType voucherType, TimeOnly time, string preferredProductType = null)
			=> (date == default ? info.GetValidTandemProducts(ACL.Sys.Time.Today, voucherType) : info.GetValidTandemProducts(date, voucherType, time))
				.FirstOrDefault(p => string.IsNullOrWhiteSpace(preferredProductType)
					|| string.Equals(((JumpProductInfo)p.Product).ProductIdentity, preferredProductType.Trim(), StringComparison.OrdinalIgnoreCase))
				?.ProductID;
	}
}

namespace BC.Person
{
	/// <summary>A person registered from the contact a customer typed into the shop: name, birthday, e-mail, phones and address.</summary>
	public partial class Person
	{
		/// <summary>
		/// The contact is checked, then the name and the e-mail address, all before any event is
		/// yielded.
		/// </summary>
		IEnumerable<IAggregateMessage> Handle(RegisterPersonFromContact c)
		{
			Check(!Exists, Tr.PersonExists);
			Check(c.Contact != null, Tr.PersonNeedsName);
			var info = new PersonInfo(null, null, c.Contact.FirstName?.Trim(), null, c.Contact.LastName?.Trim(), null, null, Gender.Unknown,
				c.Contact.Birthday, c.Contact.Company, null);
			Validate(info);
			CheckEmailAddress(c.Contact.EMail);
			yield return new PersonRegistered(c.ID, info, false);
			yield return new EmailAddressAdded(c.ID, new EmailAddressInfo(AggregateID<EmailAddressInfo>.Create(), EmailAddressKind.Default, c.Contact.EMail.Trim()));
			// Phone1 comes before Phone2, and blank numbers are skipped.
			foreach (var phone in new[] { c.Contact.Phone1, c.Contact.Phone2 }.Where(p => !string.IsNullOrWhiteSpace(p)))
			{
				CheckPhoneNumber(phone);
				yield return new PhoneNumberAdded(c.ID, new PhoneNumberInfo(AggregateID<PhoneNumberInfo>.Create(), PhonenumberKind.Default, phone.Trim()));
			}
			if (!string.IsNullOrWhiteSpace(c.Contact.AddressLine1) || !string.IsNullOrWhiteSpace(c.Contact.City))
				yield return new AddressAdded(c.ID, new AddressInfo(AggregateID<AddressInfo>.Create(), AddressKind.Default, c.Contact.AddressLine1?.Trim(), c.Contact.Company,
					c.Contact.ZIP, c.Contact.City, c.Contact.StateRegion, c.Contact.Country, c.Contact.AddressLine2, 0, 0));
		}
	}
}

namespace BC.Person.Command
{
	public record RegisterPersonFromContact(AggregateID<Person> ID, ContactInfo Contact) : AggregateCommand<Person>(ID);
}

namespace BC.Manifest.Person
{
	public static class WebshopContactOfPerson
	{
		/// <summary>The person's data as the contact of a shop order: his names, birthday, first e-mail address, phone numbers and address.</summary>
		public static OrderContactInfo GetWebshopContact(this PersonProjection.PersonEntry person)
		{
			// A null person gives a null contact.
			if (person == null) return null;
			var address = person.Addresses.FirstOrDefault()?.Info;
			// Blank numbers are dropped before they are placed. For example, a blank first number
			// followed by two others gives Phone1 and Phone2 from the second and third.
			var phones = person.PhoneNumbers.Select(p => p.Info?.Number).Where(n => !string.IsNullOrWhiteSpace(n)).ToArray();
			// The first address's company comes before the person's organization. A missing
			// birthday becomes default.
			return new OrderContactInfo(person.Info?.FirstName, person.Info?.LastName, address?.Company ?? person.Info?.Organization, person.EmailAddress,
				phones.ElementAtOrDefault(0), phones.ElementAtOrDefault(1), address?.StreetAddress, address?.AdditionalDetail, person.Info?.DateOfBirth ?? default,
				address?.ZipCode, address?.City, address?.Country, address?.Region);
		}
	}
}
