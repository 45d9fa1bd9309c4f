/*
 * A booking frontend for tandem tickets and money vouchers with its own visuals. The cart is a
 * headed list of items, each preceded by a separator line, and a coupon row shows the total
 * including tax. Each tandem item finds its camera option group once, when it is built, through
 * the product catalog and the package-group projection. It uses that group to price the camera
 * option buttons, which the shared package selection draws with this class's row and button
 * renderers. The file also holds a custom money voucher picker and a calendar header with month
 * arrows.
 */
using static ACL.MUI.DOM;
using ACL.UI.React;
using System;
using BC.Products;
using ACL.ES;
using BC.Package.PackageGroup;
using BC.Webshop;
using BC.Webshop.Config;
using ACL.Sys;
using Location = BC.Location.Location;
using BaseTandemOrderItem = BC.OrderItems.BaseTandemOrderItem;
using Translation = BC.Webshop.Translation;
using ACL.MUI;
using ACL.Units;
using System.Linq;
using MainApp.Webshop.Controller.CustomFrontends.Sysavia;
using static ACL.MUI.Components.CalendarComponent;
using ACL.MUI.Components;
using MainApp.Webshop.Controller.CustomFrontends.TandemSkyDive;
using ACL.MUI.Form;
using BC.Billing.Order;
using BC.Package;
using ACL.UI;
using BC.Billing.ProductCatalog;

namespace MainApp.Webshop.Controller.CustomFrontends.TakeOff;

public class TakeOffBooking : BaseBooking
{
    public TakeOffBooking(ShopType shopType, VoucherType voucherType) : base(shopType, voucherType){}

    public override bool ShowPaymentRender => Tickets.Any();

    public override bool ShowCustomerRender => Tickets.Any();

    /// <summary>
    /// Tandem items get Tickets.Remove as their removal callback. Any shop type other than Tandem
    /// or MoneyVoucher throws NotImplementedException.
    /// </summary>
    protected override CartItemBase GetSelection(LocalDateTime dateTime) => Type switch
    {
        ShopType.Tandem => new TakeOffTandemCartItem(PriceAdjustingItemsForm,dateTime, Tickets.Remove,
            SelectedLocation.Value, TicketType),
        ShopType.MoneyVoucher => new TakeOffMoneyVoucherCartItem(),
        _ => throw new NotImplementedException()
    };

    protected override VNode RenderTicketsWithSelection()
    {
        // Returning null keeps the product-choice heading from showing over an empty cart.
        if (!Tickets.Any())
            return null;
        
        return DOM.Div(CartStyles.TicketSelectionContainer,
            DOM.H3(Translation.ProductChoice, CartStyles.Headline & MarkerStyle),
            DOM.Fragment(Tickets.Select( RenderTicket
            )).WithKey(CartKey)
        );
    }
    
    public override VNode RenderCouponInput()
    {
        // With an empty cart there is no coupon field and no total.
        if (!Tickets.Any() || !ShowCustomerRender)
            return null;
        
        return DOM.Row(
            Coupon.Render(Translation.TakeOffCoupon, CartStyles.TakeOffCodeInput).WithCustomStyle("margin-top: 2rem;"),
            DOM.Text("Ok", CartStyles.TakeOffOkBtn),
            DOM.Div(
                DOM.Text(Translation.TotalInclTax, CartStyles.TakeOffTotalAmountText),
                DOM.Text(TotalTicketAmount.ToCurrencyString(), CartStyles.TakeOffTotalAmount)
            )
        );
    }

    private VNode RenderTicket(CartItemBase cartItem, int index) =>
        DOM.Div(DOM.Div(CartStyles.Line & CartStyles.WithMargin), cartItem.Render((clickedCartItem) => Tickets.Remove(clickedCartItem), index));

    public class TakeOffTandemCartItem : TandemCartItem
    {
        readonly Action<TakeOffTandemCartItem> RemoveItem;

        /// <summary>
        /// Null when the product is not a JumpProductInfo or no package group is found. The button
        /// prices then show "-".
        /// </summary>
        CameraOptionGroupInfo CameraOptionGroupInfo;

