/*
 * Holds the webshop's general UI texts as static properties, each handing an English and a German
 * wording to InternationalString.T whenever it is read. Translation is partial, so these join the
 * schedule texts from the other parts into one class. Comments group the members under tabs,
 * general, self scheduling, comments and calendar invitation, and frontend look. Two members take
 * arguments and put them into the text, and a few are typed InternationalString rather than
 * string.
 */
using ACL.Sys;

namespace BC.Webshop;

/// <summary>The webshop's strings, in the session's language.</summary>
public static partial class Translation
{
	/// <summary>
	/// Labels for the list of locations and its fields. Each is read fresh on every access, so a
	/// change of language shows on the next read.
	/// </summary>
	public static string Locations => InternationalString.T("Locations", "Standorte");
	public static string AddLocation => InternationalString.T("Add location", "Standort hinzufügen");
	public static string ShowDisabled => InternationalString.T("Show disabled", "Deaktivierte anzeigen");
	public static string Abbreviation => InternationalString.T("Abbreviation", "Abkürzung");
	public static string Color => InternationalString.T("Color", "Farbe");
	public static string Description => InternationalString.T("Description", "Beschreibung");
	public static string Type => InternationalString.T("Type", "Typ");
	public static string ShopProducts => InternationalString.T("Shop products", "Shop-Produkte");
	/// <summary>
	/// Both numbers are put into both texts before InternationalString.T is called. Example: min 3
	/// and max 20 give "Must be between 3 and 20 characters" or "Muss zwischen 3 und 20 Zeichen
	/// haben". The parameter names min and max are only placed into the text, and nothing here
	/// checks that min is below max.
	/// </summary>
	public static string NotBetweenNumber1And2(int min, int max) => InternationalString.T($"Must be between {min} and {max} characters", $"Muss zwischen {min} und {max} Zeichen haben");
	public static string Add => InternationalString.T("Add", "Hinzufügen");
	/// <summary>
	/// Name has the same text in both languages.
	/// </summary>
	public static string Name => InternationalString.T("Name", "Name");
	public static string Apply => InternationalString.T("Apply", "Übernehmen");
	public static string Attachments => InternationalString.T("Attachments", "Anhänge");
	/// <summary>
	/// The name says TemplateBase, while both texts say only templates.
	/// </summary>
	public static string AttachmentsFromTemplateBase => InternationalString.T("Attachments from templates", "Anhänge aus Vorlagen");
	public static string CurrentSelection => InternationalString.T("Current selection", "Aktuelle Auswahl");
	public static string DefaultBccEmailAddress => InternationalString.T("Default BCC e-mail address", "Standard-BCC-E-Mail-Adresse");
	public static string Email => InternationalString.T("E-mail", "E-Mail");
	public static string FileName => InternationalString.T("File name", "Dateiname");
	public static string Footer => InternationalString.T("Footer", "Fußzeile");
	public static string Header => InternationalString.T("Header", "Kopfzeile");
	public static string HeadersAndFooters => InternationalString.T("Headers and footers", "Kopf- und Fußzeilen");
	/// <summary>
	/// Declared as InternationalString rather than string, like a few others here, so changing its
	/// type changes what every caller receives.
	/// </summary>
	public static InternationalString Invoice => InternationalString.T("Invoice", "Rechnung");
	public static string LimitProducts => InternationalString.T("Limit to products", "Auf Produkte beschränken");
	public static string NoBackground => InternationalString.T("No background", "Kein Hintergrund");
	/// <summary>
	/// A warning text that pairs with the SelectPhoneNumberPrefix prompt further down.
	/// </summary>
	public static string NoPhoneNumberPrefixSelected => InternationalString.T("No phone number prefix selected", "Keine Telefonvorwahl ausgewählt");
	public static InternationalString NoProductSelected => InternationalString.T("No product selected", "Kein Produkt ausgewählt");
	public static string NoSelection => InternationalString.T("No selection", "Keine Auswahl");
	public static string Search => InternationalString.T("Search", "Suche");
	public static string SelectAttachment => InternationalString.T("Select attachment", "Anhang auswählen");
	public static string SelectAttachmentsFromTemplateBase => InternationalString.T("Select attachment from template", "Anhang aus Vorlage auswählen");
	public static string SelectHeaderFooter => InternationalString.T("Select header and footer", "Kopf- und Fußzeile auswählen");
	public static string SelectPhoneNumberPrefix => InternationalString.T("Select phone number prefix", "Telefonvorwahl auswählen");
	public static string SendBcc => InternationalString.T("Send BCC", "BCC senden");
	/// <summary>
	/// The German text adds "auch" (also), so it reads as BCC for manual e-mails as well, while the
	/// English names only manual e-mails.
	/// </summary>
	public static string SendBccForManualEmails => InternationalString.T("Send BCC for manual e-mails", "BCC auch bei manuellen E-Mails senden");
	public static string Subject => InternationalString.T("Subject", "Betreff");
	public static string Template => InternationalString.T("Template", "Vorlage");
	public static string Templates => InternationalString.T("Templates", "Vorlagen");
	/// <summary>
	/// Inside this class, the simple name Time means this string property, so any code added here
	/// that needs a type called Time must qualify it.
	/// </summary>
	public static string Time => InternationalString.T("Time", "Zeit");
	public static string WhenShouldTheOrderConfirmationMailBeSent => InternationalString.T("When should the order confirmation e-mail be sent?", "Wann soll die Bestellbestätigung gesendet werden?");
	/// <summary>
	/// The translated text serves as the format string, and {0} comes first in German and last in
	/// English. Example: what = "Voucher" gives "Edit Voucher" or "Voucher bearbeiten". Braces
	/// inside what are not parsed, because what is passed only as an argument.
	/// </summary>
	public static string Edit2(string what) => string.Format(InternationalString.T("Edit {0}", "{0} bearbeiten"), what);
	// tabs
	public static string General => InternationalString.T("General", "Allgemein");
	/// <summary>
	/// Tab title for the self-scheduling settings. Its texts are grouped under the self scheduling
	/// comment below.
	/// </summary>
	public static string SelfScheduling => InternationalString.T("Self scheduling", "Selbstterminierung");

