/*
 * Supplies the message domain's error and prompt texts. Each is built in English and German by
 * InternationalString.T and returned as a string. Because every property is expression-bodied, it
 * builds its value anew on each read. The class is partial, so further members can be declared
 * elsewhere.
 */
using ACL.Sys;

namespace BC;

/// <summary>The message domain's strings: templates, headers and footers, attachments, e-mail settings.</summary>
public static partial class Tr
{
	/// <summary>
	/// The create check of MessageTemplate fails with this when the id already exists, even if that
	/// template was removed.
	/// </summary>
	public static string MessageTemplateExists => InternationalString.T("The message template exists already", "Die Nachrichtenvorlage existiert bereits");
	public static string MessageTemplateUnknown => InternationalString.T("Unknown message template", "Unbekannte Nachrichtenvorlage");
	/// <summary>
	/// Raised when a change carries a kind other than the one recorded at creation.
	/// </summary>
	public static string MessageTemplateKindFixed => InternationalString.T("The kind of a message template cannot be changed", "Die Art einer Nachrichtenvorlage kann nicht geändert werden");
	public static string MessageContentMissing => InternationalString.T("The e-mail and the SMS of a template must be given", "E-Mail und SMS einer Vorlage müssen angegeben sein");
	public static string InvalidEmailAddress => InternationalString.T("Invalid e-mail address", "Ungültige E-Mail-Adresse");
	public static string HeaderFooterExists => InternationalString.T("The header and footer exist already", "Die Kopf- und Fußzeile existiert bereits");
	public static string HeaderFooterUnknown => InternationalString.T("Unknown header and footer", "Unbekannte Kopf- und Fußzeile");
	/// <summary>
	/// The validation in EmailHeaderFooter uses this both for a missing info and for a blank name.
	/// </summary>
	public static string NameMissing => InternationalString.T("A name is needed", "Ein Name wird benötigt");
	public static string FileNameMissing => InternationalString.T("A file name is needed", "Ein Dateiname wird benötigt");
	public static string AttachmentFileExists => InternationalString.T("The attachment exists already", "Der Anhang existiert bereits");
	public static string AttachmentFileUnknown => InternationalString.T("Unknown attachment", "Unbekannter Anhang");
	public static string AttachmentFileEmpty => InternationalString.T("No file uploaded", "Keine Datei hochgeladen");
	public static string PdfTemplateExists => InternationalString.T("The PDF template exists already", "Die PDF-Vorlage existiert bereits");
	public static string PdfTemplateUnknown => InternationalString.T("Unknown PDF template", "Unbekannte PDF-Vorlage");
	public static string PdfTemplateTypeFixed => InternationalString.T("The type of a PDF template cannot be changed", "Die Art einer PDF-Vorlage kann nicht geändert werden");
	public static string EmailTemplateExists => InternationalString.T("The e-mail template exists already", "Die E-Mail-Vorlage existiert bereits");
	public static string EmailTemplateUnknown => InternationalString.T("Unknown e-mail template", "Unbekannte E-Mail-Vorlage");
	public static string EmailTemplateMissing => InternationalString.T("No e-mail template given", "Keine E-Mail-Vorlage angegeben");
	public static string EmailTemplateReplacesItself => InternationalString.T("A template cannot replace itself", "Eine Vorlage kann sich nicht selbst ersetzen");
}
