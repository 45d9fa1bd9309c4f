/*
 * Builds a self-scheduling form for the order that contains a given order item. The order comes
 * from OrderProjection, with an empty default order as fallback. Each order item gets a form that
 * is tandem, value or invalid, and a frontend contact form is added. Both are registered as
 * subforms. The SelfSchedulingType decides whether voucher items are listed and whether the
 * contact is required. The open amount is the sum of the item amounts or deposits minus what has
 * been paid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ACL.ES;
using ACL.MUI.Form;
using ACL.Sys;
using BC.Billing.Order;
using BC.Location;
using BC.OrderItems;
using MainApp.Webshop.Controller.Backend.Orchestrator;

namespace MainApp.Webshop.Controller.CustomFrontends.SelfScheduling;

class SelfschedulingModule : Form
{
    public SelfschedulingModule(AggregateID<OrderItem> orderItemID, SelfSchedulingType selfSchedulingType) : base(false)
    {
        SelfSchedulingType = selfSchedulingType;
        IsRedeemVoucher = selfSchedulingType == SelfSchedulingType.VoucherRedemption;
        IsSelfPayment = selfSchedulingType == SelfSchedulingType.PaymentOnly;
        OrderItemID = orderItemID;
        // With no projection entry, a blank order with the default contact in the default language
        // is used, and OrderID is then default.
        Order = Projection<OrderProjection>.Instance[orderItemID]?.GetOrderEntry() ??
                new OrderEntry(default,
                    new OrderInfo(ContactInfo.Default(Local.DefaultLanguage).ToOrderContact(true),
                        null),
                    default!,
                    new());

        // GetOrderItemForms reads Order and IsSelfPayment, both of which are assigned above.
        OrderItems = new FormList<OrderItemEntryForm>(() => GetOrderItemForms(orderItemID));
        OrderID = Order.OrderID;

        // The contact is required except when a voucher is redeemed.
        Contact = ContactForm.FrontendContact(() => selfSchedulingType != SelfSchedulingType.VoucherRedemption);
        // Prefills the contact from the voucher item's stored contact when it has one.
        if (Projection<OrderProjection>.Instance[orderItemID]?.OrderItem is TandemVoucherOrderItem { Contact: { } contact })
            Contact.SetNewValues(contact, null);

        RegisterForms([OrderItems, Contact]);
    }
    
    private readonly AggregateID<OrderItem> OrderItemID;
    private readonly SelfSchedulingType     SelfSchedulingType;
    private readonly bool                   IsSelfPayment;
    public FormList<OrderItemEntryForm>     OrderItems { get; }

    public IEnumerable<ValidTandemOrderItemForm> ValidOrderItems
        => OrderItems.OfType<ValidTandemOrderItemForm>();

    public IEnumerable<ValidTandemOrderItemForm> Selection => GetSelections();

    public ScheduleForm?                      CurrentScheduleForm { get; set; }
    public bool                               IsRedeemVoucher     { get; }
    public ContactForm                 Contact             { get; }
    public AggregateID<Order>                 OrderID             { get; }
    public OrderEntry                         Order               { get; }

    public decimal GetTotalAmountLeftToPay(bool ignoreDeposit)
    {
        var paid = Projection<OrderProjection>.Instance[OrderID]?.PaidAmount ?? decimal.Zero;

        // If nothing is paid yet and a voucher is redeemed, the value of the valid items counts as
        // paid.
        if (paid == decimal.Zero && IsRedeemVoucher)
        {
            // In case voucher gets redeemed, but no registration is done yet
            var voucherAmount = ValidOrderItems.Select(s => s.Entry.OrderItem).OfType<IValueOrderItem>().Sum(s => s.ValueInfo.Amount.GrossAmount);
            paid += voucherAmount;
        }

        // An item whose NeededDepositAmount is above 0 adds only that deposit, unless
        // ignoreDeposit is set. An item of 200 with a deposit of 50 therefore adds 50, or 200 when
        // ignoreDeposit is set.
        var sum     = OrderItems.Sum(o => o.Entry.OrderItem is INeedDeposit need && need.NeededDepositAmount > decimal.Zero && !ignoreDeposit ? need.NeededDepositAmount : o.Amount);
        // Clamps the result at 0, so overpayment never gives a negative amount.
        return Math.Max(decimal.Zero, sum - paid);
    }
    

    private IEnumerable<OrderItemEntryForm> GetOrderItemForms(AggregateID<OrderItem> orderItemID)
    {
        
        var entry = Projection<OrderProjection>.Instance[orderItemID]!;
        if (Order is null) yield break;

        // A voucher item outside payment-only mode shows just its own form.
        if (entry?.OrderItem is TandemVoucherOrderItem && !IsSelfPayment)
        {
            yield return GetOrderItemForm(entry);
            yield break;
        }
            
        
        var items = Order.OrderItems.ToArray();
        // Voucher items are listed only in payment-only mode.
        if (!IsSelfPayment)
            items = items.Where(i => i.OrderItem is not TandemVoucherOrderItem).ToArray();

        foreach (var item in items)
            yield return GetOrderItemForm(item);
    }

    public OrderItemEntryForm GetOrderItemForm(OrderItemEntry entry)
    {
        var linkedItem = Projection<OrderProjection>.Instance[OrderItemID]?.OrderItem;
        var appt  = Projection<LocationProjection>.Instance[entry.OrderItem.OrderItemID]?.Info.Appointment ?? default;
       

        // A tandem item stays valid while it is not expired, where a default expiry counts as
        // none. Unless the linked item is a voucher, its appointment must also be unset or still
        // ahead.
        if (entry.OrderItem is BaseTandemOrderItem tandemItem)
        {
            if (linkedItem is TandemVoucherOrderItem)
            {
                if (tandemItem.GetExpiry() == default || tandemItem.GetExpiry() > Time.Today)
                    return new TandemOrderItemForm(entry, this.SelfSchedulingType);
            }
            else
            {
                if ((appt >= Time.NowLocal || appt.Date == default) && (tandemItem.GetExpiry() == default || tandemItem.GetExpiry() > Time.Today))
                    return new TandemOrderItemForm(entry, this.SelfSchedulingType);
            }


            return new InvalidOrderItemForm(entry);
        } 
        
        if (entry.OrderItem is IValueOrderItem)
            return new ValueItemForm(entry);

        return new InvalidOrderItemForm(entry);
    }

    private IEnumerable<ValidTandemOrderItemForm> GetSelections()
    {
        if (!ValidOrderItems.Any()) yield break;
        
        // With a single order item, the first valid form is taken whether or not it is ticked;
        // otherwise only ticked forms are returned.
        if (OrderItems.Count == 1)
        {
            yield return ValidOrderItems.First();
            yield break;
        }
        foreach (var form in ValidOrderItems.Where(form => form.IsSelected).ToArray()) yield return form;
    }
}
