/*
 * Edits the webshop's email and SMS settings and manages the message templates, header/footer
 * blocks, attachment files and PDF attachment templates that those messages use. The outer form
 * binds each setting field to a lambda over the config getter and rebuilds an EmailConfigInfo from
 * the field values in GetNewConfig. The left column lists the existing projection entries. An add,
 * edit or duplicate button stores a nested IForm in CurrentForm, and the right panel renders it
 * until that form's close callback or OnReset sets CurrentForm back to null. Each IForm builds a
 * create command when its ID is default and change commands otherwise, so duplicating means
 * opening an entry's info with a default ID.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Components;
using static ACL.MUI.DOM;
using ACL.MUI.Form;
using ACL.Net;
using ACL.Sys;
using ACL.UI;
using ACL.UI.React;
using BC;
using BC.Billing.ProductCatalog;
using BC.Location;
using BC.Message.Attachment.File;
using BC.Message.Attachment.File.Command;
using BC.Message.Attachment.PdfTemplate;
using BC.Message.Attachment.PdfTemplate.Command;
using BC.Message.HeaderFooter;
using BC.Message.HeaderFooter.Command;
using BC.Message.Template;
using BC.Message.Template.Command;
using BC.Products;
using BC.Webshop;
using BC.Webshop.Config;
using BC.Webshop.Email;
using static ACL.NUI.Styles;
using static MainApp.Styles;

namespace MainApp.Webshop.Controller.Backend.Config;

/// <summary>
/// Settings form whose fields take their starting values from the config getter given to the base
/// class, and whose right panel hosts one nested editor at a time.
/// </summary>
class EmailConfigForm : ConfigForm<EmailConfigInfo>
{
    private readonly EditField<OrderConfirmationSendingType> OrderConfirmationSendingType;
    private readonly BoolEditField SendBcc;
    private readonly EditField<string> DefaultBccEmailAddress;
    private readonly BoolEditField SendBccForManualEmails;
    private readonly EditField<PhoneCountrySpecifics> PhoneCountrySpecifics;
    /// <summary>
    /// Nested form for the three default header/footer choices; it is passed to RegisterForms in
    /// the constructor, and its result becomes one part of GetNewConfig.
    /// </summary>
    private readonly HeaderFooterDefaultConfigForm HeaderFooterDefaults;
    private readonly EditField<SmsSendingPermission> SmsSendingPermission;

    /// <summary>
    /// Contract for the editors shown in the right panel: a header area, a scrollable body and a
    /// button row. RenderButtons receives the callback that clears CurrentForm, so Apply, Cancel
    /// and delete can close the panel.
    /// </summary>
    private interface IForm
    {
        VNode RenderHeader();
        VNode Render();
        VNode RenderButtons(Action closeForm);
    }
        
    /// <summary>
    /// Editor shown in the right panel, or null when the panel is hidden. Each add, edit or
    /// duplicate button replaces it with a new instance, so unapplied edits in the previous editor
    /// are dropped along with it.
    /// </summary>
    private IForm? CurrentForm;
    /// <summary>
    /// One picker shared by every nested editor, so all localized fields in the panel edit the same
    /// language; its language list is read from the general config when this form is built.
    /// </summary>
    private readonly LanguagePicker LanguagePicker = new(ES.Projection<ConfigProjection>.Instance.GeneralConfig.LanguagePickerLanguages);
    /// <summary>
    /// Holds the kind chosen for the next new message template and for the next new PDF template;
    /// the choices survive re-renders because they live on the form rather than inside the render
    /// code.
    /// </summary>
    private readonly Dropdowns NewItemDropdowns = new();
        
    /// <summary>
    /// Text typed into the phone prefix search; every render filters the country list with it.
    /// </summary>
    private SearchQuery Query  = SearchQuery.Empty;
    /// <summary>
    /// Whether the phone prefix search column is visible; the arrow button toggles it, and picking
    /// a country sets it back to false.
    /// </summary>
    private bool ShowPhoneCountrySearch = false;
        
    /// <summary>
    /// Fields are created with getters, not values, so they read GetConfig lazily.
    /// HeaderFooterDefaults is handed to RegisterForms so the base class knows about the nested
    /// form.
    /// </summary>
    public EmailConfigForm(Func<EmailConfigInfo> getConfig) : base(getConfig)
    {
        OrderConfirmationSendingType = new(() => GetConfig().OrderConfirmationSendingType);
        // No config property stores this toggle. It starts on when a default BCC address is
        // configured: a null or empty address gives false, and any non-empty address gives true.
        SendBcc = new(() => !string.IsNullOrEmpty(GetConfig().DefaultBccEmailAddress));
        DefaultBccEmailAddress = new(() => GetConfig().DefaultBccEmailAddress, s=>s);
        SendBccForManualEmails = new(() => GetConfig().SendBccForManualEmails);
        // The error callback flags a missing phone prefix; see
        // GetPhoneCountrySpecificsErroneousState.
        PhoneCountrySpecifics = new(() => GetConfig().PhoneCountrySpecifics, erroneousStateFunc: GetPhoneCountrySpecificsErroneousState);
        HeaderFooterDefaults = new(() => GetConfig().HeaderFooterDefaults);
        SmsSendingPermission = new(() => GetConfig().SmsSendingPermission);
        RegisterForms(HeaderFooterDefaults);
    }

    /// <summary>
    /// Closes the right panel whenever the base form resets, so no nested editor stays open over
    /// the reset values.
    /// </summary>
    protected override void OnReset()
    {
        CurrentForm = null;
    }

    /// <summary>
    /// Any non-null selection is valid; null yields an error that carries the "no phone number
    /// prefix selected" translation.
    /// </summary>
    private ErroneousState GetPhoneCountrySpecificsErroneousState(PhoneCountrySpecifics specifics)
    {
        return specifics != null
            ? ErroneousState.False
            : new ErroneousState(true, Translation.NoPhoneNumberPrefixSelected);
    }

    /// <summary>
    /// Initial choices for the two "new item" dropdowns: an order confirmation for message
    /// templates and an invoice for PDF templates.
    /// </summary>
    private class Dropdowns
    {
        public EditField<MessageKind> NewMessageKind { get; } = new(() => MessageKind.OrderConfirmation);
        public EditField<TemplatedAttachmentType> NewTemplatedAttachmentType { get; } = new(() => TemplatedAttachmentType.Invoice);
    }
        
    /// <summary>
    /// Edits DefaultHeaderFooterConfig with one header/footer picker each for automatic, mass and
    /// comment emails; GetNewInfo reads the result back.
    /// </summary>
    private class HeaderFooterDefaultConfigForm : Form
    {
        private readonly EditField<AggregateID<EmailHeaderFooter>> AutomaticEmailDefault;
        private readonly EditField<AggregateID<EmailHeaderFooter>> MassEmailDefault;
        private readonly EditField<AggregateID<EmailHeaderFooter>> CommentEmailDefault;
            
        /// <summary>
        /// Each picker reads its starting ID from the supplied getter only when the field asks for
        /// it.
        /// </summary>
        public HeaderFooterDefaultConfigForm(Func<DefaultHeaderFooterConfig> getConfig) : base(false)
        {
            AutomaticEmailDefault = new(() => getConfig().AutomaticDefault);
            MassEmailDefault = new(() => getConfig().MassEmailDefault);
            CommentEmailDefault = new(() => getConfig().CommentEmailDefault);
        }
            
        /// <summary>
        /// Builds a heading plus three label/picker rows; the pickers write straight into the edit
        /// fields.
        /// </summary>
        public VNode Render()
        {
            InternationalString autoMail = InternationalString.T("Automatic email:", "Automatische Email:");
            InternationalString massMail = InternationalString.T("Mass email:", "Massenemail:");
            InternationalString commentMail = InternationalString.T("Comment email:", "Kommentaremail:");
                
            return Col(Styles.MT4 & Styles.WFull & Styles.MaxWSm).With(
                H4(InternationalString.T("Default headers and footers", "Standard Kopf- und Fußzeilen")),
                RenderHFEntry(autoMail, AutomaticEmailDefault),
                RenderHFEntry(massMail, MassEmailDefault),
                RenderHFEntry(commentMail, CommentEmailDefault)
            );
                
            // The selected entry's name becomes the picker title, or the generic select text when
            // the lookup finds nothing. While an entry is selected, a synthetic "Default" entry
            // with a default ID is prepended so the user can clear the choice. Picking it sets the
            // field back to default, and the next render lists the entries without it.
            VNode RenderHeaderFooterPicker(EditField<AggregateID<EmailHeaderFooter>> field)
            {
                // A null result is treated as no selection for both the title and the list.
                EmailHeaderFooterEntry? selected = ES.Projection<EmailHeaderFooterProjection>.Instance[field.Value];
                string title = selected == null ? T.Select : selected.Info.Name;
                EmailHeaderFooterEntry defaultEntry = new(default, new EmailHeaderFooterInfo("Default", LocalizableString.T(""), LocalizableString.T("")));
                IEnumerable<EmailHeaderFooterEntry> entries = selected != null
                    ? ES.Projection<EmailHeaderFooterProjection>.Instance.Prepend(defaultEntry)
                    : ES.Projection<EmailHeaderFooterProjection>.Instance;
                return DropdownPicker(
                    title,
                    entries,
                    entry => Text(entry.Info.Name),
                    entry => field.Value = entry.MessageHeaderFooterID,
                    null
                );
            }

            // Lays out one row: a fixed-width label followed by the picker for the given field.
            VNode RenderHFEntry(InternationalString title, EditField<AggregateID<EmailHeaderFooter>> field)
            {
                return Row(Styles.ItemsBaseline).With(
                    Text(title).W40,
                    RenderHeaderFooterPicker(field)
                );
            }
        }

        /// <summary>
        /// Collects the three picked IDs; a field left at default keeps default in the result.
        /// </summary>
        public DefaultHeaderFooterConfig GetNewInfo() => new(
            AutomaticDefault: AutomaticEmailDefault.Value, 
            MassEmailDefault: MassEmailDefault.Value, 
            CommentEmailDefault: CommentEmailDefault.Value);
    }
        
    /// <summary>
    /// Lays out the left settings column and, only when CurrentForm is set, the right panel with
    /// header, scrollable body and buttons. The BCC address and manual-email toggle are shown only
    /// while SendBcc is on. Their values stay in the fields while hidden, and GetNewConfig ignores
    /// them then.
    /// </summary>
    public override VNode Render()
    {
        return Row(NUI.Styles.FlexWrap & H100).With(
            //Left Half of screen
            ScrollContainer().With(Col(TemplateList & FitContent).With(
                    LanguagePicker.Render(),
                    RenderPhoneNumberPrefixPicker(),
                    Col().With(
                        H4(Translation.WhenShouldTheOrderConfirmationMailBeSent),
                        EnumPicker(OrderConfirmationSendingType, type => OrderConfirmationSendingTypeTranslation.T(type))
                    ),
                    Row(Styles.ItemsBaseline).With(
                        H4(InternationalString.T("SMS sending type", "Erlaubnis SMS zu senden")),
                        EnumPicker(SmsSendingPermission)
                    ),
                    SendBcc.Render(Translation.SendBcc),
                    SendBcc.Value ? DefaultBccEmailAddress.Render(Translation.DefaultBccEmailAddress) : null,
                    SendBcc.Value ? SendBccForManualEmails.Render(Translation.SendBccForManualEmails) : null,
                    HeaderFooterDefaults.Render(),
                    RenderTemplating()
                ))
            ,
            //Right Half of Screen
            CurrentForm == null ? null : Div(H100 & P4).With(
                Col(HFit & MaxHFull & CardWithPaddingNoMargin).With(
                    Div(Shrink0 & Grow0).With(
                        CurrentForm.RenderHeader()
                        ),
                    Div(Styles.OverflowAuto).With(
                        CurrentForm.Render()
                    ),
                    Div(Shrink0 & Grow0 & MT4).With(
                        CurrentForm.RenderButtons(() => CurrentForm = null)
                    )
                )
            )
        );
    }

    /// <summary>
    /// Kinds offered in the "new PDF template" dropdown; CreateFormFromType maps each one to its
    /// editor subclass.
    /// </summary>
    private enum TemplatedAttachmentType
    {
        Invoice,
        TandemTicket,
        TandemVoucher,
        MoneyVoucher
    }

    /// <summary>
    /// Opens an empty editor of the chosen kind with a default ID, so Apply creates a new PDF
    /// template. The blank info has no name, file name or HTML, no background, no locations and,
    /// for the three order-item kinds, no product filter. The switch has no fallback arm, so a
    /// value outside the enum throws a SwitchExpressionException.
    /// </summary>
    private static TemplatedAttachmentForm CreateFormFromType(TemplatedAttachmentType type, LanguagePicker language)
    {
        return type switch
        {
            TemplatedAttachmentType.Invoice => new InvoiceTemplatedAttachmentForm(default, language, new InvoiceTemplateInfo(null, null, null, default, Array.Empty<AggregateID<BC.Location.Location>>())),
            TemplatedAttachmentType.TandemTicket => new TandemTicketTemplatedAttachmentForm(default, language, new TandemTicketTemplateInfo(null, null, null, default, Array.Empty<AggregateID<BC.Location.Location>>(), Array.Empty<AggregateID<Product>>())),
            TemplatedAttachmentType.TandemVoucher => new TandemVoucherTemplatedAttachmentForm(default, language, new TandemVoucherTemplateInfo(null, null, null, default, Array.Empty<AggregateID<BC.Location.Location>>(), Array.Empty<AggregateID<Product>>())),
            TemplatedAttachmentType.MoneyVoucher => new MoneyVoucherTemplatedAttachmentForm(default, language, new MoneyVoucherTemplateInfo(null, null, null, default, Array.Empty<AggregateID<BC.Location.Location>>(), Array.Empty<AggregateID<Product>>()))
        };
    }

    /// <summary>
    /// Chooses the editor subclass from the runtime type of the stored info. Passing the entry's ID
    /// edits that entry; passing default, as the duplicate buttons do, makes Apply create a copy.
    /// An info of any other type throws a SwitchExpressionException.
    /// </summary>
    private static TemplatedAttachmentForm CreateFormFromInfo(AggregateID<PdfTemplate> id, LanguagePicker language,PdfTemplateInfo info)
    {
        return info switch
        {
            InvoiceTemplateInfo i => new InvoiceTemplatedAttachmentForm(id, language, i),
            TandemTicketTemplateInfo t => new TandemTicketTemplatedAttachmentForm(id, language, t),
            TandemVoucherTemplateInfo v => new TandemVoucherTemplatedAttachmentForm(id, language, v),
            MoneyVoucherTemplateInfo m=> new MoneyVoucherTemplatedAttachmentForm(id, language, m)
        };
    }

    /// <summary>
    /// Renders four sections in order: attachment files, PDF templates, header/footer blocks and
    /// message templates. Each section has an add button and one card per projection entry. Edit
    /// opens the entry with its own ID; duplicate opens the same info with a default ID, so Apply
    /// creates a new entry.
    /// </summary>
    private VNode RenderTemplating()
    {
        // PDF template cards show a warning icon when HasBackgroundError reports a problem.
        // Message template cards are sorted by kind and carry three icons: the at-sign and the
        // phone are green when IsEnabled holds for the email or SMS triggers. The invoice icon is
        // green for an enabled business email, blue for a business email whose email triggers are
        // not enabled, and red otherwise. New templates start from GetNewInfo, and this form is
        // passed in so the editors can read SendBcc.
        return Div(FitContent).With(
            Row(Styles.ItemsBaseline & Styles.MT8).With(
                H2(Translation.Attachments),
                IconButton(IconButtonType.Add, () => CurrentForm = new AttachmentFileForm(default, new (null, null)))
            ),
            Col(WFit & Styles.MT4).With(
                Fragment(
                    ES.Projection<AttachmentFileProjection>.Instance.Select(a => Row(CardWithPaddingNoMargin & Styles.W100 & Styles.AlignItemsBaseline).With(
                        Text(a.Info.Name),
                        IconButton(IconButtonType.Edit, () => CurrentForm = new AttachmentFileForm(a.AttachmentFileID, a.Info), Styles.FloatRight),
                        IconButton(IconButtonType.Duplicate, () => CurrentForm = new AttachmentFileForm(default, a.Info))
                        ))
                )
            ),
            Row(Styles.ItemsBaseline & Styles.MT8).With(
                H2(Translation.AttachmentsFromTemplateBase),
                EnumPicker(NewItemDropdowns.NewTemplatedAttachmentType),
                IconButton(IconButtonType.Add,
                    () => CurrentForm = CreateFormFromType(NewItemDropdowns.NewTemplatedAttachmentType.Value, LanguagePicker))
            ),
            Col(WFit & Styles.MT4).With(
                Fragment(
                    ES.Projection<PdfTemplateProjection>.Instance.Select(t => Row(CardWithPaddingNoMargin & Styles.W100 & Styles.AlignItemsBaseline).With(
                        Text(GetTitle(t.Info)).MRAuto(),
                        HasBackgroundError(t.Info.PdfBackground, out _) ? Icon("fas fa-exclamation-triangle", DangerText) : null,
                        IconButton(IconButtonType.Edit, () => CurrentForm = CreateFormFromInfo(t.PdfTemplateID, LanguagePicker, t.Info)),
                        IconButton(IconButtonType.Duplicate, () => CurrentForm = CreateFormFromInfo(default, LanguagePicker, t.Info))
                    ))
                )
            ),
            Row(Styles.ItemsBaseline & Styles.MT8).With(
                H2(Translation.HeadersAndFooters),
                IconButton(IconButtonType.Add, () => CurrentForm = new EmailHeaderFooterForm(default, new(null, null, null), LanguagePicker))
            ),
            Col(WFit & Styles.MT4).With(
                Fragment(
                    ES.Projection<EmailHeaderFooterProjection>.Instance.Select(hf => Row(CardWithPaddingNoMargin & Styles.W100 & Styles.AlignItemsBaseline).With(
                        Text(hf.Info.Name),
                        IconButton(IconButtonType.Edit, () => CurrentForm = new EmailHeaderFooterForm(hf.MessageHeaderFooterID, hf.Info, LanguagePicker), Styles.FloatRight),
                        IconButton(IconButtonType.Duplicate, () => CurrentForm = new EmailHeaderFooterForm(default, hf.Info, LanguagePicker))
                    ))
                )
            ),
            Row(Styles.ItemsBaseline & Styles.MT8).With(
                H2(Translation.Templates),
                EnumPicker(NewItemDropdowns.NewMessageKind, e => MessageTranslations.T(e)),
                IconButton(IconButtonType.Add, () => CurrentForm = new MessageTemplateForm(default, GetNewInfo(), LanguagePicker, this))
            ),
            Col(WFit & Styles.MT4).With(
                Fragment(
                    ES.Projection<MessageTemplateProjection>
                        .Instance.OrderBy(entry => entry.Info.Kind).Select(t => Div(CardWithPaddingNoMargin & Styles.W100).With(
                            Row(Styles.AlignItemsBaseline).With(
                                Text((string)MessageTranslations.T(t.Info.Kind)).PR2(),
                                Icon("fas fa-at", IsEnabled(t.Info.Email.Triggers, t.Info.Kind) ? Styles.TextGreen600 : Styles.TextRed600, Styles.FloatRight),
                                Icon("fas fa-mobile-alt", IsEnabled(t.Info.Sms.Triggers, t.Info.Kind) ? Styles.TextGreen600 : Styles.TextRed600),
                                Icon("fas fa-file-invoice-dollar",
                                    IsEnabled(t.Info.Email.Triggers, t.Info.Kind) && t.Info.Email.IsBusinessEmail
                                        ? Styles.TextGreen600
                                        : t.Info.Email.IsBusinessEmail
                                            ? Styles.TextBlue600
                                            : Styles.TextRed600),
                                IconButton(IconButtonType.Edit, () => CurrentForm = new MessageTemplateForm(t.MessageTemplateID, t.Info, LanguagePicker, this)),
                                IconButton(IconButtonType.Duplicate, () => CurrentForm = new MessageTemplateForm(default, t.Info, LanguagePicker, this))
                            ),
                            Row(Styles.GapX1).With(t.Info.Locations.Select(l => l.RenderLocationPill(false)))
                        ).WithTooltip(MessageTranslations.I(t.Info.Kind))))
            )
        );
    }

    /// <summary>
    /// The three listed kinds count as time-dependent. For them, the template editor hides the
    /// backend and frontend trigger toggles and shows the time offset, and IsEnabled ignores the
    /// trigger flags.
    /// </summary>
    private static bool IsTimeDependent(MessageKind kind)
    {
        return kind switch
        {
            MessageKind.TimeBasedEmail or MessageKind.AssessmentEmail or MessageKind.HeavyPartyParticipantsMailReminder  => true,
            _ => false
        };
    }

    /// <summary>
    /// A channel counts as enabled when it is not disabled and either its kind is time-dependent or
    /// at least one trigger flag is set. Example: a channel that is not disabled, with both flags
    /// off, gives false for OrderConfirmation but true for TimeBasedEmail. A disabled channel gives
    /// false for every kind.
    /// </summary>
    private static bool IsEnabled(TriggerOptions triggerOptions, MessageKind kind) => 
        !triggerOptions.IsDisabled && (IsTimeDependent(kind) || triggerOptions.TriggerFromBackend || triggerOptions.TriggerFromFrontend);

    /// <summary>
    /// Reports whether a PDF template's background reference is unusable. A default ID means no
    /// background and is not an error. An ID missing from the attachment projection, or one whose
    /// file type differs from "pdf", sets a bilingual message and returns true. NotNullWhen tells
    /// the compiler that error is non-null whenever the result is true.
    /// </summary>
    private static bool HasBackgroundError(AggregateID<AttachmentFile> backgroundID, [NotNullWhen(true)] out InternationalString? error)
    {
        error = null;
        if (backgroundID == default)
            return false;
            
        AttachmentFileEntry? attachment = ES.Projection<AttachmentFileProjection>.Instance[backgroundID];
        if (attachment == null)
        {
            error = InternationalString.T("background file not existent", "Datei für Hintergrund existiert nicht");
            return true;
        }
        // String inequality is ordinal and case-sensitive, so a type of "PDF" does not match.
        // AttachmentFileForm sends the upload's extension without its dot with case kept, so
        // "a.pdf" gives "pdf" but "a.PDF" gives "PDF".
        if (attachment.FileType != "pdf")
        {
            error = InternationalString.T("background file is not a PDF", "Datei für Hintergrund ist kein PDF");
            return true;
        }

        return false;
    }
        
    /// <summary>
    /// Editor for an uploaded attachment file: a display name, the file name and the file content
    /// itself, with a preview of the stored file when an existing entry is edited.
    /// </summary>
    private class AttachmentFileForm : Form<AttachmentFileInfo>, IForm
    {
        private readonly AggregateID<AttachmentFile> ID;
        private readonly EditField<string> Name;
        private readonly EditField<string> FileName;
        /// <summary>
        /// The upload callback keeps only the most recent upload; nothing is sent until Apply.
        /// </summary>
        private FileUploadManager FileUploadManager;
        private FileUpload? Upload = null;
        private readonly FormStateChecker UploadChecker;
        private string? Error = null;

        public AttachmentFileForm(AggregateID<AttachmentFile> id, AttachmentFileInfo entry) : base(entry, false)
        {
            ID = id;
            Name = new(() => entry.Name, s => s, ErroneousState.NoWhiteSpaceString);
            FileName = new(() => entry.FileName, s => s, ErroneousState.NoWhiteSpaceString);
            FileUploadManager = new(u =>
            {
                Upload = u;
            });
            // A new attachment (default ID) needs an upload, while an existing one may keep its
            // stored file. Example: a default ID with Upload still null gives the "no file
            // uploaded" error.
            UploadChecker = new(() => ID == default && Upload == null ? new ErroneousState(true, InternationalString.T("no file uploaded", "keine Datei hochgeladen")) : ErroneousState.False);
        }
            
        /// <summary>
        /// No header for this editor, so the panel's header slot stays empty.
        /// </summary>
        public VNode RenderHeader() => null;

        /// <summary>
        /// The preview iframe appears only for existing attachments and points at the URL built by
        /// GetAttachmentFileUrl.
        /// </summary>
        public VNode Render()
        {
            return Div().With(
                Name.Render(Translation.Name),
                FileName.Render(Translation.FileName),

                DOM.Upload(FileUploadManager),
                ID == default ? null : Div(W50C & H30C).With(
                    DOM.RawCode($"<iframe src=\"{GetAttachmentFileUrl()}\" style=\"width: 100%; height: 100%;\"></iframe>"))
            );
        }

        /// <summary>
        /// Apply hands the command from GetApplyCommand to CommandAction, whose error callback
        /// stores the exception message in Error for the text at the end of the row. Delete is
        /// offered only for an existing attachment that no message template lists among its email
        /// attachments and no PDF template uses as its background.
        /// </summary>
        public VNode RenderButtons(Action closeForm)
        {
            return Row(Styles.ItemsBaseline).With(
                Button(T.Apply).WithOnClick(() => new CommandAction(GetApplyCommand(), e => Error = e.Message, closeForm)),
                Button(T.Cancel).WithOnClick(closeForm),
                ID == default || ES.Projection<MessageTemplateProjection>.Instance.Any(t => t.Info.Email.Attachments.Contains(ID))
                || ES.Projection<PdfTemplateProjection>.Instance.Any(p => p.Info.PdfBackground == ID)
                    ? null : DeletionConfirmationComponent.Use(s => new RemoveAttachmentFile(ID, s), closeForm),
                Text(Error).TextDanger.ML2
            );
        }
            
        private AttachmentFileInfo GetInfo() => new(Name.Value, FileName.Value);
            

        /// <summary>
        /// When the form has errors, returns null and fills Error with the validation errors joined
        /// by commas. Otherwise the upload's extension is taken without its leading dot; with no
        /// upload it stays null, and with no extension it stays empty. A new attachment becomes one
        /// create command with a fresh ID. An existing one becomes a batch of an info change, only
        /// when fields changed, and a file replacement, only when something was uploaded, with
        /// absent parts passed as null.
        /// </summary>
        private ICommand? GetApplyCommand()
        {
            // Clears the previous message so a successful retry does not keep showing an old
            // error.
            Error = null;

            if (HasErrors)
            {
                Error = string.Join(", ", Errors);
                return null;
            }

            string fileType = Path.GetExtension(Upload?.FileName);
            fileType = string.IsNullOrEmpty(fileType) ? fileType : fileType[1..];

            if (ID == default)
                return new CreateAttachmentFile(AggregateID<AttachmentFile>.Create(), GetInfo(), fileType, Upload?.Bytes);
                
            ICommand? infoCommand = HasChanged ? new ChangeAttachmentFileInfo(ID, GetInfo()) : null;
            ICommand? changeFileCommand = Upload == null ? null : new ChangeAttachmentFile(ID, fileType, Upload.Bytes);
            return new BatchCommand(true, infoCommand, changeFileCommand);
        }

        /// <summary>
        /// Builds the preview URL from the application root and the entry's relative file path;
        /// returns null when the ID is not in the attachment projection.
        /// </summary>
        private string GetAttachmentFileUrl()
        {
            AttachmentFileEntry? entry = ES.Projection<AttachmentFileProjection>.Instance[ID];
            return entry == null ? null : Manager.Application<Application>.Instance.RootUrl + "attachments?file=" + entry.RelativeFilePath;
        }
    }
        
    /// <summary>
    /// Shows the current prefix and a toggleable search column listing the phone country entries
    /// that match Query. Clicking a row stores that entry and hides the column. The column stays in
    /// the tree and is hidden with an inline display style.
    /// </summary>
    private VNode RenderPhoneNumberPrefixPicker()
    {
        IEnumerable<PhoneCountrySpecifics> phones = PhoneNumberHelper.GetPhoneCountrySpecifics()
            .Where(Query.Matches);
            
        // A null or whitespace name counts as no selection and is shown with the no-selection text
        // in red.
        string selectionName = string.IsNullOrWhiteSpace(this.PhoneCountrySpecifics.Value?.Name) ?
            Translation.NoSelection : this.PhoneCountrySpecifics.Value?.Name;
        // A null style adds no highlight once a country is chosen.
        Style selectedHighlight = string.IsNullOrWhiteSpace(this.PhoneCountrySpecifics.Value?.Name) ? Styles.RedText : null;

        return Row(AlignItemsBaseline).With(
            Text($"{Translation.SelectPhoneNumberPrefix}:"),
            H4($"{Translation.CurrentSelection}: {selectionName}", Styles.PhoneCountrySpecificSelectionText & selectedHighlight),
            IconButton(IconButtonType.Up, () => ShowPhoneCountrySearch = !ShowPhoneCountrySearch),
            Col(Relative).With(
                SearchInput(Translation.Search, Query, query => Query = query, BasicStyles.W10C),
                Div(Styles.PhoneCountrySpecificCollection).With(
                    Fragment(phones.Select(countrySpecifics => Row(Styles.PhoneCountrySpecific, () =>
                        {
                            PhoneCountrySpecifics.Value = countrySpecifics;
                            ShowPhoneCountrySearch = false;
                        }).With(
                            Text(countrySpecifics.Name).W11C(),
                            Text(countrySpecifics.Dial_Code).W3C(),
                            Text(countrySpecifics.Code).W3C()
                        )
                    ).Take(10)) //Do not render all country specifics but rather only ten at most for performance reasons
                )
            ).WithCustomStyle(ShowPhoneCountrySearch ? "" : "display: none;")
        );
    }

    /// <summary>
    /// Reassembles the config from the fields. With SendBcc off, the address becomes null and the
    /// manual-email flag false, whatever the hidden fields hold. Example: SendBcc false and
    /// SendBccForManualEmails true give a null address and false.
    /// </summary>
    protected override EmailConfigInfo GetNewConfig()
    {
        return new(OrderConfirmationSendingType.Value,
            SendBcc.Value ? DefaultBccEmailAddress.Value : null,
            SendBcc.Value && SendBccForManualEmails.Value,
            PhoneCountrySpecifics.Value, HeaderFooterDefaults.GetNewInfo(),
            SmsSendingPermission.Value
        );
    }
        
    /// <summary>
    /// Editor for a reusable email header/footer pair: a name plus localized header and footer
    /// text, both tied to the shared language picker.
    /// </summary>
    private class EmailHeaderFooterForm : Form<EmailHeaderFooterInfo>, IForm
    {
        readonly AggregateID<EmailHeaderFooter> ID;
        private readonly EditField<string> Name;
        private readonly LocalizableStringEditField Header;
        private readonly LocalizableStringEditField Footer;

        public EmailHeaderFooterForm(AggregateID<EmailHeaderFooter> id, EmailHeaderFooterInfo entry, LanguagePicker languagePicker) : base(entry, false)
        {
            ID = id;
            Name = new(() => entry.Name, s => s, ErroneousState.NoWhiteSpaceString);
            Header = new(() => entry.Header, languagePicker);
            Footer = new(() => entry.Footer, languagePicker);
        }

        public VNode RenderHeader() => null;

        /// <summary>
        /// Header and footer open in edit modals that are given the order-confirmation message
        /// kind; the preview renders them with no body content in between.
        /// </summary>
        public VNode Render()
        {
            return Col(Styles.PB1).With(
                Name.Render(T.Name),
                EditMessageHelper.GetEditModal(Translation.Header, Header, MessageKind.OrderConfirmation, null),
                EditMessageHelper.GetEditModal(Translation.Footer, Footer, MessageKind.OrderConfirmation, null),
                EditMessageHelper.ShowPreviewButton(() => EditMessageHelper.GetHtmlMimeContent(Header.Value, null, Footer.Value, null, false))
            );
        }

        /// <summary>
        /// Delete is offered only for an existing entry that no message template selects as its
        /// email header/footer.
        /// </summary>
        public VNode RenderButtons(Action closeForm)
        {
            return Row().With(
                Button(T.Apply).WithOnClick(() => new CommandAction(GetApplyCommand(), null, closeForm)),
                Button(T.Cancel).WithOnClick(closeForm),
                ID == default || ES.Projection<MessageTemplateProjection>.Instance.Any(t => t.Info.Email.HeaderFooterID == ID)
                    ? null : DeletionConfirmationComponent.Use(s => new RemoveEmailHeaderFooter(ID, s), closeForm)
            );
        }

        private EmailHeaderFooterInfo GetInfo() => new(Name.Value, Header.Value, Footer.Value);
            
        /// <summary>
        /// A default ID creates a new entry with a fresh ID; otherwise a change command carries the
        /// full current info.
        /// </summary>
        private ICommand? GetApplyCommand()
        {
            if (ID == default)
                return new CreateEmailHeaderFooter(AggregateID<EmailHeaderFooter>.Create(), GetInfo());
            return new ChangeEmailHeaderFooter(ID, GetInfo());
        }
    }
        
    /// <summary>
    /// Editor for one message template. The kind is fixed by the entry, while locations, the email
    /// part, the SMS part and, for time-dependent kinds, a time offset can be changed.
    /// </summary>
    private class MessageTemplateForm : Form<MessageTemplateInfo>, IForm
    {
        private readonly AggregateID<MessageTemplate> ID;
        private readonly LocationSelectionModule Locations;
        private readonly EmailMessageForm Email;
        private readonly SmsMessageForm Sms;
        private readonly TimeSpanEditField Offset;

        /// <summary>
        /// Evaluated from Entry on each use, so it follows the template kind, which this editor
        /// never changes.
        /// </summary>
        private bool IsTimeDependent => EmailConfigForm.IsTimeDependent(Entry.Kind);

        /// <summary>
        /// The email and SMS sub-forms are registered with the base class. The outer form is handed
        /// to the email part so that part can read the live SendBcc toggle.
        /// </summary>
        public MessageTemplateForm(AggregateID<MessageTemplate> id, MessageTemplateInfo entry, LanguagePicker languagePicker, EmailConfigForm emailConfigForm) : base(entry, false)
        {
            ID = id;
            Locations = new(null, () => entry.Locations);
            Email = new(entry.Email, languagePicker, entry.Kind, emailConfigForm);
            Sms = new(entry.Sms, languagePicker, entry.Kind);
            Offset = new(() => entry.Offset);
            RegisterForms(Email, Sms);
        }

        /// <summary>
        /// Shows the kind's enum name, not a translated label.
        /// </summary>
        public VNode RenderHeader() => H2(Entry.Kind.ToString());

        /// <summary>
        /// Trigger toggles are hidden for time-dependent kinds, which show the offset instead.
        /// </summary>
        public VNode Render()
        {
            return Col().With(
                Locations.Render(),
                Email.Render(!IsTimeDependent),
                Sms.Render(!IsTimeDependent),
                IsTimeDependent ? Offset.RenderFormattedTimeSpan(Translation.Time) : null
            );
        }

        public VNode RenderButtons(Action closeForm)
        {
            return Row().With(
                Button(T.Apply).WithOnClick(() => new CommandAction(GetApplyCommand(), null, closeForm)),
                Button(T.Cancel).WithOnClick(closeForm),
                ID == default ? null : DeletionConfirmationComponent.Use(s => new RemoveMessageTemplate(ID, s),
                    closeForm)
            );
        }

        /// <summary>
        /// The offset is saved only for time-dependent kinds; for other kinds it is reset to
        /// default even if the entry had one.
        /// </summary>
        private MessageTemplateInfo GetInfo()
        {
            return new(Entry.Kind, Locations.GetSelectedLocations().ToArray(), Email.GetInfo(), Sms.GetInfo(),
                IsTimeDependent ? Offset.Value : default
                );
        }

        /// <summary>
        /// A default ID creates a new template with a fresh ID; otherwise a change command carries
        /// the rebuilt info.
        /// </summary>
        private ICommand? GetApplyCommand()
        {
            if (ID == default)
                return new CreateMessageTemplate(AggregateID<MessageTemplate>.Create(), GetInfo());
            return new ChangeMessageTemplate(ID, GetInfo());
        }
            

        /// <summary>
        /// Edits the email half of a template: header/footer choice, localized subject and body,
        /// ordered lists of file and PDF-template attachments, trigger options, the business flag
        /// and the BCC settings.
        /// </summary>
        private class EmailMessageForm : Form<EmailMessage>
        {
            private readonly EditField<AggregateID<EmailHeaderFooter>> HeaderFooterID;
            private readonly LocalizableStringEditField Subject;
            private readonly LocalizableStringEditField Content;
            private readonly EditFieldList<EditField<AggregateID<AttachmentFile>>> Attachments;
            private readonly EditFieldList<EditField<AggregateID<PdfTemplate>>> TemplatedAttachments;
            private readonly TriggerOptionsForm TriggerOptions;
            private readonly BoolEditField BccEnabled;
            private readonly EditFieldList<EditField<string>> BccOverrides;
            private readonly MessageKind Kind;
            /// <summary>
            /// Kept so the outer form's SendBcc value can be read at render time; the BCC controls
            /// therefore follow the unsaved toggle.
            /// </summary>
            private readonly EmailConfigForm EmailConfigForm;
            private readonly BoolEditField IsBusinessEmail;


            /// <summary>
            /// The list fields are created from lambdas that wrap each stored ID or address in its
            /// own edit field. The two attachment lists, the trigger options and the BCC overrides
            /// are registered as nested forms.
            /// </summary>
            public EmailMessageForm(EmailMessage entry, LanguagePicker languagePicker, MessageKind kind, EmailConfigForm emailConfigForm) : base(entry, false)
            {
                HeaderFooterID = new(() => GetInitialHeaderFooter(entry));
                Subject = new(() => entry.Subject, languagePicker);
                Content = new(() => entry.Content, languagePicker);
                Attachments = new(() => entry.Attachments.Select(a => new EditField<AggregateID<AttachmentFile>>(() => a)));
                TemplatedAttachments = new(() => entry.TemplatedAttachments.Select(t => new EditField<AggregateID<PdfTemplate>>(()=>t)));
                TriggerOptions = new(entry.Triggers);
                BccEnabled = new(() => entry.BccEnabled);
                // An entry without overrides makes this lambda yield null instead of a sequence.
                BccOverrides = new(() => entry.BccOverrides?.Select(o => new EditField<string>(() => o, s => s)));
                Kind = kind;
                EmailConfigForm = emailConfigForm;
                IsBusinessEmail = new(() => entry.IsBusinessEmail);
                RegisterForms(Attachments, TemplatedAttachments, TriggerOptions, BccOverrides);
            }

            /// <summary>
            /// Picks the header/footer a template starts with. A stored ID is kept. Otherwise the
            /// automatic default from the saved config projection is used, not the unsaved field in
            /// the outer form. If that is unset too and exactly one header/footer exists, that one
            /// is taken. Example: no stored ID, no default and two entries leave the ID at default,
            /// while a single entry gives that entry's ID.
            /// </summary>
            private static AggregateID<EmailHeaderFooter> GetInitialHeaderFooter(EmailMessage entry)
            {
                AggregateID<EmailHeaderFooter> id = entry.HeaderFooterID;
                if (id == default)
                {
                    AggregateID<EmailHeaderFooter> defaultID = ES.Projection<ConfigProjection>.Instance.EmailConfig.HeaderFooterDefaults.AutomaticDefault;
                    if (defaultID != default)
                        id = defaultID;
                    else if(ES.Projection<EmailHeaderFooterProjection>.Instance.Count == 1)
                        id = ES.Projection<EmailHeaderFooterProjection>.Instance.First().MessageHeaderFooterID;
                }

                return id;
            }

            /// <summary>
            /// The preview wraps the current body in the selected header and footer. The
            /// business-email toggle appears only when business invoices are enabled in the general
            /// config. The header/footer dropdown is skipped only when exactly one entry exists, so
            /// it still appears when there are none. New attachment rows start with a default ID
            /// until one is picked. The BCC section and its override rows render only while the
            /// outer SendBcc is on, and new override rows start as empty strings.
            /// </summary>
            public VNode Render(bool showTriggers)
            {
                // Resolved once per render; when the lookup finds nothing, the preview gets a null
                // header and footer.
                EmailHeaderFooterInfo headerFooter = ES.Projection<EmailHeaderFooterProjection>.Instance[HeaderFooterID.Value]?.Info;
                
                return Div().With(
                    EditMessageHelper.GetEditModal(Translation.Email, Content, Kind,
                        EditMessageHelper.ShowPreviewIcon(() => EditMessageHelper.GetHtmlMimeContent(headerFooter?.Header, Content.Value, headerFooter?.Footer, null,
                            Kind == MessageKind.MakePayment // payment email should be shown as is
                        ))),
                    !ES.Projection<ConfigProjection>.Instance.GeneralConfig.BusinessInvoiceSetting.IsEnabled ? null :
                    IsBusinessEmail.Render(InternationalString.T("Is business email", "Ist Geschäftsemail")),
                    //no point to show the dropdown to select only 1 entry, different when there are custom headers/footer
                    ES.Projection<EmailHeaderFooterProjection>.Instance.Count == 1 ? null : Fragment(
                        DropdownPicker(
                            ES.Projection<EmailHeaderFooterProjection>.Instance[HeaderFooterID.Value]?.Info.Name ?? Translation.SelectHeaderFooter,
                            ES.Projection<EmailHeaderFooterProjection>.Instance,
                            e => Text(e.Info.Name),
                            e => HeaderFooterID.Value = e.MessageHeaderFooterID,
                            HeaderFooterID
                        )),
                    Subject.Render(Translation.Subject),
                    Row(AlignItemsBaseline).With(
                        Text(Translation.Attachments),
                        IconButton(IconButtonType.Add, () => Attachments.Add(new(()=>default)))
                    ),
                    Fragment(
                        Attachments.Select(f => Row(AlignItemsBaseline).With(
                            Attachments.RenderUpDownHorizontal(f), 
                            DropdownPicker(
                                ES.Projection<AttachmentFileProjection>.Instance[f.Value]?.Info.Name
                                ?? Translation.SelectAttachment,
                                ES.Projection<AttachmentFileProjection>.Instance,
                                e => Text(e.Info.Name),
                                e => f.Value = e.AttachmentFileID,
                                f
                            ), 
                            IconButton(IconButtonType.RemoveRed, () => Attachments.Remove(f))
                        )
                    )),
                    Row(AlignItemsBaseline).With(
                        Text(Translation.AttachmentsFromTemplateBase),
                        IconButton(IconButtonType.Add, () => TemplatedAttachments.Add(new(()=>default)))
                    ),
                    Fragment(
                        TemplatedAttachments.Select(f => Row(AlignItemsBaseline).With(
                            TemplatedAttachments.RenderUpDownHorizontal(f), 
                            DropdownPicker(
                                ES.Projection<PdfTemplateProjection>.Instance[f.Value]?.Info.Name ?? Translation.SelectAttachmentsFromTemplateBase,
                                ES.Projection<PdfTemplateProjection>.Instance,
                                e => Text(e.Info.Name),
                                e => f.Value = e.PdfTemplateID,
                                f
                            ), 
                            IconButton(IconButtonType.RemoveRed, () => TemplatedAttachments.Remove(f))
                        )
                    )),
                    TriggerOptions.Render(showTriggers),
                    EmailConfigForm.SendBcc.Value ?  Fragment(Row().With(
                        BccEnabled.Render(Translation.SendBcc),
                        IconButton(IconButtonType.Add, () => BccOverrides.Add(new(() => string.Empty)))
                    ), Fragment(BccOverrides.Select(f => Row().With(f.Render(""), IconButton(IconButtonType.RemoveRed, () => BccOverrides.Remove(f))))))
                    : null
                );
            }

            /// <summary>
            /// Copies all fields into a new EmailMessage, including BCC values that are hidden
            /// because SendBcc is off. An empty override list is stored as null: zero rows give
            /// null, and two rows give a two-element array.
            /// </summary>
            public EmailMessage GetInfo()
            {
                string[] bccOverrides = BccOverrides.Select(f => f.Value).ToArray();
                return new(HeaderFooterID.Value, Subject.Value, Content.Value, Attachments.Select(f => f.Value).ToArray(), TemplatedAttachments.Select(f => f.Value).ToArray(), TriggerOptions.GetInfo(), IsBusinessEmail.Value, BccEnabled.Value, bccOverrides.Length < 1 ? null : bccOverrides);
            }
        }

        /// <summary>
        /// Edits the SMS half of a template: a localized text and its trigger options.
        /// </summary>
        private class SmsMessageForm : Form<SmsMessage>
        {
            private readonly LocalizableStringEditField Content;
            private readonly TriggerOptionsForm TriggerOptions;
            private readonly MessageKind Kind;
            


            public SmsMessageForm(SmsMessage entry, LanguagePicker languagePicker, MessageKind kind) : base(entry, false)
            {
                Content = new(() => entry.Content, languagePicker);
                TriggerOptions = new(entry.Triggers);
                Kind = kind;
                RegisterForms(TriggerOptions);
            }
            
            /// <summary>
            /// The edit modal is labelled with nameof(Sms), which is the literal "Sms"; its preview
            /// shows the text without a header or footer.
            /// </summary>
            public VNode Render(bool showTriggers)
            {
                return Div().With(
                    Row().With(
                        EditMessageHelper.GetEditModal(nameof(Sms), Content, Kind, EditMessageHelper.ShowPreviewIcon(() => EditMessageHelper.GetHtmlMimeContent(null, Content.Value, null, null, false)))
                        ),
                    TriggerOptions.Render(showTriggers)
                );
            }

            public SmsMessage GetInfo() => new(Content.Value, TriggerOptions.GetInfo());
        }

        /// <summary>
        /// Edits TriggerOptions; its checkbox shows "enabled", the inverse of the stored IsDisabled
        /// flag.
        /// </summary>
        private class TriggerOptionsForm : Form<TriggerOptions>
        {
            private readonly BoolEditField IsEnabled;
            private readonly BoolEditField TriggerFromBackend;
            private readonly BoolEditField TriggerFromFrontend;

            public TriggerOptionsForm(TriggerOptions entry) : base(entry, false)
            {
                IsEnabled = new(() => !entry.IsDisabled);
                TriggerFromBackend = new(() => entry.TriggerFromBackend);
                TriggerFromFrontend = new(() => entry.TriggerFromFrontend);
            }

            /// <summary>
            /// The backend and frontend toggles are hidden when showTriggers is false, but GetInfo
            /// still returns their values.
            /// </summary>
            public VNode Render(bool showTriggers)
            {
                return Div().With(
                    IsEnabled.Render(T.Enabled),
                    !showTriggers ? null : Fragment(
                        TriggerFromBackend.Render(T.AllowInBackend),
                        TriggerFromFrontend.Render(T.AllowInFrontend)
                    )
                );
            }

            /// <summary>
            /// Inverts the checkbox back, so checked gives IsDisabled false.
            /// </summary>
            public TriggerOptions GetInfo() => new(!IsEnabled.Value, TriggerFromBackend.Value, TriggerFromFrontend.Value);
        }
    }
        
        
    /// <summary>
    /// Shared editor for PDF templates: name, output file name, localized HTML, an optional
    /// background attachment and locations. Subclasses supply GetInfo to build their own info type
    /// and may add controls through AdditionalRender.
    /// </summary>
    private abstract class TemplatedAttachmentForm : Form<PdfTemplateInfo>, IForm
    {
        protected readonly AggregateID<PdfTemplate> ID;
        protected readonly EditField<string> Name;
        protected readonly EditField<string> FileName;
        protected readonly LocalizableStringEditField HtmlTemplate;
        protected readonly EditField<AggregateID<AttachmentFile>> Background;
        protected readonly LocationSelectionModule Locations;

        protected TemplatedAttachmentForm(AggregateID<PdfTemplate> id, LanguagePicker language, PdfTemplateInfo entry) : base(entry, false)
        {
            ID = id;
            Name = new(() => entry.Name, s => s, ErroneousState.NoWhiteSpaceString);
            FileName = new(() => entry.FileName, s => s, ErroneousState.NoWhiteSpaceString);
            HtmlTemplate = new(() => entry.HtmlTemplate, language);
            Background = new(() => entry.PdfBackground);
            Locations = new(null, () => entry.Locations);
        }

        /// <summary>
        /// Heading built by GetTitle from Entry, for example "Tandem ticket - Spring".
        /// </summary>
        public VNode RenderHeader()
        {
            return H2(GetTitle(Entry));
        }

        /// <summary>
        /// The preview feeds the template a data object chosen by editor type. Tandem tickets use
        /// the first printable item and tandem vouchers the last, each falling back to a new empty
        /// object when there is none; all other types get the whole wrapper. The background
        /// dropdown starts with a null entry meaning no background, which stores the default ID.
        /// Any problem reported by HasBackgroundError is shown next to the dropdown.
        /// </summary>
        public VNode Render()
        {
            return Div().With(
                Name.Render(Translation.Name),
                FileName.Render(Translation.FileName),
                EditMessageHelper.GetEditModal(Translation.Template, HtmlTemplate, MessageKind.OrderConfirmation, 
                    EditMessageHelper.ShowPreviewIcon(() => EditMessageHelper.GetAttachmentMimeContent(HtmlTemplate.Value, Background.Value,
                        wrapper => this is TandemTicketTemplatedAttachmentForm
                            ? wrapper.PrintableItems.FirstOrDefault() ?? (object) new()
                            : this is TandemVoucherTemplatedAttachmentForm
                                ? wrapper.PrintableItems.LastOrDefault() ?? (object) new()
                                : wrapper))),
                Row(Styles.ItemsBaseline).With(
                    DropdownPicker(ES.Projection<AttachmentFileProjection>.Instance[Background.Value]?.Info.Name ??
                                   Translation.NoBackground,
                        ES.Projection<AttachmentFileProjection>.Instance.Prepend((AttachmentFileEntry?) null),
                        e => Text(e?.Info.Name ?? Translation.NoBackground), e => Background.Value = e?.AttachmentFileID ?? default, this),
                    HasBackgroundError(Background.Value, out InternationalString? error) ? Text(error, DangerText) : null
                ),
                AdditionalRender()
            );
        }

        /// <summary>
        /// Delete is offered only for an existing template that no message template's email lists
        /// among its templated attachments.
        /// </summary>
        public VNode RenderButtons(Action closeForm)
        {
            return Row().With(
                Button(T.Apply).WithOnClick(() => new CommandAction(GetApplyCommand(), null, closeForm)),
                Button(T.Cancel).WithOnClick(closeForm),
                ID == default || ES.Projection<MessageTemplateProjection>.Instance.Any(t => t.Info.Email.TemplatedAttachments.Contains(ID))
                    ? null : DeletionConfirmationComponent.Use(s => new RemovePdfTemplate(ID, s), closeForm)
            );
        }

        /// <summary>
        /// The default adds nothing; order-item templates override it with the product filter.
        /// </summary>
        protected virtual VNode AdditionalRender() => null;

        protected abstract PdfTemplateInfo GetInfo();

        /// <summary>
        /// Returns null while the form has errors. Otherwise a default ID gives a create command
        /// with a fresh ID, and an existing ID gives a change command.
        /// </summary>
        private ICommand? GetApplyCommand()
        {
            if (HasErrors)
                return null;

            if (ID == default)
                return new CreatePdfTemplate(AggregateID<PdfTemplate>.Create(), GetInfo());
            return new ChangePdfTemplate(ID, GetInfo());
        }
    }

    /// <summary>
    /// Invoice templates have no product filter; GetInfo passes the shared fields and the selected
    /// locations.
    /// </summary>
    private class InvoiceTemplatedAttachmentForm : TemplatedAttachmentForm
    {
        public InvoiceTemplatedAttachmentForm(AggregateID<PdfTemplate> id, LanguagePicker language, InvoiceTemplateInfo entry) : base(id, language, entry)
        {
        }

        protected override InvoiceTemplateInfo GetInfo()
        {
            return new InvoiceTemplateInfo(Name.Value, FileName.Value, HtmlTemplate.Value, Background.Value,
                Locations.GetSelectedLocations().ToArray());
        }
    }

    /// <summary>
    /// Base for templates tied to order items: adds an editable list of products that the template
    /// is limited to, and each subclass decides which products may be picked.
    /// </summary>
    private abstract class OrderItemTemplatedAttachmentForm : TemplatedAttachmentForm
    {
        protected readonly EditFieldList<EditField<AggregateID<Product>>> ProductFilter;
            
        public OrderItemTemplatedAttachmentForm(AggregateID<PdfTemplate> id, LanguagePicker language, OrderItemTemplateInfo entry) : base(id, language, entry)
        {
            ProductFilter = new(()=>entry.ProductFilter.Select(p=>new EditField<AggregateID<Product>>(()=>p)));
            RegisterForms(ProductFilter);
        }
            
        /// <summary>
        /// Narrows the enabled products to those the subclass's template applies to.
        /// </summary>
        protected abstract IEnumerable<ProductEntry> FilterMatchingTypes(IEnumerable<ProductEntry> allProducts);
            

        /// <summary>
        /// Each filter row is a searchable dropdown over the enabled products that pass
        /// FilterMatchingTypes, ordered by title. A row with no pick shows the no-product text, and
        /// new rows start with a default ID.
        /// </summary>
        protected override VNode AdditionalRender()
        {
            return Fragment(
                Row(AlignItemsBaseline).With(
                    Text(Translation.LimitProducts),
                    IconButton(IconButtonType.Add, 
                        ()=> ProductFilter.Add(new EditField<AggregateID<Product>>(()=>default)))
                ),
                Fragment(
                    ProductFilter.Select(f => 
                        Row().With(MainApp.Components.DropdownPickerSearchComponent<ProductEntry>
                            .Use(ES.Projection<ProductCatalogProjection>.Instance[f.Value]?.GetTitle() ?? Translation.NoProductSelected.ToLocalizableString(),
                                FilterMatchingTypes(ES.Projection<ProductCatalogProjection>.Instance.GetAllEnabledProducts())
                                    .OrderBy(p=>p.GetTitle()),
                                e => Text(e.GetTitle()),
                                e => f.Value = e.ProductID,
                                f),
                            IconButton(IconButtonType.RemoveRed, () => ProductFilter.Remove(f))
                        )
                    )
                )
            );
        }
    }
    
    private class TandemTicketTemplatedAttachmentForm : OrderItemTemplatedAttachmentForm
    {
        public TandemTicketTemplatedAttachmentForm(AggregateID<PdfTemplate> id, LanguagePicker language, TandemTicketTemplateInfo entry) : base(id, language, entry)
        {
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, every multiple-jumps product passes, while a
        /// single jump product passes only if its voucher types include Ticket.
        /// </summary>
        protected override IEnumerable<ProductEntry> FilterMatchingTypes(IEnumerable<ProductEntry> allProducts)
        {
            return allProducts.Where(p => p.Product is MultipleJumpsProductInfo
                                            || p.Product is JumpProductInfo jump && jump.VoucherTypes.Contains(VoucherType.Ticket));
        }

        /// <summary>
        /// Writes the product filter IDs as listed, including rows still at default.
        /// </summary>
        protected override TandemTicketTemplateInfo GetInfo()
        {
            return new(Name.Value, FileName.Value, HtmlTemplate.Value, Background.Value,
                Locations.GetSelectedLocations().ToArray(),
                ProductFilter.Select(f => f.Value).ToArray());
        }
    }
        
    private class TandemVoucherTemplatedAttachmentForm : OrderItemTemplatedAttachmentForm
    {
        public TandemVoucherTemplatedAttachmentForm(AggregateID<PdfTemplate> id, LanguagePicker language, TandemVoucherTemplateInfo entry) : base(id, language, entry)
        {
        }

        /// <summary>
        /// Same rule as the ticket form, except that single jump products must list the Voucher
        /// type.
        /// </summary>
        protected override IEnumerable<ProductEntry> FilterMatchingTypes(IEnumerable<ProductEntry> allProducts)
        {
            return allProducts.Where(p => p.Product is MultipleJumpsProductInfo
                                            || p.Product is JumpProductInfo jump && jump.VoucherTypes.Contains(VoucherType.Voucher));
        }
            
        protected override TandemVoucherTemplateInfo GetInfo()
        {
            return new(Name.Value, FileName.Value, HtmlTemplate.Value, Background.Value,
                Locations.GetSelectedLocations().ToArray(),
                ProductFilter.Select(f => f.Value).ToArray());
        }
    }
        
    /// <summary>
    /// Derives straight from TemplatedAttachmentForm, so it has no product filter controls, and
    /// GetInfo always writes an empty product list.
    /// </summary>
    private class MoneyVoucherTemplatedAttachmentForm : TemplatedAttachmentForm
    {
        public MoneyVoucherTemplatedAttachmentForm(AggregateID<PdfTemplate> id, LanguagePicker language, MoneyVoucherTemplateInfo entry) : base(id, language, entry)
        {
        }
            
        protected override MoneyVoucherTemplateInfo GetInfo()
        {
            return new(Name.Value, FileName.Value, HtmlTemplate.Value, Background.Value,
                Locations.GetSelectedLocations().ToArray(),
                Array.Empty<AggregateID<Product>>());
        }
    }
        
    /// <summary>
    /// Prefixes the template name with its type label and trims the result. Example: a tandem
    /// ticket named "Spring" gives "Tandem ticket - Spring"; with an empty name it gives "Tandem
    /// ticket -"; an info of any other type has no label and gives "- Spring".
    /// </summary>
    private static string GetTitle(PdfTemplateInfo info)
    {
        string name = info.Name;
        InternationalString? type = info switch
        {
            TandemTicketTemplateInfo => InternationalString.T("Tandem ticket", "Tandemticket"),
            TandemVoucherTemplateInfo => InternationalString.T("Tandem voucher", "Tandemgutschein"),
            MoneyVoucherTemplateInfo => InternationalString.T("Money voucher", "Geldgutschein"),
            InvoiceTemplateInfo => Translation.Invoice,
            _ => null
        };

        return $"{type} - {name}".Trim();
    }
        
    /// <summary>
    /// Starting info for a new message template of the kind picked in the dropdown: no locations
    /// and a default offset. The SMS has no text and default triggers. The email has no subject or
    /// body, no attachments, default triggers, the business flag off and BCC on. Its header/footer
    /// ID is default, so EmailMessageForm fills it in through GetInitialHeaderFooter.
    /// </summary>
    private MessageTemplateInfo GetNewInfo()
    {
        EmailMessage emailMessage = new (default, null, null, Array.Empty<AggregateID<AttachmentFile>>(),
            Array.Empty<AggregateID<PdfTemplate>>(), default, false, true);
        SmsMessage smsMessage = new(null, default);
            
        return new(NewItemDropdowns.NewMessageKind.Value, Array.Empty<AggregateID<BC.Location.Location>>(),
            emailMessage, smsMessage, default);
    }
        
}
