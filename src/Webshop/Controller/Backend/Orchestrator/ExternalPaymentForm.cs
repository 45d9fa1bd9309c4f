/*
 * Lets a backend user record a payment made outside the shop against one voucher code. Render
 * shows nothing, then a single button, then the amount, comment and date fields, depending on the
 * item and the voucher's remaining value. The amount is checked against the voucher's remaining
 * value, and Register sends a RegisterPayment command built from the field values.
 */
using BC.Billing.Payment;
using BC.Billing.Payment.Command;
using BC.Webshop;
using ACL.Sys;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.MQ;
using ACL.UI.Manager;
using ACL.UI.React;
using static ACL.MUI.DOM;
using ACL.ES;

namespace MainApp.Webshop.Controller.Backend.Orchestrator
{
	public class ExternalPaymentForm : Form
	{
		private readonly BoolEditField ShowExternalPayment;

		private readonly EditField<decimal> Amount;

		private readonly EditField<string> Comment;

		private readonly DateEditField EffectivePatmentDate;

		private readonly string VoucherCode;

		public ExternalPaymentForm(string voucherCode) : base(false)
		{
			VoucherCode = voucherCode;
			// The amount starts at 0 and every entered value is validated by GetErroneousState
			// against the voucher's current remaining value.
			Amount = new EditField<decimal>(() => 0m, decimal.Parse, GetErroneousState);
			Comment = new EditField<string>(() => null, (string s) => s);
			EffectivePatmentDate = new DateEditField(() => Time.Today);
			ShowExternalPayment = new BoolEditField(() => false);
		}

		/// <summary>
		/// With remaining value 50, an amount of 60 gives the not-enough-funds error, while 40
		/// passes on to NoLower1Number.
		/// </summary>
		private ErroneousState GetErroneousState(decimal amount)
		{
			PaymentProjection.VoucherPaymentEntry voucherEntry = Projection<PaymentProjection>.Instance.GetVoucherEntry(VoucherCode);
			if (voucherEntry == null)
			{
				// A voucher code with no projection entry reports no error.
				return ACL.MUI.Form.ErroneousState.False;
			}
			if (voucherEntry.RemainingValue < amount)
			{
				return new ErroneousState(true, Translation.NotEnoughFunds(voucherEntry?.RemainingValue));
			}
			return ACL.MUI.Form.ErroneousState.NoLower1Number(amount);
		}

		public VNode Render(bool isNewItem)
		{
			// When no voucher entry exists, the lifted comparison null <= 0 is false, so the form
			// still renders.
			if (isNewItem || ACL.ES.Projection<PaymentProjection>.Instance.GetVoucherEntry(VoucherCode)?.RemainingValue <= 0)
			{
				return null;
			}
			if (!ShowExternalPayment.Value)
			{
				return Col(Button(Translation.RegisterExternalPayment, ACL.MUI.DOM.ButtonType.Primary, delegate
				{
					// Only sets the flag, so the next render shows the entry fields instead of
					// this button.
					ShowExternalPayment.Value = true;
				}).WithCustomStyle("float: left"));
			}
			// Each Register click creates a new Payment aggregate ID, runs Reset afterwards, and
			// the button stays disabled while any field has errors.
			return Div(OrderStyles.TandemEdit,
				Row(
					Amount.Render((string)T.Amount, ACL.MUI.BasicStyles.W13C), Comment.Render(Translation.Comment, ACL.MUI.BasicStyles.W13C)),
				Row(ACL.MUI.BasicStyles.AlignItemsBaseline,
					EffectivePatmentDate.Render(Translation.EffectivePaymentDate, ACL.MUI.BasicStyles.W10C),
					Button(Translation.Cancel, ACL.MUI.DOM.ButtonType.Default, Reset),
					Button(Translation.Register, ACL.MUI.DOM.ButtonType.Primary, () => new CommandAction(new RegisterPayment(AggregateID<Payment>.Create(), new ExternalVoucherPaymentInfo(Comment.Value, Amount.Value, EffectivePatmentDate.Value, VoucherCode)), null, Reset), !HasErrors)));
		}
	}
}
