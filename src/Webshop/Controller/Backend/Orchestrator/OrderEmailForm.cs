/*
 * Renders a sidebar panel where a back-office user picks a message kind for the current order and
 * sends it as automatic emails. OrderEmailForm narrows the offered kinds using the order's items,
 * their appointments and the cancel state. It holds one EmailForm, which is replaced whenever a
 * kind is picked or the panel resets. EmailForm collects the target order items and groups them by
 * the message template resolved from each item's most recent location. It then sends one SendEmail
 * command per resulting email in a single batch, and on success both forms reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ACL.ES;
using ACL.MQ;
using ACL.MUI.Components;
using ACL.MUI.Form;
using static ACL.MUI.Icons;
using ACL.Sys;
using ACL.UI.React;
using BC;
using BC.Billing.Order;
using BC.Location;
using BC.Message.Template;
using BC.OrderItems;
using BC.Webshop;
using BC.Webshop.Email;
using BC.Webshop.Email.Command;
using static ACL.MUI.DOM;
using ACL.MUI;
using OrderItem = BC.Billing.Order.OrderItem;

namespace MainApp.Webshop.Controller.Backend.Orchestrator;

public class OrderEmailForm(OrderForm orderForm) : ACL.MUI.Form.Form(false), ISidebarContent
{
  private readonly OrderForm OrderForm = orderForm;
  public string IconString => "fas fa-at";
  public EmailForm CurrentEmailForm { get; private set; } = new EmailForm(default, orderForm);

  public VNode? Render()
  {
    // Nothing is shown while rescheduling is active.
    if (OrderForm.ReSchedulingActive) return null;

    var excludedMessageKinds = new HashSet<MessageKind>
    {
      MessageKind.RescheduleJump,
      MessageKind.RescheduleJumpPRO,
      MessageKind.RescheduleJumpVisit
    };
    // The voucher kind is removed only when an Entry exists and none of its voucher items has a
    // non-blank message. With a null Entry the comparison yields null, not false, so the kind
    // stays offered.
    if (OrderForm.Entry?.OrderItems.Any(i =>
          i.OrderItem is IVoucherOrderItem voucherItem && !string.IsNullOrWhiteSpace(voucherItem.VoucherInfo.VoucherMessage)) is false)
      excludedMessageKinds.Add(MessageKind.VoucherMessage);

    // RescheduleVisit needs at least one item whose location shows an appointment, while
    // RescheduleVoucher needs a tandem or AFF item without one.
    if (!OrderForm.OrderItems.Any(form => Projection<LocationProjection>.Instance[form.Entry.OrderItemID]?.HasAppointment == true))
      excludedMessageKinds.Add(MessageKind.RescheduleVisit);
    if (!OrderForm.OrderItems.Any(form =>
          form.Entry is TandemTicketOrderItem or AffJumpOrderItem &&
          Projection<LocationProjection>.Instance[form.Entry.OrderItemID]?.HasAppointment != true))
      excludedMessageKinds.Add(MessageKind.RescheduleVoucher);

    // Both disclosure reminder kinds require at least one tandem ticket item.
    if (!OrderForm.OrderItems.Any(form => form.Entry is TandemTicketOrderItem))
    {
      excludedMessageKinds.Add(MessageKind.DisclosureReminderPromotionOrder);
      excludedMessageKinds.Add(MessageKind.DisclosureReminderPromotionOrderVisit);
    }

    // Reminder is offered only for canceled orders.
    if (!OrderForm.IsCanceled) excludedMessageKinds.Add(MessageKind.Reminder);

    // Kinds come from templates whose email triggers are not disabled, deduplicated, minus
    // exclusions, and sorted by enum value so the dropdown order is stable.
    var messageKinds = Projection<MessageTemplateProjection>.Instance.Where(template => !template.Info.Email.Triggers.IsDisabled)
      .Select(template => template.Info.Kind)
      .Distinct()
      .Except(excludedMessageKinds)
      .OrderBy(kind => kind)
      .ToArray();

    // Picking a kind builds a new EmailForm, dropping any typed override address. Reset is passed
    // as the success callback so the panel returns to the default kind after sending.
    return Div(OrderStyles.ListContainer,
      OrderForm.RenderEnableDisable(),
      Row(OrderStyles.EmailRow,
        DropdownPickerComponent<MessageKind>.Use(CurrentEmailForm.Kind.T(), messageKinds, kind => Text(kind.T())
          , kind => CurrentEmailForm = new EmailForm(kind, OrderForm))),
      CurrentEmailForm?.Render(Reset)
    );
  }

  protected override void OnReset() => CurrentEmailForm = new EmailForm(default, OrderForm);

  public record SendEmailInfo(string EmailAddress, AggregateID<Order> OrderID, AggregateID<OrderItem>[] OrderItemIDs, Languages Language, string? OverrideEmail, bool AttachInvoice, bool AttachVoucher);

  public class EmailForm(MessageKind kind, OrderForm orderForm) : ACL.MUI.Form.Form(false)
  {
    private readonly OrderForm OrderForm = orderForm;
    public MessageKind Kind { get; } = kind;
    /// <summary>
    /// The field starts with the contact's address, and GetMails treats an unchanged value as no
    /// override.
    /// </summary>
    public EditField<string> OverrideEmail { get; } = new(() => orderForm.Contact.GetNewContactInfo().EMail, s => s);

    private CommandAction SendMail(Action onSuccess)
    {
      // GetMails is lazy and only runs here when the button is clicked. Each email gets a fresh
      // Email ID, and all of them go into one batch.
      var commands = GetMails().Select(email => new SendEmail(AggregateID<Email>.Create(), email)).ToArray();
      return new CommandAction(new BatchCommand(commands), null, () =>
      {
        Reset();
        onSuccess.Invoke();
      });
    }

    /// <summary>
    /// The send button is enabled only when the contact has an email address.
    /// </summary>
    public VNode Render(Action onSuccess) => Div(
        OverrideEmail.Render(Translation.OverrideEmail),
        Button(Translation.SendMail, ButtonType.Primary, () => SendMail(onSuccess), !string.IsNullOrEmpty(OrderForm.Contact.GetNewContactInfo().EMail)));

    private IEnumerable<AutomaticEmail> GetMails()
    {
      var selectedOrderItems = OrderForm.OrderItems.Items
        .Where(form => form.IsSelected.GetValueOrDefault() && IncludeForm(form));

      var orderItemIDs = selectedOrderItems.Select(f => f.Entry.OrderItemID).ToArray();
      // With nothing selected, every item that passes IncludeForm is used instead.
      if (!orderItemIDs.Any()) orderItemIDs = OrderForm.OrderItems.Items.Where(IncludeForm).Select(s => s.Entry.OrderItemID).ToArray();

      // If no timetable location exists, the fallback location and template stay at default.
      var fallbackLocation = Projection<LocationProjection>.Instance[ScheduleType.Timetable]?.FirstOrDefault()?.LocationID ?? default;
      var fallbackTemplate = Projection<MessageTemplateProjection>.Instance.GetLocationTemplate(Kind, fallbackLocation)?.MessageTemplateID ?? default;
      var email = OrderForm.Contact.GetNewContactInfo().EMail;
      // An override counts only when it is non-empty and differs from the contact's address.
      var overrideEmail = !string.IsNullOrEmpty(OverrideEmail.Value) && OverrideEmail.Value != OrderForm.Contact.GetNewContactInfo().EMail ? OverrideEmail.Value : null;
      var language = OrderForm.Contact.GetNewContactInfo().Language == Languages.Unknown ? Local.DefaultLanguage : OrderForm.Contact.GetNewContactInfo().Language;
      var orderItemsWithTemplates = GetOrderItemsWithTemplates(orderItemIDs);

      // Deleted items are always skipped, and disclosure kinds further restrict the items to
      // tandem tickets.
      bool IncludeForm(OrderItemForm form) => !form.IsDeleted.Value && (Kind is not (MessageKind.DisclosureReminderPromotionOrder or MessageKind.DisclosureReminderPromotionOrderVisit) || form.Entry is TandemTicketOrderItem);

      switch (Kind)
      {
        // Disclosure kinds send one email per template group, so if no item resolves to a
        // template, nothing is sent.
        case MessageKind.DisclosureReminderPromotionOrder:
        case MessageKind.DisclosureReminderPromotionOrderVisit:
          foreach (var orderItemIDsWithTemplate in orderItemsWithTemplates)
            yield return new AutomaticEmail(orderItemIDsWithTemplate.MessageTemplate, Kind, email, OrderForm.OrderID, orderItemIDsWithTemplate.OrderItemIDs.ToArray(), language, overrideEmail, null);
          break;

        // Other kinds send a single email covering all chosen items, using the first group's
        // template or else the fallback.
        default:
          yield return new AutomaticEmail(
            orderItemsWithTemplates.FirstOrDefault()?.MessageTemplate ?? fallbackTemplate, Kind, email, OrderForm.OrderID, orderItemIDs, language, overrideEmail, null);
          break;
      }
    }

    private IEnumerable<OrderItemsWithTemplate> GetOrderItemsWithTemplates(IEnumerable<AggregateID<OrderItem>> orderItemIDs)
    {
      // Table of (orderItem, location)
      var itemWithLocation = orderItemIDs.Select(id => (id, Projection<LocationProjection>.Instance.GetMostRecentLocation(id)));

      // Table of (orderItem[], location, messageTemplate)
      var itemsWithLocationAndTemplate = itemWithLocation.GroupBy(t => t.Item2)
        .Select(g => (g.Select(s => s.id), g.Key,
          Projection<MessageTemplateProjection>.Instance.GetLocationTemplate(Kind, g.Key)?.MessageTemplateID ?? default));
      // The second grouping merges locations that share a template. For example, items A and B at
      // L1 and item C at L2, both mapping to template T, become one group [A, B, C] with T.
      var orderItemsWithTemplates = itemsWithLocationAndTemplate.GroupBy(g => g.Item3).Select(g => new OrderItemsWithTemplate(g.SelectMany(s => s.Item1).ToArray(), g.Key)).ToArray();

      // Groups whose location has no template for this kind are dropped.
      var validResult = orderItemsWithTemplates.Where(i => i.MessageTemplate != default).ToArray();
      foreach (var result in validResult) yield return result;
    }

    private record OrderItemsWithTemplate(AggregateID<OrderItem>[] OrderItemIDs, AggregateID<MessageTemplate> MessageTemplate);
  }
}
