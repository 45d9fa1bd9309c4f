/*
 * Builds the checkout payment screen, where one order total is split across cash, account-balance
 * and manual payment-method subforms held in the inherited Payments list. The grand total is the
 * checkout's payable amount plus the tip plus each subform's additional amount, and the remaining
 * balance is that grand total minus each subform's payment amount. Render shows these totals, one
 * add-button per available method and a row per added subform. Each subform builds its own
 * RegisterPayment command through Apply. The cash subform reads back into this form to work out
 * how much cash is still owed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.UI.React;
using BC;
using BC.Billing.Account;
using BC.Billing.CashRegister;
using BC.Billing.Order;
using MainApp.Billing.Style;
using static ACL.MUI.BasicStyles;
using static ACL.MUI.DOM;
using static BC.Billing.Payment.PaymentHandlingTypeTranslations;
using BC.Billing.Payment;
using BC.Billing.Payment.Command;
using ACL.Sys;

namespace MainApp.Billing.Controller
{
    public class PaymentForm : BasePaymentForm
    {
        private readonly IPaymentSettingsProvider PaymentSettingsProvider;
        /// <summary>
        /// Checker built around GetPaymentErrors, which decides whether the entered amounts match
        /// the total.
        /// </summary>
        private readonly FormStateChecker PaymentAmountChecker;

        /// <summary>
        /// Positive means underpaid and negative means overpaid. Manual and account subforms take
        /// this value as their starting amount.
        /// </summary>
        private decimal PayableAmountRemaining => TotalPayableAmount - Payments.Sum(p => p.TotalPaymentAmount);
        private decimal TotalPaymentWithoutCash => Payments.Where(p => !IsCashPayment(p)).Sum(p => p.TotalPaymentAmount);

        /// <summary>
        /// Sums the subtotal, the tip and the additional amounts of only those subforms that pass
        /// the filter.
        /// </summary>
        private decimal GetTotalPayable(Func<BasePaymentMethodForm, bool> paymentFilter) =>
            CheckoutEnvironment.PayableAmount + CheckoutEnvironment.TipForm.TipAmount + Payments.Where(paymentFilter).Sum(p => p.AdditionalPaymentAmount);

        private decimal TotalPayableAmount => GetTotalPayable(p => true);
        /// <summary>
        /// Leaves out the cash subform's additional amount, so the cash subform can compute what it
        /// owes without depending on its own fee.
        /// </summary>
        private decimal TotalPayableAmountWithoutCashFee => GetTotalPayable(p => !IsCashPayment(p));

        public PaymentForm(IPaymentSettingsProvider paymentSettingsProvider, ICheckoutEnvironment checkoutEnvironment) : base(checkoutEnvironment)
        {
            PaymentSettingsProvider = paymentSettingsProvider;
            PaymentAmountChecker = new(GetPaymentErrors);
        }

        private ErroneousState GetPaymentErrors()
        {
            // Any amount still owed is an error, whatever the mix of methods.
            if (PayableAmountRemaining > 0) return new ErroneousState(true, Tr.NotEnoughMoneyGiven);
            if (PayableAmountRemaining < 0)
            {
                // With cash present, an overpayment is allowed and returned as change. It only
                // counts as an error when the non-cash payments alone already reach the total, so
                // the cash is not needed at all.
                if (Payments.Any(IsCashPayment))
                {
                    if (TotalPayableAmount <= TotalPaymentWithoutCash) return new ErroneousState(true, Tr.TooMuchMoneyGiven);
                }
                else return new ErroneousState(true, Tr.TooMuchMoneyGiven);
            }
            // These limits match the CanAdd checks of the account and cash subforms, which disable
            // the add-buttons for a second one.
            if (Payments.Count(IsAccountBalancePayment) > 1) return new ErroneousState(true, "account payment only supported once at a time");
            if (Payments.Count(IsCashPayment) > 1) return new ErroneousState(true, "cash payment only supported once at a time");
            return ErroneousState.False;
        }

        private static bool IsAccountBalancePayment(BasePaymentMethodForm form) => form is AccountBalancePaymentForm;
        private static bool IsCashPayment(BasePaymentMethodForm form) => form is CashPaymentForm;

        public override VNode Render()
        {
            // At most one cash subform is expected, and its change is shown below the payment
            // rows.
            var changeForm = Payments.OfType<CashPaymentForm>().FirstOrDefault();
            return Div
            (
                PriceRowRender(T.SubTotal, CheckoutEnvironment.PayableAmount.ToCurrencyString()),
                Fragment(Payments.Select(p => p.AdditionalPaymentAmount == 0 ? null : PriceRowRender(Tr.Fee, p.AdditionalPaymentAmount.ToCurrencyString()))),
                CheckoutEnvironment.TipForm.Render(),
                DividerRow(),
                PriceRowRender(T.Total, TotalPayableAmount.ToCurrencyString()),
                Row(FlexWrap, GetAddPaymentButtons()),
                Fragment(Payments.Select(p => Row(AlignItemsBaseline, p.Render(), IconButton(DOM.IconButtonType.Delete, () => Payments.Remove(p))))),
                changeForm == null ? null : PriceRowRender(T.Change_Money, changeForm.Change.ToCurrencyString()),
                RenderButtons()
            );
        }

        public static VNode DividerRow() => Div(PaymentFormStyles.PaymentFormDivider);

        public static VNode PriceRowRender(string title, string amount) => Row(PaymentFormStyles.PaymentFormRow,
            Text(title + ": "),
            Text(amount, PaymentFormStyles.PaymentFormPrice)
        );

        private IEnumerable<VNode> GetAddPaymentButtons()
        {
            // Finds the configured fee whose payment type is a manual type with this handling
            // type, or null if there is none.
            var paymentFeeByType = (ManualPaymentHandlingType type) =>
                PaymentSettingsProvider.PaymentFees.FirstOrDefault(f => f.PaymentType is ManualPaymentType m && m.Type == type);
            // The cash subform takes the fee configured for cash and a reference to this form. The
            // button is disabled once a cash subform exists.
            yield return Button(PaymentHandlingTypeTranslations.T(PaymentMethod.Cash), ButtonType.Confirm, () => Payments.Add(new CashPaymentForm(PaymentSettingsProvider, PaymentSettingsProvider.PaymentFees.FirstOrDefault(f => f.PaymentType is CashPayment), this)), CashPaymentForm.CanAdd(Payments));
            var accountID = CheckoutEnvironment.AccountID;
            // Account balance is offered only when the checkout has a non-default account ID.
            if (accountID != default)
                yield return Button(Tr.AccountBalance, ButtonType.Confirm, () => Payments.Add(new AccountBalancePaymentForm(PaymentSettingsProvider, accountID, null, PayableAmountRemaining)), AccountBalancePaymentForm.CanAdd(Payments));
            // Offers every manual handling type except the disabled ones and Empty.
            // PayableAmountRemaining is read when the button is clicked, so a new subform is
            // prefilled with whatever is still owed at that moment.
            foreach (var type in Enum.GetValues<ManualPaymentHandlingType>().Except(PaymentSettingsProvider.DisabledManualTypes.EmptyIfNull().Append(ManualPaymentHandlingType.Empty)))
                yield return Button(PaymentHandlingTypeTranslations.T(type), ButtonType.Confirm, () => Payments.Add(new ManualPaymentForm(PaymentSettingsProvider, type, paymentFeeByType(type), PayableAmountRemaining)), ManualPaymentForm.CanAdd(Payments, type));
        }

        private class ManualPaymentForm : BasePaymentMethodForm
        {
            public ManualPaymentHandlingType Type { get; }

            public ManualPaymentForm(IPaymentSettingsProvider paymentSettingsProvider, ManualPaymentHandlingType type, PaymentFee fee, decimal defaultAmount = 0) :
                base(paymentSettingsProvider, fee, defaultAmount) => Type = type;

            protected override string Title => PaymentHandlingTypeTranslations.T(Type);
            internal static bool CanAdd(IEnumerable<BasePaymentMethodForm> payments, ManualPaymentHandlingType type)
            {
                // No limit applies, so the same manual type can be added any number of times.
                return true;
            }

            /// <summary>
            /// Registers a manual payment under a newly created payment ID for the computed payment
            /// amount.
            /// </summary>
            public override ICommand Apply(AggregateID<Order> orderID, decimal tip, decimal deposit, AggregateID<OrderItem>[] orderItemIDs, AggregateID<CashRegister> cashRegisterID) =>
                new RegisterPayment(AggregateID<BC.Billing.Payment.Payment>.Create(), new ManualPaymentInfo(orderID, TotalPaymentAmount, Type, default, deposit, GetTipInfo(tip), GetPaymentFeeInfo(), orderItemIDs, cashRegisterID));
        }

        private class CashPaymentForm : BasePaymentMethodForm
        {
            /// <summary>
            /// Amount the cash must cover: for example, a total of 100 without the cash fee, minus
            /// 30 paid by card, gives 70.
            /// </summary>
            private decimal ActualPaymentAmount => MainForm.TotalPayableAmountWithoutCashFee - MainForm.TotalPaymentWithoutCash;
            private readonly PaymentForm MainForm;

            /// <summary>
            /// Tendered cash beyond what is owed plus the fee. With 70 owed, a fee of 2 and 100
            /// tendered, the change is 28. Change never goes below 0.
            /// </summary>
            public decimal Change => Math.Max(0, RegularPaymentAmount - ActualPaymentAmount - FeeAmount);

            /// <summary>
            /// Capped at what is owed, so in the example the payment counts as 72, not 100. If only
            /// 50 is tendered, it counts as 50 and the form reports too little money.
            /// </summary>
            public override decimal TotalPaymentAmount => Math.Min(RegularPaymentAmount, ActualPaymentAmount + FeeAmount);

            /// <summary>
            /// Fee is charged on the owed amount, not on the tendered cash. No fee configured means
            /// 0.
            /// </summary>
            protected override decimal FeeAmount => Fee?.GetFeeAmount(ActualPaymentAmount) ?? 0;

            public CashPaymentForm(IPaymentSettingsProvider paymentSettingsProvider, PaymentFee fee, PaymentForm mainForm) :
                base(paymentSettingsProvider, fee, 0) => MainForm = mainForm;

            protected override string Title => Tr.Cash;

            /// <summary>
            /// Records both the tendered amount and the change next to the payment amount.
            /// </summary>
            public override ICommand Apply(AggregateID<Order> orderID, decimal tip, decimal deposit, AggregateID<OrderItem>[] orderItemIDs, AggregateID<CashRegister> cashRegisterID)=>
                new RegisterPayment(AggregateID<BC.Billing.Payment.Payment>.Create(), new CashPaymentInfo(orderID, TotalPaymentAmount, RegularPaymentAmount, Change, deposit, GetTipInfo(tip), GetPaymentFeeInfo(), orderItemIDs, cashRegisterID));

            internal static bool CanAdd(IEnumerable<BasePaymentMethodForm> payments) => !payments.Any(IsCashPayment);
        }

        private class AccountBalancePaymentForm : BasePaymentMethodForm
        {
            private readonly AggregateID<Account> AccountID;

            private readonly FormStateChecker AccountBalanceChecker;
            /// <summary>
            /// Read on every access, so the check uses the current projection balance.
            /// </summary>
            private decimal AccountBalance => GetAccountBalance(AccountID);

            /// <summary>
            /// An account missing from the projection counts as a balance of 0.
            /// </summary>
            private static decimal GetAccountBalance(AggregateID<Account> accountID) => Projection<AccountProjection>.Instance[accountID]?.Balance ?? 0;

            public AccountBalancePaymentForm(IPaymentSettingsProvider paymentSettingsProvider, AggregateID<Account> accountID, PaymentFee fee, decimal defaultAmount = 0) :
                base(paymentSettingsProvider, fee, Math.Min(GetAccountBalance(accountID), defaultAmount))
            {
                AccountID = accountID;
                AccountBalanceChecker = new(CheckAccountBalance);
            }

            private ErroneousState CheckAccountBalance()
            {
                // Errors only when the entered payment amount exceeds the balance. Equal amounts
                // pass.
                if (AccountBalance >= TotalPaymentAmount) return ErroneousState.False;
                return new ErroneousState(true, Tr.NotEnoughMoneyOnAccount);
            }

            protected override string Title => Tr.AccountBalance;

            /// <summary>
            /// Registers the payment against the stored account ID under a newly created payment
            /// ID.
            /// </summary>
            public override ICommand Apply(AggregateID<Order> orderID, decimal tip, decimal deposit, AggregateID<OrderItem>[] orderItemIDs, AggregateID<CashRegister> cashRegisterID) =>
                new RegisterPayment(AggregateID<BC.Billing.Payment.Payment>.Create(), new AccountBalancePaymentInfo(orderID, TotalPaymentAmount, AccountID, deposit, GetTipInfo(tip), GetPaymentFeeInfo(), orderItemIDs, cashRegisterID));

            /// <summary>
            /// Only one account-balance subform may exist at a time.
            /// </summary>
            internal static bool CanAdd(IEnumerable<BasePaymentMethodForm> payments) => !payments.Any(IsAccountBalancePayment);
        }
    }
}
