/*
 * Adds to the partial Tr class the messages that Course passes to Check for its command rules;
 * each property builds its text from English and German forms on every read.
 */
using ACL.Sys;

namespace BC;

public static partial class Tr
{
	/// <summary>
	/// Used when a course must exist, or when ScheduleCourseOrderItem finds no open course that
	/// meets first at the appointment.
	/// </summary>
	public static string CourseUnknown => InternationalString.T("Unknown course", "Unbekannter Kurs");
	/// <summary>
	/// OpenCourse fails with this once the course is closed, so a closed course cannot be reopened
	/// or changed.
	/// </summary>
	public static string CourseClosed => InternationalString.T("The course is closed", "Der Kurs ist geschlossen");
	public static string CourseNeedsTitle => InternationalString.T("A course needs a title", "Ein Kurs braucht einen Titel");
	public static string CourseNeedsType => InternationalString.T("Course type needs a value", "Kurstyp muss ausgewählt werden");
	public static string CourseCapacityMustBePositive => InternationalString.T("The capacity of a course must be greater than 0", "Die Kapazität eines Kurses muss größer als 0 sein");
	public static string CourseDeadlineNegative => InternationalString.T("The deadline must not be negative", "Die Frist darf nicht negativ sein");
	public static string CourseNeedsDay => InternationalString.T("A course needs at least one day", "Ein Kurs braucht mindestens einen Tag");
	public static string CourseDayBeforeStart => InternationalString.T("A course day lies before the start of the course", "Ein Kurstag liegt vor dem Kursbeginn");
	public static string CourseDayTwice => InternationalString.T("A course day is given twice", "Ein Kurstag ist doppelt angegeben");
	public static string CourseCopyRangeInvalid => InternationalString.T("The days to copy to are invalid", "Die Zieltage der Kopie sind ungültig");
	/// <summary>
	/// CopyCourseDays raises it when the target span starts within the source's DaysPerWeek days
	/// and does not end before the source start.
	/// </summary>
	public static string CourseCopyOverlapsSource => InternationalString.T("The copy must not overlap the copied days", "Die Kopie darf die kopierten Tage nicht überschneiden");
	public static string CourseNothingToCopy => InternationalString.T("There are no courses to copy", "Es gibt keine Kurse zum Kopieren");
}
