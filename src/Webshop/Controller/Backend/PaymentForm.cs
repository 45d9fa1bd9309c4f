/*
 * Builds a checkout form for an existing order: one ItemForm per loaded item, a selection of
 * unpaid items, optional use of the order's deposit, and the embedded billing PaymentForm that
 * takes the payment. Every amount is computed on demand from the selection, the override field and
 * the deposit usage that OrderEntry holds under LastDepositID. Those amounts reach the payment
 * component as PayableAmount, since this form passes itself in as its ICheckoutEnvironment.
 * Deposit usage goes through commands: UseDeposit requests it under a fresh ID, and the trash
 * button cancels it and clears that ID.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.Sys;
using ACL.UI.React;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.Payment;
using BC.Config;
using BC.Webshop;
using BC.Webshop.Config;
using MainApp.Billing.Controller;
using MainApp.Billing.Style;
using static MainApp.Webshop.Controller.Backend.TandemCheckout;
using Command = BC.Billing.Order.Command;

namespace MainApp.Webshop.Controller.Backend;

public class PaymentForm : Form, ICheckoutEnvironment
{
    private readonly ItemForm[] Items;
    private readonly PriceEditField DepositToUse;
    /// <summary>
    /// Holds the ID of the deposit usage requested by UseDeposit; default means no deposit has been
    /// requested yet, which is the state in which the deposit input is shown.
    /// </summary>
    private readonly EditField<AggregateID<decimal>> LastDepositID = new(() => default);
    private readonly EditField<decimal> TotalAmount = new(() => 0m, decimal.Parse);
    private readonly BoolEditField OverrideTotalAmount = new(() => false);
    private Billing.Controller.PaymentForm Payment;
    private readonly FormStateChecker HasSelection;
    private readonly FormStateChecker NoUnsubmittedDeposit;
    private readonly FormStateChecker DepositUsageSucceeded;
    private readonly Action ResetForm;
    public OrderEntry? OrderEntry { get; }
    /// <summary>
    /// Sums the deposit items recorded under LastDepositID, and is 0 when there is no OrderEntry or
    /// it has no entry for that ID.
    /// </summary>
    private decimal LastDepositAmount => OrderEntry?[LastDepositID.Value]?.DepositItems.Sum(s => s.Amount) ?? 0;
    public OrderCreationStrategy OrderCreation { get; private set; }
    public TipAccountForm TipForm { get; private set; }

    ITipForm ICheckoutEnvironment.TipForm => TipForm;

    private IEnumerable<ItemForm> UnpaidItems => Items.Where(w => !w.MarkedAsPaid);
    private bool AllSelected => UnpaidItems.Any() && UnpaidItems.All(a => a.IsSelected);
    
    private IEnumerable<AggregateID<OrderItem>> ItemsToPay => Items.Where(w => !w.MarkedAsPaid && w.IsSelected).Select(form => form.Entry.OrderItemID);

    /// <summary>
    /// Without an override, the selected items' unpaid amounts are summed and the applied deposit
    /// is added back. Amount then subtracts it again, unless TicketAmount is exactly 0. Example:
    /// selected items 30 + 20 and a deposit of 10 give TicketAmount 60 and Amount 50; with the
    /// override and TotalAmount 60, Amount is also 50.
    /// </summary>
    private decimal TicketAmount => OverrideTotalAmount.Value
        ? TotalAmount.Value
        : Items.Where(w => w.IsSelected).Sum(s => s.UnpaidAmount) + LastDepositAmount;
    private decimal Amount => TicketAmount == 0 ? 0 : TicketAmount - LastDepositAmount;

    /// <summary>
    /// A deposit can only be submitted when the entered value is nonzero, the order has deposit
    /// available and the field's own validation passes.
    /// </summary>
    private bool ValidDepositAmount => DepositToUse.Value != 0 && (OrderEntry?.DepositAmountAvailable ?? 0) != 0 && !DepositToUse.IsErroneous;

    /// <summary>
    /// Is false when OrderEntry is null, because a null compared with 0 is false.
    /// </summary>
    private bool FullyPaid => OrderEntry?.UnpaidAmount <= 0;

    public AggregateID<BC.Billing.CashRegister.CashRegister> CashRegisterID => default;
    public AggregateID<BC.Billing.Account.Account> AccountID => default;
    public TandemCheckout.OrderLoadInfoGroup OrderLoadInfoGroup { get; }

    public decimal PayableAmount => Math.Min(Amount, MaxAmount);

    /// <summary>
    /// Caps the charge at the smaller of the order's unpaid amount and the selection's unpaid sum,
    /// plus the tip. Example: order unpaid 40, selection 50 and tip 5 give 45, so with Amount 50
    /// PayableAmount is 45.
    /// </summary>
    private decimal MaxAmount => Math.Min(OrderEntry?.UnpaidAmount ?? 0, Items.Where(i => i.IsSelected).Sum(i => i.UnpaidAmount)) + TipForm.TipAmount;

    public decimal DepositAmount => 0;

    public PaymentForm(OrderLoadInfoGroup loadInfoGroup, Action resetForm)
        : base(false)
    {
        OrderLoadInfoGroup = loadInfoGroup;
        OrderEntry = loadInfoGroup.OrderEntry;
        // Must run before Items are built, because each ItemForm receives TipForm.
        InitPayment();
        Items = loadInfoGroup.Items.Select(s => new ItemForm(s, TipForm)).ToArray();
        HasSelection = new FormStateChecker(SelectionErroneousState);
        DepositToUse = new PriceEditField(() => OrderEntry?.DepositAmountAvailable ?? 0, PriceInfo.MoneyRoundingFromString, GetDepositErroneousState);
        NoUnsubmittedDeposit = new FormStateChecker(GetNoUnSubmittedDepositErroneousState);
        DepositUsageSucceeded = new FormStateChecker(DepositUsageSucceededErroneousState);
        ResetForm = resetForm;
        RegisterForms(Items);
    }

    [MemberNotNull(nameof(TipForm), nameof(OrderCreation), nameof(Payment))]
    private void InitPayment()
    {
        TipForm = new TipAccountForm();
        // ItemsToPay is passed as a lambda, so the strategy reads the selection at the time it
        // uses it rather than at construction.
        OrderCreation = new OrderAlreadyCreatedStrategy(OrderEntry?.OrderID ?? default, () => ItemsToPay);
        Payment = new(new PaymentSettingsProvider(), this);
        
    }

    public record PaymentSettingsProvider : IPaymentSettingsProvider
    {
        /// <summary>
        /// The configuration is read from the projection on every property access, so each value
        /// reflects the current payment config.
        /// </summary>
        private PaymentConfigInfo Config => Projection<ConfigProjection>.Instance.PaymentConfig;
        public PaymentFee[] PaymentFees => Config.PaymentFees;
        public ManualPaymentHandlingType[] DisabledManualTypes => Config.DisabledManualTypes;
        public EnginePaymentHandlingType[] DisabledEngineTypes => Config.DisabledEngineTypes;
        public decimal TipTax => Config.TipTax;
        public decimal PaymentFeeTax => Config.PaymentFeeTax;
    }

    public void SelectOrderItem(AggregateID<OrderItem> orderItemID)
    {
        if (Items.FirstOrDefault(i => i.Entry.OrderItemID == orderItemID) is { } item)
            item.IsSelected = true;
    }

    /// <summary>
    /// Flags an error when no unpaid item is selected and the amount is not overridden. The message
    /// is attached only when unpaid items exist.
    /// </summary>
    private ErroneousState SelectionErroneousState() => !UnpaidItems.Any(a => a.IsSelected) && !OverrideTotalAmount.Value
        ? new ErroneousState(true, UnpaidItems.Any(a => !a.MarkedAsPaid) ? Translation.SelectTickets : null)
        : ErroneousState.False;

    private ErroneousState GetNoUnSubmittedDepositErroneousState()
        => DepositToUse.Value != 0 ? new ErroneousState(true, Translation.SubmitOrRemoveDeposit) : ErroneousState.False;

    /// <summary>
    /// Fails when an ID was assigned but OrderEntry holds no usage for it, meaning the requested
    /// deposit usage was not recorded.
    /// </summary>
    private ErroneousState DepositUsageSucceededErroneousState()
        => OrderEntry?[LastDepositID.Value] is null && LastDepositID.Value != default
        ? new ErroneousState(true, Translation.DepositUsageFailed) : ErroneousState.False;

    /// <summary>
    /// If OrderEntry is null the lifted comparison is false, so only the non-negative check
    /// applies.
    /// </summary>
    private ErroneousState GetDepositErroneousState(decimal value)
        => value > OrderEntry?.DepositAmountAvailable
        ? new ErroneousState(true, $"{OrderEntry?.DepositAmountAvailable.ToCurrencyString()} {Translation.Available}")
        : ErroneousState.NoNegativeNumber(value);

    private void SelectAll()
    {
        // Toggles between states: selecting marks only unpaid items, while deselecting clears
        // every item, including paid ones.
        var newValue = !AllSelected;
        foreach (var item in Items.Where(w => (newValue && !w.MarkedAsPaid) || !newValue))
            item.IsSelected = newValue;
    }

    public VNode Render()
        => DOM.Div(DOM.H4(Translation.Items),
            UnpaidItems.Any() ? DOM.CheckBox(InternationalString.T("Select all unpaid items","Alle unbezahlten Posten auswählen"), () => AllSelected, _ => SelectAll()) : null,
            DOM.Col(Styles.WFit, Items.Select(s => s.Render())), RenderDeposit(), RenderAmounts());

    private VNode? RenderAmounts()
    {

        return DOM.Div(TandemCheckoutStyles.AmountsContainer,
            OverrideTotalAmount.Render(Translation.OverrideAmount),
            OverrideTotalAmount.Value
                ? DOM.Row(PaymentFormStyles.PaymentFormRow,
                    DOM.Text($"{T.Amount}: "),
                    DOM.Div(PaymentFormStyles.PaymentFormPrice,
                        TotalAmount.Render(T.Amount, BasicStyles.W5C)))
                : Billing.Controller.PaymentForm.PriceRowRender(Translation.Tickets, Math.Min(TicketAmount, MaxAmount+LastDepositAmount).ToCurrencyString()),
            DOM.Row(Styles.ItemsBaseline, 
                Billing.Controller.PaymentForm.PriceRowRender(Translation.Deposit, (-LastDepositAmount).ToCurrencyString()),
                 ResetButton()),
            Billing.Controller.PaymentForm.DividerRow(), Payment.Render());
    }

    private VNode? RenderDeposit()
    {
        var availableDepositAmount = OrderEntry?.DepositAmountAvailable ?? 0;
        var depositUsed = OrderEntry?.DepositAmountUsed ?? 0;

        // Hides the deposit section when there is no order, or when no deposit is left and none
        // has been applied by this form.
        if (OrderEntry is null || (availableDepositAmount == 0 && LastDepositID.Value == default))
            return null;

        // Spreads the total deposit (available plus used) evenly over all items, then multiplies
        // by the selected count. Example: 30 available and 10 used over 4 items give 10 each, so 2
        // selected items give 20, capped by MaxAmount when the button is pressed.
        var allDeposit = (availableDepositAmount + depositUsed)/Items.Length;
        var depositPerSelection = allDeposit * Items.Count(w => w.IsSelected);

        return LastDepositID.Value == default ? DOM.Div(
            Billing.Controller.PaymentForm.PriceRowRender($"{Translation.DepositAvailable}", availableDepositAmount.ToCurrencyString()),
            DOM.Row(
                DepositToUse.Render(Translation.DepositToUse, format: "N2"),
                DOM.Button(Translation.SplitEqually, DOM.ButtonType.Primary, () => DepositToUse.Value = Math.Min(depositPerSelection, MaxAmount)),
                DOM.Button(Translation.UseAll, DOM.ButtonType.Primary, () => DepositToUse.Value = Math.Min(availableDepositAmount, MaxAmount)),
                LastDepositID.Value != default ? null : DOM.Button(Translation.UseDeposit, DOM.ButtonType.Primary, UseDeposit, ValidDepositAmount)))
            : null;
    }

    private CommandAction? UseDeposit()
    {
        if (!ValidDepositAmount)
            return null;

        // A new ID is assigned before the command is sent, so LastDepositAmount and the failure
        // check look up this request.
        LastDepositID.Value = AggregateID<decimal>.Create();
        // Divides the entered deposit equally over the items to pay, so 20 over 2 items gives 10
        // each. The callback sets the input back to 0, which clears the unsubmitted-deposit error.
        return new(new Command.RequestDepositUsage(OrderEntry?.OrderID ?? default,
                new DepositUsageInfo(LastDepositID.Value, ItemsToPay.Select(i=> new DepositItem(DepositToUse.Value / ItemsToPay.Count(), i)).ToArray())), null,
            () => DepositToUse.Value = 0);
    }

    public void ResetPaymentForm()
    {
        // Resets the base form state first, then replaces the tip, order-creation and payment
        // objects, then notifies the owner.
        Reset();
        InitPayment();
        ResetForm();
    }

    private VNode? ResetButton()
    {
        // The trash button appears only once the requested deposit usage exists in OrderEntry.
        if (OrderEntry?[LastDepositID.Value] is null)
            return null;
        // Cancels the usage and clears LastDepositID, which brings the deposit input back in
        // RenderDeposit.
        CommandAction trashAction = new(new Command.CancelDepositUsage(OrderEntry.OrderID, LastDepositID.Value), null,
            () => LastDepositID.Value = default);
        return DOM.IconButton(
            DOM.IconButtonType.Trash, 
            () => trashAction
        );
    }
}
