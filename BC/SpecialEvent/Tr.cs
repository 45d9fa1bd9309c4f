/*
 * Holds the messages that the SpecialEvent aggregate passes to Check: SpecialEventExists when an
 * event is opened twice, SpecialEventUnknown when a missing event is edited, disabled or enabled,
 * and the rest from Validate, which tests its rules in the order these properties are listed.
 */
using ACL.Sys;

namespace BC;

public static partial class Tr
{
	public static string SpecialEventExists => InternationalString.T("The event exists already", "Das Event existiert bereits");
	public static string SpecialEventUnknown => InternationalString.T("Unknown event", "Unbekanntes Event");
	public static string SpecialEventNeedsTitle => InternationalString.T("An event needs a title", "Ein Event braucht einen Titel");
	public static string SpecialEventNeedsSiteIdentity => InternationalString.T("An event needs a site identity", "Ein Event braucht eine Seitenkennung");
	/// <summary>
	/// Site identities are compared ignoring case and only against other events, so "Summer"
	/// clashes with another event's "summer", while an edit that keeps its own identity passes.
	/// </summary>
	public static string SpecialEventSiteIdentityTaken => InternationalString.T("This site identity is used already", "Diese Seitenkennung wird bereits verwendet");
	public static string SpecialEventQuantityMustBePositive => InternationalString.T("The allowed quantity must be greater than 0", "Die erlaubte Anzahl muss größer als 0 sein");
	public static string SpecialEventNeedsDay => InternationalString.T("An event needs at least one day, each with a time", "Ein Event braucht mindestens einen Tag, jeder mit einer Zeit");
	public static string SpecialEventDayTwice => InternationalString.T("An event day is given twice", "Ein Eventtag ist doppelt angegeben");
	/// <summary>
	/// A duration of zero passes; only a negative one fails.
	/// </summary>
	public static string SpecialEventTimeNegative => InternationalString.T("A duration must not be negative", "Eine Dauer darf nicht negativ sein");
	public static string SpecialEventProductUnknown => InternationalString.T("Each event product needs a known product", "Jedes Eventprodukt braucht ein bekanntes Produkt");
	public static string SpecialEventProductQuantity => InternationalString.T("The quantity of a product must be at least 1", "Die Anzahl eines Produkts muss mindestens 1 sein");
	/// <summary>
	/// Managers notified by Email or EmailAndSms need an e-mail address, and those notified by
	/// EmailAndSms or Sms need a phone number.
	/// </summary>
	public static string SpecialEventManagerNeedsEmail => InternationalString.T("An event manager notified by e-mail needs an e-mail address", "Ein Eventmanager mit E-Mail-Benachrichtigung braucht eine E-Mail-Adresse");
	public static string SpecialEventManagerNeedsPhone => InternationalString.T("An event manager notified by SMS needs a phone number", "Ein Eventmanager mit SMS-Benachrichtigung braucht eine Telefonnummer");
}
