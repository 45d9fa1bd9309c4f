/*
 * Turns license, permit, ride-down and jump currency enum values into InternationalString pairs
 * with the English text first and the German text second. Each method is one switch expression
 * over one enum, and any value it does not list falls to Log.MissingTranslation(). Where two enum
 * members differ only in casing, both share one text. A custom license type can take its name from
 * the caller.
 */
using ACL.Sys;
using BC.License;
using BC.Manifest.Config;
using BC.Permit;

namespace MainApp.Manifest.TranslationExtensions;

/// <summary>
/// The Custom case with a non-blank customType is listed before the plain Custom case, so a given
/// custom name wins. A null, empty or blank name falls through to the generic "Custom" text. The
/// custom name is used unchanged for both languages, because there is no separate German form. Uspa
/// and USPA map to the same membership text.
/// </summary>
internal static class LicenseTypeTranslation
{
	/// <summary>The name of a license type; a custom license is named by <paramref name="customType"/> if given.</summary>
	public static InternationalString T(this LicenseType type, string? customType = null) => type switch
	{
		LicenseType.Custom when !string.IsNullOrWhiteSpace(customType) => InternationalString.T(customType, customType),
		LicenseType.None => InternationalString.T("None", "Keine"),
		LicenseType.Skydiver => InternationalString.T("Skydiver", "Fallschirmspringer"),
		LicenseType.LicenseA => InternationalString.T("A license", "A-Lizenz"),
		LicenseType.Jump => InternationalString.T("Jump", "Sprung"),
		LicenseType.Tandem => InternationalString.T("Tandem", "Tandem"),
		LicenseType.Uspa or LicenseType.USPA => InternationalString.T("USPA membership", "USPA-Mitgliedschaft"),
		LicenseType.GroundSchool => InternationalString.T("Ground school", "Theorie"),
		LicenseType.Packing => InternationalString.T("Packing", "Packen"),
		LicenseType.PackingCert => InternationalString.T("Packing certificate", "Packberechtigung"),
		LicenseType.PackingClass => InternationalString.T("Packing class", "Packkurs"),
		LicenseType.Sailpass => InternationalString.T("Sailpass", "Sailpass"),
		LicenseType.Airships => InternationalString.T("Airships", "Luftschiffe"),
		LicenseType.Waiver => InternationalString.T("Waiver", "Haftungsausschluss"),
		LicenseType.LicenseIcon => InternationalString.T("License icon", "Lizenzsymbol"),
		LicenseType.Custom => InternationalString.T("Custom", "Benutzerdefiniert"),
		LicenseType.Invalid => InternationalString.T("Invalid", "Ungültig"),
		_ => Log.MissingTranslation()
	};
}

