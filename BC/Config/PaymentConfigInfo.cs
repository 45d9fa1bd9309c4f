using System.Linq;
using BC.Billing.Payment;

namespace BC.Config
{
	/// <summary>
	/// The payment settings of the manifest and the webshop: the fees per way to pay, the payment types switched off
	/// (null = none), and the taxes on tips and on payment fees (fractions).
	/// </summary>
	public record PaymentConfigInfo(
		PaymentFee[] PaymentFees,
		ManualPaymentHandlingType[]? DisabledManualTypes,
		EnginePaymentHandlingType[]? DisabledEngineTypes,
		EnginePaymentHandlingType[]? DisabledEngineTypesForBusinessInvoices,
		decimal TipTax,
		decimal PaymentFeeTax) : IConfigInfo
	{
		public static PaymentConfigInfo Default { get; } = new([], null, null, null, 0, 0);

		/// <summary>The engine payment types not switched off (for an order with a business invoice, also not those switched off for these).</summary>
		public EnginePaymentHandlingType[] GetEnabledEnginePaymentHandlingTypes(bool forBusinessInvoice = false) =>
			System.Enum.GetValues<EnginePaymentHandlingType>()
				.Where(t => t != EnginePaymentHandlingType.None)
				.Except(DisabledEngineTypes ?? [])
				.Except(forBusinessInvoice ? DisabledEngineTypesForBusinessInvoices ?? [] : [])
				.ToArray();
	}
}
