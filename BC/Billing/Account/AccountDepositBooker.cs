using ACL.ES;
using BC.Billing.Account.Command;
using BC.Billing.Order;
using BC.Billing.Order.Event;
using BC.Billing.Payment;
using BC.Billing.Payment.Event;

namespace BC.Billing.Account
{
	/// <summary>
	/// Puts the money of an account deposit (<see cref="AccountDepositOrderItem"/>, sold at the manifest's checkout) on its account when its order is placed,
	/// as tickets are sold then; charges an account with what is paid from it (<see cref="AccountBalancePaymentInfo"/>) when the payment is registered;
	/// credits an account with a refund paid out to it (<see cref="AccountRefund"/>).
	/// </summary>
	class AccountDepositBooker : Listener
	{
		static void On(OrderSubmitted e)
		{
			foreach (var item in e.OrderItems.OfType<AccountDepositOrderItem>()) Book(item);
		}

		static void On(OrderItemAdded e) => Book(e.OrderItem as AccountDepositOrderItem);

		static void On(PaymentRegistered e)
		{
			if (e.Payment is AccountBalancePaymentInfo { Amount: > 0 } payment && payment.AccountID != default)
				ACL.UI.Manager.Application.Bus.Send(new ChangeAccountBalance(payment.AccountID, new CreditInfo(CreditType.Charge, payment.Amount, null)));
		}

		static void On(RefundRequested e)
		{
			if (e.Refund.RefundSpecifics is AccountRefund refund && refund.AccountID != default)
				ACL.UI.Manager.Application.Bus.Send(new ChangeAccountBalance(refund.AccountID, new DebitInfo(DebitType.Deposit, e.Refund.RefundAmount, Tr.Refund)));
		}

		static void Book(AccountDepositOrderItem item)
		{
			if (item == null || item.AccountID == default || item.Amount <= 0) return;
			ACL.UI.Manager.Application.Bus.Send(new ChangeAccountBalance(item.AccountID, new DebitInfo(DebitType.Deposit, item.Amount, item.Text?.ToString())));
		}
	}
}
