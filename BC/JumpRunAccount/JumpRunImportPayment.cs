using ACL.ES;
using BC.Billing.Order;

namespace BC.Billing.Payment
{
	/// <summary>Paid from the balance of a customer account of the legacy JumpRun program (<see cref="JumpRunNo"/>); the account is settled by it.</summary>
	public record JumpRunImportPayment(AggregateID<Order.Order> OrderID, decimal Amount, decimal Deposit, int JumpRunNo,
		AggregateID<CashRegister.CashRegister> CashRegisterID = default)
		: PaymentInfo(OrderID, Amount, Deposit, CashRegisterID: CashRegisterID)
	{
		public override PaymentMethod PaymentMethod => PaymentMethod.ExternalService;
	}
}
