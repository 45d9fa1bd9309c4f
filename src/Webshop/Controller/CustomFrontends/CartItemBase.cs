/*
 * Base form for one shopping-cart entry. The constructor wires up the recipient name fields, the
 * optional gift-message fields and a fresh OrderItemID. Subclasses supply the order item, product
 * ID and quantity, and the shared members build on those. Render draws a default card row unless a
 * subclass supplies SiteSpecificRender. GetVoucherMessageCommand turns the gift-message fields
 * into an email command, but only when the customer asked for it and the location's
 * voucher-message template allows frontend triggers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BC.Billing.Order;
using BC.Billing.Payment;
using BC.Webshop.Email;
using BC.Webshop.Email.Command;
using BC.Webshop.Config;
using BC.Location;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.UI.Manager;
using ACL.UI.React;
using ACL.ES;
using ACL.MQ;
using ACL.Sys;
using ACL.Units;
using BC.Billing.ProductCatalog;
using BC.Message.Template;
using BC.Products;

namespace MainApp.Webshop.Controller.CustomFrontends;

public abstract class CartItemBase : Form
{
    protected readonly EditField<string> FirstName;
    protected readonly EditField<string> LastName;
    protected readonly EditField<string> VoucherMessage;
    protected readonly BoolEditField SendVoucherMessage;
    protected readonly EditField<string> VoucherRecipientEmail;
    protected readonly FrontendForms.PriceAdjustingItemsForm PriceAdjustingItemsForm;

    public abstract OrderItem? GetOrderItem();
    public abstract AggregateID<BC.Billing.ProductCatalog.Product> GetProductID();
    public abstract int UsedTimeOrQuantity();

    public AggregateID<BC.Location.Location> LocationID { get; }
    public AggregateID<OrderItem> OrderItemID { get; }

    public BasicFrontendOrderItemInfo Config { get; }
    
    public virtual string SiteIdentity { get; }

    protected virtual LocalizableString Title { get; }

    public LocalDateTime DateTime { get; init; }

    public DateOnly Date => DateTime.Date;
    public TimeOnly Time => DateTime.Time;

    /// <summary>
    /// Null keeps the default row in Render. A subclass can return a function whose non-null result
    /// replaces the whole default layout.
    /// </summary>
    protected virtual Func<VNode>? SiteSpecificRender => null;

    public CartItemBase(
        FrontendForms.PriceAdjustingItemsForm priceAdjustingItemsForm,
        BasicFrontendOrderItemInfo config,
        string? siteIdentity = null,
        AggregateID<BC.Location.Location> locationID = default) : base(true)
    {
        PriceAdjustingItemsForm = priceAdjustingItemsForm;
        Config = config;
        // SiteIdentity is never null afterwards: a null argument becomes an empty string.
        SiteIdentity = siteIdentity ?? string.Empty;
        // conf is null when config is any other info type, and then both name fields are optional.
        var conf = config as WebshopFrontendOrderItemInfo;
        FirstName = new(() => null, s => s, s => GetNameErroneousState(s, conf?.RecipientFirstName.MakeItMandatory ?? false));
        LastName = new(() => null, s => s, s => GetNameErroneousState(s, conf?.RecipientLastName.MakeItMandatory ?? false));
        Title = config.DisplayName;
        VoucherMessage = new(() => null, s => s, null);
        SendVoucherMessage = new(() => false, null);
        VoucherRecipientEmail = new(() => null, s => s, null);
        LocationID = locationID;
        // Created once per instance, so every voucher trigger built from this item carries the
        // same ID.
        OrderItemID = AggregateID<OrderItem>.Create();
    }

    public ICommand? GetVoucherMessageCommand(AggregateID<Order> orderID)
    {
        // An unset location falls back to the first location in LocationProjection.
        var locationID = LocationID == default 
            ? Projection<LocationProjection>.Instance.First().LocationID
            : LocationID;
        var messageTemplate = Projection<MessageTemplateProjection>.Instance.GetLocationTemplate(
            MessageKind.VoucherMessage, locationID);
        var triggers = messageTemplate?.Info.Email.Triggers;
        // Returns null when the checkbox is off, when the email is blank or whitespace, or when
        // the template or its triggers are missing, disabled or not frontend-triggered. A null
        // triggers value fails the property pattern, so past this point messageTemplate is known
        // to be non-null.
        if (!SendVoucherMessage.Value ||
            string.IsNullOrWhiteSpace(VoucherRecipientEmail.Value) ||
            triggers is not { IsDisabled: false, TriggerFromFrontend: true })
            return null;

        return new TriggerEmailToVoucherRecipient(
            AggregateID<Email>.Create(),
            new VoucherMessageTrigger(messageTemplate!.MessageTemplateID, VoucherRecipientEmail.Value, orderID, OrderItemID));
    }

    protected ErroneousState GetNameErroneousState(string? s, bool mandatory)
    {
        // The non-short-circuit & evaluates both flags. Errors are checked only when HideErrors is
        // false and the field is mandatory, so an optional name always yields
        // ErroneousState.False.
        return !HideErrors & mandatory ? ErroneousState.NoWhiteSpaceString(s) : ErroneousState.False;
    }

    /// <summary>
    /// Yields zero or one item; a null GetOrderItem gives an empty sequence. Subclasses with
    /// several items override this.
    /// </summary>
    public virtual IEnumerable<OrderItem> GetOrderItems() =>
        GetOrderItem()?.Yield() ?? [];

    public virtual VNode? Render(
        Action<CartItemBase>? removeCartItem = null, 
        int index = 0,
        Func<OrderItem>? getOrderItem = null)
    {
        var orderItem = GetOrderItem();
        // Only value items get an amount, formatted "N2" in the current culture, so 1234.5 becomes
        // "1,234.50" under en-US. Other items show null text.
        var amount = orderItem is IValueOrderItem valueItem ? valueItem.ValueInfo.Amount.GrossAmount.ToString("N2") : null;
        if (orderItem == null)
            return null;

        // Without removeCartItem no "x" control is rendered; clicking it passes this cart item to
        // the callback.
        return SiteSpecificRender?.Invoke() ?? 
               DOM.Row(
                   BasicStyles.CardChild,
                   ACL.UI.React.DOM.Text(orderItem.Text, CartStyles.CartItemTitle),
                   ACL.UI.React.DOM.Text(amount, CartStyles.CartItemAmount),
                   removeCartItem == null?null:ACL.UI.React.DOM.Text("x", CartStyles.DeleteButton, () => removeCartItem(this))
               );
    }
}