	// general
	public static string Currency => InternationalString.T("Currency", "Währung");
	/// <summary>
	/// The limit of 3 is written into both texts, so if the limit changes, both wordings must
	/// change with it.
	/// </summary>
	public static string CurrencyTooLong => InternationalString.T("At most 3 characters", "Höchstens 3 Zeichen");
	public static string DefaultAltitudeUnit => InternationalString.T("Default altitude unit", "Standard-Höheneinheit");
	public static string DefaultAltitude => InternationalString.T("Default altitude", "Standardhöhe");
	public static string DefaultWeightUnit => InternationalString.T("Default weight unit", "Standard-Gewichtseinheit");
	public static string DefaultTandemSlotDuration => InternationalString.T("Default tandem slot duration", "Standarddauer eines Tandem-Slots");
	public static string DayViewIsChangeableWhileRescheduling => InternationalString.T("Day view can be changed while rescheduling", "Tagesansicht beim Umbuchen änderbar");
	public static string AutoExpandManualMessageContent => InternationalString.T("Expand the content of manual messages", "Inhalt manueller Nachrichten aufklappen");
	public static string IncludeRemovedOrderItemsInSearch => InternationalString.T("Include removed order items in the search", "Entfernte Bestellposten in die Suche einbeziehen");
	/// <summary>
	/// This message and the next one state the two opposite directions of the same comparison
	/// between the ticket expiration and the voucher expiration.
	/// </summary>
	public static string TicketExpirationCannotBeAfterVoucherExpiration => InternationalString.T("Ticket expiration cannot be after the voucher's expiration", "Ticketablauf darf nicht nach dem Gutscheinablauf liegen");
	public static string TicketExpirationCannotBeBeforeVoucherExpiration => InternationalString.T("Ticket expiration cannot be before the voucher's expiration", "Ticketablauf darf nicht vor dem Gutscheinablauf liegen");
	/// <summary>
	/// The unit, days, is part of the label itself, so the value it labels is read as a number of
	/// days in both languages.
	/// </summary>
	public static string ExpirationWarningPeriod => InternationalString.T("Expiration warning period (days)", "Vorwarnzeit für Ablauf (Tage)");
	public static string DaysAfterOrdering => InternationalString.T("Days after ordering", "Tage nach Bestellung");
	public static string CanBeAfterAppointment => InternationalString.T("Can be after the appointment", "Darf nach dem Termin liegen");
	public static string BaseURL => InternationalString.T("Base URL", "Basis-URL");
	/// <summary>
	/// Like Time, this property hides any type named Languages for simple-name lookup inside this
	/// class.
	/// </summary>
	public static string Languages => InternationalString.T("Languages", "Sprachen");
	/// <summary>
	/// The name states the rule that the language may not be none, while the text is an instruction
	/// to pick one.
	/// </summary>
	public static string LanguageCannotBeNone => InternationalString.T("Pick a language", "Sprache auswählen");
	public static string LanguageListedTwice => InternationalString.T("Language listed twice", "Sprache doppelt aufgeführt");
	/// <summary>
	/// Typed InternationalString, unlike most of the camera and photo labels around it, which are
	/// typed string.
	/// </summary>
	public static InternationalString HandCamera => InternationalString.T("Hand camera", "Handkamera");
	public static InternationalString OutsideCamera => InternationalString.T("Outside camera", "Außenkamera");
	public static string Enabled => InternationalString.T("Enabled", "Aktiviert");
	public static string HidePhotoOrVideo => InternationalString.T("Hide photo or video selection", "Foto- oder Videoauswahl ausblenden");
	public static string ShowPhoto => InternationalString.T("Show photo", "Foto anzeigen");
	public static string ShowVideo => InternationalString.T("Show video", "Video anzeigen");
	public static string ShowPackageOnly => InternationalString.T("Show package only", "Nur Paket anzeigen");

