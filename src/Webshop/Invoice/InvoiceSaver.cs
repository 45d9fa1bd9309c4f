/*
 * Saves invoice PDFs to disk and reads them back. When an invoice is issued or reversed, the
 * handlers queue SavePdf on the thread pool, which looks the invoice up in the invoice projection
 * by order ID and invoice ID, renders it from the invoice template and writes it to a folder for
 * the invoice's year and month. GetPaths is the single source of that location, so saving, reading
 * and the scan for missing files all agree on where a PDF lives. SaveAllNewPdfs offers a button
 * that writes every invoice whose file does not exist yet.
 */
using System;
using System.Collections.Generic;
using ACL;
using ACL.ContextComponents.UserManagement.BC;
using BC;
using System.IO;
using System.Linq;
using System.Threading;
using BC.Billing.Invoice;
using BC.Billing.Invoice.Event;
using BC.Message.Attachment.PdfTemplate;
using BC.Message.Template;
using ACL.ES;
using ACL.UI.React;
using static ACL.MUI.DOM;
using ACL.Sys;
using BC.Billing.Order;
using ACL.UI.Manager;

namespace MainApp.Webshop.Invoice;

internal class InvoiceSaver : ACL.ES.Listener
{
    private static void On(InvoiceIssued @event)
    {
        // Rendering runs on a pool thread, so the event handler returns at once; any failure is
        // logged inside SavePdf rather than thrown back here.
        ThreadPool.QueueUserWorkItem(_ => SavePdf(@event.ID, @event.Invoice));
    }

    private static void On(InvoiceReversed @event)
    {
        ThreadPool.QueueUserWorkItem(_ => SavePdf(@event.ID, @event.Invoice));
    }

    public static void SavePdf(AggregateID<BC.Billing.Invoice.Invoice> id, InvoiceInfo info) =>
        SavePdf(Projection<InvoiceProjection>.Instance[info.OrderID]?[id]);

    public static void SavePdf(InvoiceProjection.InvoiceEntry? entry)
    {
        try
        {
            if (entry == null)
                throw new Exception("InvoiceEntry is null.");
            var (directory, filepath) = GetPaths(entry);
            // Existing PDFs are never overwritten, so a repeated event or a second button click
            // only logs an error for that invoice.
            if (File.Exists(filepath))
                throw new Exception($"File {filepath} already exists");
            // Pool threads carry no set language, so it is fixed to the default before the
            // template text is produced.
            Local.SetCurrentThreadLanguage(Local.DefaultLanguage);
            var messageWrapper = new MessageWrapper(entry.Info.OrderID, Array.Empty<AggregateID<OrderItem>>(), entry.Info,
                ACL.UI.Manager.Application<Application>.Instance.DefaultLanguage);
            var order = Projection<OrderProjection>.Instance[entry.Info.OrderID];
            // A missing order counts as not needing the business template.
            var needsBusinessMessageTemplate = order?.OrderItems.Any(o => o.OrderItem is BusinessInvoiceOrderItem) ?? false;
            var pdfFile = PDF.GeneratePdfFromType<InvoiceTemplateInfo>(messageWrapper, false, _ => true,
                m => !needsBusinessMessageTemplate || m.Info.Email.IsBusinessEmail);
            if (pdfFile == null)
                throw new Exception("PDF creation failed.");
            Directory.CreateDirectory(directory);
            File.WriteAllBytes(filepath, pdfFile.Bytes);
            System.Diagnostics.Debug.WriteLine($"Invoice item saved. ID:{entry.InvoiceID} path:{filepath}");
        }
        catch (Exception e)
        {
            // The entry may be null here, hence the null-conditional access.
            Log.Error(e, $"ID:{entry?.InvoiceID}");
        }
    }

    private static (string directory, string absoluteFilepath) GetPaths(InvoiceProjection.InvoiceEntry entry)
    {
        // Timestamp month three yields a folder named "03", because "MM" pads to two digits.
        var directory = Path.Combine(Application.ExeDirectory, "..", "db", "pdf", entry.Timestamp.ToString("yyyy"),
            entry.Timestamp.ToString("MM"));
        var filename = $"{entry.InvoiceID.ID}.pdf";
        return (directory, Path.GetFullPath(Path.Combine(directory, filename)));
    }

    public static byte[]? GetPdfBytes(InvoiceProjection.InvoiceEntry? entry)
    {
        if (entry == null) return null;
        byte[]? bytes = null;
        try
        {
            var (_, filepath) = GetPaths(entry);
            // A missing file or any read error is logged and yields null, the same as a null
            // entry.
            bytes = File.ReadAllBytes(filepath);
        }
        catch (Exception e)
        {
            Log.Error(e);
        }

        return bytes;
    }

    public static VNode? SaveAllNewPdfs()
    {
        // The list is fixed when the button is rendered, so the label count and the click act on
        // the same snapshot.
        var invoices = GetInvoices().ToArray();
        return invoices.Length == 0
            ? null
            : Button($"Create invoices({invoices.Length})", ButtonType.TonalButton, () =>
            {
                foreach (var invoice in invoices)
                {
                    SavePdf(invoice);
                }
            });
    }

    private static IEnumerable<InvoiceProjection.InvoiceEntry> GetInvoices()
    {
        // Lazily scans every invoice in every projection group and yields only those without a
        // file at their GetPaths location.
        foreach (var entry in Projection<InvoiceProjection>.Instance
                     .SelectMany(g => g.Invoices))
        {
            var (_, filepath) = GetPaths(entry);
            if (!File.Exists(filepath))
                yield return entry;
        }
    }
}
