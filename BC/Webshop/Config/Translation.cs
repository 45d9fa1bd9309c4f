using ACL.Sys;

namespace BC.Webshop;

/// <summary>The webshop's strings, in the session's language: those of the configuration screen.</summary>
public static partial class Translation
{
	// tabs
	public static string General => InternationalString.T("General", "Allgemein");
	public static string SelfScheduling => InternationalString.T("Self scheduling", "Selbstterminierung");

	// general
	public static string Currency => InternationalString.T("Currency", "Währung");
	public static string CurrencyTooLong => InternationalString.T("At most 3 characters", "Höchstens 3 Zeichen");
	public static string DefaultAltitudeUnit => InternationalString.T("Default altitude unit", "Standard-Höheneinheit");
	public static string DefaultAltitude => InternationalString.T("Default altitude", "Standardhöhe");
	public static string DefaultWeightUnit => InternationalString.T("Default weight unit", "Standard-Gewichtseinheit");
	public static string DefaultTandemSlotDuration => InternationalString.T("Default tandem slot duration", "Standarddauer eines Tandem-Slots");
	public static string DayViewIsChangeableWhileRescheduling => InternationalString.T("Day view can be changed while rescheduling", "Tagesansicht beim Umbuchen änderbar");
	public static string AutoExpandManualMessageContent => InternationalString.T("Expand the content of manual messages", "Inhalt manueller Nachrichten aufklappen");
	public static string IncludeRemovedOrderItemsInSearch => InternationalString.T("Include removed order items in the search", "Entfernte Bestellposten in die Suche einbeziehen");
	public static string TicketExpirationCannotBeAfterVoucherExpiration => InternationalString.T("Ticket expiration cannot be after the voucher's expiration", "Ticketablauf darf nicht nach dem Gutscheinablauf liegen");
	public static string TicketExpirationCannotBeBeforeVoucherExpiration => InternationalString.T("Ticket expiration cannot be before the voucher's expiration", "Ticketablauf darf nicht vor dem Gutscheinablauf liegen");
	public static string ExpirationWarningPeriod => InternationalString.T("Expiration warning period (days)", "Vorwarnzeit für Ablauf (Tage)");
	public static string DaysAfterOrdering => InternationalString.T("Days after ordering", "Tage nach Bestellung");
	public static string CanBeAfterAppointment => InternationalString.T("Can be after the appointment", "Darf nach dem Termin liegen");
	public static string BaseURL => InternationalString.T("Base URL", "Basis-URL");
	public static string Languages => InternationalString.T("Languages", "Sprachen");
	public static string LanguageCannotBeNone => InternationalString.T("Pick a language", "Sprache auswählen");
	public static string LanguageListedTwice => InternationalString.T("Language listed twice", "Sprache doppelt aufgeführt");
	public static string HandCamera => InternationalString.T("Hand camera", "Handkamera");
	public static string OutsideCamera => InternationalString.T("Outside camera", "Außenkamera");
	public static string Enabled => InternationalString.T("Enabled", "Aktiviert");
	public static string HidePhotoOrVideo => InternationalString.T("Hide photo or video selection", "Foto- oder Videoauswahl ausblenden");
	public static string ShowPhoto => InternationalString.T("Show photo", "Foto anzeigen");
	public static string ShowVideo => InternationalString.T("Show video", "Video anzeigen");
	public static string ShowPackageOnly => InternationalString.T("Show package only", "Nur Paket anzeigen");

	// self scheduling
	public static string PermitsForSelfScheduling => InternationalString.T("Permits for self scheduling", "Berechtigungen für die Selbstterminierung");
	public static string EmailLinkTTL => InternationalString.T("Validity of e-mail links", "Gültigkeit der E-Mail-Links");
	public static string PaymentLinkTTL => InternationalString.T("Validity of payment links", "Gültigkeit der Zahlungslinks");
	public static string ToS => InternationalString.T("Terms of service", "AGB");
	public static string RightOfWithdrawalLink => InternationalString.T("Right of withdrawal link", "Link zum Widerrufsrecht");
	public static string VoucherRedemptionLink => InternationalString.T("Voucher redemption link", "Link zur Gutscheineinlösung");
	public static string ShowOnlyAllowedLocationsForVouchers => InternationalString.T("Show only the allowed locations for vouchers", "Für Gutscheine nur erlaubte Orte anzeigen");
	public static string ShowOnlyAllowedLocationsForTickets => InternationalString.T("Show only the allowed locations for tickets", "Für Tickets nur erlaubte Orte anzeigen");
	public static string SelfSchedulingPaymentType => InternationalString.T("Payment of price differences", "Zahlung von Preisdifferenzen");
	public static string Allowed => InternationalString.T("Allowed", "Erlaubt");
	public static string Deadline => InternationalString.T("Deadline", "Frist");

	// comments, calendar invitation
	public static string Title => InternationalString.T("Title", "Titel");
	public static string Location => InternationalString.T("Location", "Ort");
	public static string Duration => InternationalString.T("Duration", "Dauer");
	public static string SendICalInvite => InternationalString.T("Send calendar invitation", "Kalendereinladung senden");

	// frontend look
	public static string Voucher => InternationalString.T("Voucher", "Gutschein");
	public static string MoneyVoucher => InternationalString.T("Money voucher", "Geldgutschein");
	public static string SelectLocation => InternationalString.T("Select location", "Ort auswählen");
	public static string SelectQuantity => InternationalString.T("Select quantity", "Anzahl auswählen");
	public static string SelectDate => InternationalString.T("Select date", "Datum auswählen");
	public static string SelectTime => InternationalString.T("Select time", "Uhrzeit auswählen");
	public static string Shipping => InternationalString.T("Shipping", "Versand");
	public static string Quantity => InternationalString.T("Quantity", "Anzahl");
	public static string Company => InternationalString.T("Company", "Firma");
	public static string FirstName => InternationalString.T("First name", "Vorname");
	public static string LastName => InternationalString.T("Last name", "Nachname");
	public static string PhoneNumber => InternationalString.T("Phone number", "Telefonnummer");
	public static string Address => InternationalString.T("Address", "Adresse");
	public static string ZipCode => InternationalString.T("Zip code", "PLZ");
	public static string City => InternationalString.T("City", "Stadt");
}
