/*
 * Builds outgoing webshop emails and SMS texts from stored templates. Each public entry point
 * dispatches on manual or automatic message type, looks up the template in a projection, settles
 * the language and renders against a MessageWrapper built from the order and item IDs. Emails wrap
 * the template content in a header/footer template. Attachments are produced afterwards by a
 * callback that receives the same wrapper. Automatic emails can carry iCal invites, an invoice,
 * per-item PDFs and stored files.
 */
using ACL.ES;
using ACL.Net;
using ACL.Sys;
using ACL.TemplateEngine;
using BC.Billing;
using BC.Billing.Order;
using BC.Location;
using BC.Message.Attachment.File;
using BC.Message.Attachment.PdfTemplate;
using BC.Message.HeaderFooter;
using BC.Message.Template;
using BC.OrderItems;
using BC.Webshop.Config;
using BC.Webshop.Email;
using BC.Webshop.EmailManualTemplate;
using BC.Webshop.Sms;
using MainApp.Webshop.Controller.CustomFrontends;
using MainApp.Webshop.Invoice;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MainApp.Webshop.CustomEmailAndPDF;

public static class EmailPdfBuilder {
    /// <summary>
    /// Falls back to the default language when the requested one is not offered in the language
    /// picker. As a side effect it sets the current thread's language before returning the chosen
    /// value.
    /// </summary>
    static Languages GetAndSetLanguage(Languages language) {
        if (!Projection<ConfigProjection>.Instance.GeneralConfig.LanguagePickerLanguages.Contains(language))
            language = Local.DefaultLanguage;
        Local.SetCurrentThreadLanguage(language);
        return language;
    }

    /// <summary>
    /// Returns null when the header/footer entry is missing. Header, content and footer are joined
    /// into one template and rendered once, which yields both the HTML body and the text body.
    /// Attachments are requested only after the wrapper exists, so they are built from the same
    /// order data.
    /// </summary>
    static Email? BuildMail(EmailBase mail, MessageKind messageKind, AggregateID<EmailHeaderFooter> headerFooterID, LocalizableString subject, LocalizableString content, Func<MessageWrapper, IEnumerable<MimeContent>> getAttachments) {
        var headerFooterEntry = Projection<EmailHeaderFooterProjection>.Instance[headerFooterID];
        if (headerFooterEntry == null)
            return null;
        var language = GetAndSetLanguage(mail.Language);
        // The last argument carries an address only for automatic emails whose additional info is
        // a ResetPasswordInfo; otherwise it is null.
        var wrapper = new MessageWrapper(mail.OrderID, mail.OrderItemIDs, null, language, messageKind, subject, (mail as AutomaticEmail)?.AdditionalInfo is ResetPasswordInfo info ? info.Email : null);
        // The subject is converted straight to a string and, unlike the body, is not passed
        // through the renderer.
        string renderedTitle = subject, renderedHtmlBody;
        var bodyTemplate = headerFooterEntry.Info.Header + content + headerFooterEntry.Info.Footer;
        renderedHtmlBody = Renderer.RenderEmailFromString(bodyTemplate, wrapper, out var renderedTextBody, null, false, language);
        return new Email(mail.EmailAddress, renderedTitle, renderedTextBody, renderedHtmlBody, getAttachments(wrapper));
    }

    /// <summary>
    /// Returns null for any other EmailBase subtype. The flag only matters for automatic emails,
    /// because manual ones never get attachments.
    /// </summary>
    public static Email? BuildMail(EmailBase mail, bool forceAttachmentWithoutBackground) => mail switch {
        ManualEmail manualEmail => BuildMail(manualEmail),
        AutomaticEmail automaticEmail => BuildMail(automaticEmail, forceAttachmentWithoutBackground),
        _ => null
    };

    static Email? BuildMail(ManualEmail mail) {
        var entry = Projection<EmailManualTemplateProjection>.Instance[mail.TemplateID];
        if (entry == null)
            return null;
        var emailTemplate = entry.EmailTemplate;
        // Manual templates always use the CustomEmailAndText kind and an empty attachment list.
        return BuildMail(mail, MessageKind.CustomEmailAndText, emailTemplate.HeaderFooterID, emailTemplate.Title, emailTemplate.TextBody, _ => Enumerable.Empty<MimeContent>());
    }

