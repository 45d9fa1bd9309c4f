/*
 * Maps several manifest enums to display text: jumper types, sport jumper types and a sport jump's
 * type, custom time bar types, used-slot display modes and person name display modes. Most cases
 * return an existing translation property or an InternationalString.T pair whose second argument
 * holds the German text, and any unlisted value falls to Log.MissingTranslation().
 * JumperTypeTranslation is partial, so its T methods sit in one class with the I, II and Bg
 * members from JumperTypeMarks.cs.
 */
using ACL.Sys;
using BC;
using BC.Manifest;
using BC.Manifest.Config;
using BC.Manifest.LoadSheet;

namespace MainApp.Manifest.TranslationExtensions;

/// <summary>The names of the jumper types and of the sport jumper types.</summary>
internal static partial class JumperTypeTranslation
{
	public static string T(this JumperType type) => type switch
	{
		JumperType.SportJump => Tr.SportJump,
		JumperType.Observer => Tr.Observer,
		JumperType.SpecialtyJump => Tr.SpecialtyJump,
		JumperType.TandemInstructor => Tr.TandemInstructor,
		JumperType.TandemStudent => Tr.TandemStudent,
		JumperType.Videographer => Tr.Videographer,
		JumperType.AffInstructor => Tr.AffInstructor,
		JumperType.AffStudent => Tr.AffStudent,
		JumperType.TandemInstructorTrainingInstructor => Tr.TandemInstructorTrainingInstructor,
		JumperType.TandemInstructorTrainingStudent => Tr.TandemInstructorTrainingStudent,
		JumperType.Team => Tr.TeamJump,
		JumperType.Solo => InternationalString.T("Solo", "Solo"),
		JumperType.Companion => InternationalString.T("Companion", "Begleiter"),
		JumperType.Students => InternationalString.T("Students", "Schüler"),
		JumperType.Outplaning => InternationalString.T("Exit planning", "Ausstiegsplanung"),
		JumperType.Rigger => InternationalString.T("Rigger", "Fallschirmtechniker"),
		JumperType.JumperLicense => InternationalString.T("Jumper on a licence ticket", "Springer mit Lizenzticket"),
		JumperType.JumperReservation => InternationalString.T("Jumper on a reservation", "Springer mit Reservierung"),
		JumperType.DoubleTicket => InternationalString.T("Double ticket", "Doppelticket"),
		JumperType.Service => InternationalString.T("Service", "Service"),
		JumperType.Altitude => InternationalString.T("Altitude", "Höhe"),
		JumperType.IPage => InternationalString.T("IPage", "IPage"),
		JumperType.IO => InternationalString.T("IO", "IO"),
		_ => Log.MissingTranslation(),
	};

	/// <summary>
	/// The T(SportJumpInfo) overload below calls this only when the jump's Type is set; with no
	/// type it returns null without reaching this switch.
	/// </summary>
	public static string T(this SportjumperType type) => type switch
	{
		SportjumperType.Discount => Tr.DiscountJumper,
		SportjumperType.AFF => Tr.AffJumper,
		SportjumperType.Other => Tr.OtherJumper,
		_ => Log.MissingTranslation(),
	};

	/// <summary>The name of a sport jump's sport jumper type.</summary>
	public static string T(SportJumpInfo jump) => jump.Type is { } type ? type.T() : null;

	/// <summary>The short mark of a tandem level, as the narrow columns show it.</summary>
	public static string I(TandemLevel level) => level switch
	{
		TandemLevel.Zero => "0",
		TandemLevel.Level1 => "1",
		TandemLevel.Level2 => "2",
		TandemLevel.Full => "F",
		TandemLevel.Normal => "N",
		TandemLevel.Category2 => "C2",
		TandemLevel.Observer => "O",
		_ => "?",
	};
}

/// <summary>
/// Names for six custom time bar types: before or after sunrise, the current time or sunset.
/// </summary>
internal static class CustomTimeBarTypeTranslations
{
	/// <summary>
	/// Not an extension method, so callers write CustomTimeBarTypeTranslations.T(type); any other
	/// value falls to Log.MissingTranslation().
	/// </summary>
	public static string T(CustomTimeBarType type) => type switch
	{
		CustomTimeBarType.BeforeSunrise => Tr.BeforeSunrise,
		CustomTimeBarType.AfterSunrise => Tr.AfterSunrise,
		CustomTimeBarType.BeforeCurrentTime => Tr.BeforeCurrentTime,
		CustomTimeBarType.AfterCurrentTime => Tr.AfterCurrentTime,
		CustomTimeBarType.BeforeSunset => Tr.BeforeSunset,
		CustomTimeBarType.AfterSunset => Tr.AfterSunset,
		_ => Log.MissingTranslation(),
	};
}

/// <summary>
/// Names for the four ways of showing a load's slot count: used or free slots, each alone or
/// together with the total.
/// </summary>
internal static class UsedSlotDisplayModeTranslation
{
	/// <summary>
	/// Extension method, so a mode reads as mode.T().
	/// </summary>
	public static string T(this UsedSlotDisplayMode mode) => mode switch
	{
		UsedSlotDisplayMode.ShowUsedSlots => Tr.ShowUsedSlots,
		UsedSlotDisplayMode.ShowFreeSlots => Tr.ShowFreeSlots,
		UsedSlotDisplayMode.ShowUsedAndTotalSlots => Tr.ShowUsedAndTotalSlots,
		UsedSlotDisplayMode.ShowFreeAndTotalSlots => Tr.ShowFreeAndTotalSlots,
		_ => Log.MissingTranslation(),
	};
}

/// <summary>
/// Names for how a load board shows a person: by full name, by first letter only, or not at all.
/// </summary>
internal static class LoadViewPersonNameDisplayModeTranslation
{
	/// <summary>
	/// Any mode not listed falls to Log.MissingTranslation().
	/// </summary>
	public static string T(this LoadViewPersonNameDisplayMode mode) => mode switch
	{
		LoadViewPersonNameDisplayMode.FullName => Tr.FullName,
		LoadViewPersonNameDisplayMode.FirstLetter => Tr.FirstLetter,
		LoadViewPersonNameDisplayMode.Hidden => Tr.Hidden,
		_ => Log.MissingTranslation(),
	};
}
