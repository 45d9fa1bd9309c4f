using ACL.ContextComponents.UserManagement.BC.User;
using ACL.ES;
using ACL.Sys;
using ACL.Units;
using BC.Person;
using BC.Person.Event;
using PersonAggregate = BC.Person.Person;

namespace BC.Manifest.Person
{
	/// <summary>A weight a person was weighed with, from <see cref="Date"/> on.</summary>
	public record PersonWeight(Weight Weight, DateOnly Date);

	/// <summary>Someone on a load: a registered person, or a student known only by his waiver.</summary>
	public abstract record SkydivingPerson(AggregateID<PersonAggregate> PersonID, PersonInfo Info)
	{
		public PersonInfo Info { get; set; } = Info;

		/// <summary>The weight he had on <paramref name="date"/>; null if not known.</summary>
		public abstract PersonWeight GetWeightAt(DateOnly date);

		public bool HasNick => !string.IsNullOrWhiteSpace(Info?.Nickname);
		public string FirstNameLastName => Join(Info?.FirstName, Info?.LastName);
		public string FirstNameFirstLetterLastName => Join(Info?.FirstName, string.IsNullOrWhiteSpace(Info?.LastName) ? null : Info.LastName.Trim()[0] + ".");
		public string FirstNameLastNameOrganization => string.IsNullOrWhiteSpace(Info?.Organization) ? FirstNameLastName : $"{FirstNameLastName} ({Info.Organization})";
		/// <summary>The first name, or the nickname if no first name is known.</summary>
		public string FirstNameOrNick => string.IsNullOrWhiteSpace(Info?.FirstName) && HasNick ? Info.Nickname : Info?.FirstName;
		/// <summary>The last name, shown beside the nickname or the first name.</summary>
		public string LastNameForNick => Info?.LastName;
		/// <summary>"Nick Lastname" if he has a nickname, else first and last name.</summary>
		public string NickLastName => HasNick ? Join(Info.Nickname, Info.LastName) : FirstNameLastName;
		public string NickLastNameOrganization => string.IsNullOrWhiteSpace(Info?.Organization) ? NickLastName : $"{NickLastName} ({Info.Organization})";

