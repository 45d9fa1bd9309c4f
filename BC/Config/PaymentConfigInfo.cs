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
	}
}
