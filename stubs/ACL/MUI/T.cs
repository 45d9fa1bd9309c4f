// Stand-in for the maker's UI framework (ACL.MUI.T): the framework's own strings, in the session's language.
using System.Globalization;

// T.Tr is internal so that src's `using static ACL.MUI.T;` leaves `Tr` to mean BC.Tr.

namespace ACL.MUI;

/// <summary>Not static so that a form's <c>T</c> property (<see cref="Form.FormTexts"/>) can be of this type: in a form <c>T.Save</c> and <c>T("english", "german")</c> both work.</summary>
public sealed class T
{
	T() { }
	internal static readonly T Instance = new();

	/// <summary>The English or the German text, after the current UI language.</summary>
	internal static string Tr(string english, string german) => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "de" ? german : english;

	public static string Name => Tr("Name", "Name");
	public static string Enabled => Tr("Enabled", "Aktiv");
	public static string Save => Tr("Save", "Speichern");
	public static string Cancel => Tr("Cancel", "Abbrechen");
	public static string New => Tr("New", "Neu");
	public static string Search => Tr("Search", "Suche");
	public static string Enable => Tr("Enable", "Aktivieren");
	public static string Disable => Tr("Disable", "Deaktivieren");
	public static string Delete => Tr("Delete", "Löschen");
	public static string Reason => Tr("Reason", "Grund");
	public static string InvalidValue => Tr("Invalid value", "Ungültiger Wert");
	public static string MustNotBeEmpty => Tr("Must not be empty", "Darf nicht leer sein");
	public static string MustBeAtLeast1 => Tr("Must be at least 1", "Muss mindestens 1 sein");
	public static string MustNotBeNegative => Tr("Must not be negative", "Darf nicht negativ sein");
	/// <summary>An instance member: read through a form's <c>T</c> property (<c>T.SelectALevel</c> in a form whose file aliases <c>T</c> to another class).</summary>
	public string SelectALevel => Tr("Select a level", "Bitte eine Stufe wählen");
	public static string MustBeGreaterThan0 => Tr("Must be greater than 0", "Muss größer als 0 sein");
	public static string InvalidEmail => Tr("Invalid e-mail address", "Ungültige E-Mail-Adresse");
	public static string DateInPast => Tr("The date must not lie in the future", "Das Datum darf nicht in der Zukunft liegen");
	public static string DateInFuture => Tr("The date must not lie in the past", "Das Datum darf nicht in der Vergangenheit liegen");
	public static string Add => Tr("Add", "Hinzufügen");
	public static string AddEvent => Tr("Add event", "Veranstaltung hinzufügen");
	public static string AdditionalDetail => Tr("Additional detail", "Zusatzangabe");
	public static string Address => Tr("Address", "Adresse");
	public static string AddressKind => Tr("Address type", "Adressart");
	public static string AllowInBackend => Tr("Allow in backend", "Im Backend erlauben");
	public static string AllowInFrontend => Tr("Allow in frontend", "Im Frontend erlauben");
	public static string AllowedQuantity => Tr("Allowed quantity", "Erlaubte Menge");
	public static string AlternativeDescription => Tr("Alternative description", "Alternative Beschreibung");
	public static string AlternativeTitle => Tr("Alternative title", "Alternativer Titel");
	public static string Amount => Tr("Amount", "Betrag");
	public static string Apply => Tr("Apply", "Übernehmen");
	public static string ApplyChanges => Tr("Apply changes", "Änderungen übernehmen");
	public static string AutomaticApplications => Tr("Automatic applications", "Automatische Anwendungen");
	public static string Bookings => Tr("Bookings", "Buchungen");
	public static Sys.InternationalString ChangePassword => Sys.InternationalString.T("Change password", "Passwort ändern");
	public static string Change_Money => Tr("Change", "Rückgeld");
	public static string Checkout => Tr("Checkout", "Zur Kasse");
	public static string City => Tr("City", "Ort");
	public static string Close => Tr("Close", "Schließen");
	public static string Code => Tr("Code", "Code");
	public static string Color => Tr("Color", "Farbe");
	public static string Company => Tr("Company", "Firma");
	public static string Country => Tr("Country", "Land");
	public static string Create => Tr("Create", "Erstellen");
	public static string Day => Tr("Day", "Tag");
	public static string DeletionReason => Tr("Reason for deletion", "Löschgrund");
	public static string Deposit => Tr("Deposit", "Anzahlung");
	public static string Description => Tr("Description", "Beschreibung");
	public static string Duration => Tr("Duration", "Dauer");
	public static string Edit => Tr("Edit", "Bearbeiten");
	public static string Email => Tr("E-mail", "E-Mail");
	public static string EmailAddress => Tr("E-mail address", "E-Mail-Adresse");
	public static string EmailAddressKind => Tr("E-mail address type", "E-Mail-Adressart");
	public static string EmailAddresses => Tr("E-mail addresses", "E-Mail-Adressen");
	public static string EmergencyContact => Tr("Emergency contact", "Notfallkontakt");
	public static string EmergencyContacts => Tr("Emergency contacts", "Notfallkontakte");
	public static string End => Tr("End", "Ende");
	public static string EventDays => Tr("Event days", "Veranstaltungstage");
	public static string EventDetails => Tr("Event details", "Veranstaltungsdetails");
	public static string EventManagers => Tr("Event managers", "Veranstaltungsleiter");
	public static string EventTimes => Tr("Event times", "Veranstaltungszeiten");
	public static string Fee => Tr("Fee", "Gebühr");
	public static string Filter => Tr("Filter", "Filter");
	public static string FirstName => Tr("First name", "Vorname");
	public static string From => Tr("From", "Von");
	public static string Gross => Tr("Gross", "Brutto");
	public static string IReadAndAcceptedTos => Tr("I have read and accept the terms and conditions", "Ich habe die AGB gelesen und akzeptiere sie");
	public static string IncludedProducts => Tr("Included products", "Enthaltene Produkte");
	public static string JumpAltitude => Tr("Jump altitude", "Sprunghöhe");
	public static string LastName => Tr("Last name", "Nachname");
	public static string LoginNoun => Tr("Login", "Anmeldung");
	public static string Money => Tr("Money", "Geld");
	public static string Net => Tr("Net", "Netto");
	public static string NetAmount => Tr("Net amount", "Nettobetrag");
	public static string None => Tr("None", "Keine");
	public static string Notes => Tr("Notes", "Notizen");
	public static string OptionalProducts => Tr("Optional products", "Optionale Produkte");
	public static string Payment => Tr("Payment", "Zahlung");
	public static string PaymentFeeTax => Tr("Payment fee tax", "Steuer auf Zahlungsgebühr");
	public static string PaymentMethod => Tr("Payment method", "Zahlungsart");
	public static string PhoneNumber => Tr("Phone number", "Telefonnummer");
	public static string PhoneNumberKind => Tr("Phone number type", "Telefonnummernart");
	public static string PhoneNumbers => Tr("Phone numbers", "Telefonnummern");
	public static string Price => Tr("Price", "Preis");
	public static string Quantity => Tr("Quantity", "Menge");
	public static string Recipient => Tr("Recipient", "Empfänger");
	public static string RegistrationFee => Tr("Registration fee", "Anmeldegebühr");
	public static string RelatedProducts => Tr("Related products", "Verwandte Produkte");
	public static string Remove => Tr("Remove", "Entfernen");
	public static string RepeatPassword => Tr("Repeat password", "Passwort wiederholen");
	public static string Select => Tr("Select", "Auswählen");
	public static string Send => Tr("Send", "Senden");
	public static string Sender => Tr("Sender", "Absender");
	public static string ShowTos1 => Tr("I have read the ", "Ich habe die ");
	public static string ShowTos2 => Tr("terms and conditions", "AGB");
	public static string ShowTos3 => Tr(" and accept them.", " gelesen und akzeptiere sie.");
	public static string SiteIdentity => Tr("Site identity", "Seitenkennung");
	public static string Start => Tr("Start", "Beginn");
	public static string State => Tr("State", "Bundesland");
	public static string Street => Tr("Street", "Straße");
	public static string SubTotal => Tr("Subtotal", "Zwischensumme");
	public static string Submit => Tr("Submit", "Absenden");
	public static string TimeWindow => Tr("Time window", "Zeitfenster");
	public static string Tip => Tr("Tip", "Trinkgeld");
	public static string TipTax => Tr("Tip tax", "Steuer auf Trinkgeld");
	public static string Title => Tr("Title", "Titel");
	public static string To_TIME => Tr("To", "Bis");
	public static string Total => Tr("Total", "Gesamt");
	public static string Type => Tr("Type", "Typ");
	public static string UsesFixedQuantity => Tr("Uses fixed quantity", "Feste Menge");
	public static string VatAmount => Tr("VAT amount", "MwSt.-Betrag");
	public static string Year => Tr("Year", "Jahr");
	public static string ZipCode => Tr("ZIP code", "PLZ");
	public static string Add2(string? what) => string.Format(Tr("Add {0}", "{0} hinzufügen"), what);
	public static string Create2(string? what) => string.Format(Tr("Create {0}", "{0} erstellen"), what);
	public static string Edit2(string? what) => string.Format(Tr("Edit {0}", "{0} bearbeiten"), what);
	public static string Select2(string? what) => string.Format(Tr("Select {0}", "{0} auswählen"), what);
	public static string Enable2(string? what) => string.Format(Tr("Enable {0}", "{0} aktivieren"), what);
}
