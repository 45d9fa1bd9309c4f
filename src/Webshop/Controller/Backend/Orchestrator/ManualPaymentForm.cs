/*
 * Collects a manual payment for one order in a sidebar form and turns it into a batched command.
 * Render lays out fields for amount, type, date, remark and deposit, and adds a voucher code field
 * only for voucher redemption. The Pay button calls Apply, which builds a payment info from the
 * chosen type and registers it under a new payment ID, adding the remark if one is set. The
 * voucher code field is checked against PaymentProjection, and Pay is enabled only while that
 * field is not erroneous and the amount is nonzero.
 */
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Form;
using static ACL.MUI.Tools;
using ACL.NUI;
using ACL.Sys;
using ACL.UI.React;
using BC.Billing.CashRegister;
using BC.Billing.Invoice;
using BC.Billing.Modification;
using BC.Billing.Order;
using BC.Billing.Payment;
using BC.Billing.Payment.Command;
using BC.Webshop;
using MainApp.Webshop;
using static ACL.MUI.DOM;

namespace MainApp.Webshop.Controller.Backend.Orchestrator {
    public class ManualPaymentForm : Form, ISidebarContent {
        public bool ShowPayManually { get; set; }
        
        /// <summary>
        /// Starts at 0 and is parsed with decimal.Parse, which follows the current culture. A zero
        /// amount keeps the Pay button disabled.
        /// </summary>
        private readonly EditField<decimal> ManualPaymentAmount =
            new(() => 0, decimal.Parse);

        /// <summary>
        /// Assigned in the constructor because its validator calls an instance method, and a field
        /// initializer cannot reference the instance.
        /// </summary>
        private readonly EditField<string> ManualVoucherCode;
        
        private readonly DateEditField EffectivePaymentDate = new(() => Time.Today);

        private readonly EditField<ManualPaymentHandlingType> ManualPaymentType =
            new (() => ManualPaymentHandlingType.Cash);
        
        private readonly EditField<string> ManualPaymentRemark = 
            new(() => null, s => s);

        private readonly BoolEditField IsDeposit = new (() => false);
        
        private readonly AggregateID<Order> OrderID;
        public string IconString => "fas fa-dollar-sign";
        
        public ManualPaymentForm(AggregateID<Order> orderID) : base(false) {
            OrderID = orderID;
            ManualVoucherCode = new EditField<string>(() => null, s => s, s => GetManualVoucherErroneousState(s));
        }

        protected override void OnReset() => ShowPayManually = false;

        private CommandAction Apply() {
            // Voucher redemption builds a VoucherPaymentInfo that carries the code. Every other
            // type becomes a ManualPaymentInfo that carries the type. In both cases the deposit is
            // the full amount when IsDeposit is set and zero otherwise; for example, 50 paid as a
            // deposit gives a deposit of 50.
            var paymentInfo = ManualPaymentType.Value switch {
                ManualPaymentHandlingType.VoucherRedemption => (PaymentInfo) new VoucherPaymentInfo(
                        OrderID, ManualPaymentAmount.Value, EffectivePaymentDate.Value, ManualVoucherCode.Value,
                        IsDeposit.Value ? ManualPaymentAmount.Value : decimal.Zero, null, null, null),
                var _ => new ManualPaymentInfo(
                    OrderID, ManualPaymentAmount.Value, ManualPaymentType.Value, EffectivePaymentDate.Value,
                    IsDeposit.Value ? ManualPaymentAmount.Value : decimal.Zero, null, null, null)
            };

            // The same new ID is used by RegisterPayment and SetPaymentRemark, so the remark is
            // tied to this payment.
            var paymentID = AggregateID<Payment>.Create();

            IEnumerable<ICommand> commands = new RegisterPayment(paymentID, paymentInfo).Yield(); // command to perform
            if (!string.IsNullOrEmpty(ManualPaymentRemark.Value)) // with remark
                commands = commands.Append(new SetPaymentRemark(paymentID, ManualPaymentRemark.Value));
            // Both commands go into one BatchCommand, and Reset is handed to the CommandAction as
            // its third argument.
            return new CommandAction(new BatchCommand(commands.ToArray()), null, Reset);
        }
        
        public VNode Render() {
            // Looked up on every render, so the remaining-credit text follows the code as typed.
            // An unknown code gives null values in that text.
            var voucherEntry =
                Projection<PaymentProjection>.Instance.GetVoucherEntry(ManualVoucherCode.Value);
            return DOM.Div(OrderStyles.ListContainer,
                DOM.Row(
                    ManualPaymentAmount.Render(Translation.Payment, BasicStyles.W8C),
                    DOM.EnumPicker(ManualPaymentType,
                        type => type switch {
                            ManualPaymentHandlingType.VoucherRedemption => Translation.MoneyVoucher._,
                            var _ => PaymentHandlingTypeTranslations.T(type)._
                        })),
                ManualPaymentType.Value != ManualPaymentHandlingType.VoucherRedemption ? null :
                DOM.Row(Styles.AlignItemsBaseline,
                    ManualVoucherCode.Render(ACL.MUI.T.Code, BasicStyles.W10C).WithNotify(),
                    string.IsNullOrEmpty(ManualVoucherCode.Value) ? null
                        : ACL.UI.React.DOM.Text(Translation.RemainingCredit(
                            voucherEntry?.RemainingValue, voucherEntry?.InitialValue))),
                DOM.Row(EffectivePaymentDate.Render(Translation.EffectivePaymentDate, BasicStyles.W10C),
                    ManualPaymentRemark.RenderWithOldValue(Translation.Comment, BasicStyles.W13C),
                    IsDeposit.Render(Translation.IsDeposit), 
                    DOM.Button(Translation.Pay,
                        DOM.ButtonType.Primary,
                        () => Apply(),
                        !ManualVoucherCode.IsErroneous && ManualPaymentAmount.Value != decimal.Zero
                        ))); 
        }

        /// <summary>
        /// Only voucher redemption is checked, and every other type passes. For a voucher, the code
        /// must exist and its remaining value must cover the amount: 30 remaining against 50
        /// entered is erroneous, while 50 against 50 passes. Type and amount are read at the moment
        /// of the call, so the result depends on when validation runs.
        /// </summary>
        private ErroneousState GetManualVoucherErroneousState(string voucherCode) {
            var voucher = Projection<PaymentProjection>.Instance.GetVoucherEntry(voucherCode);

            if (ManualPaymentType.Value != ManualPaymentHandlingType.VoucherRedemption) 
                return ErroneousState.False;
            if (voucher == null)
                return new ErroneousState(true, Translation.VoucherDoesNotExist);
            if (voucher.RemainingValue < ManualPaymentAmount.Value)
                return new ErroneousState(true, Translation.NotEnoughFunds(voucher?.RemainingValue));
            return ErroneousState.False;
        }
    }
}
