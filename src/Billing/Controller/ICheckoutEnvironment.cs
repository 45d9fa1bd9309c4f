using ACL.ES;
using BC.Billing.Account;
using BC.Billing.CashRegister;

namespace MainApp.Billing.Controller
{
  /// <summary>What a payment form asks of the checkout it pays for: the amount due now, its deposit and tip, how the order is made, where cash and account payments go.</summary>
  public interface ICheckoutEnvironment
  {
    ITipForm TipForm { get; }
    decimal PayableAmount { get; }
    decimal DepositAmount { get; }
    bool HasErrors { get; }
    OrderCreationStrategy OrderCreation { get; }
    AggregateID<CashRegister> CashRegisterID { get; }
    AggregateID<Account> AccountID { get; }
    /// <summary>
    /// Returns the payment form of this checkout to its starting state.
    /// </summary>
    void ResetPaymentForm();
  }
}
