/*
 * English and German rejection messages that the package and package group aggregates pass to
 * Check.
 */
using ACL.Sys;

namespace BC
{
	public static partial class Tr
	{
		public static string PackageExists => InternationalString.T("The package exists already", "Das Paket existiert bereits");
		public static string PackageUnknown => InternationalString.T("Unknown package", "Unbekanntes Paket");
		public static string PackageNeedsName => InternationalString.T("A package needs a name", "Ein Paket braucht einen Namen");
		public static string PackageNeedsCameras => InternationalString.T("A package needs its hand and outside camera options", "Ein Paket braucht seine Hand- und Außenkamera-Optionen");
		public static string PackageDisplayLetterTooLong => InternationalString.T("Only 1 character allowed", "Nur ein Buchstabe erlaubt");
		public static string PackageGroupExists => InternationalString.T("The package group exists already", "Die Paketgruppe existiert bereits");
		public static string PackageGroupUnknown => InternationalString.T("Unknown package group", "Unbekannte Paketgruppe");
		/// <summary>
		/// Used by package group validation for an info that is neither a package list nor a camera
		/// option group.
		/// </summary>
		public static string PackageGroupUnknownKind => InternationalString.T("Unknown kind of package group", "Unbekannte Art von Paketgruppe");
		public static string PackageGroupNeedsName => InternationalString.T("A package group needs a name", "Eine Paketgruppe braucht einen Namen");
		/// <summary>
		/// Covers both an empty package list and an entry with a default package ID.
		/// </summary>
		public static string PackageGroupNeedsPackage => InternationalString.T("Needs at least 1 package", "Mindestens ein Paket muss angegeben werden.");
		public static string PackageGroupPackageTwice => InternationalString.T("A package is in the group twice", "Ein Paket ist doppelt in der Gruppe");
		/// <summary>
		/// Checked on change only, because the PackageGroupCreated event fixes the group's kind.
		/// </summary>
		public static string PackageGroupKindCannotChange => InternationalString.T("A package group cannot become a camera option group or the reverse", "Eine Paketgruppe kann nicht zur Kameraoptionsgruppe werden oder umgekehrt");
		/// <summary>
		/// Given for a missing camera price record as well as for any null single price.
		/// </summary>
		public static string PackagePriceMissing => InternationalString.T("A price is missing", "Ein Preis fehlt");
		/// <summary>
		/// Both the net and the gross amount must be zero or more.
		/// </summary>
		public static string PackagePriceNegative => InternationalString.T("A price must not be negative", "Ein Preis darf nicht negativ sein");
	}
}
