/*
 * Builds a refund form for an order: one sub-form per order item lets the user tick items and set
 * how many units to cancel, and a payout choice (none, cash or account balance) decides whether
 * money is returned. On Refund, every ticked and valid item yields a full cancellation or a
 * reduced-quantity change, and these are batched with an invoice request. The third callback given
 * to CommandAction then sends the chosen payout's command and closes the form, while the second
 * callback only closes it. The file also declares a style class for order containers.
 */
using ACL.CSS;
using ACL.ES;
using ACL.MUI.Form;
using ACL.MUI;
using ACL.UI.React;
using static ACL.MUI.DOM;
namespace MainApp.Manifest.Controller.SharedViews.Order;

internal class OrderForm : Form<BC.Billing.Order.OrderEntry>
{
    /// <summary>
    /// Built from order.OrderItems and registered with RegisterForms in the constructor.
    /// </summary>
    private readonly FormList<OrderItemForm> Items;
    private readonly BasePayout[] Payouts;
    /// <summary>
    /// Stays null until a payout checkbox is ticked. The Refund button receives the flag
    /// "SelectedPayout is not null".
    /// </summary>
    private BasePayout? SelectedPayout;

    public OrderForm(BC.Billing.Order.OrderEntry order) : base(order, false, false)
    {
        Items = new FormList<OrderItemForm>(() => order.OrderItems.Select(e => new OrderItemForm(e)));

        // Array order sets the checkbox order. AccountPayout is listed only when its CanBeSelected
        // finds an account.
        Payouts = [new NoPayout(), new CashPayout(order), new AccountPayout(order)];

        RegisterForms(Items);
    }

    public VNode Render(Action closeForm)
    {
        // With nothing ticked, the payout choices and payout details are hidden, but
        // SelectedPayout keeps its value.
        var noItemSelected = !Items.Any(i => i.IsSelected.Value);

        return Col(BasicStyles.CardChild & Styles.Relative & Styles.WFull & Styles.MaxW2Xl,
            IconButton(IconButtonType.EscapeKey, closeForm, Styles.Absolute & Styles.Top0 & Styles.Right0),

            Fragment(Items.Select(i => i.Render())),

            Row(BasicStyles.AlignItemsBaseline & Styles.MT4,
                Button(BC.Tr.Refund, ButtonType.Danger, () => DeleteOrderItems(closeForm),
                    SelectedPayout is not null, Size.Mini),
                noItemSelected ? null
                    : Row(Styles.ItemsBaseline,
                    H3($"{BC.Tr.Refund}:", Styles.ML12),
                    Fragment(Payouts.Where(p => p.CanBeSelected).Select(p => CheckBox(p.Caption, () => SelectedPayout == p,
                                                            _ => SelectedPayout = p))))
            ),
            noItemSelected ? null : SelectedPayout?.Render());
    }

    private CommandAction DeleteOrderItems(Action closeForm)
    {
        // Items that are unticked or invalid give null and are dropped by WhereNotNull.
        // RequestInvoice is always appended, so the batch always holds at least one command.
        var commands = Items.Select(f => f.CancelOrChangeCommand()).WhereNotNull()
                            .Append(new BC.Billing.Order.Command.RequestInvoice(Entry.OrderID))
                            .ToArray();

        return new(new ES.BatchCommand(true, commands),
                   _ => closeForm(),
                   () =>
                   {
                       // NoPayout returns null, and so does any payout when the order is not
                       // overpaid, so no payment is sent in those cases.
                       var cmd = SelectedPayout?.GetCommand();
                       if (cmd is not null)
                           Manager.Application.Bus.Send(cmd);

                       closeForm();
                   });
    }

    private class OrderItemForm : Form<BC.Billing.Order.OrderItemEntry>
    {
        /// <summary>
        /// Items without an integer quantity count as a single unit.
        /// </summary>
        private int MaxQuantity => (Entry.OrderItem as BC.Billing.Order.IIntegerQuantityOrderItem)?.QuantityInfo.Quantity ?? 1;
        
        public BoolEditField IsSelected = new(() => false);
        private readonly EditField<int> CancelCount;

        public OrderItemForm(BC.Billing.Order.OrderItemEntry orderItem) : base(orderItem, false, false)
        {
            // The count defaults to MaxQuantity, so ticking an item without editing cancels it
            // completely.
            CancelCount = new(() => MaxQuantity, int.Parse, CheckCount);
        }

        /// <summary>
        /// With MaxQuantity 3, a value of 4 is an error. Values within range are passed on to
        /// ErroneousState.NoLower1Number.
        /// </summary>
        private ErroneousState CheckCount(int value) =>
            value > MaxQuantity
                ? new(true, ACL.Sys.InternationalString.T("Cannot cancel this many items", "Es können nicht so viele Posten gelöscht werden"))
                : ErroneousState.NoLower1Number(value);

        public VNode Render()
        {
            var priceItem = Entry.OrderItem as BC.Billing.Order.IValueOrderItem;
            var leftSide = Fragment(
                Text(Entry.OrderItem.Text, Styles.W80),
                Text(priceItem?.ValueInfo.Amount.GrossAmount.ToCurrencyString(), Styles.W20 & Styles.TextRight));
            
            // Deposit and withdrawal items get no checkbox, so they can never be selected. The
            // count row is made invisible rather than left out, so it keeps its space in the
            // layout.
            return Row(Styles.ItemsBaseline,
                Row(Styles.ItemsCenter,
                    Entry.OrderItem is BC.Billing.Order.AccountDepositOrderItem or BC.Billing.Order.AccountWithdrawalOrderItem
                        ? leftSide
                        : Fragment(IsSelected.Render(null, null, null),
                                   leftSide)),

                Row(Styles.ItemsBaseline & Styles.GapX2 & (IsSelected.Value ? Styles.Visible : Styles.Invisible),
                    CancelCount.Render(ACL.Sys.InternationalString.T("Cancellation count", "Anzahl der Abbrüche"), BasicStyles.W5C),
                    Text($"/ {MaxQuantity}")));
        }
        
