using System.Collections.Generic;
using ACL.Net;

namespace MainApp.Webshop.CustomEmailAndPDF;

/// <summary>A mail built by <see cref="EmailPdfBuilder"/> for the e-mail sender: recipient, subject, text and HTML body, attachments.</summary>
public record Email(string Recipient, string Subject, string TextBody, string HtmlBody, IEnumerable<MimeContent> Attachments);