	// self scheduling
	public static string PermitsForSelfScheduling => InternationalString.T("Permits for self scheduling", "Berechtigungen für die Selbstterminierung");
	/// <summary>
	/// The TTL in the names appears as "validity" in both texts, for e-mail links here and for
	/// payment links on the next line.
	/// </summary>
	public static string EmailLinkTTL => InternationalString.T("Validity of e-mail links", "Gültigkeit der E-Mail-Links");
	public static string PaymentLinkTTL => InternationalString.T("Validity of payment links", "Gültigkeit der Zahlungslinks");
	/// <summary>
	/// The German text is the short form AGB, while the English spells out terms of service.
	/// </summary>
	public static string ToS => InternationalString.T("Terms of service", "AGB");
	public static string RightOfWithdrawalLink => InternationalString.T("Right of withdrawal link", "Link zum Widerrufsrecht");
	public static string VoucherRedemptionLink => InternationalString.T("Voucher redemption link", "Link zur Gutscheineinlösung");
	public static string ShowOnlyAllowedLocationsForVouchers => InternationalString.T("Show only the allowed locations for vouchers", "Für Gutscheine nur erlaubte Orte anzeigen");
	public static string ShowOnlyAllowedLocationsForTickets => InternationalString.T("Show only the allowed locations for tickets", "Für Tickets nur erlaubte Orte anzeigen");
	/// <summary>
	/// The name speaks of a payment type, while both texts name the payment of price differences.
	/// </summary>
	public static string SelfSchedulingPaymentType => InternationalString.T("Payment of price differences", "Zahlung von Preisdifferenzen");
	public static string Allowed => InternationalString.T("Allowed", "Erlaubt");
	public static string Deadline => InternationalString.T("Deadline", "Frist");

	// comments, calendar invitation
	public static string Title => InternationalString.T("Title", "Titel");
	/// <summary>
	/// Inside this class, Location resolves to this string property before any type or namespace of
	/// that name.
	/// </summary>
	public static string Location => InternationalString.T("Location", "Ort");
	public static string Duration => InternationalString.T("Duration", "Dauer");
	public static string SendICalInvite => InternationalString.T("Send calendar invitation", "Kalendereinladung senden");

	// frontend look
	public static string Voucher => InternationalString.T("Voucher", "Gutschein");
	public static string MoneyVoucher => InternationalString.T("Money voucher", "Geldgutschein");
	public static string SelectLocation => InternationalString.T("Select location", "Ort auswählen");
	/// <summary>
	/// Typed InternationalString, while the other Select prompts in this group are typed string.
	/// </summary>
	public static InternationalString SelectQuantity => InternationalString.T("Select quantity", "Anzahl auswählen");
	public static string SelectDate => InternationalString.T("Select date", "Datum auswählen");
	public static string SelectTime => InternationalString.T("Select time", "Uhrzeit auswählen");
	public static string Shipping => InternationalString.T("Shipping", "Versand");
	public static string Quantity => InternationalString.T("Quantity", "Anzahl");
	public static string Company => InternationalString.T("Company", "Firma");
	public static string FirstName => InternationalString.T("First name", "Vorname");
	public static string LastName => InternationalString.T("Last name", "Nachname");
	public static string PhoneNumber => InternationalString.T("Phone number", "Telefonnummer");
	public static string Address => InternationalString.T("Address", "Adresse");
	/// <summary>
	/// The German text is the abbreviation PLZ, while the English is Zip code.
	/// </summary>
	public static string ZipCode => InternationalString.T("Zip code", "PLZ");
	/// <summary>
	/// The last of the address labels, which run from Company to City in the order used for
	/// customer details.
	/// </summary>
	public static string City => InternationalString.T("City", "Stadt");
}
