/*
 * Labels of the e-mail and SMS screen in English and German, and an extension T that names each
 * SchedulingType the same way. The using of BC.Location brings in SchedulingType, and each label
 * is built anew on every read.
 */
using ACL.Sys;
using BC.Location;

namespace BC.Webshop;

/// <summary>Strings of the e-mail & SMS screen.</summary>
public static partial class Translation
{
	public static string OpenTemplate => InternationalString.T("Open template", "Vorlage öffnen");
	public static string NewTemplate => InternationalString.T("New template", "Neue Vorlage");
	public static string SaveTemplate => InternationalString.T("Save template", "Vorlage speichern");
	public static string RemoveTemplate => InternationalString.T("Remove template", "Vorlage entfernen");
	/// <summary>
	/// The arrow is part of both texts, so callers add no symbol of their own.
	/// </summary>
	public static string PreviousDayWithSymbol => InternationalString.T("< Previous day", "< Vorheriger Tag");
	public static string NextDayWithSymbol => InternationalString.T("Next day >", "Nächster Tag >");
	public static string SelectAll => InternationalString.T("Select all", "Alle auswählen");
	public static string SelectTimeslot => InternationalString.T("Select time slot", "Zeitfenster auswählen");
	public static string SortByOrderSubmittedDate => InternationalString.T("Sort by order date", "Nach Bestelldatum sortieren");
	/// <summary>
	/// The timestamp this sorts by is the event time of an item's latest scheduling, which also
	/// changes when the item is taken off its schedule.
	/// </summary>
	public static string SortByLastAppointmentChangeTimestamp => InternationalString.T("Sort by last appointment change", "Nach letzter Terminänderung sortieren");
	public static string UseDifferentSmsText => InternationalString.T("Use a different SMS text", "Anderen SMS-Text verwenden");
	public static string SendSms => InternationalString.T("Send SMS", "SMS senden");
	public static string SendMail => InternationalString.T("Send e-mail", "E-Mail senden");
	public static string SendSchedulingLink => InternationalString.T("Send scheduling link", "Terminbuchungslink senden");
	public static string SendMessages => InternationalString.T("Send messages", "Nachrichten senden");
	/// <summary>
	/// An item leaves the schedule when it is scheduled with a default appointment.
	/// </summary>
	public static string Unschedule => InternationalString.T("Remove appointment", "Termin entfernen");
	/// <summary>
	/// A rescheduling's reason travels as the optional Reason of a ScheduledOrderItem.
	/// </summary>
	public static string ReschedulingReason => InternationalString.T("Reason for the change", "Grund der Terminänderung");
	/// <summary>
	/// AllowLocations adds locations to those an order item may already use, while
	/// SetAllowedLocations replaces them; both drop default ids and duplicates.
	/// </summary>
	public static string AllowOtherLocations => InternationalString.T("Allow other locations", "Andere Standorte erlauben");
	public static string ChangeAllowedLocations => InternationalString.T("Change allowed locations", "Erlaubte Standorte ändern");
}

/// <summary>The names of the reasons an appointment was set or changed.</summary>
public static class SchedulingTypeTranslation
{
	/// <summary>
	/// All thirteen SchedulingType values have an arm; a value outside them, such as a cast number,
	/// falls to the last arm, which logs once for this place, not once per value, and gives an
	/// empty text.
	/// </summary>
	public static string T(this SchedulingType type) => type switch
	{
		SchedulingType.Time => InternationalString.T("Time", "Zeit"),
		SchedulingType.Created => InternationalString.T("Created", "Erstellt"),
		SchedulingType.TandemFlight => InternationalString.T("Tandem flight", "Tandemsprung"),
		SchedulingType.TandemAppointment => InternationalString.T("Tandem appointment", "Tandemtermin"),
		SchedulingType.Other => InternationalString.T("Other", "Sonstiges"),
		SchedulingType.Unscheduled => InternationalString.T("Unscheduled", "Ohne Termin"),
		SchedulingType.InboundCancellation => InternationalString.T("Cancelled by the customer", "Vom Kunden abgesagt"),
		SchedulingType.NotArrived => InternationalString.T("Did not arrive", "Nicht erschienen"),
		SchedulingType.InternalReschedule => InternationalString.T("Rescheduled internally", "Intern verschoben"),
		SchedulingType.CurrentlyActive => InternationalString.T("Currently active", "Aktuell aktiv"),
		SchedulingType.JumpRequestDelayed => InternationalString.T("Delayed, the jump was put back", "Verschoben, der Sprung wurde zurückgestellt"),
		SchedulingType.Started => InternationalString.T("Started", "Begonnen"),
		SchedulingType.Completion => InternationalString.T("Completion", "Abschluss"),
		_ => Log.MissingTranslation(),
	};
}
