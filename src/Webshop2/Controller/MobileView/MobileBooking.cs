/*
 * Base for mobile booking views: payment is hidden and customer details are shown. Rendering
 * always hides the quantity hover. The checkout button becomes a send-link button shown only when
 * there are tickets and neither the contact nor the tickets have errors.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using BC.Products;
using BC.Webshop;
using MainApp.Webshop.Controller.CustomFrontends;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.UI.React;

namespace MainApp.Webshop2.Controller.MobileView;

internal abstract class BaseMobileBooking : BaseBooking
{
    public override bool ShowPaymentRender => false;
    public override bool ShowCustomerRender => true;

    protected BaseMobileBooking(ShopType shopType, VoucherType ticketType) : base(shopType, ticketType)
    {
    }

    public override VNode Render(bool hideQuantityHover = false)
    {
        // The caller's argument is ignored; true is always passed on.
        return base.Render(true);
    }

    protected override VNode? RenderButtons()
    {
        if (!Tickets.Any()) return null;
        return ContactOrAccount.HasErrors || Tickets.HasErrors
            ? null
            : DOM.Div(
                CartStyles.CheckoutButton & CartStyles.ButtonBackground & BaseMobileBooking.MarkerStyle, SendLink,
                Translation.SendLink);
    }

    /// <summary>
    /// The default action carries no command; subclasses override it to do the sending.
    /// </summary>
    protected virtual CommandAction SendLink() => new();
}
