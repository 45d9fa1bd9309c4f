/*
 * Checks each command against a person's state and yields the events that record it; the state is
 * rebuilt by the On methods, one per event that changes it. Every handler but RegisterPerson and
 * SetPersonOrder first calls CheckAlive, so a person must be registered and not deleted. The
 * aggregate keeps only what its rules test: existence and the deleted, disabled and flagged
 * states, the login, and the ids of his addresses, phone numbers, email addresses and emergency
 * contacts. So an add needs a new id, and a change or removal needs an id he holds. SetPersonOrder
 * is the one command that goes to the fixed OrderID rather than to a person.
 */
using ACL.ContextComponents.UserManagement.BC.User;
using ACL.ES;
using ACL.Units;
using BC.Person.Command;
using BC.Person.Event;

namespace BC.Person
{
	/// <summary>A person's gender, as entered or taken over from a waiver.</summary>
	public enum Gender { Unknown, Male, Female, NonBinary, NoAnswer, Undisclosed }

	public enum AddressKind { Default, Home, Primary, Business, Private, Postal }
	public enum PhonenumberKind { Default, Home, Work, Private, Business, Mobile }
	public enum EmailAddressKind { Default, Home, Business, Private }

	/// <summary>The names and the person's data; a person needs at least a first or a last name.</summary>
	public record PersonInfo(string ExternalReference = null, string Title = null, string FirstName = null, string MiddleNames = null, string LastName = null,
		string Suffix = null, string Nickname = null, Gender Gender = default, DateOnly DateOfBirth = default, string Organization = null, string Remark = null);

	/// <summary>One postal address of a person; <see cref="AddressID"/> tells it apart from his others.</summary>
	public record AddressInfo(AggregateID<AddressInfo> AddressID, AddressKind Kind, string StreetAddress, string Company, string ZipCode,
		string City, string Region, string Country, string AdditionalDetail, decimal Latitude, decimal Longitude)
	{
		/// <summary>An empty address, to compare with one taken over from a waiver.</summary>
		public AddressInfo() : this(default, default, null, null, null, null, null, null, null, 0, 0) { }
	}

	/// <summary>
	/// PhoneNumberID tells one number apart from his others: AddPhoneNumber refuses an id he
	/// already has, and ChangePhoneNumber and RemovePhoneNumber need one he has.
	/// </summary>
	public record PhoneNumberInfo(AggregateID<PhoneNumberInfo> PhoneNumberID, PhonenumberKind Kind, string Number);

	/// <summary>
	/// EmailAddressID is tracked the same way as a phone number's id, in the EmailAddresses set.
	/// </summary>
	public record EmailAddressInfo(AggregateID<EmailAddressInfo> EmailAddressID, EmailAddressKind Kind, string Address);

	/// <summary>
	/// Both Name and PhoneNumber must be non-blank (CheckEmergencyContact). The number is not held
	/// to the format that CheckPhoneNumber requires.
	/// </summary>
	public record EmergencyContactInfo(AggregateID<EmergencyContactInfo> EmergencyContactID, string Name, string PhoneNumber)
	{
		/// <summary>An empty contact, to compare with one taken over from a waiver.</summary>
		public EmergencyContactInfo() : this(default, null, null) { }
	}

	/// <summary>A flag on a person that the manifest shows; <see cref="BlockManifesting"/> keeps him off the loads.</summary>
	public record PersonFlagInfo(bool BlockManifesting, string Reason = null);

	/// <summary>A person of the drop zone: jumper, student, staff or customer, with his contact data, weight, flag and login.</summary>
	public partial class Person : Aggregate
	{
		/// <summary>A reference to a person, interchangeable with its id.</summary>
		public readonly record struct Ref(Guid ID)
		{
			/// <summary>
			/// The conversions run both ways and carry only the Guid, so a Ref and an
			/// AggregateID&lt;Person&gt; can stand in for each other without losing the id.
			/// </summary>
			public static implicit operator AggregateID<Person>(Ref r) => new(r.ID);
			public static implicit operator Ref(AggregateID<Person> id) => new(id.ID);
			public override string ToString() => ID.ToString();
		}

