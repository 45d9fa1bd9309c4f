/*
 * Adds to Tr the English and German texts for person attendance: the messages for an unknown
 * person, for checking or clocking in twice or out without being in, and for a missing AFF level
 * or student permit, plus the labels of the attendance lists and buttons. Each property is
 * expression-bodied, so every read calls InternationalString.T again and nothing is cached here.
 */
using ACL.Sys;

namespace BC;

/// <summary>The attendance (check-in, clock-in, AFF check-in) strings.</summary>
public static partial class Tr
{
	public static string PersonAttendanceUnknown => InternationalString.T("Unknown person", "Unbekannte Person");
	public static string AlreadyCheckedIn => InternationalString.T("The person is checked in already", "Die Person ist bereits eingecheckt");
	public static string NotCheckedIn => InternationalString.T("The person is not checked in", "Die Person ist nicht eingecheckt");
	public static string AlreadyClockedIn => InternationalString.T("The person is clocked in already", "Die Person ist bereits eingestempelt");
	public static string NotClockedIn => InternationalString.T("The person is not clocked in", "Die Person ist nicht eingestempelt");
	/// <summary>
	/// T takes the English text first and the German second, the order every property of Tr keeps.
	/// </summary>
	public static string AffLevelMissing => InternationalString.T("Choose the AFF level", "Wähle die AFF-Stufe");
	public static string Staff => InternationalString.T("Staff", "Mitarbeiter");
	public static string Jumpers => InternationalString.T("Jumpers", "Springer");
	public static string AsNeeded => InternationalString.T("As needed", "Bei Bedarf");
	public static string CheckOut => InternationalString.T("Check out", "Auschecken");
	public static string ClockIn => InternationalString.T("Clock in", "Einstempeln");
	public static string ClockOut => InternationalString.T("Clock out", "Ausstempeln");
	public static string AffLevel => InternationalString.T("AFF level", "AFF-Stufe");
	public static string MultipleJumps => InternationalString.T("Multiple jumps", "Mehrere Sprünge");
	public static string MissingAffStudentPermit => InternationalString.T("Missing AFF student permit", "AFF-Schülerberechtigung fehlt");
}
