using ACL.ES;
using BC.License;
using BC.Manifest.Config;
using BC.Permit;
using BC.Person.Event;
using BC.PersonAttendance.Event;
using PersonAggregate = BC.Person.Person;

namespace BC.PersonAttendance
{
	/// <summary>The attendance of every registered person, by day.</summary>
	public class PersonAttendanceProjection : Projection<PersonAttendanceProjection>
	{
		/// <summary>A person's attendance; its id carries the person's id, so that every person has his from the start.</summary>
		public record PersonAttendanceEntry(AggregateID<PersonAttendance> PersonAttendanceID, AggregateID<PersonAggregate> PersonID)
		{
			internal readonly Dictionary<DateOnly, PersonAttendanceDay> Days = new();

			/// <summary>His attendance on <paramref name="date"/>; null if nothing was recorded that day.</summary>
			public PersonAttendanceDay this[DateOnly date] => Days.GetValueOrDefault(date);
		}

		/// <summary>One day of a person's attendance; <see cref="CheckedInAt"/> is the time of his (last) check-in.</summary>
		public record PersonAttendanceDay(PersonAttendanceEntry Entry, DateOnly Date)
		{
			public bool IsCheckedIn { get; init; }
			public bool IsClockedIn { get; init; }
			public bool IsAsNeeded { get; init; }
			public TimeOnly CheckedInAt { get; init; }
			public AffStudentCheckInInfo AffStudentCheckInInfo { get; init; }
		}

		readonly Dictionary<AggregateID<PersonAggregate>, PersonAttendanceEntry> Entries = new();

		public PersonAttendanceEntry this[AggregateID<PersonAggregate> personID] => Entries.GetValueOrDefault(personID);

		IEnumerable<PersonAttendanceDay> DaysOn(DateOnly date) => Entries.Values.Select(e => e[date]).Where(d => d != null);

		/// <summary>The persons checked in as jumpers on <paramref name="date"/>.</summary>
		public IEnumerable<AggregateID<PersonAggregate>> GetCheckedIns(DateOnly date) => DaysOn(date).Where(d => d.IsCheckedIn).Select(d => d.Entry.PersonID);

		/// <summary>The staff clocked in on <paramref name="date"/>.</summary>
		public IEnumerable<AggregateID<PersonAggregate>> GetClockedIns(DateOnly date) => DaysOn(date).Where(d => d.IsClockedIn).Select(d => d.Entry.PersonID);

		/// <summary>The persons clocked in or checked in on <paramref name="date"/>.</summary>
		public IEnumerable<AggregateID<PersonAggregate>> GetClockedAndCheckedIns(DateOnly date) =>
			DaysOn(date).Where(d => d.IsClockedIn || d.IsCheckedIn).Select(d => d.Entry.PersonID);

		/// <summary>The AFF students checked in on <paramref name="date"/>, in the order they came: those with AFF check-in data, a student
		/// permit, or (if the AFF check-in lists them) an A licence.</summary>
		public IEnumerable<PersonAttendanceDay> GetCheckedInAFFs(DateOnly date)
		{
			var withLicense = Projection<ConfigProjection>.Instance.ProgramConfig.AffCheckIn.ShowWithLicenseInsteadOfPermit;
			return DaysOn(date)
				.Where(d => d.IsCheckedIn && (d.AffStudentCheckInInfo != null
					|| Projection<PermitProjection>.Instance[d.Entry.PersonID]?.HasPermit(PermitType.Student) == true
					|| withLicense && Projection<LicenseProjection>.Instance[d.Entry.PersonID]?.HasLicense(LicenseType.LicenseA) == true))
				.OrderBy(d => d.CheckedInAt);
		}

		/// <summary>How many AFF students checked in on <paramref name="date"/> asked for <paramref name="instructorID"/>.</summary>
		public int GetAffRequestCount(AggregateID<PersonAggregate> instructorID, DateOnly date) =>
			DaysOn(date).Count(d => d.IsCheckedIn && d.AffStudentCheckInInfo?.RequestedInstructor == instructorID && instructorID != default);

		void On(PersonRegistered e) => Entries[e.ID] = new(new(e.ID.ID), e.ID);
		void On(PersonDeleted e) => Entries.Remove(e.ID);
		void On(PersonMerged e) => Entries.Remove(e.MergedPersonID);

		void Update(AggregateID<PersonAttendance> id, DateOnly date, Func<PersonAttendanceDay, PersonAttendanceDay> change)
		{
			if (!Entries.TryGetValue(new(id.ID), out var entry)) return;
			entry.Days[date] = change(entry[date] ?? new(entry, date));
		}

		void On(PersonCheckedIn e) => Update(e.ID, e.Date, d => d with { IsCheckedIn = true, CheckedInAt = e.Time });
		void On(PersonCheckedOut e) => Update(e.ID, e.Date, d => d with { IsCheckedIn = false });
		void On(PersonClockedIn e) => Update(e.ID, e.Date, d => d with { IsClockedIn = true });
		void On(PersonClockedOut e) => Update(e.ID, e.Date, d => d with { IsClockedIn = false });
		void On(AsNeededToggled e) => Update(e.ID, e.Date, d => d with { IsAsNeeded = e.IsAsNeeded });
		void On(AffCheckInInfoSet e) => Update(e.ID, e.Date, d => d with { AffStudentCheckInInfo = e.Info });
	}
}
