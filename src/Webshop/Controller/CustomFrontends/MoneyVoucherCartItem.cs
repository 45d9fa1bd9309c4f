/*
 * Cart item for a money voucher whose value is either picked from configured preset amounts or
 * typed in by the customer. Both the constructor and Render read the MoneyVoucher frontend config.
 * Render lays out the recipient name fields, an optional gift message, and the send checkbox plus
 * email when the template triggers allow them. Below those it shows either the preset list or a
 * single voucher row, depending on the RenderMode field. Clicking a voucher row updates RenderMode
 * and Amount, and GetOrderItem then builds a MoneyVoucherOrderItem from the current field values.
 */
using BC.Billing.Order;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.UI.Manager;
using ACL.UI.React;
using ACL.ES;
using ACL.Sys;
using System;
using System.Linq;
using BC.Billing.ProductCatalog;
using BC.Message.Template;
using BC.Products;
using BC.Webshop.Config;

namespace MainApp.Webshop.Controller.CustomFrontends;

public class MoneyVoucherCartItem : CartItemBase
{
    /// <summary>
    /// Starts at 0, is parsed with decimal.Parse, and is validated against Config.MinimumAmount.
    /// </summary>
    protected EditField<decimal> Amount;
    protected readonly FrontendMoneyVoucherOrderItemInfo Config;
    /// <summary>
    /// Starts in Selection. Only the click handlers in RenderVoucher change it, and Render reads it
    /// to choose between the preset list and a single voucher row.
    /// </summary>
    protected MoneyVoucherRenderMode RenderMode = MoneyVoucherRenderMode.Selection;
    public MoneyVoucherCartItem() : base(
        new(),
        Projection<BC.Webshop.Config.ConfigProjection>.Instance.UiFrontendConfig.MoneyVoucher)
    {
        Amount = new(() => 0M, decimal.Parse, GetErroneousState);
        Config = Projection<BC.Webshop.Config.ConfigProjection>.Instance.UiFrontendConfig.MoneyVoucher;
    }

    private ErroneousState GetErroneousState(decimal amount)
    {
        // With a minimum of 20, an amount of 20 passes while 19.99 produces an error whose message
        // names the minimum.
        return amount >= Config.MinimumAmount
            ? ErroneousState.False
            : new ErroneousState(
                true,
                $"No lower than {Config.MinimumAmount.ToCurrencyString()}.".T(
                    $"Nicht weniger als {Config.MinimumAmount.ToCurrencyString()}")
            );
    }

    public override OrderItem GetOrderItem()
    {
        // Creates a new order item ID on every call. The contact info combines the name fields,
        // the recipient email and the session language.
        return new MoneyVoucherOrderItem(
            AggregateID<OrderItem>.Create(),
            Title,
            default,
            new VoucherInfo(
                CodeInfo.Default,
                default,
                default,
                ContactInfo.FromLimitedInfo(FirstName.Value, LastName.Value, VoucherRecipientEmail.Value,
                    null, BaseSession<Session>.Instance.Language),
                VoucherMessage.Value
            ),
            Amount.Value);
    }

    /// <summary>
    /// A money voucher always counts as one unit.
    /// </summary>
    public override int UsedTimeOrQuantity() => 1;

    /// <summary>
    /// Money vouchers have no catalog product, so the default ID is returned.
    /// </summary>
    public override AggregateID<BC.Billing.ProductCatalog.Product> GetProductID() => default;

