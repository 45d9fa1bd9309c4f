/*
 * Shows an account's balance screen for one account owner: a header with the date filter, a
 * pay-out button and an optional transfer button, and a body with the current balance and a paged
 * list of balance changes in the filter's range. Pressing pay-out stores a new PayOutForm in
 * CurrentPayOut, and RenderBody shows it in a modal for as long as that field is non-null. The
 * form's Cash button builds a batch command that submits a withdrawal order and registers a cash
 * payment for it. Subclasses must supply GetOrderInfo and may override RenderTransferButton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ACL.CSS;
using ACL.UI.React;
using BC;
using BC.Billing.Account;
using ACL.MUI;
using ACL.Sys;
using ACL.ES;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.Billing.Payment;
using BC.Billing.Payment.Command;
using MainApp.Billing.Style;
using ACL.MQ;
using ACL.MUI.Form;
using BC.Billing.ProductCatalog;
using ACL.MUI.Components;

namespace MainApp.Billing.Controller
{
    /// <summary>
    /// Subclasses supply the order information the pay-out needs and can add their own transfer
    /// button to the back-office header.
    /// </summary>
    public abstract class BaseAccountBalanceController
    {
        public IAccountOwner AccountOwner { get; }
        private readonly IDateFilter Filter;
        private readonly CashRegisterModule CashRegisterModule;

        public BaseAccountBalanceController(IAccountOwner accountOwner, IDateFilter filter, 
            CashRegisterModule cashRegisterModule)
        {
            this.AccountOwner = accountOwner;
            this.Filter = filter;
            this.CashRegisterModule = cashRegisterModule;
        }

        /// <summary>
        /// Shared UI state: set by the pay-out button, cleared through the closeForm callback from
        /// either form button, and checked by RenderBody to decide whether the modal is open.
        /// </summary>
        private PayOutForm? CurrentPayOut;

        /// <summary>
        /// Back-office header; if the owner has no account projection yet, the form is built with a
        /// default AccountID.
        /// </summary>
        public VNode RenderBackHeader() =>
            DOM.Row(
                Filter.Render(),
                DOM.Button(Tr.PayOut, DOM.ButtonType.success, () =>
                    this.CurrentPayOut = new PayOutForm(this, Projection<AccountProjection>.Instance[this.AccountOwner]?.AccountID ?? default, this.CashRegisterModule),
                    outlined: true),
                RenderTransferButton());

        /// <summary>
        /// Front header shows only the date filter, without pay-out or transfer actions.
        /// </summary>
        public VNode RenderFrontHeader() =>
            Filter.Render();

        protected abstract OrderInfo GetOrderInfo();

        /// <summary>
        /// Returns null unless a subclass overrides it.
        /// </summary>
        protected virtual VNode RenderTransferButton() =>
            null;

        /// <summary>
        /// Looks up the owner's projection on every render; without one it shows an error text
        /// instead of the balance, list and modal.
        /// </summary>
        public VNode RenderBody()
        {
            var account = Projection<AccountProjection>.Instance[this.AccountOwner];

            if (account is null)
                return DOM.DangerText(Tr.NoAccountExists);

            var changes = account.GetChanges(Filter.From, Filter.To).ToArray();

            // When no pay-out is open, EmptyIfNull turns the missing buttons and errors into empty
            // collections, so the modal gets no buttons and an empty error string; otherwise
            // errors are joined with ", ".
            return DOM.Div(
                DOM.Modal(this.CurrentPayOut != null, Tr.PayOut, () =>
                    this.CurrentPayOut?.Render(),
                    (this.CurrentPayOut?.RenderButtons(() => this.CurrentPayOut = null)).EmptyIfNull().ToArray(),
                    string.Join(", ", (this.CurrentPayOut?.Errors).EmptyIfNull())
                    ),

                DOM.H3(account.Balance.ToCurrencyString()),

                PagerComponent<AccountProjection.BalanceEntry>.Use(
                        changes, changes.Length, 15, this.RenderChange));
        }

        /// <summary>
        /// Builds one row: timestamp in the "f" pattern (full date, short time), the translated
        /// debit or credit type, details plus comment, and the amount.
        /// </summary>
        private VNode RenderChange(AccountProjection.BalanceEntry change)
        {
            // Only debits and credits get a colour style; any other change kind gets null, which
            // is then combined with the base value style.
            var style = change.Change switch
            {
                DebitInfo _ => AbStyles.Debit,
                CreditInfo _ => AbStyles.Credit,
                _ => null!
            };

            // The details column is filled only for debits carrying work-payment info (take-off
            // date, load sheet code, work type); every other entry gets the missing-translation
            // text before its comment.
            return DOM.Row(
                BasicStyles.GoldenRodAlternating,
                DOM.Text(change.Timestamp.DateTime.ToString("f"), BasicStyles.W20C),
                DOM.Text(change.Change switch
                {
                    DebitInfo d => BalanceTypeTranslations.T(d.Type),

                    CreditInfo c => BalanceTypeTranslations.T(c.Type),

                    _ => Log.Error<InternationalString>("not implemented", null)
                }, BasicStyles.W20C),
                DOM.Text(change.Change switch
                {
                    DebitInfo {AdditionalInfo: WorkPaymentBalanceInfo info} => $"{info.TakeOffTime.Date} {info.LoadSheetCode} {info.WorkType}",

                    _ => (string) Log.MissingTranslation()
                } + " " + change.Change.Comment, BasicStyles.W20C),
                DOM.Text(change.Change.Amount.ToCurrencyString(), AbStyles.BalanceChangeValue & style));
        }

        /// <summary>
        /// Modal form for paying money out of the account in cash at the selected cash register.
        /// </summary>
        private class PayOutForm : Form
        {
            private readonly BaseAccountBalanceController Controller;
            private readonly AggregateID<BC.Billing.Account.Account> AccountID;
            private readonly CashRegisterModule CashRegisterModule;
            /// <summary>
            /// Starts at zero, parses input with money rounding and validates each value through
            /// CheckAmount.
            /// </summary>
            private readonly EditField<decimal> Amount;

            public PayOutForm(BaseAccountBalanceController controller, AggregateID<BC.Billing.Account.Account> accountID, 
                CashRegisterModule cashRegisterModule) : base(false)
            {
                this.Controller = controller;
                this.AccountID = accountID;
                this.CashRegisterModule = cashRegisterModule;
                this.Amount = new EditField<decimal>(() => decimal.Zero, PriceInfo.MoneyRoundingFromString,
                    this.CheckAmount);
            }

            /// <summary>
            /// Rejects zero or negative amounts and amounts above the current balance; for example
            /// with a balance of 50, 60 fails and 50 passes. A missing projection counts as balance
            /// zero, so then every positive amount fails.
            /// </summary>
            private ErroneousState CheckAmount(decimal amount)
            {
                if (amount <= decimal.Zero)
                    return new ErroneousState(true, T.Select2(T.Amount));

                var balance = Projection<AccountProjection>.Instance[this.AccountID]?.Balance ?? decimal.Zero;

                if (amount > balance)
                    return new ErroneousState(true, Tr.NotEnoughMoneyOnAccount);

                return ErroneousState.False;
            }

            public VNode Render() =>
                DOM.Row(
                    this.CashRegisterModule.Render(),
                    Amount.Render(Tr.Amount));

            /// <summary>
            /// Both buttons get closeForm, which clears CurrentPayOut; the Cash button also runs
            /// the built command.
            /// </summary>
            public IEnumerable<VNode> RenderButtons(Action closeForm)
            {
                yield return DOM.Button(Tr.Cash, DOM.ButtonType.primary,
                    () => new CommandAction(this.GetPayOutCommand(), null, closeForm), outlined: true);
                yield return DOM.Button(T.Cancel, DOM.ButtonType.secondary, closeForm, outlined: true);
            }

            /// <summary>
            /// Returns null when the form has errors or the subclass gives no order info; otherwise
            /// batches the order and the payment.
            /// </summary>
            private ICommand GetPayOutCommand()
            {
                if (this.HasErrors) return null!;

                // Negated, so a pay-out of 20 becomes -20 on both the withdrawal item and the cash
                // payment.
                var amount = -this.Amount.Value;
                var info = this.Controller.GetOrderInfo();

                if (info == null!) return null!;

                var orderItem = new AccountWithdrawalOrderItem(AggregateID<OrderItem>.Create(),
                                                               LocalizableString.T("Account Withdrawal", "Account Auszahlung"),
                                                               default, this.AccountID, amount);

                // The same new order ID goes into SubmitOrder and into the cash payment, tying the
                // payment to this withdrawal order.
                var orderID = AggregateID<Order>.Create();

                return new BatchCommand(
                    new SubmitOrder(orderID, info, new[] { orderItem }, OrderPaymentMethod.PrePaypal, Projection<VoucherCodeProvider>.Instance),
                    new RegisterPayment(AggregateID<BC.Billing.Payment.Payment>.Create(),
                                        new CashPaymentInfo(orderID, amount, amount, 0.0m, 0.0m, null, null, null, this.CashRegisterModule.SelectedCashRegisterID)));
            }
        }
    }
}
