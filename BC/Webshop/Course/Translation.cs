/*
 * Adds course screen labels to the partial Translation class, one expression-bodied property per
 * label that calls InternationalString.T with English and German text on every read.
 */
using ACL.Sys;

namespace BC.Webshop;

public static partial class Translation
{
	public static string CourseDayView => InternationalString.T("Course day view", "Kurstagesansicht");
	public static string CourseInstructor => InternationalString.T("Course instructor", "Kursleiter");
	public static string Date => InternationalString.T("Date", "Datum");
	/// <summary>
	/// Labels a course's seat count, CourseInfo.Capacity, which must be greater than zero.
	/// </summary>
	public static string Capacity => InternationalString.T("Capacity", "Kapazität");
	public static string Confirmed => InternationalString.T("Confirmed", "Bestätigt");
	public static string Paid => InternationalString.T("Paid", "Bezahlt");
	public static string Unpaid => InternationalString.T("Unpaid", "Unbezahlt");
	public static string Copy => InternationalString.T("Copy", "Kopieren");
	public static string Paste => InternationalString.T("Paste", "Einfügen");
}
