/*
 * Edits one payment fee for a given payment type: a flat amount, a percentage and the amount range
 * it covers, each held in an edit field seeded from the wrapped entry. Render draws these fields
 * under a label picked from the payment type. It also shows a test amount whose fee is recomputed
 * through GetInfo on every render. GetInfo rebuilds a PaymentFee from the current field values.
 */
using System;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.UI.React;
using BC;
using BC.Billing.Invoice;
using BC.Billing.Payment;
using MainApp.Billing.Style;
using ACL.Sys;

namespace MainApp.Billing.ConfigForms
{
	public class PaymentFeeConfigForm : Form<PaymentFee>
	{
		private readonly IPaymentType FeeType;
		private readonly EditField<decimal> FlatFee;
		private readonly EditField<decimal> PercentFee;
		private readonly EditField<decimal> StartsAt;
		private readonly EditField<decimal> EndsAt;

		/// <summary>
		/// The amount for testing the resulting fee
		/// </summary>
		private readonly EditField<decimal> TestAmount = new(() => 0, decimal.Parse, null);
		/// <summary>
		/// Rebuilt from the current field values each time it is read, so the shown test fee
		/// follows unsaved edits.
		/// </summary>
		private decimal TestFee { get => GetInfo().GetFeeAmount(TestAmount.Value); }

		public PaymentFeeConfigForm(IPaymentType feeType) : this(new PaymentFee(feeType, 0, 0, 0, 0)) { }

		public PaymentFeeConfigForm(PaymentFee info) : base(info)
		{
			FeeType = info.PaymentType;
			FlatFee = new(() => Entry.Flat, PriceInfo.MoneyRoundingFromString, ErroneousState.NoNegativeNumber);
			// Percent is stored as a fraction and shown as a percentage, so 0.025 appears as 2.5;
			// GetInfo divides by 100 to turn it back into a fraction.
			PercentFee = new(() => Entry.Percent * 100, decimal.Parse, ErroneousState.NoNegativeNumber);
			StartsAt = new(() => Entry.StartsAt, PriceInfo.MoneyRoundingFromString, ErroneousState.NoNegativeNumber);
			EndsAt = new(() => Entry.EndsAt, PriceInfo.MoneyRoundingFromString, ErroneousState.NoNegativeNumber);
		}

		public VNode Render(Action removeFee, Func<decimal, string> toCurrencyString)
		{
			// Payment types without a case here get the missing-translation result as their
			// heading.
			var feeTypeTranslation = FeeType switch
			{
				CashPayment _ => Tr.Cash,
				ManualPaymentType f => PaymentHandlingTypeTranslations.T(f.Type),
				EnginePaymentType f => PaymentHandlingTypeTranslations.T(f.Type),
				_ => Log.MissingTranslation()
			};

			return DOM.Div(
				BasicStyles.CardChild,
				DOM.H4(feeTypeTranslation),
				DOM.Row(
					BasicStyles.AlignItemsBaseline,
					StartsAt.Render(BC.Tr.FeeFrom, BasicStyles.W10C),
					EndsAt.Render(BC.Tr.FeeTo, BasicStyles.W10C),
					FlatFee.Render(BC.Tr.FlatFee, BasicStyles.W10C),
					PercentFee.Render(BC.Tr.PercentFee, BasicStyles.W10C),
					DOM.Row(
						PaymentFeeStyles.TestFeeRow,
						TestAmount.Render(BC.Tr.TestAmount, BasicStyles.W10C),
						DOM.Text($"{BC.Tr.Fee}: {toCurrencyString.Invoke(TestFee)}")),
					DOM.IconButton(
						DOM.IconButtonType.Delete,
						removeFee,
						PaymentFeeStyles.DeleteIconWrapper)));
		}

		public PaymentFee GetInfo()
		{
			return new PaymentFee(
				FeeType,
				FlatFee.Value,
				PercentFee.Value / 100,
				StartsAt.Value,
				EndsAt.Value);
		}
	}
}