        public ACL.ES.ICommand? CancelOrChangeCommand()
        {
            if (!IsSelected.Value || HasErrors)
                return null;

            // Cancelling every unit becomes a full cancellation, not a change to zero.
            if (MaxQuantity == CancelCount.Value)
                return new BC.Billing.Order.Command.RequestOrderItemCancellation(Entry.OrderID, Entry.OrderItem.OrderItemID);

            // Only ticket items support partial reduction. A partial count on any other item type
            // gives no command at all.
            if (Entry.OrderItem is not BC.OrderItems.TicketOrderItem ticketOrderItem)
                return null;

            // Rebuilds the value info from sub-amounts when present, otherwise from the
            // single-item amount and the manual-pricing flag, carrying over any modifiers.
            var valueInfo = ticketOrderItem.ValueInfo.SubAmounts is not null
                ? BC.Billing.Order.BaseValueInfo.CreateInfo(ticketOrderItem.ValueInfo.SubAmounts, (ticketOrderItem.ValueInfo as BC.Billing.Order.ModifyableValueInfo)?.Modifiers)
                : BC.Billing.Order.BaseValueInfo.CreateInfo(ticketOrderItem.QuantityInfo.SingleItemAmount, (ticketOrderItem.ValueInfo as BC.Billing.Order.ModifyableValueInfo)?.Modifiers, ticketOrderItem.ValueInfo.IsManuallyPriced);
            // With 5 units and 2 cancelled, the quantity applied is 3. ApplyQuantity returns the
            // new value and sets the matching quantity info.
            var newValueInfo = valueInfo.ApplyQuantity(MaxQuantity - CancelCount.Value, out var quantityInfo);
            // The "with" expression keeps all other fields of the ticket item.
            return new BC.Billing.Order.Command.RequestOrderItemChange(Entry.OrderID, ticketOrderItem with { ValueInfo = newValueInfo, QuantityInfo = quantityInfo });
        }
    }

    private abstract class BasePayout
    {
        public abstract bool CanBeSelected { get; }
        public abstract string Caption { get; }

        public abstract ACL.ES.ICommand? GetCommand();
        public virtual VNode? Render() => null;
    }

    private class NoPayout() : BasePayout
    {
        public override string Caption => BC.Tr.None;
        public override bool CanBeSelected => true;

        public override ACL.ES.ICommand? GetCommand() => null;
    }

    private class CashPayout : BasePayout
    {
        private readonly BC.Billing.Order.OrderEntry Order;

        public CashPayout(BC.Billing.Order.OrderEntry order) => Order = order;

        public override string Caption => BC.Tr.Cash;
        public override bool CanBeSelected => true;

        /// <summary>
        /// A negative unpaid amount means the order is overpaid. For example, -20 registers a cash
        /// payment of -20 on the selected cash register. Zero or positive gives no command.
        /// </summary>
        public override ACL.ES.ICommand? GetCommand()
        {
            var amount = Order.UnpaidAmount;
            return amount < 0
                ? new BC.Billing.Payment.Command.RegisterPayment(ES.AggregateID<BC.Billing.Payment.Payment>.Create(),
                                                            new BC.Billing.Payment.CashPaymentInfo(Order.OrderID, amount, amount, 0, 0, null,
                                                                                                null, null, RootController.CashRegisterSelection.SelectedCashRegisterID))
                : null;
        }

        /// <summary>
        /// Shows the cash register picker whose selected ID the payment uses.
        /// </summary>
        public override VNode? Render() => RootController.CashRegisterSelection.Render();
    }

    private class AccountPayout : BasePayout
    {
        private readonly BC.Billing.Order.OrderEntry Order;

        public AccountPayout(BC.Billing.Order.OrderEntry order)
        {
            Order = order;

            // Finds the account owned by the order's registered customer. If there is no such
            // customer or account, AccountID stays default and the option is hidden.
            AccountID = ES.Projection<BC.Billing.Account.AccountProjection>.Instance[new BC.Person.PersonAccountOwner((Order.Order.ExtraInfo as BC.OrderItems.RegisteredPersonExtraOrderInfo)?.Customer ?? default)]?.AccountID ?? default;
        }

        private readonly ES.AggregateID<BC.Billing.Account.Account> AccountID;

        public override string Caption => BC.Tr.AccountBalance;
        public override bool CanBeSelected => AccountID != default;

        public override ACL.ES.ICommand? GetCommand()
        {
            var amount = Order.UnpaidAmount;
            return amount < 0
                ? new BC.Billing.Payment.Command.RegisterPayment(ES.AggregateID<BC.Billing.Payment.Payment>.Create(),
                                                            new BC.Billing.Payment.AccountBalancePaymentInfo(Order.OrderID, amount, AccountID, 0, null,
                                                                                                null, null, RootController.CashRegisterSelection.SelectedCashRegisterID))
                : null;
        }
    }
}

/// <summary>
/// The static constructor registers the styles. Rules defines only OrdersContainer;
/// OrderItemCardContainer gets no rule here.
/// </summary>
public class OrderStyles
{
    public static Style OrdersContainer;
    public static Style OrderItemCardContainer;

    static OrderStyles() => CSS.DOM.RegisterStyles<OrderStyles>();

    public Rule[] Rules => CSS.DOM.RuleSet(CSS.DOM.Def(OrdersContainer, CSS.DOM.LineHeight("1.25"), CSS.DOM.MarginTop("1rem")));
}
