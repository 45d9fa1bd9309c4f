using ACL.Sys;

namespace BC.Webshop;

/// <summary>The webshop's strings, in the session's language.</summary>
public static partial class Translation
{
	public static string Locations => InternationalString.T("Locations", "Standorte");
	public static string AddLocation => InternationalString.T("Add location", "Standort hinzufügen");
	public static string ShowDisabled => InternationalString.T("Show disabled", "Deaktivierte anzeigen");
	public static string Abbreviation => InternationalString.T("Abbreviation", "Abkürzung");
	public static string Color => InternationalString.T("Color", "Farbe");
	public static string Description => InternationalString.T("Description", "Beschreibung");
	public static string Type => InternationalString.T("Type", "Typ");
	public static string ShopProducts => InternationalString.T("Shop products", "Shop-Produkte");
	public static string NotBetweenNumber1And2(int min, int max) => InternationalString.T($"Must be between {min} and {max} characters", $"Muss zwischen {min} und {max} Zeichen haben");
	public static string Add => InternationalString.T("Add", "Hinzufügen");
	public static string Name => InternationalString.T("Name", "Name");
	public static string Apply => InternationalString.T("Apply", "Übernehmen");
	public static string Attachments => InternationalString.T("Attachments", "Anhänge");
	public static string AttachmentsFromTemplateBase => InternationalString.T("Attachments from templates", "Anhänge aus Vorlagen");
	public static string CurrentSelection => InternationalString.T("Current selection", "Aktuelle Auswahl");
	public static string DefaultBccEmailAddress => InternationalString.T("Default BCC e-mail address", "Standard-BCC-E-Mail-Adresse");
	public static string Email => InternationalString.T("E-mail", "E-Mail");
	public static string FileName => InternationalString.T("File name", "Dateiname");
	public static string Footer => InternationalString.T("Footer", "Fußzeile");
	public static string Header => InternationalString.T("Header", "Kopfzeile");
	public static string HeadersAndFooters => InternationalString.T("Headers and footers", "Kopf- und Fußzeilen");
	public static InternationalString Invoice => InternationalString.T("Invoice", "Rechnung");
	public static string LimitProducts => InternationalString.T("Limit to products", "Auf Produkte beschränken");
	public static string NoBackground => InternationalString.T("No background", "Kein Hintergrund");
	public static string NoPhoneNumberPrefixSelected => InternationalString.T("No phone number prefix selected", "Keine Telefonvorwahl ausgewählt");
	public static InternationalString NoProductSelected => InternationalString.T("No product selected", "Kein Produkt ausgewählt");
	public static string NoSelection => InternationalString.T("No selection", "Keine Auswahl");
	public static string Search => InternationalString.T("Search", "Suche");
	public static string SelectAttachment => InternationalString.T("Select attachment", "Anhang auswählen");
	public static string SelectAttachmentsFromTemplateBase => InternationalString.T("Select attachment from template", "Anhang aus Vorlage auswählen");
	public static string SelectHeaderFooter => InternationalString.T("Select header and footer", "Kopf- und Fußzeile auswählen");
	public static string SelectPhoneNumberPrefix => InternationalString.T("Select phone number prefix", "Telefonvorwahl auswählen");
	public static string SendBcc => InternationalString.T("Send BCC", "BCC senden");
	public static string SendBccForManualEmails => InternationalString.T("Send BCC for manual e-mails", "BCC auch bei manuellen E-Mails senden");
	public static string Subject => InternationalString.T("Subject", "Betreff");
	public static string Template => InternationalString.T("Template", "Vorlage");
	public static string Templates => InternationalString.T("Templates", "Vorlagen");
	public static string Time => InternationalString.T("Time", "Zeit");
	public static string WhenShouldTheOrderConfirmationMailBeSent => InternationalString.T("When should the order confirmation e-mail be sent?", "Wann soll die Bestellbestätigung gesendet werden?");
	public static string Edit2(string what) => string.Format(InternationalString.T("Edit {0}", "{0} bearbeiten"), what);
}
