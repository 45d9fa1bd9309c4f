/*
 * Holds the messages that JumpRequest raises through Check when a request is made, changed or
 * validated, plus the title of the request list and an AFF level prompt.
 */
using ACL.Sys;

namespace BC;

public static partial class Tr
{
	public static string JumpRequests => InternationalString.T("Jump requests", "Sprunganfragen");
	public static string SelectAnAffLevel => InternationalString.T("Select an AFF level", "AFF-Level auswählen");
	public static string JumpRequestExists => InternationalString.T("The request exists already", "Die Anfrage existiert bereits");
	/// <summary>
	/// Raised on a change before any GroupRequested event has been applied.
	/// </summary>
	public static string JumpRequestUnknown => InternationalString.T("Unknown jump request", "Unbekannte Sprunganfrage");
	public static string JumpRequestNeedsJumps => InternationalString.T("Add at least one jump", "Mindestens einen Sprung hinzufügen");
	public static string JumpRequestIncompleteJump => InternationalString.T("A jump is not complete", "Ein Sprung ist unvollständig");
	public static string JumpRequestSelectEveryJumper => InternationalString.T("Select a skydiver for every jump", "Für jeden Sprung einen Springer auswählen");
	/// <summary>
	/// Raised when the persons of all jumps together repeat one, e.g. the same jumper on two jumps.
	/// </summary>
	public static string JumpRequestPersonTwice => InternationalString.T("A skydiver is in the request twice", "Ein Springer ist doppelt in der Anfrage");
	/// <summary>
	/// A zero offset is allowed.
	/// </summary>
	public static string JumpRequestOffsetNegative => InternationalString.T("The offset to take-off cannot be negative", "Der Abstand zum Start kann nicht negativ sein");
}
