/*
 * Tandem-only booking frontend: the payment and customer sections appear only once the cart holds
 * a ticket, and a deposit applies only to video tandem vouchers. Each date selection becomes a
 * cart item tied to the chosen location and voucher type, counted as one unit. Tickets are listed
 * with numbers starting at 1, each with its own remove action.
 */
using System.Linq;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.React;
using ACL.Units;
using BC.Location;
using BC.Products;
using BC.Webshop;
using BC.Webshop.Config;

namespace MainApp.Webshop.Controller.CustomFrontends.ValviTro;

public class TelmerioBooking(VoucherType ticketType) : BaseBooking(ShopType.Tandem, ticketType)
{
    public override bool ShowPaymentRender => Tickets.Any();
    public override bool ShowCustomerRender => Tickets.Any();

    public override bool UseDeposit => TicketType is VoucherType.TandemVideo;

    /// <summary>
    /// Only the Tandem shop type is handled; any other Type throws.
    /// </summary>
    protected override CartItemBase GetSelection(LocalDateTime dateTime) =>
        Type switch
        {
            ShopType.Tandem => new TelmerioCartItem(PriceAdjustingItemsForm, dateTime, Tickets.Remove, SelectedLocation.Value, TicketType,
                TicketType.GetFrontendConfig()),
            _ => throw new NotImplementedException()
        };

    protected override VNode RenderTicketsWithSelection()
    {
        if (!Tickets.Any())
            return null;
        return DOM.Div(CartStyles.TicketSelectionContainer,
            DOM.H3(Translation.ProductChoice, CartStyles.Headline & MarkerStyle),
            DOM.Fragment(Tickets.Select((s, index) =>
                DOM.Div(DOM.H4($"Ticket {index + 1}", CartStyles.SubHeadline & CartStyles.Text & MarkerStyle),
                    s.Render(Tickets.Remove)))
            )).WithKey(CartKey);
    }

    public class TelmerioCartItem : TandemCartItem
    {
        private readonly Action<CartItemBase> RemoveItem;
        /// <summary>
        /// Each item counts as one unit, whatever its date.
        /// </summary>
        public override int UsedTimeOrQuantity() => 1;

        public TelmerioCartItem(FrontendForms.PriceAdjustingItemsForm priceAdjustingItemsForm, LocalDateTime dateTime,
            Action<CartItemBase> removeItem, AggregateID<Location> airfieldID, VoucherType voucherType,
            WebshopFrontendOrderItemInfo config)
            : base(priceAdjustingItemsForm, airfieldID, voucherType, config, voucherType is VoucherType.TandemVideo)
        {
            DateTime = dateTime;
            RemoveItem = removeItem;
        }
    }
}
