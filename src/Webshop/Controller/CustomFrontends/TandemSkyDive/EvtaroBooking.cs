/*
 * A tandem-only booking frontend: the constructor fixes the shop type to Tandem. Each picked date
 * becomes one tandem cart item bound to the selected location and ticket type. The cart lists the
 * items, numbering them only when there are several. Payment and customer sections show only when
 * the cart is not empty. Two static helpers build edit and delete icon buttons with the same
 * style.
 */
using AngleSharp.Dom;
using System;
using System.Collections.Generic;
using System.Linq;
using ACL.MUI;
using static ACL.MUI.DOM;
using ACL.Sys;
using ACL.UI.React;
using BC.Products;
using ACL.ES;
using ACL.MUI.Components;
using ACL.MUI.Form;
using static MainApp.Webshop.Controller.CustomFrontends.FrontendForms;
using MainApp.Webshop.Controller.CustomFrontends.TakeOff;
using BC.Billing.Order;
using MainApp.Webshop.Controller.CustomFrontends;
using ACL.TemplateEngine;
using BC.Webshop;
using BC.Billing.ProductCatalog;
using BC.Webshop.Config;
using BC.Package.PackageGroup;
using NetTopologySuite.Geometries;
using BC.Location;
using NetTopologySuite.Utilities;
using ACL.Units;
using static ACL.MUI.Components.CalendarComponent;
using Newtonsoft.Json.Linq;
using BC.Package;
using PhoneNumbers;
using OrderItem = BC.Billing.Order.OrderItem;

namespace MainApp.Webshop.Controller.CustomFrontends.TandemSkyDive;

public class EvtaroBooking : BaseBooking
{
    /// <summary>
    /// Always Tandem, so GetSelection's other branch throws when reached.
    /// </summary>
    public EvtaroBooking(VoucherType ticketType) : base(ShopType.Tandem, ticketType)
    {
    }
    
    protected override VNode RenderTicketsWithSelection()
    {
        return DOM.Div(
            DOM.Fragment(
                Tickets.Select((s, index) => s.Render(ci => Tickets.Remove(ci),
                    Tickets.Count <= 1 ? 0 : index + 1))
            )).WithKey(CartKey);
    }

    protected override CartItemBase GetSelection(LocalDateTime dateTime){
        return Type switch
        {
            ShopType.Tandem => new EVTAROTandemCartItem(PriceAdjustingItemsForm,dateTime, Tickets.Remove,
                SelectedLocation.Value, TicketType),

            _ => throw new NotImplementedException()
        };
    }

    public override bool ShowPaymentRender => Tickets.Any();
    
    public override bool ShowCustomerRender => Tickets.Any();

    /// <summary>
    /// Uses the same button style as TrashIcon, with only the icon differing.
    /// </summary>
    public static VNode ChangeIcon(Action onclick) => 
        DOM.IconButton(Icon.EDIT, onclick, CartStyles.DeleteButton,null, true);
    
    public static VNode TrashIcon(Action onclick) => 
        DOM.IconButton(Icon.DELETE, onclick, CartStyles.DeleteButton,null, true);
}