    static Email? BuildMail(AutomaticEmail mail, bool forceAttachmentWithoutBackground) {
        var entry = Projection<MessageTemplateProjection>.Instance[mail.TemplateID];
        if (entry == null)
            return null;
        var emailTemplate = entry.Info.Email;
        // The message kind comes from the template. The lambda captures the template and the flag
        // until the wrapper is ready.
        return BuildMail(mail, entry.Info.Kind, emailTemplate.HeaderFooterID, emailTemplate.Subject, emailTemplate.Content, wrapper => GetAttachments(wrapper, emailTemplate, forceAttachmentWithoutBackground));
    }

    /// <summary>
    /// Attachments are added in a fixed order: calendar invites, then templated PDFs, then stored
    /// files. Any attachment whose bytes or name is null is skipped without error.
    /// </summary>
    private static IEnumerable<MimeContent> GetAttachments(MessageWrapper wrapper, EmailMessage emailTemplate, bool forceAttachmentWithoutBackground) {
        var attachments = new List<MimeContent>();

        void AddPdfAttachment(PDF.PDFFile? pdfFile) => AddByteArrayAttachment(pdfFile?.Bytes, pdfFile?.Name, "pdf");

        void AddByteArrayAttachment(byte[]? bytes, string? name, string type) {
            if (bytes == null || name == null)
                return;
            // The MIME type is looked up through a dummy file name, and the extension is appended
            // to the name. For example, name "Ticket" with type "pdf" gives "Ticket.pdf".
            attachments.Add(new MimeContent(bytes, MimeTypeMapper.GetMimeType("x." + type), name + "." + type));
        }
        var configInfo = Projection<ConfigProjection>.Instance.ICalConfigInfo;
        // A null list of configured kinds counts as "not listed", so no invites are sent.
        if (configInfo.SendICalInvite && (configInfo.EMails?.Contains(wrapper.Kind) ?? false)) {
            // Items with no location entry map to the default LocalDateTime, and that group is
            // then filtered out. One invite is created per distinct appointment, keyed by the
            // first item's ID.
            var itemsByAppointment = wrapper.OrderItems.OfType<BaseTandemOrderItem>().GroupBy(g => Projection<LocationProjection>.Instance[g.OrderItemID]?.Info.Appointment ?? new LocalDateTime()).Where(g => g.Key != new LocalDateTime());
            foreach (var appointment in itemsByAppointment) {
                var iCal = new ICalendar(appointment.Key, appointment.First().OrderItemID);
                var fileBytes = iCal.GetBytes();
                AddByteArrayAttachment(fileBytes.file, fileBytes.filename, "ics");
            }
        }
        // Shared across all templates, so each item gets at most one per-item PDF. The first
        // matching template in TemplatedAttachments order wins.
        var itemsDone = new Dictionary<AggregateID<OrderItem>, OrderItem>();
        foreach (var entry in emailTemplate.TemplatedAttachments.Select(id => Projection<PdfTemplateProjection>.Instance[id])) {
            if (entry == null)
                continue;
            if (entry.Info is InvoiceTemplateInfo) {
                // A missing invoice throws and aborts the whole email build instead of skipping
                // the attachment.
                var bytes = InvoiceSaver.GetPdfBytes(wrapper.Invoice.InvoiceEntry) ?? throw new Exception(InternationalString.T("Invoice not found", "Rechnung nicht gefunden"));
                AddByteArrayAttachment(bytes, entry.Info.FileName, "pdf");
            }
            if (entry.Info is not OrderItemTemplateInfo templateInfo)
                continue;
            foreach (var printableItem in wrapper.PrintableItems) {
                // An item qualifies only for the template type matching its own item type; other
                // item types never get a per-item PDF.
                var validAttachment = printableItem.Item switch {
                    TandemTicketOrderItem => templateInfo is TandemTicketTemplateInfo,
                    TandemVoucherOrderItem => templateInfo is TandemVoucherTemplateInfo,
                    MoneyVoucherOrderItem => templateInfo is MoneyVoucherTemplateInfo,
                    _ => false
                };
                if (!validAttachment)
                    continue;
                if (itemsDone.ContainsKey(printableItem.Item.OrderItemID))
                    continue;
                // An empty product filter accepts every product.
                if (templateInfo.ProductFilter.Length != 0 && !templateInfo.ProductFilter.Contains(printableItem.Item.ProductID))
                    continue;
                if (IsInvalidEvtaroAttachment(templateInfo, printableItem))
                    continue;
                itemsDone.Add(printableItem.Item.OrderItemID, printableItem.Item);
                // Counts the items already done with the same runtime type, including this one, to
                // number the files. For example, the second ticket item gets "<FileName>2". The
                // count spans templates because itemsDone is shared.
                var i = itemsDone.Values.Where(i => i.GetType() == printableItem.Item.GetType()).Count();
                var pdfFile = PDF.GeneratePDFFromTemplate(printableItem, entry.Info.HtmlTemplate, entry.Info.PdfBackground, $"{templateInfo.FileName}{i}", forceAttachmentWithoutBackground);
                AddPdfAttachment(pdfFile);
            }
        }
        foreach (var entry in emailTemplate.Attachments.Select(id => Projection<AttachmentFileProjection>.Instance[id])) {
            if (entry == null)
                continue;
            // The extension comes from the stored entry's FileType.
            AddByteArrayAttachment(Projection<AttachmentFileProjection>.Instance.GetBytes(entry.AttachmentFileID), entry.Info.FileName, entry.FileType);
        }
        return attachments;
    }

