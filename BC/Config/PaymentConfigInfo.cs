using System.Linq;
using BC.Billing.Payment;

namespace BC.Config
{
	/// <summary>
	/// The payment settings of the manifest and the webshop: the fees per way to pay, the payment types switched off
	/// (null = none), the taxes on tips and on payment fees (fractions), and the order in which the shop offers the engine payment
	/// types (null = as declared), for all orders and for those with a business invoice.
	/// </summary>
	public record PaymentConfigInfo(
		PaymentFee[] PaymentFees,
		ManualPaymentHandlingType[]? DisabledManualTypes,
		EnginePaymentHandlingType[]? DisabledEngineTypes,
		EnginePaymentHandlingType[]? DisabledEngineTypesForBusinessInvoices,
		decimal TipTax,
		decimal PaymentFeeTax,
		EnginePaymentHandlingType[]? EngineTypeOrder = null,
		EnginePaymentHandlingType[]? EngineTypeOrderForBusinessInvoices = null) : IConfigInfo
	{
		public static PaymentConfigInfo Default { get; } = new([], null, null, null, 0, 0);

		/// <summary>The engine payment types not switched off (for an order with a business invoice, also not those switched off for these), in their order.</summary>
		public EnginePaymentHandlingType[] GetEnabledEnginePaymentHandlingTypes(bool forBusinessInvoice = false) =>
			InOrder(forBusinessInvoice ? EngineTypeOrderForBusinessInvoices : EngineTypeOrder)
				.Except(DisabledEngineTypes ?? [])
				.Except(forBusinessInvoice ? DisabledEngineTypesForBusinessInvoices ?? [] : [])
				.ToArray();

		/// <summary>Every engine payment type: those of <paramref name="order"/> first, in its order, then the others as declared.</summary>
		public static EnginePaymentHandlingType[] InOrder(EnginePaymentHandlingType[]? order) =>
			(order ?? []).Union(System.Enum.GetValues<EnginePaymentHandlingType>()).Where(t => t != EnginePaymentHandlingType.None).ToArray();
	}
}
