/*
 * Edits the payment settings as a form: one row per configured fee, an on/off switch for every
 * manual and every engine payment handling type, and the tip tax and payment fee tax as
 * percentages. The constructor builds each sub-form from lambdas that read GetConfig(). Render
 * draws them along with a dropdown and an Add button that creates new fee rows. GetNewConfig turns
 * the edited state back into a PaymentConfigInfo. Switches become lists of disabled types,
 * percentages become fractions again, and the engine type orders are copied unchanged from the
 * current config.
 */
using BC;
using BC.Billing;
using BC.Billing.Invoice;
using BC.Billing.Payment;
using BC.Config;
using MainApp.Billing.ConfigForms;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Form;
using ACL.UI.React;
using ACL.Sys;

namespace MainApp.Manifest.Controller.Backend.ConfigView
{
	internal class PaymentForm : ConfigForm<PaymentConfigInfo>
	{
		/// <summary>
		/// One sub-form per fee: rows come from the current config, the Add button appends rows,
		/// and each row's own remove callback deletes it.
		/// </summary>
		private readonly FormList<PaymentFeeConfigForm> PaymentFees;
		private readonly FormList<TypeForm<ManualPaymentHandlingType>> ManualTypes;
		private readonly FormList<TypeForm<EnginePaymentHandlingType>> EngineTypes;
		private readonly PriceEditField TipTax;
		private readonly PriceEditField PaymentFeeTax;
		/// <summary>
		/// The payment type that the Add button gives a new fee row; the dropdown changes it, and
		/// it starts at cash.
		/// </summary>
		private IPaymentType SelectedNewPaymentType;
		/// <summary>
		/// Cash first, then every non-default manual type, then every non-default engine type;
		/// fixed for the form's lifetime.
		/// </summary>
		private readonly IPaymentType[] PaymentTypes;

		public PaymentForm(Func<PaymentConfigInfo> getConfig) : base(getConfig)
		{
			PaymentFees = new FormList<PaymentFeeConfigForm>(() => GetConfig().PaymentFees.Select(f => new PaymentFeeConfigForm(f)));
			// A type starts enabled unless it is listed; a null DisabledManualTypes makes
			// `?.Contains` yield null, which is not true, so every type starts enabled.
			ManualTypes = new FormList<TypeForm<ManualPaymentHandlingType>>(() => GetValuesWithoutDefault<ManualPaymentHandlingType>().Select(t => new TypeForm<ManualPaymentHandlingType>(t, GetConfig().DisabledManualTypes?.Contains(t) != true)));
			EngineTypes = new FormList<TypeForm<EnginePaymentHandlingType>>(() => GetValuesWithoutDefault<EnginePaymentHandlingType>().Select(t => new TypeForm<EnginePaymentHandlingType>(t, GetConfig().DisabledEngineTypes?.Contains(t) != true)));
			// The config holds a fraction and the field shows a percent: 0.19 is shown as 19, and
			// GetNewConfig divides by 100 again.
			TipTax = new PriceEditField(() => GetConfig().TipTax * 100, PriceInfo.MoneyRoundingFromString, ErroneousState.NoNegativeNumber);
			PaymentFeeTax = new PriceEditField(() => GetConfig().PaymentFeeTax * 100, PriceInfo.MoneyRoundingFromString, ErroneousState.NoNegativeNumber);

			// Cash must stay at index 0, because the next line takes that entry as the default
			// selection.
			PaymentTypes = Tools.Yield<IPaymentType>(new CashPayment()).Concat(GetValuesWithoutDefault<ManualPaymentHandlingType>().Select(t => new ManualPaymentType(t))).Concat(GetValuesWithoutDefault<EnginePaymentHandlingType>().Select(t => new EnginePaymentType(t))).ToArray();
			SelectedNewPaymentType = PaymentTypes[0];

			RegisterForms(PaymentFees, ManualTypes, EngineTypes);
		}

		/// <summary>
		/// Leaves out each enum's default (zero) member, so it gets no switch and no dropdown
		/// entry.
		/// </summary>
		private IEnumerable<T> GetValuesWithoutDefault<T>() where T : struct, Enum => Enum.GetValues<T>().Where(v => !v.Equals(default(T)));

		public override VNode Render()
		{
			return DOM.Div
			(
				DOM.Div(PaymentFees.Select(f => f.Render(() => PaymentFees.Remove(f), d => d.ToCurrencyString()))),
				DOM.Row
				(
					DropdownPickerComponent<IPaymentType>.Use(Localize(SelectedNewPaymentType), PaymentTypes, t => DOM.Text(Localize(t)), t => SelectedNewPaymentType = t, confirm: false),
					DOM.Button(T.Add2(T.Fee), onClick: () => PaymentFees.Add(new PaymentFeeConfigForm(SelectedNewPaymentType)))
				),
				DOM.Fragment(ManualTypes.Select(t => t.IsEnabled.Render(PaymentHandlingTypeTranslations.T(t.Type)))),
				DOM.Fragment(EngineTypes.Select(t => t.IsEnabled.Render(PaymentHandlingTypeTranslations.T(t.Type)))),
				TipTax.Render($"{T.TipTax} %", format: "N2"),
				PaymentFeeTax.Render($"{T.PaymentFeeTax} %", format: "N2")
			);
		}

		/// <summary>
		/// Any IPaymentType other than the three handled kinds falls through to
		/// Log.MissingTranslation.
		/// </summary>
		private static string Localize(IPaymentType payment) => payment switch
		{
			CashPayment => Tr.Cash,
			ManualPaymentType m => PaymentHandlingTypeTranslations.T(m.Type),
			EnginePaymentType e => PaymentHandlingTypeTranslations.T(e.Type),
			_ => Log.MissingTranslation()
		};

		/// <summary>
		/// The fourth argument is always an empty array, and both engine type orders are passed
		/// through from the current config because the form does not edit them.
		/// </summary>
		protected override PaymentConfigInfo GetNewConfig()
			=> new(PaymentFees.Select(f => f.GetInfo()).ToArray(), GetNullIfEmpty(ManualTypes), GetNullIfEmpty(EngineTypes), Array.Empty<EnginePaymentHandlingType>(), TipTax.Value / 100, PaymentFeeTax.Value / 100, GetConfig().EngineTypeOrder, GetConfig().EngineTypeOrderForBusinessInvoices);

		private static T[]? GetNullIfEmpty<T>(IEnumerable<TypeForm<T>> forms)
		{
			// Collects the types whose switch is off, which is the inverse of the constructor;
			// returning null when none are off matches the constructor's reading of null as "all
			// enabled".
			var arr = forms.Where(f => !f.IsEnabled.Value).Select(f => f.Type).ToArray();
			return arr.Length == 0 ? null : arr;
		}

		private class TypeForm<T> : Form
		{
			public TypeForm(T type, bool isEnabled) : base(false)
			{
				Type = type;
				// The switch's starting value is fixed when the form is built.
				IsEnabled = new(() => isEnabled);
			}

			public T Type { get; }
			public BoolEditField IsEnabled { get; }
		}
	}
}