/// <summary>
/// Permit type names. AffInstructor and AFFInstructor share one text.
/// </summary>
internal static class PermitTypeTranslation
{
	/// <summary>
	/// TandemInstructor and TandemMaster differ in English but both read "Tandemmaster" in German,
	/// so the two cannot be told apart in a German list. IPage and IO show their own code in both
	/// languages.
	/// </summary>
	public static InternationalString T(this PermitType type) => type switch
	{
		PermitType.None => InternationalString.T("None", "Keine"),
		PermitType.Skydiver => InternationalString.T("Skydiver", "Fallschirmspringer"),
		PermitType.Student => InternationalString.T("Student", "Schüler"),
		PermitType.TandemStudent => InternationalString.T("Tandem student", "Tandemgast"),
		PermitType.JumpAff => InternationalString.T("AFF jump", "AFF-Sprung"),
		PermitType.Tandem => InternationalString.T("Tandem", "Tandem"),
		PermitType.TandemInstructor => InternationalString.T("Tandem instructor", "Tandemmaster"),
		PermitType.TandemMaster => InternationalString.T("Tandem master", "Tandemmaster"),
		PermitType.TandemCoach => InternationalString.T("Tandem coach", "Tandemcoach"),
		PermitType.IspTandemInstructor => InternationalString.T("ISP tandem instructor", "ISP-Tandemmaster"),
		PermitType.FasNonIaTi => InternationalString.T("FAS tandem instructor (not IA)", "FAS-Tandemmaster (nicht IA)"),
		PermitType.AffInstructor or PermitType.AFFInstructor => InternationalString.T("AFF instructor", "AFF-Lehrer"),
		PermitType.CourseInstructor => InternationalString.T("Course instructor", "Kurslehrer"),
		PermitType.Camera => InternationalString.T("Camera", "Kamera"),
		PermitType.Videographer => InternationalString.T("Videographer", "Videograf"),
		PermitType.Pilot => InternationalString.T("Pilot", "Pilot"),
		PermitType.Rigger => InternationalString.T("Rigger", "Fallschirmtechniker"),
		PermitType.ManifestOwnRequest => InternationalString.T("Manifest own jump requests", "Eigene Sprunganfragen manifestieren"),
		PermitType.SpacelandMember => InternationalString.T("Spaceland member", "Spaceland-Mitglied"),
		PermitType.UspaCurrency => InternationalString.T("USPA currency", "USPA-Sprungpraxis"),
		PermitType.Instructor => InternationalString.T("Instructor", "Lehrer"),
		PermitType.License => InternationalString.T("License", "Lizenz"),
		PermitType.SyllabusBasic => InternationalString.T("Basic syllabus", "Grundausbildung"),
		PermitType.IPage => InternationalString.T("IPage", "IPage"),
		PermitType.IO => InternationalString.T("IO", "IO"),
		PermitType.Professional => InternationalString.T("Professional", "Profi"),
		_ => Log.MissingTranslation()
	};
}

/// <summary>
/// Two T overloads for two different enums: RideDownType from BC.LoadSheet and JumpRideDownType
/// from BC.Manifest.LoadSheet. They are written with full namespaces instead of usings, so overload
/// resolution picks the overload by the argument's enum type.
/// </summary>
internal static class RideDownTypeTranslation
{
	/// <summary>
	/// Two values: no ride-downs at all, or a coach.
	/// </summary>
	public static InternationalString T(this BC.LoadSheet.RideDownType type) => type switch
	{
		BC.LoadSheet.RideDownType.NoRideDowns => InternationalString.T("No ride-downs", "Keine Runterflüge"),
		BC.LoadSheet.RideDownType.Coach => InternationalString.T("Coach", "Coach"),
		_ => Log.MissingTranslation()
	};

	/// <summary>
	/// A single jump's ride-down: none, a normal ride-down, or a paid one.
	/// </summary>
	public static InternationalString T(this BC.Manifest.LoadSheet.JumpRideDownType type) => type switch
	{
		BC.Manifest.LoadSheet.JumpRideDownType.None => InternationalString.T("No ride-down", "Kein Runterflug"),
		BC.Manifest.LoadSheet.JumpRideDownType.Normal => InternationalString.T("Ride-down", "Runterflug"),
		BC.Manifest.LoadSheet.JumpRideDownType.PayingJump => InternationalString.T("Paid ride-down", "Bezahlter Runterflug"),
		_ => Log.MissingTranslation()
	};
}

/// <summary>
/// Names for three jump currency types: AFF student, tandem master, and tandem jumps only.
/// </summary>
internal static class JumpCurrencyTypeTranslation
{
	/// <summary>
	/// Any other value falls to Log.MissingTranslation().
	/// </summary>
	public static InternationalString T(this JumpCurrencyType type) => type switch
	{
		JumpCurrencyType.AffStudent => InternationalString.T("AFF student", "AFF-Schüler"),
		JumpCurrencyType.TandemMaster => InternationalString.T("Tandem master", "Tandemmaster"),
		JumpCurrencyType.TandemJumpsOnly => InternationalString.T("Tandem jumps only", "Nur Tandemsprünge"),
		_ => Log.MissingTranslation()
	};
}