        public TakeOffTandemCartItem(FrontendForms.PriceAdjustingItemsForm priceAdjustingItemsForm, 
            LocalDateTime dateTime, Action<TakeOffTandemCartItem> removeItem,
            AggregateID<Location> airfieldID, VoucherType voucherType, AggregateID<Product> productID = default, Altitude? altitude = null) :
            base(priceAdjustingItemsForm, airfieldID, voucherType, voucherType.GetFrontendConfig(), false, altitude, productID)
        {
            DateTime = dateTime;
            this.RemoveItem = removeItem;
            
            // If the catalog entry is missing or is not a jump product, the ID falls back to
            // default before the package-group lookup.
            var packageGroupID = (Projection<ProductCatalogProjection>.Instance[GetProductID()]?.Product as JumpProductInfo)?.PackageGroupID ?? default;
            var packageGroup = Projection<PackageGroupProjection>.Instance[packageGroupID];
            CameraOptionGroupInfo = packageGroup?.CameraOptionGroupInfo;
        }

        /// <summary>
        /// The ticket label is a fixed literal, while the voucher label and the fallback label come
        /// from translations.
        /// </summary>
        string GetTitle() => VoucherType switch
        {
            VoucherType.Ticket => "Ticket",
            VoucherType.Voucher => Translation.Voucher,
            _ => Translation.Item
        };
        
        public override VNode Render(Action<CartItemBase> removeCartItem = null, int index = 0, Func<OrderItem> getOrderItem = null)
        {
            // Items whose order item is not a BaseTandemOrderItem render nothing.
            var orderItem = (GetOrderItem() as BaseTandemOrderItem);

            if (orderItem == null)
                return null;

            // The headline price is the gross of the first sub-amount. When SubAmounts is null or
            // empty, FirstOrDefault gives null and the item's total gross is used instead. The
            // subtotal at the bottom always shows the total gross.
            var price = orderItem.ValueInfo.SubAmounts?.FirstOrDefault()?.PriceInfo.GrossAmount 
                         ?? orderItem.ValueInfo.Amount.GrossAmount;

            return DOM.Div(
                CartStyles.TakeOffCartItem,
                DOM.H4($"{index + 1}. {GetTitle()}", CartStyles.TakeOffTicketCounter),
                DOM.Row(
                    DOM.Text(Title, CartStyles.TakeOffText),
                    DOM.Text(price.ToCurrencyString(), CartStyles.TakeOffText & Styles.FloatRight)
                ),
                DOM.Text(Translation.ChooseYourOptions, CartStyles.TakeOffText & CartStyles.Bold & CartStyles.Left),
                
                PackageSelection.RenderSelectionFrontend(price, new PackageSelection.CameraOptionRenderOverride(
                    null,
                    new PackageSelection.PackageSelectionButtonRenderOverride(RenderButton),
                    RenderRow)),
                RenderNameInput(),
                DOM.Row(
                    CartStyles.MarginTop1,
                    DOM.Text($"{T.SubTotal} {index + 1}", CartStyles.TakeOffText),
                    DOM.Text(orderItem.ValueInfo.Amount.GrossAmount.ToCurrencyString(), CartStyles.TakeOffText & Styles.FloatRight & CartStyles.Bold)
                )
            );
        }

        public override int UsedTimeOrQuantity() => 1;

        /// <summary>
        /// An unknown mode gives a null title, so the row shows only its buttons.
        /// </summary>
        static VNode RenderRow(PackageSelection.RowMode mode, VNode buttons)
        {
            InternationalString title = mode switch
            {
                PackageSelection.RowMode.HandCam => Translation.HandCameraMultiLine,
                PackageSelection.RowMode.OutsideCam => Translation.OutsideCameraMultiLine,
                PackageSelection.RowMode.AllInOne => Translation.AllInclusive,
                _ => null
            };

            return DOM.Row(
                CartStyles.CameraOptionFormRow,
                DOM.Text(title, CartStyles.TakeOffOptionText),
                buttons
            );
        }

