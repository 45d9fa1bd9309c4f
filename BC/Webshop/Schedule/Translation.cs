/*
 * Supplies English and German UI texts for the schedule screens. The texts come from three partial
 * declarations of Translation, and each property hands its English and German wording to
 * InternationalString.T on every read, so nothing is stored here.
 */
using ACL.Sys;

namespace BC.Webshop;

public static partial class Translation
{
	/// <summary>
	/// The text has no placeholder, so it names neither the slot nor the start time that is
	/// repeated.
	/// </summary>
	public static string StartTimeUsedMultipleTimes => InternationalString.T("This start time is used more than once", "Diese Startzeit wird mehrfach verwendet");
	public static string AddSlot => InternationalString.T("Add slot", "Slot hinzufügen");
	public static string Start => InternationalString.T("Start", "Beginn");
	public static string End => InternationalString.T("End", "Ende");
	public static string NotAffectedByRule => InternationalString.T("Not affected by rule", "Nicht von Regel betroffen");
	public static string UseAutomaticEnablingRules => InternationalString.T("Enable automatically", "Automatisch freischalten");
	public static string MinimumSpaceAvailable => InternationalString.T("Minimum space available", "Minimal verfügbarer Platz");
	/// <summary>
	/// Despite the X in its name, this takes no argument and the text has no placeholder, so the
	/// amount of space is not part of the string.
	/// </summary>
	public static string AtLeastOneSlotWithXAmountOfSpaceAvailable => InternationalString.T("At least one slot with this space", "Mindestens ein Slot mit so viel Platz");
	/// <summary>
	/// The German text is the short form KW, while the English one is the whole word Week.
	/// </summary>
	public static string CalendarWeek => InternationalString.T("Week", "KW");
	public static string DayStart => InternationalString.T("Day start", "Tagesbeginn");
	public static string DayEnd => InternationalString.T("Day end", "Tagesende");
	public static string SlotDuration => InternationalString.T("Slot duration", "Slotdauer");
	public static string ClearDay => InternationalString.T("Clear day", "Tag leeren");
	public static string History => InternationalString.T("History", "Verlauf");
	public static string AdvancedWeekCopying => InternationalString.T("Copy the week into a period", "Woche in einen Zeitraum kopieren");
}

public static partial class Translation
{
	/// <summary>
	/// These labels come in from/until pairs: first timers, proflyers and the peak time each have a
	/// start text and an end text.
	/// </summary>
	public static string FirstTimerStart => InternationalString.T("First timers from", "Erstflieger ab");
	public static string FirstTimerEnd => InternationalString.T("First timers until", "Erstflieger bis");
	public static string ProFlyerStart => InternationalString.T("Proflyers from", "Proflyer ab");
	public static string ProFlyerEnd => InternationalString.T("Proflyers until", "Proflyer bis");
	public static string SetMaxTime => InternationalString.T("Limit the flying time", "Flugzeit begrenzen");
	public static string MaxTime => InternationalString.T("Max. time", "Max. Zeit");
	public static string OnPeakStart => InternationalString.T("Peak from", "Hauptzeit ab");
	public static string OnPeakEnd => InternationalString.T("Peak until", "Hauptzeit bis");
}

public static partial class Translation
{
	/// <summary>
	/// The English text of JumpAltitude says only Altitude, while the German Sprunghöhe names the
	/// jump.
	/// </summary>
	public static string TandemDayView => InternationalString.T("Tandem day view", "Tandem-Tagesansicht");
	public static string JumpAltitude => InternationalString.T("Altitude", "Sprunghöhe");
}
