/*
 * Adds to the partial Tr class the English and German texts shown when e-mails, SMS and
 * self-booking links are rejected or not found. Each property is an expression body, so
 * InternationalString.T is called again on every read and nothing is stored.
 */
using ACL.Sys;

namespace BC;

/// <summary>The strings of the messages to customers: e-mails, SMS and self-booking links.</summary>
public static partial class Tr
{
	public static string EmailExists => InternationalString.T("The e-mail exists already", "Die E-Mail existiert bereits");
	public static string EmailMissing => InternationalString.T("No e-mail given", "Keine E-Mail angegeben");
	public static string EmailUnknown => InternationalString.T("Unknown e-mail", "Unbekannte E-Mail");
	/// <summary>
	/// For an e-mail that has no open sending error to act on.
	/// </summary>
	public static string EmailHasNoError => InternationalString.T("The e-mail has no open sending error", "Die E-Mail hat keinen offenen Sendefehler");
	/// <summary>
	/// For an error marked as solved without a comment saying how.
	/// </summary>
	public static string EmailSolvingCommentMissing => InternationalString.T("Say how the error was solved", "Bitte angeben, wie der Fehler behoben wurde");
	/// <summary>
	/// For lifting a block on an address that has none.
	/// </summary>
	public static string EmailAddressNotBlocked => InternationalString.T("The e-mail address is not blocked", "Die E-Mail-Adresse ist nicht gesperrt");
	public static string SmsExists => InternationalString.T("The SMS exists already", "Die SMS existiert bereits");
	public static string SmsMissing => InternationalString.T("No SMS given", "Keine SMS angegeben");
	public static string SmsPhoneNumberMissing => InternationalString.T("An SMS needs a phone number", "Eine SMS braucht eine Telefonnummer");
	public static string SmsUnknown => InternationalString.T("Unknown SMS", "Unbekannte SMS");
	/// <summary>
	/// For an SMS delivery state that is not recognised.
	/// </summary>
	public static string SmsStateUnknown => InternationalString.T("Unknown delivery state", "Unbekannter Zustellstatus");
	public static string SelfBookingExists => InternationalString.T("The link exists already", "Der Link existiert bereits");
	public static string SelfBookingOrderItemMissing => InternationalString.T("A link needs an order item", "Ein Link braucht eine Bestellposition");
	/// <summary>
	/// For a link whose expiry would already lie in the past when it is made.
	/// </summary>
	public static string SelfBookingExpired => InternationalString.T("The link would be expired already", "Der Link wäre bereits abgelaufen");
	public static string SelfBookingHashMissing => InternationalString.T("A link needs its code", "Ein Link braucht seinen Code");
	/// <summary>
	/// For a code that another link already uses.
	/// </summary>
	public static string SelfBookingHashTaken => InternationalString.T("The link code is in use already", "Der Link-Code wird bereits verwendet");
}
