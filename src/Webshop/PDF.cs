/*
 * Produces PDF files from HTML templates. GeneratePdfFromType picks the first PDF template of type
 * T among the templated attachments of email templates that match both conditions. It hands that
 * template to GeneratePDFFromTemplate. That method renders the HTML with the data, converts it
 * through the print server, and overlays a background PDF unless told not to.
 */
using System;
using System.Linq;
using ACL.ES;
using ACL.Sys;
using BC.Message.Attachment.PdfTemplate;
using ACL.TemplateEngine;
using ACL.MUI;
using BC.Message.Attachment.File;
using BC.Location;
using BC.OrderItems;
using BC.Billing.Order;
using System.Text;
using PrintServer;

namespace MainApp.Webshop;

public static class PDF
{
    public record PDFFile(byte[] Bytes, string Name);

    public static PDFFile? GeneratePdfFromType<T>(object data, bool forceWithoutTemplate, Func<AggregateID<PdfTemplate>, bool> pdfTemplateCondition, Func<BC.Message.Template.MessageTemplateEntry, bool> messageTemplateCondition)
        where T : PdfTemplateInfo

    {
        if (data is null)
            return null;

        // Falls back to a default location ID when no location exists.
        var locationID = Projection<LocationProjection>.Instance.FirstOrDefault()?.LocationID ?? default;

        var messageTemplate = Projection<BC.Message.Template.MessageTemplateProjection>.Instance.GetLocationTemplate(BC.Message.Template.MessageKind.Email, locationID);
        
        // Message templates are filtered first, then their attachment IDs, then the resolved PDF
        // templates. Unknown IDs are dropped before the type check.
        var pdfTemplate = Projection<BC.Message.Template.MessageTemplateProjection>.Instance[BC.Message.Template.MessageKind.Email].Where(messageTemplateCondition).SelectMany(t => t.Info.Email.TemplatedAttachments)
                .Where(e => pdfTemplateCondition(e))
                .Select(id => Projection<PdfTemplateProjection>.Instance[id]).WhereNotNull().FirstOrDefault(ft => ft.Info is T);

        if (pdfTemplate is null)
            return null;

        // The template's file name gets ".pdf" appended to form the attachment name.
        return GeneratePDFFromTemplate(data, pdfTemplate.Info.HtmlTemplate!, pdfTemplate.Info.PdfBackground, pdfTemplate.Info.FileName + ".pdf", forceWithoutTemplate);
    }

    static public PDFFile? GeneratePDFFromTemplate(object data, string htmlTemplate, AggregateID<AttachmentFile> pdfBackground, string attachmentName, bool forceWithoutTemplate = false)
    {
        var html = Renderer.RenderHtmlFromString(htmlTemplate, data);

        var htmlBytes = Encoding.UTF8.GetBytes(html);

        var background = Projection<BC.Message.Attachment.File.AttachmentFileProjection>.Instance.GetBytes(pdfBackground);

        // The converter asks for resources by name. An empty name returns the rendered HTML
        // itself. Any other name is matched case-insensitively against "Name.FileType" of the
        // attachment files, such as "logo.png". An unmatched name yields empty bytes.
        var result = Server.ConvertBytesToPdf((value) =>
        {
            if (string.IsNullOrEmpty(value))
                return htmlBytes;

            var file = Projection<BC.Message.Attachment.File.AttachmentFileProjection>.Instance.FirstOrDefault(a => string.Equals(a.Info.Name + "." + a.FileType, value, StringComparison.OrdinalIgnoreCase));

            var attachment = Projection<BC.Message.Attachment.File.AttachmentFileProjection>.Instance.GetBytes(file?.AttachmentFileID ?? default);

            return attachment ?? [];
        }, null, true);

        // The overlay runs only when background bytes were found and the background is not
        // suppressed.
        if (background is not null && forceWithoutTemplate is false)
            result = ACL.PdfOverlay.Overlay(result, background);

        return new(result, attachmentName);
    }
}
