using ACL.ES;
using ACL.Sys;
using BC.License.Command;
using BC.License.Event;
using BC.Person.Event;
using PersonAggregate = BC.Person.Person;

namespace BC.License
{
	/// <summary>What a license of some types carries besides number and dates.</summary>
	public interface IAdditionalLicenseInfo { }

	public enum UspaLicenseLevel { A, B, C, D }
	public enum GroundSchoolLocation { Dzi, External }

	public record UspaLicenseInfo(UspaLicenseLevel Level) : IAdditionalLicenseInfo;
	public record GroundSchoolLicenseInfo(GroundSchoolLocation Location, AggregateID<PersonAggregate> Instructor) : IAdditionalLicenseInfo;
	public record PackingClassLicenseInfo(AggregateID<PersonAggregate> Instructor) : IAdditionalLicenseInfo;

	/// <summary>A license as issued: valid from <see cref="IssuanceDate"/> until <see cref="ExpirationDate"/> unless it has <see cref="NoExpiration"/>.</summary>
	public record LicenseInfo(LicenseType Type, string CustomType, string LicenseNumber, DateOnly IssuanceDate, bool NoExpiration,
		DateOnly ExpirationDate, IAdditionalLicenseInfo AdditionalInfo)
	{
		/// <summary>The last day the license is valid; null if it does not expire.</summary>
		public DateOnly? GetEffectiveExpiration() => NoExpiration ? null : ExpirationDate;
	}

	/// <summary>A license that a person holds; it is voided (not deleted) when taken back or edited.</summary>
	public class License : Aggregate
	{
		bool Exists, IsVoided;

		IEnumerable<IAggregateMessage> Handle(GiveLicense c)
		{
			Check(!Exists, Tr.LicenseExists);
			Check(c.PersonID != default, Tr.LicenseNeedsPerson);
			Check(c.Info != null && (c.Info.Type != LicenseType.Custom || !string.IsNullOrWhiteSpace(c.Info.CustomType)), Tr.CustomLicenseNeedsType);
			Check(c.Info.NoExpiration || c.Info.ExpirationDate != default && c.Info.ExpirationDate >= c.Info.IssuanceDate, Tr.LicenseNeedsExpirationDate);
			yield return new LicenseGiven(c.ID, c.PersonID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(VoidLicense c)
		{
			Check(Exists, Tr.LicenseUnknown);
			Check(!IsVoided, Tr.LicenseAlreadyVoided);
			yield return new LicenseVoided(c.ID, c.Reason);
		}

		void On(LicenseGiven e) => Exists = true;
		void On(LicenseVoided e) => IsVoided = true;
	}

	/// <summary>The licenses by person.</summary>
	public class LicenseProjection : Projection<LicenseProjection>
	{
		public record LicenseEntry(AggregateID<License> LicenseID, AggregateID<PersonAggregate> PersonID, LicenseInfo LicenseInfo, bool IsVoided = false)
		{
			public bool IsExpired => !LicenseInfo.NoExpiration && LicenseInfo.ExpirationDate < Time.Today;
			public bool IsValid => !IsVoided && !IsExpired;
		}

		public record LicensePersonEntry(AggregateID<PersonAggregate> PersonID, LicenseEntry[] Licenses)
		{
			/// <summary>The valid license of <paramref name="type"/> that lasts longest; null if he has none.</summary>
			public LicenseEntry GetLicense(LicenseType type) =>
				Licenses.Where(l => l.IsValid && l.LicenseInfo.Type == type)
					.OrderByDescending(l => l.LicenseInfo.GetEffectiveExpiration() ?? DateOnly.MaxValue).FirstOrDefault();

			public bool HasLicense(LicenseType type) => GetLicense(type) != null;

			/// <summary>His licenses of <paramref name="type"/> that are not voided, by issuance; expired ones only with <paramref name="includeExpired"/>.</summary>
			public IEnumerable<LicenseEntry> GetLicenses(LicenseType type, bool includeExpired = false) =>
				Licenses.Where(l => l.LicenseInfo.Type == type && !l.IsVoided && (includeExpired || l.IsValid))
					.OrderBy(l => l.LicenseInfo.IssuanceDate);
		}

		readonly Dictionary<AggregateID<PersonAggregate>, LicensePersonEntry> Persons = new();
		readonly Dictionary<AggregateID<License>, AggregateID<PersonAggregate>> Owners = new();

		public LicensePersonEntry this[AggregateID<PersonAggregate> personID] => Persons.GetValueOrDefault(personID);

		/// <summary>The persons that hold a valid license of <paramref name="type"/>.</summary>
		public IEnumerable<LicensePersonEntry> GetLicensedPersons(LicenseType type) => Persons.Values.Where(p => p.HasLicense(type));

		void Set(AggregateID<PersonAggregate> personID, Func<LicenseEntry[], LicenseEntry[]> change) =>
			Persons[personID] = new(personID, change(Persons.GetValueOrDefault(personID)?.Licenses ?? []));

		void On(LicenseGiven e)
		{
			Owners[e.ID] = e.PersonID;
			Set(e.PersonID, ls => [.. ls, new(e.ID, e.PersonID, e.Info)]);
		}

		void On(LicenseVoided e)
		{
			if (Owners.TryGetValue(e.ID, out var personID))
				Set(personID, ls => ls.Select(l => l.LicenseID == e.ID ? l with { IsVoided = true } : l).ToArray());
		}

		/// <summary>The merged person's licenses go to the person he was merged into.</summary>
		void On(PersonMerged e)
		{
			if (!Persons.Remove(e.MergedPersonID, out var merged)) return;
			foreach (var l in merged.Licenses) Owners[l.LicenseID] = e.ID;
			Set(e.ID, ls => [.. ls, .. merged.Licenses.Select(l => l with { PersonID = e.ID })]);
		}
	}
}

namespace BC.License.Command
{
	public record GiveLicense(AggregateID<License> ID, AggregateID<PersonAggregate> PersonID, LicenseInfo Info) : AggregateCommand<License>(ID);
	public record VoidLicense(AggregateID<License> ID, string Reason) : AggregateCommand<License>(ID);
}

namespace BC.License.Event
{
	public record LicenseGiven(AggregateID<License> ID, AggregateID<PersonAggregate> PersonID, LicenseInfo Info) : AggregateEvent<License>(ID);
	public record LicenseVoided(AggregateID<License> ID, string Reason) : AggregateEvent<License>(ID);
}
