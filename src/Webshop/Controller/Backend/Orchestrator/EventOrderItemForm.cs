/*
 * Edits an order item that is a ticket for a special event. The event is looked up once at
 * construction and is then used to build new SpecialEventOrderItem instances and to set the card's
 * time. The form offers no products, accepts any product and has no edit view. The price is
 * rebuilt from the entry's existing amount and the form's current alteration items.
 */
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using BC.OrderItems;
using BC.SpecialEvent;
using BC.Webshop;
using BC.Webshop.Config;
using JetBrains.Annotations;
using ACL.ES;
using ACL.Sys;
using ACL.Units;
using ACL.UI.React;
using static ACL.MUI.DOM;

namespace MainApp.Webshop.Controller.Backend.Orchestrator;

public class EventOrderItemForm : ValueOrderItemForm, ITicketItemForm
{
    
    /// <summary>
    /// The event is fetched at construction; later methods read this field.
    /// </summary>
    [UsedImplicitly] private readonly SpecialEventEntry SpecialEventEntry;
    public EventOrderItemForm(OrderItemEntry orderItemEntry, OrderForm orderForm, AggregateID<SpecialEvent> eventID) : base(orderItemEntry, orderForm, true)
    {
        SpecialEventEntry = Projection<SpecialEventProjection>.Instance![eventID]!;
    }
    protected override bool NotSelectable => true;

    public bool IsTicketItem  => true;
    protected override OrderItem GetNewOrderItemWithoutMetadata() => 
        new SpecialEventOrderItem(OrderItemID, GetTitle(), ValueInfoForm.ProductID.Value, ValueInfoForm.GetNewValueInfo(),SpecialEventEntry.SpecialEventID);

    public override void CalculatePrice()
    {
        // Leaves the price unchanged unless the entry is a value item with a non-null ValueInfo.
        if (Entry is not IValueOrderItem { ValueInfo: { } valueInfo }) return;
        var amount = valueInfo.Amount;
        var subAmounts = valueInfo.SubAmounts;
        var alterationItems = ValueInfoForm.GetAlterationItems().ToArray();
        // Uses the sub-amounts when the entry has them, and the single amount otherwise. In both
        // cases the current alteration items are applied.
        IValueInfo newPriceInfo = subAmounts == null ?BaseValueInfo.CreateInfo(amount, alterationItems, false)  :
            BaseValueInfo.CreateInfo(subAmounts, alterationItems);
        ValueInfoForm.SetValueInfo(newPriceInfo);
    }

    protected override LocalizableString AlternateTitleString() => LocalizableString.T("Event", "Event");

    protected override OrderItemCardRenderObject GetCurrentRenderObject()
    {
        var stringBuilder = new System.Text.StringBuilder();
        // Each title is followed by a space, so titles A and B give "A B ".
        foreach (var alterationItem in ValueInfoForm.GetAlterationItems())
            stringBuilder.Append($"{alterationItem.Title} ");

        var alterationItemString = stringBuilder.ToString();
        var uiConfig = Projection<ConfigProjection>.Instance!.UiConfig;
        var color = uiConfig.OtherOrderItemColor;
        var paymentTranslation = Entry.OrderItemID.PaymentTranslation();
        var firstEvent = SpecialEventEntry.Info.EventDays.OrderBy(e=>e.Date).FirstOrDefault();
        // The card time is the earliest event day at its earliest start time. It falls back to
        // midnight when that day has no times, and to a default LocalDateTime when there are no
        // days. The same value is used for both start and end.
        var time = firstEvent != null ? new LocalDateTime(firstEvent.Date, firstEvent.EventTimes.OrderBy(e=>e.Start).FirstOrDefault()?.Start ??TimeOnly.MinValue):new LocalDateTime();
        return new OrderItemCardRenderObject(null, ValueInfoForm.ProductID.Value,
            color,
            paymentTranslation, alterationItemString, null, null, ValueInfoForm.Amount.GrossAmount.ToCurrencyString(), null,
            null,
             time, time, false, default, default, null, null);
    }

    protected override ProductEntry[] GetProducts() => Array.Empty<ProductEntry>();

    protected override bool InvalidProduct(ProductEntry product) => false;
    protected override VNode? RenderEdit() =>  null;
}
