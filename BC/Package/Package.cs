/*
 * An event-sourced package aggregate. Each Handle method checks the command against the Exists and
 * IsDisabled flags, validates the info and yields an event, and the On methods replay those events
 * to set the flags. PackageProjection applies the same events to keep one PackageEntry per ID,
 * which package groups and camera package lookups read.
 */
using ACL.ES;
using ACL.Sys;
using BC.Package.Package.Command;
using BC.Package.Package.Event;

namespace BC.Package.Package
{
	/// <summary>A photo/video package of a tandem jump: what the hand camera and the outside camera film.</summary>
	public record PackageInfo(LocalizableString Name, LocalizableString Description, PhotoVideoInfo HandCam, PhotoVideoInfo OutsideCam, string UiDisplayLetter);

	/// <summary>A photo/video package that package groups sell at a price.</summary>
	public class Package : Aggregate
	{
		/// <summary>
		/// Only PackageCreated sets this, so a second create fails its check and every other
		/// command needs it.
		/// </summary>
		bool Exists;
		bool IsDisabled;

		IEnumerable<IAggregateMessage> Handle(CreatePackage c)
		{
			Check(!Exists, Tr.PackageExists);
			Validate(c.Info);
			yield return new PackageCreated(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(ChangePackage c)
		{
			Check(Exists, Tr.PackageUnknown);
			Validate(c.Info);
			yield return new PackageChanged(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(DisablePackage c)
		{
			Check(Exists, Tr.PackageUnknown);
			// Disabling an already disabled package yields no event, so repeating the command
			// changes nothing.
			if (!IsDisabled) yield return new PackageDisabled(c.ID);
		}

		IEnumerable<IAggregateMessage> Handle(EnablePackage c)
		{
			Check(Exists, Tr.PackageUnknown);
			if (IsDisabled) yield return new PackageEnabled(c.ID);
		}

		/// <summary>
		/// Create and change both use this: the name must not be blank, both camera options must be
		/// present, and the display letter must be null or at most two characters.
		/// </summary>
		static void Validate(PackageInfo info)
		{
			Check(!string.IsNullOrWhiteSpace(info.Name), Tr.PackageNeedsName);
			Check(info.HandCam != null && info.OutsideCam != null, Tr.PackageNeedsCameras);
			Check(info.UiDisplayLetter is null || info.UiDisplayLetter.Length <= 2, Tr.PackageDisplayLetterTooLong);
		}

		/// <summary>
		/// PackageChanged needs no handler here because no flag depends on the info.
		/// </summary>
		void On(PackageCreated e) => Exists = true;
		void On(PackageDisabled e) => IsDisabled = true;
		void On(PackageEnabled e) => IsDisabled = false;
	}

	public class PackageProjection : EntryProjection<PackageProjection, Package, PackageEntry>
	{
		public IEnumerable<PackageEntry> AllPackages => Entries.Values;
		/// <summary>
		/// Camera option groups build their offers from this list, so disabling a package drops it
		/// from those groups.
		/// </summary>
		public IEnumerable<PackageEntry> EnabledPackages => Entries.Values.Where(e => !e.IsDisabled);

		void On(PackageCreated e) => Entries[e.ID] = new(e.ID, e.Info);
		/// <summary>
		/// Entries are records, so each update replaces the entry with a changed copy; IsDisabled
		/// keeps its value here.
		/// </summary>
		void On(PackageChanged e) => Update(e.ID, entry => entry with { PackageInfo = e.Info });
		void On(PackageDisabled e) => Update(e.ID, entry => entry with { IsDisabled = true });
		void On(PackageEnabled e) => Update(e.ID, entry => entry with { IsDisabled = false });
	}

	public record PackageEntry(AggregateID<Package> PackageID, PackageInfo PackageInfo, bool IsDisabled = false);
}

namespace BC.Package.Package.Command
{
	public record CreatePackage(AggregateID<Package> ID, PackageInfo Info) : AggregateCommand<Package>(ID);
	public record ChangePackage(AggregateID<Package> ID, PackageInfo Info) : AggregateCommand<Package>(ID);
	public record DisablePackage(AggregateID<Package> ID) : AggregateCommand<Package>(ID);
	public record EnablePackage(AggregateID<Package> ID) : AggregateCommand<Package>(ID);
}

namespace BC.Package.Package.Event
{
	public record PackageCreated(AggregateID<Package> ID, PackageInfo Info) : AggregateEvent<Package>(ID);
	public record PackageChanged(AggregateID<Package> ID, PackageInfo Info) : AggregateEvent<Package>(ID);
	public record PackageDisabled(AggregateID<Package> ID) : AggregateEvent<Package>(ID);
	public record PackageEnabled(AggregateID<Package> ID) : AggregateEvent<Package>(ID);
}
