/*
 * Adds to the partial Tr class the English and German texts for rejected changes to a day's slots:
 * capacity, start, equal start times, day length, automatic rules and copying days. Each text is
 * built on every read.
 */
using ACL.Sys;

namespace BC;

public static partial class Tr
{
	public static string SlotCapacityTooSmall => InternationalString.T("A slot needs a capacity of at least 1", "Ein Slot braucht eine Kapazität von mindestens 1");
	public static string SlotStartOutsideDay => InternationalString.T("A slot must start within the day", "Ein Slot muss innerhalb des Tages beginnen");
	public static string SlotsOverlap => InternationalString.T("Two slots start at the same time", "Zwei Slots beginnen zur selben Zeit");
	public static string SlotCapacityBelowBookings => InternationalString.T("The capacity is smaller than the bookings of the slot", "Die Kapazität ist kleiner als die Buchungen des Slots");
	public static string DayDurationInvalid => InternationalString.T("The day must end after it starts, on the same day", "Der Tag muss nach seinem Beginn enden, am selben Tag");
	/// <summary>
	/// The direction and numbers named here match the Direction and the two minimum counts of
	/// AutomaticEnableRule.
	/// </summary>
	public static string SlotRuleInvalid => InternationalString.T("An automatic rule needs a direction and numbers of at least 1", "Eine automatische Regel braucht eine Richtung und Zahlen ab 1");
	public static string CopyDaysInvalid => InternationalString.T("Copy at least one day to a range that ends after it starts", "Mindestens einen Tag kopieren, in einen Zeitraum, der nach seinem Beginn endet");
	/// <summary>
	/// For a copy whose target range contains the copied days themselves.
	/// </summary>
	public static string CopyDaysOntoSource => InternationalString.T("The days cannot be copied onto themselves", "Die Tage können nicht auf sich selbst kopiert werden");
}