        VNode RenderButton(bool isActive, bool isDisabled, Action onClick, CamProps c)
        {
            var style = CartStyles.TakeOffCartOption;
            
            string bannerText = null;
            
            // A full option set replaces the base style with the all-inclusive style. The other
            // packages keep the base style and may add the big style.
            if (c.HasAllOptions)
            {
                bannerText = "Unlimited-Package";
                style = CartStyles.TakeOffCartOptionAllInc;
            }
            else
            {
                // Outside-cam is checked first. A selection with every outside-cam and every
                // hand-cam option, but not all options, is labelled "Premium-Package".
                if (c.HasAllOutsideCamOptions)
                    bannerText = "Premium-Package";
                else if (c.HasAllHandCamOptions)
                    bannerText = "Basic-Package";

                // Both hand-cam and outside-cam packages are enlarged. A partial selection gets no
                // banner and normal size.
                if (c.HasAllHandCamOptions || c.HasAllOutsideCamOptions)
                    style &= CartStyles.TakeOffCartOptionBig;
            }

            var activeStyle = isActive ? MarkerStyles.Selected : null;
            // "-" is shown when there is no camera group or no price for this selection.
            var price = CameraOptionGroupInfo?.CameraPriceInfo.GetPriceForCamSelection(c)
                            ?.GetCurrentPrice().GrossAmount.ToCurrencyString() ?? "-";

            // The pointer cursor is added only for enabled buttons. The click handler is attached
            // either way.
            return DOM.Div(style & activeStyle &  (isDisabled ? null : ACL.NUI.Styles.CursorPointer),
                onClick,
                DOM.Text(c.GetButtonTitle(), CartStyles.TakeOffText & activeStyle),
                DOM.Text(price, CartStyles.TakeOffText & activeStyle),
                DOM.Text(bannerText, CartStyles.TakeOffBanner)
            );
        }
    }

    public class TakeOffMoneyVoucherCartItem : MoneyVoucherCartItem
    {
        protected override VNode RenderVoucher(decimal amount, MoneyVoucherRenderMode renderMode, string indexString = null)
        {   
            // The row is marked when the voucher's current Amount equals this option's amount. For
            // example, after clicking the 50 option, that row is marked.
            var selected = Amount.Value == amount ? MarkerStyles.Selected : null;
            
            // This checks the item's current RenderMode, not the renderMode argument. While custom
            // mode is active, the call returns the editable amount field followed by the
            // configured currency.
            if (RenderMode == MoneyVoucherRenderMode.CustomAmount)
            {
                return DOM.Row(CartStyles.TakeOffCustomMoneyVoucher,
                    DOM.Text($"{T.Amount}: "), 
                    Amount.Render("", BasicStyles.W5C & Styles.FloatRight),
                    DOM.Text(Projection<ConfigProjection>.Instance.GeneralConfig.Currency));
            }
            
            return DOM.Row(CartStyles.TakeOffMoneyVoucher & selected,
                () =>
                {
                    RenderMode = renderMode;
                    // Choosing the custom option resets Amount to zero so the user can type a
                    // value. A preset option copies its own amount.
                    Amount.Value = RenderMode == MoneyVoucherRenderMode.CustomAmount ? decimal.Zero : amount;
                },
                renderMode == MoneyVoucherRenderMode.CustomAmount ? 
                    DOM.Text(Translation.CustomMoneyVoucher, CartStyles.Text) : 
                    DOM.Fragment(DOM.Text(Translation.MoneyVoucher, CartStyles.Text), DOM.Text(amount.ToCurrencyString(), CartStyles.Text & BasicStyles.FloatRight))
            );
        } 
    }

    public class TakeOffCalendarPartRenderer : CalendarPartRenderer
    {
        public override Style CalendarStyle => CartStyles.TakeOffCalendar;
        public override VNode RenderHeader(DateOnly someDayInCurrentMonth, Action<int> addMonths)
        {
            VNode GetIcon(string icon, int direction)
            {
                // Only the backward arrow (direction -1) gets GetDisabledStyle. The forward arrow
                // is never styled as disabled.
                Style monthBtnStyle = direction < 1 ? GetDisabledStyle(someDayInCurrentMonth): null;

                return DOM.Div(CalendarMarkerStyles.CalendarHeadIcon & monthBtnStyle, () =>
                {
                    // A backward click goes through OnClickBackwardsInTime. A forward click moves
                    // ahead by direction, which is 1.
                    if(direction < 0)
                        OnClickBackwardsInTime(someDayInCurrentMonth, addMonths);
                    else
                        addMonths(direction);
                },
                    DOM.Icon(icon));
            }

            return DOM.Row(
                CalendarMarkerStyles.CalendarHead,
                GetIcon("fas fa-caret-left", -1),
                DOM.Text(someDayInCurrentMonth.ToString("MMMM"), CalendarMarkerStyles.CalendarHeadText),
                GetIcon("fas fa-caret-right", 1)
            );
        }

        public override VNode RenderDay(DateOnly date, Style appliedMarkerStyles, Action<DateOnly>? onclick)
        {
            return DOM.Div(
            DOM.Text(date.ToString("dd"), appliedMarkerStyles, () => { onclick?.Invoke(date); })
            );
        }
    }
}