		static string Join(params string[] parts) => string.Join(" ", parts.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p.Trim()));
	}

	/// <summary>The registered persons with their contact data, weights, flag and login, in the order set last.</summary>
	public class PersonProjection : Projection<PersonProjection>, IEnumerable<PersonProjection.PersonEntry>
	{
		/// <summary>One item of a person's contact data (an address, phone number, ...), with when it was added and last changed.</summary>
		public abstract record DataEntry<TID>(AggregateID<PersonAggregate> PersonID, TID ID)
		{
			public DateTimeOffset Created { get; init; }
			public DateTimeOffset LastChanged { get; init; }
		}

		public record AddressEntry(AggregateID<PersonAggregate> PersonID, AggregateID<AddressInfo> ID, AddressInfo Info = null)
			: DataEntry<AggregateID<AddressInfo>>(PersonID, ID);
		public record PhoneNumberEntry(AggregateID<PersonAggregate> PersonID, AggregateID<PhoneNumberInfo> ID, PhoneNumberInfo Info = null)
			: DataEntry<AggregateID<PhoneNumberInfo>>(PersonID, ID);
		public record EmailAddressEntry(AggregateID<PersonAggregate> PersonID, AggregateID<EmailAddressInfo> ID, EmailAddressInfo Info = null)
			: DataEntry<AggregateID<EmailAddressInfo>>(PersonID, ID);
		public record EmergencyContactEntry(AggregateID<PersonAggregate> PersonID, AggregateID<EmergencyContactInfo> ID, EmergencyContactInfo Info = null)
			: DataEntry<AggregateID<EmergencyContactInfo>>(PersonID, ID);

		/// <summary>A person as he is now: the entry stays the same object while his events come in, so that a screen holding it sees them.</summary>
		public record PersonEntry(AggregateID<PersonAggregate> PersonID, PersonInfo Info, DateTimeOffset CreatedAt)
			: SkydivingPerson(PersonID, Info), ISearchable
		{
			public bool IsEnabled { get; set; } = true;
			public PersonFlagInfo FlagInfo { get; set; }
			public AggregateID<User> UserID { get; set; }
			public AddressEntry[] Addresses { get; set; } = [];
			public PhoneNumberEntry[] PhoneNumbers { get; set; } = [];
			public EmailAddressEntry[] EmailAddresses { get; set; } = [];
			public EmergencyContactEntry[] EmergencyContacts { get; set; } = [];
			public PersonWeight[] Weights { get; set; } = [];
			public DateOnly ManualLastJumpDate { get; set; }
			public DateOnly ManualLastTandemInstructorDate { get; set; }

			public string EmailAddress => EmailAddresses.FirstOrDefault()?.Info?.Address;
			public string PhoneNumber => PhoneNumbers.FirstOrDefault()?.Info?.Number;
			public PersonWeight CurrentWeight => Weights.LastOrDefault();

			/// <summary>The day of his last load that took off, or the date set by hand if that is later.</summary>
			public DateOnly GetLastJumpDate(BC.Manifest.LoadSheet.LoadSheetProjection loads) =>
				loads.GetLastJumpDate(PersonID) is { } d && d > ManualLastJumpDate ? d : ManualLastJumpDate;

			/// <summary>The day of his last load that took off with him as tandem instructor, or the date set by hand if that is later.</summary>
			public DateOnly GetLastTandemInstructorDate(BC.Manifest.LoadSheet.LoadSheetProjection loads) =>
				loads.GetJumps(PersonID)
					.Where(w => w.Jumper.JumperType == BC.Manifest.LoadSheet.JumperType.TandemInstructor
						&& w.LoadSheet.ManualState is BC.Manifest.LoadSheet.LoadSheetState.Takeoff or BC.Manifest.LoadSheet.LoadSheetState.Landed)
					.Select(w => w.LoadSheet.Info.Date)
					.Append(ManualLastTandemInstructorDate)
					.Max();

			public override PersonWeight GetWeightAt(DateOnly date) => Weights.LastOrDefault(w => w.Date <= date) ?? Weights.FirstOrDefault();

			public bool Matches(SearchQuery query) => query.Matches(GetPropertyStrings());

			public IEnumerable<string> GetPropertyStrings() =>
				new[] { Info?.FirstName, Info?.MiddleNames, Info?.LastName, Info?.Nickname, Info?.Organization, Info?.ExternalReference,
						Info is { DateOfBirth: var d } && d != default ? d.ToShortDateString() : null }
					.Concat(EmailAddresses.Select(e => e.Info?.Address))
					.Concat(PhoneNumbers.Select(p => p.Info?.Number));
		}

		readonly Dictionary<AggregateID<PersonAggregate>, PersonEntry> Entries = new();
		List<AggregateID<PersonAggregate>> Order = new();

		public PersonEntry this[AggregateID<PersonAggregate> id] => Entries.GetValueOrDefault(id);
		/// <summary>The person that logs in as <paramref name="userID"/>.</summary>
		public PersonEntry this[AggregateID<User> userID] => userID == default ? null : Entries.Values.FirstOrDefault(e => e.UserID == userID);
		public int Count => Entries.Count;

		public IEnumerator<PersonEntry> GetEnumerator() => Order.Select(id => Entries[id]).GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

		public IEnumerable<PersonEntry> GetEnabledPersonsUnordered() => this.Where(e => e.IsEnabled);
		public IEnumerable<PersonEntry> GetEnabledPersons() => GetEnabledPersonsUnordered().OrderBy(e => e.Info.LastName).ThenBy(e => e.Info.FirstName);
		/// <summary>The enabled persons that match <paramref name="query"/>, by name.</summary>
		public IEnumerable<PersonEntry> Search(SearchQuery query) => GetEnabledPersons().Where(e => e.Matches(query ?? SearchQuery.Empty));

		void Update(AggregateID<PersonAggregate> id, Action<PersonEntry> change)
		{
			if (Entries.TryGetValue(id, out var entry)) change(entry);
		}

		static T[] Replace<T, TID>(T[] items, T item) where T : DataEntry<TID> =>
			items.Select(i => Equals(i.ID, item.ID) ? item with { Created = i.Created } : i).ToArray();

		void On(PersonRegistered e)
		{
			Entries[e.ID] = new(e.ID, e.Info, e.Timestamp);
			Order.Add(e.ID);
		}
		void On(PersonChanged e) => Update(e.ID, p => p.Info = e.Info);
		void On(PersonDisabled e) => Update(e.ID, p => p.IsEnabled = false);
		void On(PersonEnabled e) => Update(e.ID, p => p.IsEnabled = true);
		void On(PersonDeleted e)
		{
			Entries.Remove(e.ID);
			Order.Remove(e.ID);
		}

		/// <summary>The target keeps its own data and gains the merged person's contact data, weights, flag and login where it has none.</summary>
		void On(PersonMerged e)
		{
			if (!Entries.TryGetValue(e.MergedPersonID, out var merged)) return;
			Update(e.ID, p =>
			{
				p.Addresses = p.Addresses.Concat(merged.Addresses.Where(a => p.Addresses.All(o => o.Info != a.Info)).Select(a => a with { PersonID = e.ID })).ToArray();
				p.PhoneNumbers = p.PhoneNumbers.Concat(merged.PhoneNumbers.Where(a => p.PhoneNumbers.All(o => o.Info?.Number != a.Info?.Number)).Select(a => a with { PersonID = e.ID })).ToArray();
				p.EmailAddresses = p.EmailAddresses.Concat(merged.EmailAddresses.Where(a => p.EmailAddresses.All(o => !string.Equals(o.Info?.Address, a.Info?.Address, StringComparison.OrdinalIgnoreCase))).Select(a => a with { PersonID = e.ID })).ToArray();
				p.EmergencyContacts = p.EmergencyContacts.Concat(merged.EmergencyContacts.Where(a => p.EmergencyContacts.All(o => o.Info != a.Info)).Select(a => a with { PersonID = e.ID })).ToArray();
				p.Weights = p.Weights.Concat(merged.Weights).OrderBy(w => w.Date).ToArray();
				p.FlagInfo = p.FlagInfo ?? merged.FlagInfo;
				p.UserID = p.UserID == default ? merged.UserID : p.UserID;
				p.ManualLastJumpDate = p.ManualLastJumpDate > merged.ManualLastJumpDate ? p.ManualLastJumpDate : merged.ManualLastJumpDate;
				p.ManualLastTandemInstructorDate = p.ManualLastTandemInstructorDate > merged.ManualLastTandemInstructorDate ? p.ManualLastTandemInstructorDate : merged.ManualLastTandemInstructorDate;
			});
		}

		void On(AddressAdded e) => Update(e.ID, p => p.Addresses = [.. p.Addresses, new(e.ID, e.Info.AddressID, e.Info) { Created = e.Timestamp, LastChanged = e.Timestamp }]);
		void On(AddressChanged e) => Update(e.ID, p => p.Addresses = Replace<AddressEntry, AggregateID<AddressInfo>>(p.Addresses, new(e.ID, e.Info.AddressID, e.Info) { LastChanged = e.Timestamp }));
		void On(AddressRemoved e) => Update(e.ID, p => p.Addresses = p.Addresses.Where(a => a.ID != e.AddressID).ToArray());

		void On(PhoneNumberAdded e) => Update(e.ID, p => p.PhoneNumbers = [.. p.PhoneNumbers, new(e.ID, e.Info.PhoneNumberID, e.Info) { Created = e.Timestamp, LastChanged = e.Timestamp }]);
		void On(PhoneNumberChanged e) => Update(e.ID, p => p.PhoneNumbers = Replace<PhoneNumberEntry, AggregateID<PhoneNumberInfo>>(p.PhoneNumbers, new(e.ID, e.Info.PhoneNumberID, e.Info) { LastChanged = e.Timestamp }));
		void On(PhoneNumberRemoved e) => Update(e.ID, p => p.PhoneNumbers = p.PhoneNumbers.Where(a => a.ID != e.PhoneNumberID).ToArray());

		void On(EmailAddressAdded e) => Update(e.ID, p => p.EmailAddresses = [.. p.EmailAddresses, new(e.ID, e.Info.EmailAddressID, e.Info) { Created = e.Timestamp, LastChanged = e.Timestamp }]);
		void On(EmailAddressChanged e) => Update(e.ID, p => p.EmailAddresses = Replace<EmailAddressEntry, AggregateID<EmailAddressInfo>>(p.EmailAddresses, new(e.ID, e.Info.EmailAddressID, e.Info) { LastChanged = e.Timestamp }));
		void On(EmailAddressRemoved e) => Update(e.ID, p => p.EmailAddresses = p.EmailAddresses.Where(a => a.ID != e.EmailAddressID).ToArray());

		void On(EmergencyContactAdded e) => Update(e.ID, p => p.EmergencyContacts = [.. p.EmergencyContacts, new(e.ID, e.Info.EmergencyContactID, e.Info) { Created = e.Timestamp, LastChanged = e.Timestamp }]);
		void On(EmergencyContactChanged e) => Update(e.ID, p => p.EmergencyContacts = Replace<EmergencyContactEntry, AggregateID<EmergencyContactInfo>>(p.EmergencyContacts, new(e.ID, e.Info.EmergencyContactID, e.Info) { LastChanged = e.Timestamp }));
		void On(EmergencyContactRemoved e) => Update(e.ID, p => p.EmergencyContacts = p.EmergencyContacts.Where(a => a.ID != e.EmergencyContactID).ToArray());

		void On(PersonWeighed e) => Update(e.ID, p => p.Weights = [.. p.Weights, new(e.Weight, Time.ToTimeZoneDate(e.Timestamp))]);
		void On(PersonFlagged e) => Update(e.ID, p => p.FlagInfo = e.Info);
		void On(PersonFlagRemoved e) => Update(e.ID, p => p.FlagInfo = null);
		void On(PersonLastJumpDateSet e) => Update(e.ID, p => p.ManualLastJumpDate = e.Date);
		void On(PersonLastTandemInstructorDateSet e) => Update(e.ID, p => p.ManualLastTandemInstructorDate = e.Date);
		void On(LoginAssigned e) => Update(e.ID, p => p.UserID = e.UserID);

		/// <summary>The persons named come first, in the order given; the others keep theirs behind them.</summary>
		void On(PersonOrderSet e) =>
			Order = e.PersonIDs.Where(Entries.ContainsKey).Concat(Order.Except(e.PersonIDs)).ToList();
	}
}
