using ACL.ES;
using BC.Billing.Account.Command;
using BC.Billing.Order;
using BC.Billing.Order.Event;

namespace BC.Billing.Account
{
	/// <summary>Puts the money of an account deposit (<see cref="AccountDepositOrderItem"/>, sold at the manifest's checkout) on its account when its order is placed, as tickets are sold then.</summary>
	class AccountDepositBooker : Listener
	{
		static void On(OrderSubmitted e)
		{
			foreach (var item in e.OrderItems.OfType<AccountDepositOrderItem>()) Book(item);
		}

		static void On(OrderItemAdded e) => Book(e.OrderItem as AccountDepositOrderItem);

		static void Book(AccountDepositOrderItem item)
		{
			if (item == null || item.AccountID == default || item.Amount <= 0) return;
			ACL.UI.Manager.Application.Bus.Send(new ChangeAccountBalance(item.AccountID, new DebitInfo(DebitType.Deposit, item.Amount, item.Text?.ToString())));
		}
	}
}
