/*
 * Holds the English and German texts for the staff pay screens and for the messages raised by the
 * pay-rule and work-payment-group checks. Each property calls InternationalString.T again on every
 * read. Some properties are typed InternationalString and others string, so the string ones go
 * through a conversion between the two.
 */
using ACL.Sys;

namespace BC;

public static partial class Tr
{
	public static string Compensation => InternationalString.T("Compensation", "Vergütung");
	public static string BaseEntry => InternationalString.T("Base entry", "Grundeintrag");
	public static string Entry => InternationalString.T("Entry", "Eintrag");
	public static InternationalString GroupNoun => InternationalString.T("Group", "Gruppe");
	public static InternationalString Everybody => InternationalString.T("Everybody", "Alle");
	public static InternationalString SinglePerson => InternationalString.T("Single person", "Einzelne Person");
	public static InternationalString TandemJump => InternationalString.T("Tandem jump", "Tandemsprung");
	public static string Nobody => InternationalString.T("Nobody", "Niemand");
	public static string Person => InternationalString.T("Person", "Person");
	public static string TargetGroup => InternationalString.T("Target group", "Zielgruppe");
	/// <summary>
	/// Also the message when a pay rule names a group that is not registered.
	/// </summary>
	public static string SelectGroup => InternationalString.T("Select a group", "Gruppe auswählen");
	/// <summary>
	/// Also the message when a single-person pay rule has the default person id.
	/// </summary>
	public static string SelectPerson => InternationalString.T("Select a person", "Person auswählen");
	public static string Pilot => InternationalString.T("Pilot", "Pilot");
	public static string Student => InternationalString.T("Student", "Schüler");
	public static string TandemVideo => InternationalString.T("Tandem video", "Tandemvideo");
	public static string Handycam => InternationalString.T("Handycam", "Handycam");
	public static string BasePayment => InternationalString.T("Base payment", "Grundvergütung");
	public static string Bonus => InternationalString.T("Bonus", "Zuschlag");
	public static string OverweightBonus => InternationalString.T("Overweight bonus", "Übergewichtszuschlag");

	/// <summary>
	/// Raised when the command's payment id is the default, or when its info or payment is null.
	/// </summary>
	public static string WorkPaymentMissing => InternationalString.T("No pay rule given", "Keine Vergütungsregel angegeben");
	public static string WorkPaymentNeedsName => InternationalString.T("A pay rule needs a name", "Eine Vergütungsregel braucht einen Namen");
	public static string WorkPaymentEndsBeforeStart => InternationalString.T("A pay rule cannot end before it starts", "Eine Vergütungsregel kann nicht vor ihrem Beginn enden");
	/// <summary>
	/// Raised when the first rule set, or a later set with that same id, has a restriction or dates
	/// other than DateOnly.MinValue to DateOnly.MaxValue.
	/// </summary>
	public static string BaseWorkPaymentAppliesAlways => InternationalString.T("The base entry applies to everybody and always", "Der Grundeintrag gilt immer und für alle");
	public static string WorkPaymentMustNotBeNegative => InternationalString.T("A payment must not be negative", "Eine Vergütung darf nicht negativ sein");
	/// <summary>
	/// Raised also for a null overweight charge.
	/// </summary>
	public static string OverweightBonusNeedsName => InternationalString.T("An overweight bonus needs a name", "Ein Übergewichtszuschlag braucht einen Namen");
	/// <summary>
	/// Raised both when the group id is the default and when it is already registered.
	/// </summary>
	public static string WorkPaymentGroupExists => InternationalString.T("The group exists already", "Die Gruppe existiert bereits");
	public static string WorkPaymentGroupUnknown => InternationalString.T("Unknown group", "Unbekannte Gruppe");
	public static string WorkPaymentGroupNeedsName => InternationalString.T("A group needs a name", "Eine Gruppe braucht einen Namen");
	/// <summary>
	/// Names are compared trimmed and ignoring case, and a group's own name does not count against
	/// it.
	/// </summary>
	public static string WorkPaymentGroupNameTaken => InternationalString.T("Another group has this name", "Eine andere Gruppe hat diesen Namen");
	/// <summary>
	/// Raised also for a member with the default person id.
	/// </summary>
	public static string WorkPaymentGroupMemberTwice => InternationalString.T("A person is in the group twice", "Eine Person ist zweimal in der Gruppe");
}
