/*
 * Builds the backend pieces for editing message texts and previewing them. GetEditModal shows a
 * heading with an edit button that opens a modal. The modal holds a text area beside a tree of
 * argument names for the message kind. Each name is a clickable text that copies a placeholder,
 * and names with children nest inside expandable rows. The preview helpers attach lazily built
 * MIME content to an icon or button. That content is either an HTML email rendered from header,
 * content and footer with a demo wrapper, or a PDF built from a template.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using ACL.ES;
using ACL.MUI.Components;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.UI.React;
using BC.Message.Attachment.File;
using BC.Message.Template;
using BC.Webshop;
using ACL.MUI;
using ACL.Net;
using ACL.Sys;
using ACL.TemplateEngine;
using static ACL.MUI.DOM;
using static BC.Webshop.Translation;

namespace MainApp.Webshop.Controller.Backend;

public static class EditMessageHelper
{
    /// <summary>
    /// The first lambda renders the visible row and gets open to trigger the modal; the body is
    /// passed as a function, so ModalComponent decides when to build it.
    /// </summary>
    public static VNode GetEditModal(
        string name,
        LocalizableStringEditField textArea,
        MessageKind kind,
        VNode preview)
    {
        return ModalComponent.Use(open =>
            Row(
                Styles.ItemsBaseline,
                H3(Edit2(name), Styles.MT4),
                IconButton(DOM.IconButtonType.Edit, open),
                preview
            ), Edit2(name),
            () =>
                Row(
                    Styles.HFull,
                    Col(
                            Styles.Grow,
                            textArea.RenderTextArea(name, Styles.WFull & Styles.HFull, DOM.Size.Normal)
                                .WithKey(textArea)
                                .AndStyle(Styles.HFull)),
                    Col(
                        Styles.HFull & Styles.OverflowYAuto & Styles.PX8,
                        Fragment(EmailSmsArgumentHelper.GetPropertyNames(kind)
                            .Select(RenderParentWithChildren))
                    )
                ));

        // Recursive, so each nesting level of the argument tree becomes one call; the property
        // list for the kind is the root.
        static VNode RenderParentWithChildren(EmailSmsArgumentHelper.Property prop)
        {
            // Leaves get a plain copyable row; properties with children get an expandable row
            // instead.
            if (!prop.Children.Any())
            {
                // The copied path takes ancestors from GetParentChain until the first array,
                // reverses them, then appends the own name. If the chain yields Address then
                // Customer and prop is Street, the text is "Customer.Address.Street".
                return Row(
                    Styles.ItemsBaseline,
                    CopyableText.Use(string.Join('.',
                            prop.GetParentChain()
                                .TakeWhile(p => !p.IsArray)
                                .Reverse()
                                .Select(p => p.Name)
                                .Append(prop.Name)),
                        prop.Description,
                        prop,
                        prop.AlternateCopyText));
            }

            // Same path text as a leaf, but the body renders the children one level indented,
            // recursing through this method.
            return Div(
                Styles.ItemsBaseline,
                ExpandableRow.Use(
                    CopyableText.Use(
                        string.Join('.',
                            prop.GetParentChain()
                                .TakeWhile(p => !p.IsArray)
                                .Reverse()
                                .Select(p => p.Name)
                                .Append(prop.Name)),
                        prop.Description,
                        prop,
                        prop.AlternateCopyText),
                    () => Div(
                        Styles.ML10,
                        prop.Children.Select(RenderParentWithChildren)
                    ))
            );
        }
    }

    private class CopyableText
    {
        /// <summary>
        /// Per component instance, GetJS hands out the click script on its first call only; later
        /// renders get null, so the handler is not delivered again.
        /// </summary>
        private bool AlreadyDelivered = false;

        private string GetJS(string text)
        {
            if (AlreadyDelivered)
                return null;

            AlreadyDelivered = true;

            // The text is placed between single quotes in the script as it stands.
            return @$"function(container) {{
    container.onclick = function () {{
        navigator.clipboard.writeText('{text}');
    }};
}}";
        }

        /// <summary>
        /// Without alternateCopyText the copied value wraps the path as a placeholder, so
        /// "Customer.Name" copies "${Customer.Name}". The key identifies the component state.
        /// </summary>
        public static VNode Use(string text, string description, object key, string alternateCopyText = null)
        {
            return new ComponentNode<CopyableText>(
                state => Text(text, Styles.GenericHover & Styles.PX2 & Styles.PY1)
                    .WithTooltip(description)
                    .WithRunJS(() => state.GetJS(alternateCopyText ?? $"${{{text}}}")),
                key
            );
        }
    }

    private class ExpandableRow
    {
        /// <summary>
        /// Starts false, so children stay hidden until the chevron is first clicked.
        /// </summary>
        private bool IsExpanded;

        private void ToggleExpanse() => IsExpanded = !IsExpanded;

        public static VNode Use(VNode caption, Func<VNode> body)
        {
            return new ComponentNode<ExpandableRow>(
                state => RenderComponent(caption, body, state)
            );
        }

        private static VNode RenderComponent(VNode caption, Func<VNode> body, ExpandableRow state)
        {
            // body() is called only while expanded, so collapsed rows build no child nodes.
            return Div(
                Row(
                    Styles.ItemsBaseline & Styles.WFit,
                    caption,
                    Icon(state.IsExpanded ? "fas fa-chevron-down" : "fas fa-chevron-left",
                        className: Styles.BgHoverGray300 & Styles.P2 & Styles.Rounded & Styles.CursorPointer,
                        trackHover: false)
                        .WithOnClick(state.ToggleExpanse)),
                state.IsExpanded ? body() : null
            );
        }
    }

    public static VNode ShowPreviewIcon(Func<IMimeContent> getMimeContent) =>
        IconButton("fas fa-eye")
            .WithContent(getMimeContent)
            .WithTooltip(InternationalString.T("Show preview", "Vorschau anzeigen"));

    public static VNode ShowPreviewButton(Func<IMimeContent> getMimeContent) =>
        Button(InternationalString.T("Show preview", "Vorschau anzeigen"))
            .WithContent(getMimeContent);

    public static IMimeContent GetHtmlMimeContent(string header, string content, string footer,
        string? subject = null, bool onlyOneOrderItem = false)
    {
        // Returns null only when all three parts are null; otherwise null parts join as empty
        // text.
        if (header == null && content == null && footer == null)
            return null;

        // The demo wrapper supplies sample data for rendering; subject and onlyOneOrderItem are
        // passed through to it.
        DemoMessageWrapper messageWrapper = new DemoMessageWrapper(subject, onlyOneOrderItem);
        string fullContent = header + content + footer;
        string html = Renderer.RenderEmailFromString(fullContent, messageWrapper, out _, null, false,
            Local.DefaultLanguage);
        byte[] bytes = Encoding.UTF8.GetBytes(html);
        return Tools.GetMimeContent("test.html", bytes);
    }

    public static IMimeContent GetAttachmentMimeContent(string content,
        AggregateID<AttachmentFile> attachmentFileID, Func<DemoMessageWrapper, object> getData)
    {
        DemoMessageWrapper messageWrapper = new DemoMessageWrapper();
        object template = getData(messageWrapper);
        var attachment = PDF.GeneratePDFFromTemplate(template, content, 
            attachmentFileID, "attachment.pdf", false);
        // If PDF generation yields null, the preview carries an empty byte array.
        return Tools.GetMimeContent("test.pdf", attachment?.Bytes ?? []);
    }
}