    /// <summary>
    /// Filters only for the AlvaTro customer and returns false for everyone else. For that
    /// customer, non-tandem items are rejected. A tandem item passes only if the template name
    /// contains its camera package name, ignoring case.
    /// </summary>
    public static bool IsInvalidEvtaroAttachment(OrderItemTemplateInfo templateInfo, PrintableItemWrapper printableItem) {
        if (Application.Instance.Customer != Customers.AlvaTro)
            return false;
        if (templateInfo == null || printableItem.Item is not BaseTandemOrderItem evtaroOrderItem)
            return true;
        return !templateInfo.Name.Contains(evtaroOrderItem.TandemInfo.CameraPackage.PackageName, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns null for SMS types that are neither manual nor automatic.
    /// </summary>
    public static string? GetSmsContent(SmsBase sms) => sms switch {
        ManualSms manualSms => GetSmsContent(manualSms),
        AutomaticSms automaticSms => GetSmsContent(automaticSms),
        _ => null
    };

    /// <summary>
    /// Uses the SMS body of the manual template with the CustomEmailAndText kind. Placeholders are
    /// replaced as plain text, and the result is null when the template is missing.
    /// </summary>
    static string? GetSmsContent(ManualSms sms) {
        var entry = Projection<EmailManualTemplateProjection>.Instance[sms.ManualTemplateID];
        if (entry == null) return null;
        var language = GetAndSetLanguage(sms.Language);
        var wrapper = new MessageWrapper(sms.OrderID, sms.OrderItemIDs, null, language, MessageKind.CustomEmailAndText);
        var content = entry.EmailTemplate.GetSmsBody();
        return Renderer.ReplaceStringsInPlainText(content, wrapper);
    }

    static string? GetSmsContent(AutomaticSms sms) {
        var entry = Projection<MessageTemplateProjection>.Instance[sms.TemplateID];
        if (entry == null) return null;
        var language = GetAndSetLanguage(sms.Language);
        // The kind and content come from the automatic message template, as with automatic emails.
        var wrapper = new MessageWrapper(sms.OrderID, sms.OrderItemIDs, null, language, entry.Info.Kind);
        var content = entry.Info.Sms.Content;
        return Renderer.ReplaceStringsInPlainText(content, wrapper);
    }
}