		/// <summary>The id that the order of all persons (<see cref="SetPersonOrder"/>) is kept under.</summary>
		public static readonly AggregateID<Person> OrderID = new(new Guid("9e750000-0000-4000-8000-000000000001"));

		/// <summary>
		/// UserID left at default means the person has no login. IsFlagged is read only by
		/// RemovePersonFlag; IsDisabled only by DisablePerson and EnablePerson.
		/// </summary>
		bool Exists, IsDeleted, IsDisabled, IsFlagged;
		AggregateID<User> UserID;
		/// <summary>
		/// The sets hold the Guid inside each entry's id, not the info records. Change events
		/// therefore leave them as they are; only add and remove events touch them.
		/// </summary>
		readonly HashSet<Guid> Addresses = new(), PhoneNumbers = new(), EmailAddresses = new(), EmergencyContacts = new();

		/// <summary>
		/// This handler does not use CheckAlive: it requires that the person does not exist.
		/// Deleting never resets Exists, so a deleted person cannot be registered again under the
		/// same id.
		/// </summary>
		IEnumerable<IAggregateMessage> Handle(RegisterPerson c)
		{
			Check(!Exists, Tr.PersonExists);
			Validate(c.Info);
			yield return new PersonRegistered(c.ID, c.Info, c.CreatedFromWaiver);
		}

		/// <summary>
		/// The whole PersonInfo is replaced, so fields missing from c.Info are cleared rather than
		/// kept. It is checked by the same Validate as at registration.
		/// </summary>
		IEnumerable<IAggregateMessage> Handle(ChangePerson c)
		{
			CheckAlive();
			Validate(c.Info);
			yield return new PersonChanged(c.ID, c.Info);
		}

		/// <summary>
		/// Disabling and enabling are idempotent: if the person is already in the wanted state, no
		/// event is yielded and no error is raised.
		/// </summary>
		IEnumerable<IAggregateMessage> Handle(DisablePerson c)
		{
			CheckAlive();
			if (!IsDisabled) yield return new PersonDisabled(c.ID);
		}

		IEnumerable<IAggregateMessage> Handle(EnablePerson c)
		{
			CheckAlive();
			if (IsDisabled) yield return new PersonEnabled(c.ID);
		}

		/// <summary>
		/// Once PersonDeleted is applied, CheckAlive refuses every later command, including a
		/// second delete.
		/// </summary>
		IEnumerable<IAggregateMessage> Handle(DeletePerson c)
		{
			CheckAlive();
			yield return new PersonDeleted(c.ID);
		}

		/// <summary>
		/// Only the surviving person is checked here. The merged id must be set and must differ
		/// from c.ID; the merged person's own state is not examined. Both events are yielded
		/// together, and PersonDeleted carries the merged person's id.
		/// </summary>
		IEnumerable<IAggregateMessage> Handle(MergePerson c)
		{
			CheckAlive();
			Check(c.MergedPersonID != default && c.MergedPersonID != c.ID, Tr.CannotMergePersonIntoItself);
			yield return new PersonMerged(c.ID, c.MergedPersonID);
			yield return new PersonDeleted(c.MergedPersonID);
		}

		/// <summary>
		/// The null test shares a Check with the duplicate-id test, so a null Info is reported as
		/// AddressExists. The next line dereferences Info only after that Check passes. A
		/// whitespace-only street counts as blank: street "  " with city "X" passes, while both
		/// blank fails.
		/// </summary>
		IEnumerable<IAggregateMessage> Handle(AddAddress c)
		{
			CheckAlive();
			Check(c.Info != null && !Addresses.Contains(c.Info.AddressID.ID), Tr.AddressExists);
			Check(!string.IsNullOrWhiteSpace(c.Info.StreetAddress) || !string.IsNullOrWhiteSpace(c.Info.City), Tr.AddressNeedsStreetOrCity);
			yield return new AddressAdded(c.ID, c.Info);
		}

