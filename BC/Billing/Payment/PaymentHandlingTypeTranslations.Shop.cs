using ACL.Sys;

namespace BC.Billing.Payment
{
	public static partial class PaymentHandlingTypeTranslations
	{
		/// <summary>The name of an engine payment type as the shop's payment choice shows it.</summary>
		public static InternationalString PaymentTranslation(this EnginePaymentHandlingType type) => T(type);
	}
}