    public override VNode? Render(Action<CartItemBase>? removeCartItem = null, int index = 0,
        Func<OrderItem>? getOrderItem = null)
    {
        // Index 0 adds no suffix; index 2 appends " 2" to the displayed names.
        var indexString = index == 0 ? null : index.ToString();
        var renderMode = Config.AllowedValues.Length > 0
            ? MoneyVoucherRenderMode.Selection
            : MoneyVoucherRenderMode.CustomAmount;

        // No location is passed to the base, so LocationID is default and GetVoucherMessageCommand
        // also resolves to the first location. This keeps the controls shown here in line with
        // when a command can be built.
        var messageTemplate = Projection<MessageTemplateProjection>.Instance.GetLocationTemplate(
            MessageKind.VoucherMessage, Projection<BC.Location.LocationProjection>.Instance.First().LocationID);
        var triggers = messageTemplate?.Info.Email.Triggers;

        return
            DOM.Row(Styles.ItemsBaseline & BasicStyles.W28C,
                DOM.Col(
                    BasicStyles.CardChild & Styles.BgPrimaryMuted & Styles.PX2 & Styles.Rounded & Styles.WFull,
                    (Config.RecipientFirstName.ShowRender || Config.RecipientLastName.ShowRender) 
                        ? DOM.Row(
                            CartStyles.NameRow,
                            Config.RecipientFirstName.ShowRender 
                                ? FirstName.Render(Config.RecipientFirstName.DisplayName, CartStyles.CartItemName) 
                                : null, 
                            Config.RecipientLastName.ShowRender 
                                ? LastName.Render(Config.RecipientLastName.DisplayName, BasicStyles.W13C) 
                                : null)
                        : null,
                    Config.GiftMessageInfo.ShowGiftMessage ? DOM.Fragment(
                        VoucherMessage.RenderTextArea(
                            Config.GiftMessageInfo.MessageDisplayName,
                            CartStyles.RecipientInput),
                        triggers is { IsDisabled: false, TriggerFromFrontend: true } ? DOM.Fragment(
                            SendVoucherMessage.Render(Config.GiftMessageInfo.SendCheckboxDisplayName),
                            VoucherRecipientEmail.Render(Config.GiftMessageInfo.EmailAddressDisplayName)
                        ) : null
                    ) : null,
                    RenderMode == MoneyVoucherRenderMode.Selection
                        ? RenderSelection(indexString, removeCartItem)
                        : RenderVoucher(Amount.Value, renderMode, indexString)
                ),
                DOM.IconButton(DOM.IconButtonType.Delete, () => removeCartItem?.Invoke(this))
            );
    }

    protected virtual VNode RenderVoucher(decimal amount, MoneyVoucherRenderMode renderMode, string? indexString = null)
    {
        // Branches on the field RenderMode, not on the renderMode parameter. The parameter only
        // decides what the row shows and which mode a click selects.
        if (RenderMode == MoneyVoucherRenderMode.CustomAmount)
        {
            return
                DOM.Row(
                    CartStyles.MoneyVoucher & Styles.PT0,
                    () => { RenderMode = renderMode; Amount.Value = RenderMode switch { MoneyVoucherRenderMode.Selection => 0m, _ => amount }; },
                    DOM.Text("Set Your Amount ( $ ):", CartStyles.Text & Styles.FontBold & Styles.MRAuto),
                    Amount.Render("", BasicStyles.W5C)
                );
        }
        else
        {
            // Trim drops the trailing space when indexString is null.
            var displayName = $"{Config.DisplayName} {indexString}".Trim();
            var shownCustomName = $"{Config.CustomDisplayName} {indexString}".Trim();
            return
                DOM.Row(
                    CartStyles.MoneyVoucher & Styles.GenericHover,
                    () => { RenderMode = renderMode; Amount.Value = RenderMode switch { MoneyVoucherRenderMode.Selection => 0m, _ => amount }; },
                    renderMode == MoneyVoucherRenderMode.CustomAmount
                        ? DOM.Text(shownCustomName, CartStyles.Text & Styles.FontBold)
                        : DOM.Fragment(
                            DOM.Text(displayName, CartStyles.Text & Styles.FontBold),
                            DOM.Text(amount.ToCurrencyString(), CartStyles.Text & Styles.MLAuto & Styles.FontBold)
                        )
                );
        }
    }

    protected virtual VNode RenderSelection(string? indexString, Action<CartItemBase>? removeItem)
    {
            // Renders one FixedAmount row per allowed value, plus a custom row starting at
            // MinimumAmount when ShowCustomAmount is set. With no allowed values, only that custom
            // row can appear.
            return
                DOM.Col(
                    Styles.P4,
                    DOM.H4($"{Config.DisplayName} {indexString}".Trim()),
                    DOM.Fragment(
                    Config.AllowedValues.Select(price =>
                        RenderVoucher(price, MoneyVoucherRenderMode.FixedAmount)
                    )),
                    Config.ShowCustomAmount ? RenderVoucher(Config.MinimumAmount, MoneyVoucherRenderMode.CustomAmount) : null
                );
    }

    /// <summary>
    /// Selection shows the preset list, FixedAmount means a preset was picked, and CustomAmount
    /// shows the amount input.
    /// </summary>
    protected enum MoneyVoucherRenderMode
    {
        Selection,
        FixedAmount,
        CustomAmount,
    }
}
