using BC.Billing.Payment;

namespace MainApp.Billing.Controller
{
  /// <summary>The payment settings a checkout charges with: fees per way of paying, the tax on tips and fees, the manual ways turned off.</summary>
  public interface IPaymentSettingsProvider
  {
    PaymentFee[] PaymentFees { get; }
    /// <summary>
    /// Manual payment types listed here are turned off for the checkout.
    /// </summary>
    ManualPaymentHandlingType[] DisabledManualTypes { get; }
    decimal TipTax { get; }
    decimal PaymentFeeTax { get; }
  }
}
