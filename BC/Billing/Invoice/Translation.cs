/*
 * English and German labels for invoice lists and actions in the partial class Translation. Some
 * are typed InternationalString and others string, though each comes from InternationalString.T.
 */
using ACL.Sys;

namespace BC.Webshop;

public static partial class Translation
{
	public static InternationalString Invoices => InternationalString.T("Invoices", "Rechnungen");
	public static InternationalString Reversion => InternationalString.T("Reversal", "Storno");
	public static InternationalString Reversions => InternationalString.T("Reversals", "Stornos");
	public static string CreateInvoices => InternationalString.T("Create invoices", "Rechnungen erstellen");
	public static string PrintInvoice => InternationalString.T("Print invoice", "Rechnung drucken");
	public static string Download => InternationalString.T("Download", "Herunterladen");
}
