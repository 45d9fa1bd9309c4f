/*
 * Supplies ground school texts, each an expression-bodied property that calls
 * InternationalString.T with an English and a German text on every read; the GroundSchoolClass
 * aggregate passes the message ones to Check when a command breaks a rule.
 */
using ACL.Sys;

namespace BC;

public static partial class Tr
{
	public static string NewClass => InternationalString.T("New class", "Neuer Kurs");
	public static string Finish => InternationalString.T("Finish", "Abschließen");
	public static string Students => InternationalString.T("Students", "Schüler");
	public static string GroundSchoolClassExists => InternationalString.T("The class exists already", "Der Kurs existiert bereits");
	/// <summary>
	/// Reported both for a class that was never opened or was removed and for a
	/// SetGroundSchoolClassInfo command without info.
	/// </summary>
	public static string GroundSchoolClassUnknown => InternationalString.T("Unknown ground school class", "Unbekannter Theoriekurs");
	public static string GroundSchoolClassNeedsDate => InternationalString.T("A class needs a date", "Ein Kurs braucht ein Datum");
	public static string GroundSchoolClassFinishedAlready => InternationalString.T("The class is finished already", "Der Kurs ist bereits abgeschlossen");
	/// <summary>
	/// Raised when any student entry is the default person ID.
	/// </summary>
	public static string GroundSchoolClassSelectEveryStudent => InternationalString.T("Select a person for every student", "Für jeden Schüler eine Person auswählen");
	public static string GroundSchoolClassStudentTwice => InternationalString.T("A student is listed twice", "Ein Schüler ist doppelt eingetragen");
	/// <summary>
	/// Not raised while the instructor is still unset.
	/// </summary>
	public static string GroundSchoolClassInstructorIsStudent => InternationalString.T("The instructor cannot be a student of the class", "Der Lehrer kann nicht Schüler des Kurses sein");
	/// <summary>
	/// Checked only on finishing; setting info may leave the instructor unset.
	/// </summary>
	public static string GroundSchoolClassNeedsInstructor => InternationalString.T("The class needs an instructor", "Der Kurs braucht einen Lehrer");
	public static string GroundSchoolClassNeedsStudents => InternationalString.T("The class needs at least one student", "Der Kurs braucht mindestens einen Schüler");
}
