/*
 * Lets staff add a comment to an order and, when the comment config allows it, send that comment
 * to the customer by email, by SMS, or both. Render draws the toggles, the header/footer picker,
 * the nested SMS form, the text area and the order's existing comment list. The Apply button runs
 * ReactionCommands, which always submits the comment and, for customer sending, first saves a
 * shadow template whose body is the comment. The email and SMS commands then reference that
 * template, and the whole set runs as one batch before the form resets. The nested SmsForm is
 * registered as a child form and supplies the phone number and whether an SMS can be sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ACL.ES;
using ACL.MQ;
using ACL.MUI.Components;
using ACL.MUI.Form;
using ACL.Net;
using ACL.Sys;
using ACL.UI;
using ACL.UI.React;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.Message.HeaderFooter;
using BC.Webshop.Config;
using BC.Webshop.Email;
using BC.Webshop.Email.Command;
using BC.Webshop.EmailManualTemplate;
using BC.Webshop.EmailManualTemplate.Command;
using BC.Webshop.Sms;
using BC.Webshop.Sms.Command;
using static ACL.MUI.BasicStyles;
using ACL.MUI;
using static ACL.MUI.DOM;
using Translation = BC.Webshop.Translation;

namespace MainApp.Webshop.Controller.Backend.Orchestrator;

public class CommentForm : Form, ISidebarContent
{
  /// <summary>
  /// The comment starts empty (null default) and is stored unchanged.
  /// </summary>
  public ACL.MUI.Form.EditField<string> Comment { get; } = new(() => null, s => s);
  private readonly OrderForm OrderForm;
  private readonly ACL.MUI.Form.BoolEditField SendToCustomer = new(() => false);
  private readonly ACL.MUI.Form.BoolEditField SendAsEmail = new(() => false);
  private readonly SmsForm SmsSendingForm;

  private readonly EditField<ACL.ES.AggregateID<EmailHeaderFooter>> HeaderFooterID;

  public CommentForm(OrderForm orderForm) : base(false)
  {
    OrderForm = orderForm;
    SmsSendingForm = new(orderForm);

    // The configured comment header/footer wins. If none is set and exactly one header/footer
    // exists, that one is used. With two or more and no default, the ID stays default and the
    // picker shows the "select" prompt.
    var headerFooterID = ACL.ES.Projection<ConfigProjection>.Instance.EmailConfig.HeaderFooterDefaults.CommentEmailDefault;
    if (headerFooterID == default && ACL.ES.Projection<EmailHeaderFooterProjection>.Instance.Count == 1)
      headerFooterID = ACL.ES.Projection<EmailHeaderFooterProjection>.Instance.First().MessageHeaderFooterID;
    HeaderFooterID = new(() => headerFooterID);

    // Registers the SMS form as a child of this form.
    RegisterForms([SmsSendingForm]);
  }

  public string IconString => "far fa-comment";

  public bool ShowComment { get; internal set; }

  public VNode Render()
  {
    var commentFormCollection = OrderForm.GetCommentAndSmsCollection(true, true);
    var config = Projection<ConfigProjection>.Instance.CommentConfig;
    // This is null when no header/footer is chosen or the ID is not found, which is why the
    // preview uses null-conditional access.
    var headerFooter = Projection<EmailHeaderFooterProjection>.Instance[HeaderFooterID.Value];

    // The Apply button is enabled only when the form has changed and the comment is not blank.
    // When sending to the customer without email, an SMS must also be sendable. Example:
    // SendToCustomer on, SendAsEmail off, no phone number, so the button is disabled.
    return Col(OrderStyles.ListContainer).With(
      Row(AlignItemsCenter & OrderStyles.CommentFirstRow).With(
        config.AllowedSendingNotesToCustomer
          ? Fragment(
            SendToCustomer.Render(Translation.SendToCustomer),
            SendToCustomer.Value
              ? Fragment(
                SendAsEmail.Render(Translation.SendAsEmail),
                EditMessageHelper.ShowPreviewIcon(() => EditMessageHelper.GetHtmlMimeContent(headerFooter?.Info.Header, Comment.Value, headerFooter?.Info.Footer)),
                DropdownPickerComponent<EmailHeaderFooterEntry>.Use(
                  HeaderFooterID.Value == default ? Translation.SelectHeaderFooter : Projection<EmailHeaderFooterProjection>.Instance[HeaderFooterID.Value]?.Info.Name,
                  Projection<EmailHeaderFooterProjection>.Instance,
                  entry => Text(entry.Info.Name),
                  entry => HeaderFooterID.Value = entry.MessageHeaderFooterID,
                  PopperComponent.Placement.BottomStart,
                  HeaderFooterID
                ),
                SmsSendingForm.Render(),
                EditMessageHelper.ShowPreviewIcon(() => EditMessageHelper.GetHtmlMimeContent(null, Comment.Value, null, null))
              )
              : null
          )
          : null,
        Button(Translation.Apply, default, Apply, HasChanged && !string.IsNullOrWhiteSpace(Comment.Value) && (!(SendToCustomer.Value && !SendAsEmail.Value) || SmsSendingForm.IsSendable)).WithStyle(Styles.FloatRight)),
      Comment.RenderTextArea(Translation.Comment, OrderStyles.CommentTextArea),
      Col(OrderStyles.CommentListContainerItem).With(
        Fragment(commentFormCollection)
      )
    );
  }

  /// <summary>
  /// Clears the text and the SMS form; the customer and email toggles are not cleared here.
  /// </summary>
  protected override void OnReset()
  {
    Comment.Value = string.Empty;
    SmsSendingForm.Reset();
  }

  /// <summary>
  /// Null commands are filtered out before batching, and Reset runs as the follow-up action.
  /// </summary>
  private CommandAction Apply() =>
    new(new BatchCommand([.. ReactionCommands().WhereNotNull()]), null, Reset);

  private IEnumerable<ICommand> ReactionCommands()
  {
    var config = Projection<ConfigProjection>.Instance.CommentConfig;

    yield return new SubmitOrderComment(OrderForm.OrderID, new BC.Billing.Order.Comment(ACL.ES.AggregateID<BC.Billing.Order.Comment>.Create(), Time.NowLocal, Comment.Value, SendAsEmail.Value, SmsSendingForm.IsSendable));

    var contact = OrderForm.Contact.GetNewContactInfo();
    var toEMail = contact.EMail;

    // The config flag and blank-text checks are repeated here, so no template or message is
    // produced even if Apply is reached another way.
    if ((SendToCustomer.Value) && config.AllowedSendingNotesToCustomer && !string.IsNullOrWhiteSpace(Comment.Value))
    {
      // The body exists only in the application's default language, and the same value fills both
      // body slots of the template.
      var body = new LocalizableString([new() { Language = Application.Instance.DefaultLanguage, Value = Comment.Value }]);
      var templateID = ACL.ES.AggregateID<EmailManualTemplate>.Create();

      // The template is yielded before the email and SMS, because both reference templateID.
      yield return new SaveShadowTemplate(templateID, new(HeaderFooterID.Value, config.Title, body, body, false));

      if (SendAsEmail.Value)
        yield return new SendEmail(ACL.ES.AggregateID<Email>.Create(), new ManualEmail(templateID, toEMail, OrderForm.OrderID, [], Application.Instance.DefaultLanguage));

      // This is independent of the email branch, so one comment can produce both an email and an
      // SMS.
      if (SmsSendingForm.IsSendable)
        yield return new SendSms(ACL.ES.AggregateID<Sms>.Create(), new ManualSms(templateID, Application.Instance.DefaultLanguage, SmsSendingForm.PhoneNumber.Value, OrderForm.OrderID, []));
    }
  }

  private class SmsForm : Form
  {
    private readonly OrderForm OrderForm;
    private readonly BoolEditField SendAsSms = new(() => false);
    public EditField<string> PhoneNumber { get; }
    /// <summary>
    /// An SMS is possible only when the toggle is on and a non-blank number is selected.
    /// </summary>
    public bool IsSendable => SendAsSms.Value && !string.IsNullOrWhiteSpace(PhoneNumber.Value);

    public SmsForm(OrderForm orderForm) : base(false)
    {
      OrderForm = orderForm;
      // Defaults to Phone1 if it is non-blank, otherwise Phone2, otherwise null.
      PhoneNumber = new(() => GetPhoneNumbers().FirstOrDefault());
    }

    /// <summary>
    /// The contact is re-read on every call, so the list reflects edits made in the order form.
    /// </summary>
    private IEnumerable<string> GetPhoneNumbers()
    {
      var contact = OrderForm.Contact.GetNewContactInfo();

      if (!string.IsNullOrWhiteSpace(contact.Phone1)) yield return contact.Phone1;
      if (!string.IsNullOrWhiteSpace(contact.Phone2)) yield return contact.Phone2;
    }

    public VNode Render()
    {
      var phoneNumbers = GetPhoneNumbers();
      // With no usable number, the whole SMS section, toggle included, is hidden.
      if (!phoneNumbers.Any()) return null;

      return Fragment(
        SendAsSms.Render(Translation.SendAsSms),
        SendAsSms.Value
          ? (phoneNumbers.Count() == 1
              ? null
              : DropdownPickerComponent<string>.Use(
                PhoneNumber.Value, phoneNumbers, number => Text(number),
                number => PhoneNumber.Value = number,
                PopperComponent.Placement.BottomStart
              ).WithStyle(W10C)
            )
          : null
      );
    }
  }
}
