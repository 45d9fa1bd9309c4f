using ACL.ES;
using ACL.Sys;
using BC.Billing.Order;
using BC.Manifest.SchoolTandem.Command;
using BC.Manifest.SchoolTandem.Event;
using GarreMex.Waiver.Api;

namespace BC.Manifest.SchoolTandem
{
	/// <summary>
	/// A tandem (or first-jump) student as his signed waiver knows him: imported from the waiver server again and again
	/// (each import of a changed waiver updates it), or written by hand at check-in when he signed on paper.
	/// </summary>
	public class SchoolTandem : Aggregate
	{
		bool Exists;
		WaiverEntry<AggregateID<SchoolTandem>> Waiver;

		IEnumerable<IAggregateMessage> Handle(ImportWaiver c)
		{
			Check(c.Waiver != null && c.Waiver.ID == c.ID, Tr.WaiverDoesNotMatch);
			if (!Exists)
				yield return new WaiverImported(c.ID, c.Waiver);
			else if (c.Waiver != Waiver)
				yield return new WaiverUpdated(c.ID, c.Waiver);
		}

		IEnumerable<IAggregateMessage> Handle(CreateManualWaiver c)
		{
			Check(!Exists, Tr.WaiverExists);
			Check(c.Waiver != null && c.Waiver.ID == c.ID, Tr.WaiverDoesNotMatch);
			Check(!string.IsNullOrWhiteSpace(c.Waiver.FirstName) && !string.IsNullOrWhiteSpace(c.Waiver.LastName), Tr.WaiverNeedsName);
			Check(c.Waiver.DateOfBirth <= Time.Today, Tr.WaiverBirthdayInFuture);
			yield return new ManualWaiverCreated(c.ID, c.Waiver);
		}

		void On(WaiverImported e) { Exists = true; Waiver = e.Waiver; }
		void On(WaiverUpdated e) => Waiver = e.Waiver;
		void On(ManualWaiverCreated e) { Exists = true; Waiver = e.Waiver; }
	}

	/// <summary>A school tandem with its waiver; <see cref="IsManifested"/>: he is on a load.</summary>
	public record SchoolTandemEntry(AggregateID<SchoolTandem> SchoolTandemID, WaiverEntry<AggregateID<SchoolTandem>> WaiverEntry, bool IsManifested = false)
	{
		/// <summary>Whether the waiver names the contact <paramref name="c"/>: same e-mail, or same first and last name (and birthday, where both know it).</summary>
		public bool Contains(ContactInfo c)
		{
			if (c == null) return false;
			if (!string.IsNullOrWhiteSpace(c.EMail) && string.Equals(c.EMail.Trim(), WaiverEntry.EMail?.Trim(), StringComparison.OrdinalIgnoreCase))
				return true;
			return !string.IsNullOrWhiteSpace(c.LastName)
				&& string.Equals(c.FirstName?.Trim(), WaiverEntry.FirstName?.Trim(), StringComparison.OrdinalIgnoreCase)
				&& string.Equals(c.LastName.Trim(), WaiverEntry.LastName?.Trim(), StringComparison.OrdinalIgnoreCase)
				&& (c.Birthday == default || WaiverEntry.DateOfBirth == default || c.Birthday == WaiverEntry.DateOfBirth);
		}
	}

	public class SchoolTandemProjection : EntryProjection<SchoolTandemProjection, SchoolTandem, SchoolTandemEntry>
	{
		/// <summary>The valid, not deleted waivers reserved for <paramref name="date"/>.</summary>
		public IEnumerable<SchoolTandemEntry> this[DateOnly date]
			=> Entries.Values.Where(e => e.WaiverEntry.ReservationDate == date && !e.WaiverEntry.Deleted && e.WaiverEntry.Status == WaiverStatus.Valid);

		void On(WaiverImported e) => Entries[e.ID] = new(e.ID, e.Waiver);
		void On(ManualWaiverCreated e) => Entries[e.ID] = new(e.ID, e.Waiver);
		void On(WaiverUpdated e) => Update(e.ID, entry => entry with { WaiverEntry = e.Waiver });
	}
}

namespace BC.Manifest.SchoolTandem.Command
{
	public record ImportWaiver(AggregateID<SchoolTandem> ID, WaiverEntry<AggregateID<SchoolTandem>> Waiver) : AggregateCommand<SchoolTandem>(ID);
	public record CreateManualWaiver(AggregateID<SchoolTandem> ID, WaiverEntry<AggregateID<SchoolTandem>> Waiver) : AggregateCommand<SchoolTandem>(ID);
}

namespace BC.Manifest.SchoolTandem.Event
{
	public record WaiverImported(AggregateID<SchoolTandem> ID, WaiverEntry<AggregateID<SchoolTandem>> Waiver) : AggregateEvent<SchoolTandem>(ID);
	public record WaiverUpdated(AggregateID<SchoolTandem> ID, WaiverEntry<AggregateID<SchoolTandem>> Waiver) : AggregateEvent<SchoolTandem>(ID);
	public record ManualWaiverCreated(AggregateID<SchoolTandem> ID, WaiverEntry<AggregateID<SchoolTandem>> Waiver) : AggregateEvent<SchoolTandem>(ID);
}
