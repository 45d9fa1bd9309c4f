/*
 * Adds the team form's labels and the messages that the Team aggregate passes to Check.
 */
using ACL.Sys;

namespace BC;

public static partial class Tr
{
	public static string Team => InternationalString.T("Team", "Team");
	public static string TeamMember => InternationalString.T("Team member", "Teammitglied");
	public static string Members => InternationalString.T("Members", "Mitglieder");
	public static string Size => InternationalString.T("Size", "Größe");
	public static string Active => InternationalString.T("Active", "Aktiv");
	public static string FreeSlot => InternationalString.T("Free slot", "Freier Platz");
	public static string PaymentMethod => InternationalString.T("Payment method", "Zahlungsart");
	/// <summary>
	/// These two are typed InternationalString, unlike the string properties around them.
	/// </summary>
	public static InternationalString PayPerPerson => InternationalString.T("Pay per person", "Zahlung pro Person");
	public static InternationalString PayAsTeam => InternationalString.T("Pay as team", "Zahlung als Team");
	/// <summary>
	/// Shown when the payment method is Unknown or not a defined value, such as
	/// (TicketPaymentMethod)7.
	/// </summary>
	public static string SelectPaymentMethod => InternationalString.T("Select a payment method", "Bitte eine Zahlungsart wählen");
	public static string SetCustomDefaultAltitude => InternationalString.T("Own default altitude", "Eigene Standardhöhe");

	public static string TeamExists => InternationalString.T("The team exists already", "Das Team existiert bereits");
	public static string TeamUnknown => InternationalString.T("Unknown team", "Unbekanntes Team");
	/// <summary>
	/// Change, disable, enable and close all check for this, so closing a team twice fails.
	/// </summary>
	public static string TeamIsClosed => InternationalString.T("The team has been closed", "Das Team wurde aufgelöst");
	public static string TeamNeedsName => InternationalString.T("A team needs a name", "Ein Team braucht einen Namen");
	public static string TeamSizeMustBePositive => InternationalString.T("A team's size must be at least 1", "Die Größe eines Teams muss mindestens 1 sein");
	public static string TeamMemberNeedsPerson => InternationalString.T("Each team member needs a person", "Jedes Teammitglied braucht eine Person");
	/// <summary>
	/// Three members of whom two share one person give two distinct IDs against a length of three,
	/// and fail.
	/// </summary>
	public static string TeamMemberTwice => InternationalString.T("A person is a member of the team twice", "Eine Person ist zweimal Mitglied des Teams");
	/// <summary>
	/// Only active members count: size 4 with 5 members, 4 of them active, passes.
	/// </summary>
	public static string TooManyActiveTeamMembers => InternationalString.T("More active members than the team's size", "Mehr aktive Mitglieder als die Größe des Teams");
}
