/*
 * Supplies the English and German texts of the checks on school tandem waivers and on half-sheets,
 * as part of the partial class Tr whose other parts hold other areas' messages. Each property is
 * expression-bodied, so every read calls InternationalString.T again with both texts instead of
 * keeping a stored string.
 */
using ACL.Sys;

namespace BC;

public static partial class Tr
{
	// school tandems (waivers)
	public static string WaiverDoesNotMatch => InternationalString.T("The waiver does not belong to this student", "Der Waiver gehört nicht zu diesem Schüler");
	public static string WaiverExists => InternationalString.T("This waiver exists already", "Dieser Waiver existiert bereits");
	public static string WaiverNeedsName => InternationalString.T("A waiver needs a first and a last name", "Ein Waiver braucht Vor- und Nachnamen");
	/// <summary>
	/// Meant for a date of birth later than today.
	/// </summary>
	public static string WaiverBirthdayInFuture => InternationalString.T("The date of birth lies in the future", "Das Geburtsdatum liegt in der Zukunft");
	public static string WaiverUnknown => InternationalString.T("Unknown waiver", "Unbekannter Waiver");
	public static string WaiverAlreadyUsed => InternationalString.T("This waiver is already on a half-sheet", "Dieser Waiver ist schon auf einem Halfsheet");

	// half-sheets
	public static string HalfSheetExists => InternationalString.T("This half-sheet exists already", "Dieses Halfsheet existiert bereits");
	public static string HalfSheetUnknown => InternationalString.T("Unknown half-sheet", "Unbekanntes Halfsheet");
	public static string HalfSheetNeedsGroup => InternationalString.T("A half-sheet needs a group", "Ein Halfsheet braucht eine Gruppe");
	/// <summary>
	/// The wording accepts either source, a waiver or a booking, and the English text limits the
	/// rule to tandem half-sheets.
	/// </summary>
	public static string HalfSheetNeedsWaiverOrOrder => InternationalString.T("A tandem half-sheet needs a waiver or a booking", "Ein Tandem-Halfsheet braucht einen Waiver oder eine Buchung");
	public static string ClassNeedsInstructor => InternationalString.T("Select the instructor who held the class", "Instruktor der Einweisung auswählen");
	public static string WeightMustNotBeNegative => InternationalString.T("A weight must not be negative", "Ein Gewicht darf nicht negativ sein");
	/// <summary>
	/// Pairs with WaiverAlreadyUsed: each reports a source that a half-sheet has already taken.
	/// </summary>
	public static string BookingAlreadyUsed => InternationalString.T("This booking is already used by another half-sheet", "Diese Buchung wird schon von einem anderen Halfsheet verwendet");
}
