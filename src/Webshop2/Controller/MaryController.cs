/*
 * Mobile booking controller for the Tandem shop type that turns a chosen date into a Telmerio cart
 * item and renders the selected tickets under a product-choice heading.
 */
using System;
using System.Linq;
using BC.Billing.ProductCatalog;
using BC.Products;
using BC.Webshop;
using MainApp.Webshop;
using MainApp.Webshop.Controller.CustomFrontends;
using static MainApp.Webshop.Controller.CustomFrontends.ValviTro.TelmerioBooking;
using MainApp.Webshop2.Controller.MobileView;
using ACL.ES;
using ACL.MUI;
using ACL.Sys;
using ACL.UI.React;
using static ACL.MUI.DOM;

namespace MainApp.Webshop2.Controller;

/// <summary>
/// Mobiles View for Tandem 
/// </summary>
internal class MaryController : BaseMobileBooking
{
    
    public MaryController(VoucherType ticketType) : base(ShopType.Tandem, ticketType)
    {
    }

    /// <summary>
    /// Only ShopType.Tandem is handled and any other Type throws. The new item gets Tickets.Remove
    /// as its removal callback, along with the selected location, ticket type and that ticket
    /// type's frontend config.
    /// </summary>
    protected override CartItemBase GetSelection(LocalDateTime dateTime)
    {
        return Type switch
        {
            ShopType.Tandem => new TelmerioCartItem(PriceAdjustingItemsForm, dateTime,
                (Action<CartItemBase>)Tickets.Remove,
                SelectedLocation.Value, TicketType, TicketType.GetFrontendConfig()),
            _ => throw new NotImplementedException()
        };
    }

    protected override VNode? RenderTicketsWithSelection()
    {
        // Returns null when the cart is empty, so no heading is rendered.
        if (!Tickets.Any()) return null;
        return DOM.Div(CartStyles.TicketSelectionContainer, DOM.H3(Translation.ProductChoice, CartStyles.Headline & BaseBooking.MarkerStyle),
            DOM.Fragment(
                Tickets.Select(RenderTicket))).WithKey(CartKey);
    }

    /// <summary>
    /// The index is zero-based, so the first ticket is labelled 1.
    /// </summary>
    private VNode RenderTicket(CartItemBase s, int index) => DOM.Div(
                    $"{Translation.Ticket} {index + 1}".H4(CartStyles.SubHeadline & CartStyles.Text & BaseBooking.MarkerStyle),
                    s.Render(Tickets.Remove));
}
