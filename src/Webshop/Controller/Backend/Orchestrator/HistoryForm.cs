/*
 * Builds a sidebar panel showing an order's history, merging the events recorded for the order
 * with the manifested tandem jumps of its items into one newest-first timeline. Render draws a row
 * of toggleable filters and then the timeline that GetFilteredMessages produces. RenderMessage
 * dispatches each entry by runtime type to a specific renderer, and most renderers finish through
 * RenderEvent, which gives every entry the same timestamp-and-title layout. Several renderers look
 * up current projection state (payments, emails, SMS, invoices, order items) at render time, so an
 * entry can show today's status rather than the state at event time. Invoice entries also carry
 * buttons that dispatch reverse, reissue or print commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ACL;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.NUI;
using Icons = ACL.NUI.Icons;
using ACL.Sys;
using ACL.UI.React;
using BC;
using BC.Billing.Invoice;
using BC.Billing.Invoice.Command;
using BC.Billing.Invoice.Event;
using BC.Billing.Order;
using BC.Billing.Order.Event;
using BC.Billing.Payment;
using BC.Billing.Payment.Event;
using BC.Location;
using BC.Location.Event;
using BC.Manifest.LoadSheet;
using BC.Manifest.Ticket;
using BC.Webshop.Config;
using BC.Webshop.Email;
using BC.Webshop.Email.Command;
using BC.Webshop.Email.Event;
using BC.Webshop.EmailManualTemplate;
using BC.Webshop.History;
using BC.Webshop.Shop;
using BC.Webshop.Sms;
using BC.Webshop.Sms.Event;
using BC.Manifest;
using BC.TransferSystem;
using MainApp.Manifest.TranslationExtensions;
using BC.Message.Template;
using BC.Webshop;
using WTr = BC.Webshop.Translation;
using MTr = BC.Tr;
using RideDownType = BC.Manifest.LoadSheet.JumpRideDownType;

namespace MainApp.Webshop.Controller.Backend.Orchestrator
{
  using Invoice = BC.Billing.Invoice.Invoice;

  /// <summary>
  /// Displays the history of events and manifested jumps of a given order.
  /// </summary>
  public class HistoryForm : ISidebarContent
  {
    /// <summary>
    /// Identifies the order whose history and jumps are collected each time the panel renders.
    /// </summary>
    private ACL.ES.AggregateID<Order> orderID;

    /// <summary>
    /// Filters are held for the lifetime of the form, so their IsActive flags persist across
    /// renders; RenderFilter toggles them in place.
    /// </summary>
    private readonly HistoryFilterForm[] HistoryFilters;
    public HistoryForm(AggregateID<Order> orderID)
    {
      this.orderID = orderID;
      // Each filter pairs a title with a type predicate over history objects; a predicate returns
      // true for the event types of its category, and the array order is the order the filter row
      // is drawn in.
      HistoryFilters = [
          new HistoryFilterForm(WTr.EmailSMS, w => w is EmailSent or EmailSendingFailed or SmsSent or MessageStateSet),
          new HistoryFilterForm(WTr.Orders, w => w is OrderSubmitted or OrderItemAdded or OrderItemChanged or OrderItemCancelled or OrderCanceled or CanceledOrderRestored or OrderItemTransferredToOtherSystem),
          new HistoryFilterForm(WTr.ScheduleChanges, w => w is OrderItemsScheduled),
          new HistoryFilterForm(WTr.Payments, w => w is PaymentRequested or PaymentRegistered or PaymentStateSet),
          new HistoryFilterForm(WTr.VouchersPrinted, w => w is OrderItemPrinted),
          new HistoryFilterForm(WTr.Invoices, w => w is InvoiceIssued or InvoiceReversed),
          new HistoryFilterForm(WTr.Comments, w => w is OrderCommentSubmitted),
          new HistoryFilterForm(Tr.Manifest, w => w is HistoryJumpEntry )
        ];
    }

    public string IconString => "fas fa-history";

    /// <summary>
    /// Combines stored events and jump entries, then keeps an object if any active filter accepts
    /// it (OR across filters); with no filter active everything passes. For example, with Payments
    /// and Invoices active, a PaymentRegistered is kept and an EmailSent is dropped. Event types
    /// that no predicate matches, such as EmailAddressBlocked, are shown only while no filter is
    /// active.
    /// </summary>
    private IEnumerable<object> GetFilteredMessages()
    {
      // A missing history projection entry yields an empty sequence instead of null, so an order
      // without history still renders its jumps.
      IEnumerable<IAggregateMessage> messages = OrderHistoryProjection.Instance[this.orderID]?.HistoricalEvents ?? [];
      var order = OrderProjection.Instance[this.orderID];
      // Jumps are gathered per order item from the tandem ticket projection and wrapped in
      // HistoryJumpEntry so they can be sorted and rendered next to events; a missing order or
      // ticket contributes nothing.
      var tempMessages = messages.OfType<object>().Concat(order?.OrderItems.SelectMany(i => TandemTicketProjection.Instance[i.OrderItem.OrderItemID]?.Jumps ?? []).Select(j =>                
              new HistoryJumpEntry(j)) ?? []);
      var activeFilters = HistoryFilters.Where(w => w.IsActive).ToArray();
      if (activeFilters.Length != 0)
        tempMessages = tempMessages.Where(m => activeFilters.Any(a => a.IsValid(m)));
      // Sorts newest first: events by their Timestamp, jumps by their load sheet time. Any other
      // type is reported through Log.Error, whose result serves as its sort key.
      return tempMessages.OrderByDescending(o => 
                                    o is IAggregateMessage m ? m.Timestamp : 
                                    o is HistoryJumpEntry hj  ? hj.LoadSheetTimestamp : 
                                    Log.Error(o.GetType().FullName + " not implemented", new DateTimeOffset()));
    }

    /// <summary>
    /// Wraps a manifested jump together with its load sheet so it can be sorted and rendered like
    /// an event.
    /// </summary>
    private class HistoryJumpEntry
    {
      public TandemJumpEntry Jump { get; }
      public LoadSheetEntry? LoadSheet { get; }
      /// <summary>
      /// Stays at the default DateTimeOffset, the minimum value, when the load sheet is missing, so
      /// such jumps sort to the very end of the newest-first list.
      /// </summary>
      public DateTimeOffset LoadSheetTimestamp { get; }

      public HistoryJumpEntry(TandemJumpEntry jump)
      {
        Jump = jump;
        // The load sheet is looked up once at construction, so an entry reflects the projection as
        // it was when the timeline was built.
        LoadSheet = LoadSheetProjection.Instance[jump.LoadSheetID];
        if (LoadSheet is not null)
          LoadSheetTimestamp = Time.ToOffset(LoadSheet.Info.Date, LoadSheet.ProjectedStartTime);
      }
    }

    /// <summary>
    /// GetFilteredMessages runs on every render, so toggling a filter or new projection data shows
    /// up on the next render without any cached list.
    /// </summary>
    public VNode Render()
    {
      return DOM
        .Div(
          HistoryStyles.HistoryOuterContainer,

          DOM.Row(
            this.HistoryFilters.Select(RenderFilter)),

          DOM.Div(
            HistoryStyles.HistoryEntryContainer,
    
                GetFilteredMessages().Select(RenderMessage)));
    }

    /// <summary>
    /// Returns a component that shows the title with a chevron; clicking the row flips IsExpanded,
    /// and the content text is shown only while expanded (chevron down), with a left chevron when
    /// collapsed. The key ties the component state to one entry so the expanded flag stays with it
    /// across renders.
    /// </summary>
    private static VNode RenderExpandable(string title, string content, object key)
    {
      return new ComponentNode<ExpandableState>((state) =>
            DOM.Div(DOM.Row(Styles.CursorPointer & Styles.ItemsBaseline, () => { state.IsExpanded = !state.IsExpanded; }, DOM.Text(title, Styles.PR2), state.IsExpanded ? DOM.Icon(Icons.ChevronDown) : DOM.Icon(Icons.ChevronLeft)),
                 !state.IsExpanded ? null! : DOM.Text(content, Styles.MaxWProse)), key);
    }

    private class ExpandableState
    {
      /// <summary>
      /// Initial expansion comes from the general configuration when the state object is created;
      /// later clicks change only this instance.
      /// </summary>
      public bool IsExpanded { get; set; } = ConfigProjection.Instance.GeneralConfig.AutoExpandManualMessageContent;
    }

    /// <summary>
    /// Maps each history object to its visual row. Simple events go straight to RenderEvent with a
    /// title and optional detail text, while richer types have dedicated renderers. Unhandled types
    /// are reported via Log.Error and its VNode result is used.
    /// </summary>
    private static VNode RenderMessage(object obj)
    {
      VNode renderedMessage;
      switch (obj)
      {
        case OrderSubmitted os:
          renderedMessage = RenderEvent(os, $"{WTr.OrderSubmitted} ({os.Order.PointOfSale})");
          break;
        case OrderCanceled oc:
          renderedMessage = RenderEvent(oc, WTr.OrderCancelled, oc.Reason );
          break;
        case CanceledOrderRestored cor:
          renderedMessage = RenderEvent(cor, WTr.CancelledOrderRestored);
          break;
        case OrderItemAdded oia:
          renderedMessage = RenderEvent(oia, WTr.OrderItemAdded, oia.OrderItem.GetCode() ?? "");
          break;
        case OrderItemChanged oic:
          renderedMessage = RenderEvent(oic, WTr.OrderItemChanged, oic.OrderItem.GetCode() ?? "");
          break;
        case OrderItemCancelled oicl:
          // The cancelled event holds only an item ID, so the code is read from the current order
          // projection and is blank when the item is no longer found.
          renderedMessage = RenderEvent(oicl, WTr.OrderItemCancelled, OrderProjection.Instance[oicl.OrderItemID]?.OrderItem.GetCode() ?? "");
          break;
        case OrderItemTransferredToOtherSystem otots:
          renderedMessage = RenderEvent(otots, WTr.TransferredToOtherSystem, TransferSystemProjection.Instance[otots.OtherSystemID]?.Info.Name);
          break;
        case PaymentRequested pr:
          renderedMessage = RenderEvent(pr, WTr.PaymentRequested, PaymentString(pr.ID, pr.Payment)); 
          break;
        case PaymentRegistered preg:
          renderedMessage = RenderPaymentRegistered(preg);
          break;
        case PaymentStateSet pSet:
          renderedMessage = RenderPaymentStateSet(pSet);
          break;
        case EmailSent es:
          renderedMessage = RenderEmailSent(es);
          break;
        case EmailSendingFailed ef:
          renderedMessage = RenderEmailSendingFailed(ef);
          break;
        case SmsSent smsSent:
          renderedMessage = RenderSmsSent(smsSent);
          break;
        case InvoiceIssued iS:
          renderedMessage = RenderInvoice(iS, WTr.InvoiceIssued, iS.Invoice.Number ?? "", iS.Invoice.OrderID, iS.ID);
          break;
        case InvoiceReversed iR:
          renderedMessage = RenderInvoice(iR, WTr.InvoiceReversed, iR.Invoice.Number ?? "", iR.Invoice.OrderID, iR.ID);
          break;
        case OrderItemsScheduled oiS:
          renderedMessage = RenderOrderItemsScheduled(oiS);
          break;
        case OrderCommentSubmitted oCS:
          renderedMessage = RenderEvent(oCS, WTr.CommentAdded, oCS.Comment.Message, Styles.BreakSpaces);
          break;
        case OrderItemPrinted oiP:
          renderedMessage = RenderOrderItemPrinted(oiP);
          break;
        case EmailAddressBlocked emailEventBl:
          renderedMessage = RenderEvent(emailEventBl, WTr.ReviewMailDisabled, emailEventBl.Info.Reason);
          break;
        case EmailAddressUnblocked emailEventUnbl:
          renderedMessage = RenderEvent(emailEventUnbl, WTr.ReviewMailDisabled, emailEventUnbl.Info.Reason);
          break;
        case HistoryJumpEntry jEntry:
          renderedMessage = RenderJump(jEntry);
          break;
        default:
          renderedMessage = Log.Error(obj.GetType().FullName + " not implemented", (VNode)null);
          break;
      }
      return renderedMessage;
    }

    /// <summary>
    /// Renders a jump with its load sheet time and code; the ride-down part is omitted when the
    /// ride-down type is None, and "Ticket used" is added only when the ride-down is not free. The
    /// row is keyed by the jump object.
    /// </summary>
    private static VNode RenderJump(HistoryJumpEntry j)
    {
      return DOM.Row(HistoryStyles.HistoryEntry,
                 DOM.Col(DOM.Row(
                   DOM.Text(Time.ToTimeZone(j.LoadSheetTimestamp).ToString("g"), HistoryStyles.Date),
                   DOM.Text(InternationalString.T("Manifested on load", "Manifestiert in Load"))
                 ),
                 DOM.WrappingRow(
                   BasicStyles.AlignItemsBaseline & Styles.GapX2,
                     DOM.Text(j.LoadSheet?.EffectiveCode),
                        j.Jump.EffectiveRideDown == RideDownType.None
                                ? null!
                                : DOM.Fragment(DOM.Text($"{Tr.RideDown}: {j.Jump.EffectiveRideDown.T()}"), j.Jump.IsFreeRideDown ? null: DOM.Text(InternationalString.T("Ticket used", "Ticket verbraucht")))
                 )
        )
       ).WithKey(j.Jump);
    }

    /// <summary>
    /// Shared layout for almost every entry: a header row with the local time and the title, then a
    /// wrapping row with optional detail text and an extra node. An empty title falls back to the
    /// event's type name, and the row is keyed by the message so the UI can match entries between
    /// renders.
    /// </summary>
    private static VNode RenderEvent(IAggregateMessage message, string name, string? displayString = null,
                                     Style? additionalContainerStyle = null, Style? additionalTextStyle = null, VNode? additionalVNode = null)
    {
      return DOM.Row(HistoryStyles.HistoryEntry & additionalContainerStyle,
                 DOM.Col(DOM.Row(
                   DOM.Text(Time.ToTimeZone(message.Timestamp).ToString("g"), HistoryStyles.Date),
                   DOM.Text(String.IsNullOrEmpty(name) ? message.GetType().ToString() : name)
                 ),
                 DOM.WrappingRow(
                   BasicStyles.AlignItemsBaseline,
                   DOM.Text(displayString, additionalTextStyle),
                   additionalVNode)
        )
       ).WithKey(message);
    }     

  /// <summary>
  /// Composes "amount payment-type extra-text"; when the payment info is null the amount is empty
  /// and the type lookup gets the default order ID.
  /// </summary>
  private static string PaymentString(AggregateID<Payment> paymentID, PaymentInfo? info, string? additionalText = null) => $"{info?.Amount.ToCurrencyString()} {PaymentType(info?.OrderID ?? default, paymentID)} {additionalText}";
    private static string PaymentType(AggregateID<Order> orderID, AggregateID<Payment> paymentID) => (string)orderID.PaymentTranslation(paymentID);

    /// <summary>
    /// Starts from the generic payment text and replaces it for voucher payments, which show what
    /// the voucher was used for instead of a payment type.
    /// </summary>
    private static VNode RenderPaymentRegistered(PaymentRegistered pReg)
    {
      InternationalString title = WTr.PaymentRegistered;
      string? dateString = null;
      // A manual payment shows its effective date only when it is set and differs from the local
      // date of the event, for example a payment booked today that took effect a day earlier.
      if (pReg.Payment is ManualPaymentInfo manualPayment && manualPayment.EffectivePaymentDate != default && manualPayment.EffectivePaymentDate != Time.ToTimeZoneDate(pReg.Timestamp))
      {
        dateString = $"({manualPayment.EffectivePaymentDate.ToShortDateString()})";
      }

      string displayString = PaymentString(pReg.ID, pReg.Payment, dateString);
      VNode? additionalVNode = null;
      // ServiceVoucherPaymentInfo is tested before VoucherPaymentInfo, so a payment matching both
      // takes this branch.
      if (pReg.Payment is ServiceVoucherPaymentInfo vPI)
      {
        title = InternationalString.T("Voucher redeemed", "Gutschein eingelöst");
        // Uses the first listed order item, or the default ID if there is none, and reads its code
        // only if that item is an ICodeOrderItem; otherwise "?" appears in the text.
        string? code = (OrderProjection.Instance[vPI.OrderItems?.FirstOrDefault() ?? default])?.OrderItem as ICodeOrderItem is {} codeOrderItem ? codeOrderItem.Code.Code : null;
        var voucher = OrderProjection.Instance.GetOrderItemByVoucherCode(vPI.VoucherCode);
        // When the voucher is fully paid, the plain total is shown; otherwise the total is shown
        // in red with the unpaid part, for example a total of 100 with 30 unpaid reads as 100
        // followed by (-30). If the voucher is not found, both sides are null and compare equal,
        // so the plain branch is taken.
        additionalVNode = voucher?.PaidAmount == voucher?.TotalAmount ?
                            DOM.Text(voucher?.TotalAmount.ToCurrencyString(), Styles.PL2) :
                            DOM.Text($"{voucher?.TotalAmount.ToCurrencyString()} (-{voucher?.UnpaidAmount.ToCurrencyString()})", Styles.RedText & Styles.PL2);

        displayString = (string)LocalizableString.T($"Voucher {vPI.VoucherCode} redeemed for {code ?? "?"}", $"Gutschein {vPI.VoucherCode} eingelöst für {code ?? "?"}"); 
      }
      else if (pReg.Payment is VoucherPaymentInfo pInfo)
      {
        string? code = (OrderProjection.Instance[pInfo.OrderItems?.FirstOrDefault() ?? default]?.OrderItem).GetCode();
        if (!string.IsNullOrWhiteSpace(code))
          displayString = (string)LocalizableString.T($"paid with {pInfo.VoucherCode} for {code}", $"{code} mit {pInfo.VoucherCode} bezahlt");
        else
        {
          var order = OrderProjection.Instance[pInfo.OrderID];
          // Trim removes the separating space when only one name is present; if neither name
          // exists, "??" is shown.
          string customer = $"{order?.Order.Contact?.FirstName} {order?.Order.Contact?.LastName}".Trim();
          if (string.IsNullOrWhiteSpace(customer)) customer = "??";
          displayString = (string)LocalizableString.T($"paid with {pInfo.VoucherCode} for {customer}", $"Mit {pInfo.VoucherCode} für {customer} bezahlt");
        }
      }
      return RenderEvent(pReg, title, displayString, null, null, additionalVNode);
    }

    /// <summary>
    /// Combines the payment's stored time with the newly set state, and adds a row of card details
    /// only when the event carries non-default credit card info.
    /// </summary>
    private static VNode RenderPaymentStateSet(PaymentStateSet pSet)
    {
      InternationalString title = WTr.PaymentStateRefreshed;
      var paymentEntry = PaymentProjection.Instance[pSet.ID];
      string additionalText = $"{paymentEntry?.DateTimeOffset:g} {pSet.State}";
      string displayString = PaymentString(pSet.ID, paymentEntry?.PaymentInfo, additionalText);
      VNode? additionalVNode = pSet.CreditCardInfo != default ? DOM.Row(Styles.GapX2 & Styles.WFull,
                                                             DOM.Text(pSet.CreditCardInfo.CardNumberLastDigits),
                                                             DOM.Text(pSet.CreditCardInfo.CardExpiry),
                                                             DOM.Text(pSet.CreditCardInfo.CardHolder),
                                                             DOM.Text(pSet.CreditCardInfo.CardCompany)) : null;
      return RenderEvent(pSet, title, displayString, null, null, additionalVNode);
    }

    /// <summary>
    /// Manual emails become an expandable entry whose title names the template (or Manual when the
    /// title is blank) and whose body is the template text; automatic emails become a one-line
    /// message kind and recipient. In both cases an override address is preferred over the plain
    /// email address.
    /// </summary>
    private static VNode RenderEmailSent(EmailSent es)
    {
      InternationalString title = WTr.EmailSent;
      var displayString = default(string);
      VNode? additionalVNode = null;
      if (es.GeneratedEmail is ManualEmail manualEmail)
      {
        var manualTemplateEntry = EmailManualTemplateProjection.Instance[manualEmail.TemplateID];
        string? templateTitle = manualTemplateEntry?.EmailTemplate.Title;
        var emailTitle = string.IsNullOrWhiteSpace(templateTitle) ? (string)WTr.Manual : templateTitle;
        var expandableTitle = $"{emailTitle} {MTr.To_PERSON.ToString().ToLower()} {(es.GeneratedEmail as AutomaticEmail)?.OverrideEmail ?? es.GeneratedEmail.EmailAddress}";
        additionalVNode = RenderExpandable(expandableTitle, manualTemplateEntry?.EmailTemplate.TextBody!, es);
      }
      else if (es.GeneratedEmail is AutomaticEmail automaticEmail)
      {
        displayString = $"{automaticEmail.MessageKind.T()} {MTr.To_PERSON.ToString().ToLower()} {(es.GeneratedEmail as AutomaticEmail)?.OverrideEmail ?? es.GeneratedEmail.EmailAddress}";
      }
      return RenderEvent(es, title, displayString, null, null, additionalVNode);
    }


    /// <summary>
    /// Builds its own row instead of using RenderEvent so a resolution control can sit beside the
    /// red error text. The email's current projection decides the right side: nothing if it is not
    /// marked failed, a confirm-with-comment control that dispatches SolveEmailSendingError while
    /// it needs attention, or a green check with the solving comment once handled.
    /// </summary>
    private static VNode RenderEmailSendingFailed(EmailSendingFailed ef)
    {
      InternationalString title = WTr.EmailSendingFailed;
      var mail = EmailProjection.Instance[ef.ID];
      var emailBase = mail?.Info;
      // Label is Manual for manual emails, the message kind for automatic ones, and null when the
      // email is unknown.
      var emailType= emailBase is ManualEmail ? WTr.Manual : (emailBase is AutomaticEmail automaticEmail) ? automaticEmail.MessageKind.T() : null;    
      var displayString = $"{emailType} { MTr.To_PERSON.ToString().ToLower()} { (emailBase as AutomaticEmail)?.OverrideEmail ?? emailBase?.EmailAddress}\n{mail?.ErrorMessage}";
      Style additionalTextStyle = Styles.RedText & Styles.WhitespacePreWrap;
      return DOM.Row(HistoryStyles.HistoryEntry,
                   DOM.Col(Styles.WFull,
                     DOM.Row(
                       DOM.Text(Time.ToTimeZone(ef.Timestamp).ToString("g"), HistoryStyles.Date),
                       DOM.Text(String.IsNullOrEmpty(title) ? ef.GetType().ToString() : title)
                     ),
                     DOM.Row(
                       DOM.Col(Styles.MRAuto, DOM.WrappingRow(DOM.Text(displayString, additionalTextStyle))),
                       mail is not { HasFailed: true } ? null!
                     : mail.NeedsAttention ? DeletionConfirmationComponent.Use((string comment) => new SolveEmailSendingError(mail.EmailID, mail.Info.OrderID,
                        comment), InternationalString.T("Resolve error", "Fehler beheben"))
                        : DOM.Row(DOM.Icon("fas fa-check-double", Styles.TextGreen500 & Styles.TextLg), DOM.Text(mail?.SolvingComment, Styles.TextGreen500 & Styles.WhitespacePreWrap))))
                 ).WithKey(ef);
    }

    private static VNode RenderSmsSent(SmsSent smsSent)
    {
      // The status comes from the current SMS projection, so it can change after the event; with
      // no entry it shows as Queued.
      SmsProjection.SmsEntry? smsEntry = SmsProjection.Instance[smsSent.ID];
      InternationalString smsSatus = smsEntry?.MessageState.T() ?? WTr.Queued;
      string title = $"{WTr.SmsSent} - Status: {smsSatus}";

      string? additionalText = default;
      VNode? additionalVNode = null;
      // Manual SMS are shown expandable with the template's SMS body; automatic SMS show message
      // kind and phone number as plain detail text.
      if (smsSent.Info is ManualSms manualSms)
      {
        EmailManualTemplateProjection.EmailManualTemplateEntry? manualSmsTemplate = EmailManualTemplateProjection.Instance[manualSms.ManualTemplateID];

        string? templateTitle = manualSmsTemplate?.EmailTemplate.Title;
        var smsTitle = string.IsNullOrWhiteSpace(templateTitle) ? (string)WTr.Manual : templateTitle;
        string displayString = $"{smsTitle} {MTr.To_PERSON.ToString().ToLower()} {smsSent.Info.PhoneNumber}";

        additionalVNode = RenderExpandable(displayString, manualSmsTemplate?.EmailTemplate.GetSmsBody()!, smsSent);
      }
      else if (smsSent.Info is AutomaticSms automaticSms)
      {
        additionalText = $"{automaticSms.MessageKind.T()} {MTr.To_PERSON.ToString().ToLower()} {smsSent.Info.PhoneNumber}";
      }

      return RenderEvent(smsSent, title, additionalText, null, null, additionalVNode);

    }

    /// <summary>
    /// The invoice style is applied to the detail text, and the button area becomes the extra node
    /// of the entry.
    /// </summary>
    private static VNode RenderInvoice(IAggregateMessage message, string name, string displayString, AggregateID<Order> orderID, AggregateID<Invoice> invoiceID)
    {
      var (buttonArea, additionalStyle) = GetInvoiceRender(orderID, invoiceID);
      return RenderEvent(message, name, displayString, null, additionalStyle, buttonArea);
    }

    /// <summary>
    /// Lists each rescheduled item with its new appointment and a location pill, all inside one
    /// schedule-change entry.
    /// </summary>
    private static VNode RenderOrderItemsScheduled(OrderItemsScheduled oiS)
    {
      InternationalString title = WTr.ScheduleChange;

      VNode? additionalVNode = DOM.Fragment(oiS.ScheduledOrderItems.Select(item =>
                                                DOM.Row(
                                                  DOM.Text(getItemInfoText(item)),
                                                  ExtensionMethods.RenderLocationPill(item.LocationID))));
      return RenderEvent(oiS, title, null, null, null, additionalVNode);
    }

    /// <summary>
    /// Produces "code =&gt; date time (scheduling type)"; the code becomes the Deleted label if the
    /// item is no longer in the projection, and the appointment becomes NoAppointment when it is
    /// default.
    /// </summary>
    internal static string getItemInfoText(ScheduledOrderItem scheduledOrderItem)
    {
      var code = OrderProjection.Instance[scheduledOrderItem.OrderItemID]?.OrderItem.GetCode();
      var appointment = (scheduledOrderItem.Appointment != default ?
                          $"{scheduledOrderItem.Appointment.Date.ToShortDateString()} {scheduledOrderItem.Appointment.Time.ToShortTimeString()}" :
                          (string)WTr.NoAppointment);      
      return $"{code ?? WTr.Deleted} => {appointment} ({scheduledOrderItem.SchedulingType.T()})";
    }

    private static VNode RenderOrderItemPrinted(OrderItemPrinted oip)
    {
      var code = OrderProjection.Instance[oip.OrderItemID]?.OrderItem.GetCode();
      InternationalString title = WTr.VoucherPrinted;
      var displayString = $"{MTr.Code}: {code}";
      return RenderEvent(oip, title, displayString);
    }

    /// <summary>
    /// Looks up the invoice within the order's invoices; returns no buttons and no style when it is
    /// not found.
    /// </summary>
    private static (VNode, Style?) GetInvoiceRender(AggregateID<Order> orderID, AggregateID<Invoice> invoiceID)
    {
      var invoiceEntry = InvoiceProjection.Instance[orderID]?[invoiceID];
      if (invoiceEntry is null)
        return (null, null);

      var isReversion = invoiceEntry.IsReversion;
      // Only the latest, non-reversal invoice can be reversed, and only if the configuration
      // allows it; a new invoice can be created only when the latest entry is itself a reversal.
      bool canStorno = invoiceEntry.IsLatestEntry && !isReversion
        && ConfigProjection.Instance.GeneralConfig.CanRevertInvoice;
      bool canMakeNewInvoice = invoiceEntry.IsLatestEntry && isReversion;

      // Reversible invoices get LatestInvoiceNoStorno; otherwise reversals get
      // LatestInvoiceIsStorno, and older regular invoices get no extra style.
      var additionalInvoiceStyle = canStorno
        ? OrderStyles.LatestInvoiceNoStorno
        : isReversion
          ? OrderStyles.LatestInvoiceIsStorno
          : null;

      var buttonArea = RenderButtons(invoiceEntry, canStorno, canMakeNewInvoice);
      return (buttonArea, additionalInvoiceStyle);
    }

    /// <summary>
    /// Prepares both commands from one copy of the invoice info dated today with reversed items;
    /// items for which GetReverseItem gives null are dropped. The commands are built on every
    /// render, each with a freshly created invoice ID.
    /// </summary>
    private static VNode RenderButtons(InvoiceProjection.InvoiceEntry entry, bool canStorno, bool canMakeNewInvoice)
    {
      var order = OrderProjection.Instance[entry.Info.OrderID];

      var reversedItems = entry.Info.Items?.Select(BaseInvoiceProcessManager.GetReverseItem).WhereNotNull().ToArray();
      var info = entry.Info with { Date = Time.Today, Items = reversedItems };

      var stornoCommand = new CommandAction(new ReverseInvoice(
                                              AggregateID<Invoice>.Create(),
                                              entry.InvoiceID,
                                              info,
                                              InvoiceProcessManager.StaticNumberProvider));

      var issueInvoiceCommand = new CommandAction(new IssueInvoice(
                                                    AggregateID<Invoice>.Create(),
                                                    info,
                                                    InvoiceProcessManager.StaticNumberProvider));

      // Printing dispatches PrintInvoice only when the invoice can be reversed; otherwise the
      // action carries a null command, while the button content still produces the PDF through
      // OrderForm.SaveAsPDF.
      Func<CommandAction> pdfCommandAction = () => new CommandAction(canStorno ? new PrintInvoice(entry.InvoiceID) : null);

      // At most one of the reverse and create buttons appears, reverse taking priority, followed
      // by the PDF button.
      return DOM.Row(HistoryStyles.InvoiceButtons,
                           canStorno ? RevertInvoice() : canMakeNewInvoice ? CreateInvoice() : null,
                                     SaveInvoiceAsPDF().WithStyle(HistoryStyles.MarginLeftSmall));

      VNode RevertInvoice()
        => DOM.Button(WTr.RevertInvoice,
                      DOM.ButtonType.Destructive,
                      () => stornoCommand);
      VNode CreateInvoice()
        => DOM.Button(WTr.CreateInvoice,
                      DOM.ButtonType.Destructive,
                      () => issueInvoiceCommand);
      VNode SaveInvoiceAsPDF()
        => DOM.Button(WTr.PDF,
                      DOM.ButtonType.Destructive,
                      pdfCommandAction)
              .WithContent(() => OrderForm.SaveAsPDF(entry, order.OrderItems.Select(s => s.OrderItem).ToArray()));
    }

    /// <summary>
    /// Clicking a filter title toggles its IsActive flag, and active filters carry the Selected
    /// marker style.
    /// </summary>
    internal static VNode RenderFilter(HistoryFilterForm filterForm)
    {
      Style additionalFilterStyle = filterForm.IsActive ? MarkerStyles.Selected : null!;
      return DOM
          .Text(filterForm.Title, HistoryStyles.FilterText & additionalFilterStyle, () => filterForm.IsActive = !filterForm.IsActive);
    }
  }
}