		/// <summary>
		/// This uses the same street-or-city rule as adding, but the address id must already be one
		/// of his.
		/// </summary>
		IEnumerable<IAggregateMessage> Handle(ChangeAddress c)
		{
			CheckAlive();
			Check(c.Info != null && Addresses.Contains(c.Info.AddressID.ID), Tr.AddressUnknown);
			Check(!string.IsNullOrWhiteSpace(c.Info.StreetAddress) || !string.IsNullOrWhiteSpace(c.Info.City), Tr.AddressNeedsStreetOrCity);
			yield return new AddressChanged(c.ID, c.Info);
		}

		/// <summary>
		/// Only the id is checked; Reason goes into the event as it is, even when null.
		/// </summary>
		IEnumerable<IAggregateMessage> Handle(RemoveAddress c)
		{
			CheckAlive();
			Check(Addresses.Contains(c.AddressID.ID), Tr.AddressUnknown);
			yield return new AddressRemoved(c.ID, c.AddressID, c.Reason);
		}

		/// <summary>
		/// The Info null test comes before CheckPhoneNumber, which dereferences Info.Number.
		/// </summary>
		IEnumerable<IAggregateMessage> Handle(AddPhoneNumber c)
		{
			CheckAlive();
			Check(c.Info != null && !PhoneNumbers.Contains(c.Info.PhoneNumberID.ID), Tr.PhoneNumberExists);
			CheckPhoneNumber(c.Info.Number);
			yield return new PhoneNumberAdded(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(ChangePhoneNumber c)
		{
			CheckAlive();
			Check(c.Info != null && PhoneNumbers.Contains(c.Info.PhoneNumberID.ID), Tr.PhoneNumberUnknown);
			CheckPhoneNumber(c.Info.Number);
			yield return new PhoneNumberChanged(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(RemovePhoneNumber c)
		{
			CheckAlive();
			Check(PhoneNumbers.Contains(c.PhoneNumberID.ID), Tr.PhoneNumberUnknown);
			yield return new PhoneNumberRemoved(c.ID, c.PhoneNumberID, c.Reason);
		}

		/// <summary>
		/// The null and duplicate tests come before CheckEmailAddress, which reads Info.Address.
		/// </summary>
		IEnumerable<IAggregateMessage> Handle(AddEmailAddress c)
		{
			CheckAlive();
			Check(c.Info != null && !EmailAddresses.Contains(c.Info.EmailAddressID.ID), Tr.EmailAddressExists);
			CheckEmailAddress(c.Info.Address);
			yield return new EmailAddressAdded(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(ChangeEmailAddress c)
		{
			CheckAlive();
			Check(c.Info != null && EmailAddresses.Contains(c.Info.EmailAddressID.ID), Tr.EmailAddressUnknown);
			CheckEmailAddress(c.Info.Address);
			yield return new EmailAddressChanged(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(RemoveEmailAddress c)
		{
			CheckAlive();
			Check(EmailAddresses.Contains(c.EmailAddressID.ID), Tr.EmailAddressUnknown);
			yield return new EmailAddressRemoved(c.ID, c.EmailAddressID, c.Reason);
		}

		IEnumerable<IAggregateMessage> Handle(AddEmergencyContact c)
		{
			CheckAlive();
			Check(c.Info != null && !EmergencyContacts.Contains(c.Info.EmergencyContactID.ID), Tr.EmergencyContactExists);
			CheckEmergencyContact(c.Info);
			yield return new EmergencyContactAdded(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(ChangeEmergencyContact c)
		{
			CheckAlive();
			Check(c.Info != null && EmergencyContacts.Contains(c.Info.EmergencyContactID.ID), Tr.EmergencyContactUnknown);
			CheckEmergencyContact(c.Info);
			yield return new EmergencyContactChanged(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(RemoveEmergencyContact c)
		{
			CheckAlive();
			Check(EmergencyContacts.Contains(c.EmergencyContactID.ID), Tr.EmergencyContactUnknown);
			yield return new EmergencyContactRemoved(c.ID, c.EmergencyContactID, c.Reason);
		}

		/// <summary>
		/// A weight of zero or below is refused. The weight goes only into the event; this
		/// aggregate does not keep it.
		/// </summary>
		IEnumerable<IAggregateMessage> Handle(WeighPerson c)
		{
			CheckAlive();
			Check(c.Weight.Value > 0, Tr.WeightMustBePositive);
			yield return new PersonWeighed(c.ID, c.Weight);
		}

		/// <summary>
		/// The reason must be non-blank, although PersonFlagInfo defaults it to null. Flagging
		/// someone already flagged is allowed and yields another PersonFlagged.
		/// </summary>
		IEnumerable<IAggregateMessage> Handle(FlagPerson c)
		{
			CheckAlive();
			Check(c.Info != null && !string.IsNullOrWhiteSpace(c.Info.Reason), Tr.FlagNeedsReason);
			yield return new PersonFlagged(c.ID, c.Info);
		}

		/// <summary>
		/// This yields nothing when the person is not flagged, so removing a flag twice is not an
		/// error.
		/// </summary>
		IEnumerable<IAggregateMessage> Handle(RemovePersonFlag c)
		{
			CheckAlive();
			if (IsFlagged) yield return new PersonFlagRemoved(c.ID);
		}

		/// <summary>
		/// Today is accepted and any later date is refused. A default date, being the earliest
		/// DateOnly, passes this check.
		/// </summary>
		IEnumerable<IAggregateMessage> Handle(SetPersonLastJumpDate c)
		{
			CheckAlive();
			Check(c.Date <= ACL.Sys.Time.Today, Tr.DateMustNotBeInFuture);
			yield return new PersonLastJumpDateSet(c.ID, c.Date);
		}

		IEnumerable<IAggregateMessage> Handle(SetPersonLastTandemInstructorDate c)
		{
			CheckAlive();
			Check(c.Date <= ACL.Sys.Time.Today, Tr.DateMustNotBeInFuture);
			yield return new PersonLastTandemInstructorDateSet(c.ID, c.Date);
		}

		/// <summary>
		/// This replaces any existing login without a check and yields nothing when the id is
		/// unchanged. Assigning the default id sets UserID back to "no login", which
		/// SelfAssignLogin then treats as free.
		/// </summary>
		IEnumerable<IAggregateMessage> Handle(AssignLogin c)
		{
			CheckAlive();
			if (UserID != c.UserID) yield return new LoginAssigned(c.ID, c.UserID);
		}

		/// <summary>
		/// The check order matters: the user id must be set, then the person must have no login or
		/// this same one. Example: UserID is U1 and the command is U1, so both checks pass and
		/// nothing is yielded. With U2 instead, the command is refused with PersonHasOtherLogin.
		/// </summary>
		IEnumerable<IAggregateMessage> Handle(SelfAssignLogin c)
		{
			CheckAlive();
			Check(c.UserID != default, Tr.SelfLoginMissing);
			Check(UserID == default || UserID == c.UserID, Tr.PersonHasOtherLogin);
			if (UserID != c.UserID) yield return new LoginAssigned(c.ID, c.UserID);
		}

		/// <summary>
		/// This runs against the aggregate at OrderID, so there is no CheckAlive and the listed ids
		/// are not checked to exist. Null or repeated ids are refused: [A, B, A] has 2 distinct of
		/// 3, so it fails. An empty array passes.
		/// </summary>
		IEnumerable<IAggregateMessage> Handle(SetPersonOrder c)
		{
			Check(c.PersonIDs != null && c.PersonIDs.Distinct().Count() == c.PersonIDs.Length, Tr.PersonOrderInvalid);
			yield return new PersonOrderSet(c.ID, c.PersonIDs);
		}

		/// <summary>
		/// The order decides the message: an unregistered person gets PersonUnknown, and a deleted
		/// one gets PersonDeleted.
		/// </summary>
		void CheckAlive()
		{
			Check(Exists, Tr.PersonUnknown);
			Check(!IsDeleted, Tr.PersonDeleted);
		}

		/// <summary>
		/// One non-blank name is enough: FirstName " " with LastName "Y" passes. A date of birth
		/// left at default is earlier than today, so it passes as "not given".
		/// </summary>
		static void Validate(PersonInfo info)
		{
			Check(info != null && (!string.IsNullOrWhiteSpace(info.FirstName) || !string.IsNullOrWhiteSpace(info.LastName)), Tr.PersonNeedsName);
			Check(info.DateOfBirth <= ACL.Sys.Time.Today, Tr.DateOfBirthInFuture);
		}

		/// <summary>
		/// The number needs at least three digits, and every character must be a digit, a space or
		/// one of + - / ( ). "(12) 3" passes, "12" has too few digits, and "1.23" fails on the dot.
		/// </summary>
		static void CheckPhoneNumber(string number) =>
			Check(!string.IsNullOrWhiteSpace(number) && number.Count(char.IsDigit) >= 3 && number.All(ch => char.IsDigit(ch) || " +-/()".Contains(ch)), Tr.PhoneNumberInvalid);

		static void CheckEmailAddress(string address) =>
			Check(!string.IsNullOrWhiteSpace(address) && address.Trim().IndexOf('@') is > 0 and var at && at < address.Trim().Length - 1 && !address.Trim().Contains(' '), Tr.EmailAddressInvalid);

		/// <summary>
		/// Only presence is tested here: any non-blank phone text is accepted.
		/// </summary>
		static void CheckEmergencyContact(EmergencyContactInfo info) =>
			Check(!string.IsNullOrWhiteSpace(info.Name) && !string.IsNullOrWhiteSpace(info.PhoneNumber), Tr.EmergencyContactIncomplete);

		/// <summary>
		/// No handler exists for the change events, PersonChanged, PersonMerged, PersonWeighed or
		/// the date events, because none of them alters what the checks above read.
		/// </summary>
		void On(PersonRegistered e) => Exists = true;
		void On(PersonDeleted e) => IsDeleted = true;
		void On(PersonDisabled e) => IsDisabled = true;
		void On(PersonEnabled e) => IsDisabled = false;
		void On(AddressAdded e) => Addresses.Add(e.Info.AddressID.ID);
		void On(AddressRemoved e) => Addresses.Remove(e.AddressID.ID);
		void On(PhoneNumberAdded e) => PhoneNumbers.Add(e.Info.PhoneNumberID.ID);
		void On(PhoneNumberRemoved e) => PhoneNumbers.Remove(e.PhoneNumberID.ID);
		void On(EmailAddressAdded e) => EmailAddresses.Add(e.Info.EmailAddressID.ID);
		void On(EmailAddressRemoved e) => EmailAddresses.Remove(e.EmailAddressID.ID);
		void On(EmergencyContactAdded e) => EmergencyContacts.Add(e.Info.EmergencyContactID.ID);
		void On(EmergencyContactRemoved e) => EmergencyContacts.Remove(e.EmergencyContactID.ID);
		void On(PersonFlagged e) => IsFlagged = true;
		void On(PersonFlagRemoved e) => IsFlagged = false;
		/// <summary>
		/// The last LoginAssigned wins, and a default UserID here means no login.
		/// </summary>
		void On(LoginAssigned e) => UserID = e.UserID;
	}
}

namespace BC.Person.Command
{
	public record RegisterPerson(AggregateID<Person> ID, PersonInfo Info, bool CreatedFromWaiver) : AggregateCommand<Person>(ID);
	public record ChangePerson(AggregateID<Person> ID, PersonInfo Info) : AggregateCommand<Person>(ID);
	public record DisablePerson(AggregateID<Person> ID) : AggregateCommand<Person>(ID);
	public record EnablePerson(AggregateID<Person> ID) : AggregateCommand<Person>(ID);
	public record DeletePerson(AggregateID<Person> ID) : AggregateCommand<Person>(ID);
	/// <summary>Merges the person <paramref name="MergedPersonID"/> into <paramref name="ID"/>, which keeps his data, licenses and permits.</summary>
	public record MergePerson(AggregateID<Person> ID, AggregateID<Person> MergedPersonID) : AggregateCommand<Person>(ID);
	public record AddAddress(AggregateID<Person> ID, AddressInfo Info) : AggregateCommand<Person>(ID);
	public record ChangeAddress(AggregateID<Person> ID, AddressInfo Info) : AggregateCommand<Person>(ID);
	public record RemoveAddress(AggregateID<Person> ID, AggregateID<AddressInfo> AddressID, string Reason) : AggregateCommand<Person>(ID);
	public record AddPhoneNumber(AggregateID<Person> ID, PhoneNumberInfo Info) : AggregateCommand<Person>(ID);
	public record ChangePhoneNumber(AggregateID<Person> ID, PhoneNumberInfo Info) : AggregateCommand<Person>(ID);
	public record RemovePhoneNumber(AggregateID<Person> ID, AggregateID<PhoneNumberInfo> PhoneNumberID, string Reason) : AggregateCommand<Person>(ID);
	public record AddEmailAddress(AggregateID<Person> ID, EmailAddressInfo Info) : AggregateCommand<Person>(ID);
	public record ChangeEmailAddress(AggregateID<Person> ID, EmailAddressInfo Info) : AggregateCommand<Person>(ID);
	public record RemoveEmailAddress(AggregateID<Person> ID, AggregateID<EmailAddressInfo> EmailAddressID, string Reason) : AggregateCommand<Person>(ID);
	public record AddEmergencyContact(AggregateID<Person> ID, EmergencyContactInfo Info) : AggregateCommand<Person>(ID);
	public record ChangeEmergencyContact(AggregateID<Person> ID, EmergencyContactInfo Info) : AggregateCommand<Person>(ID);
	public record RemoveEmergencyContact(AggregateID<Person> ID, AggregateID<EmergencyContactInfo> EmergencyContactID, string Reason) : AggregateCommand<Person>(ID);

	/// <summary>
	/// Unlike the positional commands, this record takes the person's id as a constructor argument
	/// and passes it to the base command; it adds only Weight.
	/// </summary>
	public record WeighPerson : AggregateCommand<Person>
	{
		public Weight Weight { get; }
		public WeighPerson(AggregateID<Person> PersonID, Weight weight) : base(PersonID) => Weight = weight;
	}

	public record FlagPerson(AggregateID<Person> ID, PersonFlagInfo Info) : AggregateCommand<Person>(ID);
	public record RemovePersonFlag(AggregateID<Person> ID) : AggregateCommand<Person>(ID);
	public record SetPersonLastJumpDate(AggregateID<Person> ID, DateOnly Date) : AggregateCommand<Person>(ID);
	public record SetPersonLastTandemInstructorDate(AggregateID<Person> ID, DateOnly Date) : AggregateCommand<Person>(ID);
	/// <summary>Links the person with the user he logs in as.</summary>
	public record AssignLogin(AggregateID<Person> ID, AggregateID<User> UserID) : AggregateCommand<Person>(ID);
	/// <summary>A customer links his own new login with his person (only while the person has no other login).</summary>
	public record SelfAssignLogin(AggregateID<Person> ID, AggregateID<User> UserID) : AggregateCommand<Person>(ID);
	/// <summary>Sets the order in which the persons are listed.</summary>
	public record SetPersonOrder(AggregateID<Person>[] PersonIDs) : AggregateCommand<Person>(Person.OrderID);
}

namespace BC.Person.Event
{
	public record PersonRegistered(AggregateID<Person> ID, PersonInfo Info, bool CreatedFromWaiver) : AggregateEvent<Person>(ID);
	public record PersonChanged(AggregateID<Person> ID, PersonInfo Info) : AggregateEvent<Person>(ID);
	public record PersonDisabled(AggregateID<Person> ID) : AggregateEvent<Person>(ID);
	public record PersonEnabled(AggregateID<Person> ID) : AggregateEvent<Person>(ID);
	public record PersonDeleted(AggregateID<Person> ID) : AggregateEvent<Person>(ID);
	/// <summary>
	/// ID is the person who stays and MergedPersonID is the one merged away. PermitProjection moves
	/// the merged person's permits to ID on this event, and PersonAttendanceProjection drops the
	/// merged person's attendance.
	/// </summary>
	public record PersonMerged(AggregateID<Person> ID, AggregateID<Person> MergedPersonID) : AggregateEvent<Person>(ID);
	public record AddressAdded(AggregateID<Person> ID, AddressInfo Info) : AggregateEvent<Person>(ID);
	public record AddressChanged(AggregateID<Person> ID, AddressInfo Info) : AggregateEvent<Person>(ID);
	public record AddressRemoved(AggregateID<Person> ID, AggregateID<AddressInfo> AddressID, string Reason) : AggregateEvent<Person>(ID);
	public record PhoneNumberAdded(AggregateID<Person> ID, PhoneNumberInfo Info) : AggregateEvent<Person>(ID);
	public record PhoneNumberChanged(AggregateID<Person> ID, PhoneNumberInfo Info) : AggregateEvent<Person>(ID);
	public record PhoneNumberRemoved(AggregateID<Person> ID, AggregateID<PhoneNumberInfo> PhoneNumberID, string Reason) : AggregateEvent<Person>(ID);
	public record EmailAddressAdded(AggregateID<Person> ID, EmailAddressInfo Info) : AggregateEvent<Person>(ID);
	public record EmailAddressChanged(AggregateID<Person> ID, EmailAddressInfo Info) : AggregateEvent<Person>(ID);
	public record EmailAddressRemoved(AggregateID<Person> ID, AggregateID<EmailAddressInfo> EmailAddressID, string Reason) : AggregateEvent<Person>(ID);
	public record EmergencyContactAdded(AggregateID<Person> ID, EmergencyContactInfo Info) : AggregateEvent<Person>(ID);
	public record EmergencyContactChanged(AggregateID<Person> ID, EmergencyContactInfo Info) : AggregateEvent<Person>(ID);
	public record EmergencyContactRemoved(AggregateID<Person> ID, AggregateID<EmergencyContactInfo> EmergencyContactID, string Reason) : AggregateEvent<Person>(ID);
	public record PersonWeighed(AggregateID<Person> ID, Weight Weight) : AggregateEvent<Person>(ID);
	public record PersonFlagged(AggregateID<Person> ID, PersonFlagInfo Info) : AggregateEvent<Person>(ID);
	public record PersonFlagRemoved(AggregateID<Person> ID) : AggregateEvent<Person>(ID);
	public record PersonLastJumpDateSet(AggregateID<Person> ID, DateOnly Date) : AggregateEvent<Person>(ID);
	public record PersonLastTandemInstructorDateSet(AggregateID<Person> ID, DateOnly Date) : AggregateEvent<Person>(ID);
	public record LoginAssigned(AggregateID<Person> ID, AggregateID<User> UserID) : AggregateEvent<Person>(ID);
	/// <summary>
	/// Only SetPersonOrder yields this event, so its ID is always Person.OrderID.
	/// </summary>
	public record PersonOrderSet(AggregateID<Person> ID, AggregateID<Person>[] PersonIDs) : AggregateEvent<Person>(ID);
}
