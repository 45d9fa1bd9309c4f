/*
 * Drives the DaltaTra booking flow on top of BaseBooking. For Tandem and TallaLor shops it creates
 * one DaltaTraTandemCartItem per selection and renders the selected tickets, each under its own
 * numbered heading. Payment and customer sections stay hidden until at least one ticket exists.
 * Each cart item gets a callback that removes it from Tickets, so the list and the rendered cart
 * stay in step.
 */
using System;
using System.Linq;
using ACL.ES;
using ACL.MUI;
using ACL.Sys;
using static ACL.Sys.Log;
using ACL.UI.Manager;
using ACL.UI.React;
using BC.Location;
using BC.OrderItems;
using BC.Package.PackageGroup;
using BC.Products;
using BC.Webshop.Config;
using BC.Webshop.Helpers;
using MainApp.Webshop.Controller.CustomFrontends.Solbeno;
using static ACL.MUI.DOM;

namespace MainApp.Webshop.Controller.CustomFrontends.DaltaTra;

public class DaltaTraBooking : BaseBooking
{
    public DaltaTraBooking(ShopType shopType, VoucherType voucherType) : base(shopType, voucherType)
    {
    }

    /// <summary>
    /// Payment and customer sections stay hidden while Tickets is empty.
    /// </summary>
    public override bool ShowPaymentRender => Tickets.Any();
    public override bool ShowCustomerRender => Tickets.Any();

    protected override CartItemBase GetSelection(LocalDateTime dateTime)
    {
        // Any other shop type throws, so this booking class only supports Tandem and TallaLor
        // shops.
        return Type switch
        {
            ShopType.Tandem or ShopType.TallaLor => new DaltaTraTandemCartItem(
                PriceAdjustingItemsForm, dateTime, s => Tickets.Remove(s), SelectedLocation.Value, TicketType,
                TicketType.GetFrontendConfig()),
            _ => throw new System.NotImplementedException()
        };
    }

    protected override VNode RenderTicketsWithSelection()
    {
        // Returning null renders nothing, so an empty cart shows no headline either.
        if (!Tickets.Any())
            return null;

        return Div(CartStyles.TicketSelectionContainer,
            DOM.H3(BC.Webshop.Translation.ProductChoice, CartStyles.Headline & MarkerStyle),
            Fragment(Tickets.Select((cartItem, index) => Div(
                DOM.H4($"{ToTicketType(cartItem)} {index + 1}", CartStyles.SubHeadline & CartStyles.Text & MarkerStyle),
                cartItem.Render(s => Tickets.Remove(s))))
            )).WithKey(CartKey);

        static string ToTicketType(CartItemBase cartItem)
        {
            if (cartItem is not TandemCartItem tandemCartItem)
                return BC.Webshop.Translation.Item;

            // Ticket uses a fixed English word rather than a translation. Non-tandem items and
            // other voucher types fall back to the generic item label.
            return tandemCartItem.VoucherType switch
            {
                VoucherType.Ticket  => "Ticket",
                VoucherType.Voucher => BC.Webshop.Translation.Voucher,
                _                   => BC.Webshop.Translation.Item
            };
        }
    }

   

    public class DaltaTraTandemCartItem : TandemCartItem
    {
        private readonly Action<DaltaTraTandemCartItem> RemoveItem;

        public DaltaTraTandemCartItem(FrontendForms.PriceAdjustingItemsForm priceAdjustingItemsForm, LocalDateTime dateTime,
            Action<DaltaTraTandemCartItem> removeItem, AggregateID<Location> airfieldID,
            VoucherType voucherType, WebshopFrontendOrderItemInfo config) : base(priceAdjustingItemsForm, airfieldID,
            voucherType,
            config)
        {
            DateTime = dateTime;
            RemoveItem = removeItem;
        }

        /// <summary>
        /// Each item counts as a single unit, whatever its date.
        /// </summary>
        public override int UsedTimeOrQuantity()
        {
            return 1;
        }
    }
}
