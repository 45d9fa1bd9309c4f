using ACL.ES;
using ACL.Sys;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.Payment.Command;
using BC.Billing.Payment.Event;

namespace BC.Billing.Payment
{
	/// <summary>
	/// Where a payment stands. A payment registered by hand counts at once (<see cref="Succeeded"/>); one through the online
	/// provider is <see cref="Open"/> when requested, <see cref="Registered"/> once the provider has taken it (reference number)
	/// and counts only when the provider reports it paid. <see cref="Success"/>, <see cref="Captured"/> and <see cref="Aktiv"/>
	/// are the same state under the names the screens use for it.
	/// </summary>
	public enum PaymentState
	{
		Unknown,
		Open,
		Registered,
		Pending,
		Succeeded,
		Failed,
		Cancelled,
		Success = Succeeded,
		Captured = Succeeded,
		Aktiv = Succeeded
	}

	/// <summary>How money came in (or went out, for a refund).</summary>
	public enum PaymentMethod
	{
		Undefined,
		Cash,
		CreditCard,
		PayPal,
		BankTransfer,
		AccountBalance,
		Voucher,
		ServiceVoucher,
		ExternalService
	}

	/// <summary>The card as the payment provider reports it with a transaction's state.</summary>
	public record CreditCardInfo(string CardNumberLastDigits, string CardHolder, string CardCompany, string CardExpiry);

	/// <summary>
	/// What a payment is for and how much: <see cref="Amount"/> in total (tip and fee included, negative for a refund),
	/// of it <see cref="Deposit"/> as a deposit, the tip and the payment fee, the order items it pays, the cash register it went to.
	/// </summary>
	public abstract record PaymentInfo(AggregateID<Order.Order> OrderID, decimal Amount, decimal Deposit = 0, PriceInfo Tip = null, PriceInfo Fee = null,
		RecordMemberArray<AggregateID<OrderItem>> OrderItems = null, AggregateID<CashRegister.CashRegister> CashRegisterID = default)
	{
		/// <summary>No tip or fee is a zero price.</summary>
		public PriceInfo Tip { get; init; } = Tip ?? PriceInfo.Zero;
		public PriceInfo Fee { get; init; } = Fee ?? PriceInfo.Zero;
		public abstract PaymentMethod PaymentMethod { get; }
	}

	/// <summary>Cash taken at the desk: <see cref="CashGiven"/> by the customer, <see cref="Change"/> given back.</summary>
	public record CashPaymentInfo(AggregateID<Order.Order> OrderID, decimal Amount, decimal CashGiven, decimal Change, decimal Deposit = 0, PriceInfo Tip = null,
		PriceInfo Fee = null, RecordMemberArray<AggregateID<OrderItem>> OrderItems = null, AggregateID<CashRegister.CashRegister> CashRegisterID = default)
		: PaymentInfo(OrderID, Amount, Deposit, Tip, Fee, OrderItems, CashRegisterID)
	{
		public override PaymentMethod PaymentMethod => PaymentMethod.Cash;
	}

	/// <summary>Paid from the customer's account balance.</summary>
	public record AccountBalancePaymentInfo(AggregateID<Order.Order> OrderID, decimal Amount, AggregateID<Account.Account> AccountID, decimal Deposit = 0,
		PriceInfo Tip = null, PriceInfo Fee = null, RecordMemberArray<AggregateID<OrderItem>> OrderItems = null, AggregateID<CashRegister.CashRegister> CashRegisterID = default)
		: PaymentInfo(OrderID, Amount, Deposit, Tip, Fee, OrderItems, CashRegisterID)
	{
		public override PaymentMethod PaymentMethod => PaymentMethod.AccountBalance;
	}

	/// <summary>A payment that staff record by hand (card reader, transfer, ...), on <see cref="EffectivePaymentDate"/> if given.</summary>
	public record ManualPaymentInfo(AggregateID<Order.Order> OrderID, decimal Amount, ManualPaymentHandlingType Type, DateOnly EffectivePaymentDate = default,
		decimal Deposit = 0, PriceInfo Tip = null, PriceInfo Fee = null, RecordMemberArray<AggregateID<OrderItem>> OrderItems = null,
		AggregateID<CashRegister.CashRegister> CashRegisterID = default)
		: PaymentInfo(OrderID, Amount, Deposit, Tip, Fee, OrderItems, CashRegisterID)
	{
		public override PaymentMethod PaymentMethod => Type switch
		{
			ManualPaymentHandlingType.Cash => PaymentMethod.Cash,
			ManualPaymentHandlingType.TransferToCashRegister => PaymentMethod.BankTransfer,
			ManualPaymentHandlingType.VoucherRedemption => PaymentMethod.Voucher,
			_ => PaymentMethod.Undefined
		};
	}

	/// <summary>Paid with (part of) the money voucher <see cref="VoucherCode"/>.</summary>
	public record VoucherPaymentInfo(AggregateID<Order.Order> OrderID, decimal Amount, DateOnly EffectivePaymentDate, string VoucherCode, decimal Deposit = 0,
		PriceInfo Tip = null, PriceInfo Fee = null, RecordMemberArray<AggregateID<OrderItem>> OrderItems = null, AggregateID<CashRegister.CashRegister> CashRegisterID = default)
		: PaymentInfo(OrderID, Amount, Deposit, Tip, Fee, OrderItems, CashRegisterID)
	{
		public override PaymentMethod PaymentMethod => PaymentMethod.Voucher;
	}

	/// <summary>
	/// Part of the money voucher <see cref="VoucherCode"/> spent outside the program (e.g. at a partner), on <see cref="EffectivePaymentDate"/>:
	/// it uses up the voucher's credit, but belongs to no order of the program.
	/// </summary>
	public record ExternalVoucherPaymentInfo(string Comment, decimal Amount, DateOnly EffectivePaymentDate, string VoucherCode)
		: PaymentInfo(default(AggregateID<Order.Order>), Amount)
	{
		public override PaymentMethod PaymentMethod => PaymentMethod.ExternalService;
	}

	/// <summary>A service voucher (e.g. a tandem voucher) <see cref="VoucherCode"/> redeemed for the order item it became.</summary>
	public record ServiceVoucherPaymentInfo : PaymentInfo
	{
		public ServiceVoucherPaymentInfo(AggregateID<Order.Order> orderId, DateOnly paymentDate, string voucherCode, AggregateID<OrderItem> voucherOrderItemId)
			: base(orderId, 0, OrderItems: voucherOrderItemId == default ? [] : [voucherOrderItemId])
		{
			PaymentDate = paymentDate;
			VoucherCode = voucherCode;
		}

		public DateOnly PaymentDate { get; init; }
		public string VoucherCode { get; init; }
		public override PaymentMethod PaymentMethod => PaymentMethod.ServiceVoucher;
	}

	/// <summary>A payment through the online payment provider (or the shop's other engine types), asked for with <see cref="RequestPayment"/>.</summary>
	public record EnginePaymentInfo(AggregateID<Order.Order> OrderID, decimal Amount, EnginePaymentHandlingType PaymentHandlingType, decimal Deposit = 0,
		PriceInfo Tip = null, PriceInfo Fee = null, RecordMemberArray<AggregateID<OrderItem>> OrderItems = null, AggregateID<CashRegister.CashRegister> CashRegisterID = default)
		: PaymentInfo(OrderID, Amount, Deposit, Tip, Fee, OrderItems, CashRegisterID)
	{
		public override PaymentMethod PaymentMethod => PaymentHandlingType switch
		{
			EnginePaymentHandlingType.PaymentEngine or EnginePaymentHandlingType.OnlinePaymentCreditCard => PaymentMethod.CreditCard,
			EnginePaymentHandlingType.OnlinePaymentPayPal => PaymentMethod.PayPal,
			EnginePaymentHandlingType.Cash => PaymentMethod.Cash,
			EnginePaymentHandlingType.Invoice => PaymentMethod.BankTransfer,
			EnginePaymentHandlingType.Voucher or EnginePaymentHandlingType.VoucherCode => PaymentMethod.Voucher,
			EnginePaymentHandlingType.ExternalService => PaymentMethod.ExternalService,
			_ => PaymentMethod.Undefined
		};
	}

	/// <summary>How a refund is paid out.</summary>
	public interface IRefundSpecifics
	{
		PaymentMethod PaymentMethod { get; }
	}

	/// <summary>Paid out in cash from a cash register.</summary>
	public record CashRefund(AggregateID<CashRegister.CashRegister> CashRegisterID) : IRefundSpecifics
	{
		public PaymentMethod PaymentMethod => PaymentMethod.Cash;
	}

	/// <summary>Credited to the customer's account balance.</summary>
	public record AccountRefund(AggregateID<Account.Account> AccountID) : IRefundSpecifics
	{
		public PaymentMethod PaymentMethod => PaymentMethod.AccountBalance;
	}

	/// <summary>
	/// Money paid back on an order: <see cref="RefundAmount"/> (0 = what was paid above the order's total, all for a cancelled order).
	/// As a payment it counts negative.
	/// </summary>
	public record RefundInfo(AggregateID<Order.Order> OrderID, IRefundSpecifics RefundSpecifics, decimal RefundAmount = 0)
		: PaymentInfo(OrderID, -RefundAmount, CashRegisterID: (RefundSpecifics as CashRefund)?.CashRegisterID ?? default)
	{
		public override PaymentMethod PaymentMethod => RefundSpecifics?.PaymentMethod ?? PaymentMethod.Undefined;
	}

	/// <summary>
	/// One payment of an order: registered by hand (counts at once), asked of the online provider (counts only when the
	/// provider reports it paid), or a refund (cannot exceed what was paid on the order).
	/// </summary>
	public class Payment : Aggregate
	{
		bool Exists;
		bool IsEnginePayment;
		PaymentState State;

		IEnumerable<IAggregateMessage> Handle(RegisterPayment c)
		{
			Check(!Exists, Tr.PaymentExists);
			Check(c.Payment != null && (c.Payment.OrderID != default || c.Payment is ExternalVoucherPaymentInfo), Tr.PaymentNeedsOrder);
			Check(c.Payment is not EnginePaymentInfo and not RefundInfo, Tr.PaymentOnlyThroughProvider);
			if (c.Payment is ExternalVoucherPaymentInfo external)
			{
				var credit = PaymentProjection.Instance.GetVoucherEntry(external.VoucherCode ?? "");
				Check(credit != null, Tr.VoucherUnknown);
				Check(external.Amount > 0, Tr.PaymentMustBePositive);
				Check(external.Amount <= credit.RemainingValue, Tr.VoucherCreditExceeded(credit.RemainingValue));
			}
			else if (c.Payment is ServiceVoucherPaymentInfo voucher)
			{
				Check(!string.IsNullOrWhiteSpace(voucher.VoucherCode), Tr.VoucherCodeMissing);
				var item = OrderProjection.Instance.GetOrderItemByVoucherCode(voucher.VoucherCode);
				Check(item is { IsCanceled: false }, Tr.VoucherUnknown);
				Check(!PaymentProjection.Instance.IsVoucherRedeemed(voucher.VoucherCode) && item is not ServiceVoucherOrderItemEntry { ResultingTicket.IsEmpty: false },
					Tr.VoucherAlreadyRedeemed);
			}
			else if (c.Payment is CashPaymentInfo or AccountBalancePaymentInfo && c.Payment.Amount < 0)
				CheckRefundable(c.Payment.OrderID, -c.Payment.Amount); // paid out in cash or to the account: a refund
			else
				Check(c.Payment.Amount > 0, Tr.PaymentMustBePositive);
			Check(c.Payment.Deposit >= 0 && c.Payment.Deposit <= Math.Max(c.Payment.Amount, 0), Tr.DepositExceedsPayment);
			yield return new PaymentRegistered(c.ID, c.Payment);
		}

		/// <summary>A tandem voucher is used up for the ticket it became (the redemption done in one step, without a payment form).</summary>
		IEnumerable<IAggregateMessage> Handle(CompleteTandemVoucher c)
		{
			Check(!Exists, Tr.PaymentExists);
			Check(c.OrderID != default && c.TicketID != default, Tr.PaymentNeedsOrder);
			Check(!string.IsNullOrWhiteSpace(c.VoucherCode), Tr.VoucherCodeMissing);
			var item = OrderProjection.Instance.GetOrderItemByVoucherCode(c.VoucherCode);
			Check(item is { IsCanceled: false, OrderItem: BC.OrderItems.TandemVoucherOrderItem }, Tr.VoucherUnknown);
			Check(!PaymentProjection.Instance.IsVoucherRedeemed(c.VoucherCode) && item is not ServiceVoucherOrderItemEntry { ResultingTicket.IsEmpty: false },
				Tr.VoucherAlreadyRedeemed);
			yield return new TandemVoucherCompleted(c.ID, new ServiceVoucherPaymentInfo(c.OrderID, Time.Today, c.VoucherCode.Trim(), c.TicketID));
		}

		IEnumerable<IAggregateMessage> Handle(RequestPayment c)
		{
			Check(!Exists, Tr.PaymentExists);
			Check(c.Payment != null && c.Payment.OrderID != default, Tr.PaymentNeedsOrder);
			Check(c.Payment.Amount > 0, Tr.PaymentMustBePositive);
			Check(c.Payment.Deposit >= 0 && c.Payment.Deposit <= c.Payment.Amount, Tr.DepositExceedsPayment);
			yield return new PaymentRequested(c.ID, c.Payment);
		}

		IEnumerable<IAggregateMessage> Handle(SetPaymentReferenceNumber c)
		{
			Check(Exists && IsEnginePayment, Tr.PaymentUnknown);
			Check(!string.IsNullOrWhiteSpace(c.ReferenceNumber), Tr.PaymentReferenceMissing);
			Check(State == PaymentState.Open, Tr.PaymentAlreadyStarted);
			yield return new PaymentReferenceNumberSet(c.ID, c.ReferenceNumber);
		}

		IEnumerable<IAggregateMessage> Handle(SetPaymentState c)
		{
			Check(Exists && IsEnginePayment, Tr.PaymentUnknown);
			Check(c.State is PaymentState.Pending or PaymentState.Succeeded or PaymentState.Failed or PaymentState.Cancelled, Tr.PaymentStateNotReported);
			if (c.State == State) yield break;
			Check(State != PaymentState.Succeeded, Tr.PaymentAlreadyPaid);
			yield return new PaymentStateSet(c.ID, c.State, c.CreditCardInfo);
		}

		IEnumerable<IAggregateMessage> Handle(SetPaymentRemark c)
		{
			Check(Exists, Tr.PaymentUnknown);
			yield return new PaymentRemarkSet(c.ID, c.Remark);
		}

		IEnumerable<IAggregateMessage> Handle(RequestRefund c)
		{
			Check(!Exists, Tr.PaymentExists);
			Check(c.Refund != null && c.Refund.OrderID != default, Tr.PaymentNeedsOrder);
			Check(c.Refund.RefundSpecifics != null, Tr.RefundTypeMissing);
			Check(c.Refund.RefundAmount >= 0, Tr.PaymentMustBePositive);
			var amount = c.Refund.RefundAmount == 0 ? GetOverpaidAmount(c.Refund.OrderID) : c.Refund.RefundAmount;
			CheckRefundable(c.Refund.OrderID, amount);
			yield return new RefundRequested(c.ID, new RefundInfo(c.Refund.OrderID, c.Refund.RefundSpecifics, amount));
		}

		/// <summary>What was paid on an order above its total with the payments' tips and fees; all that was paid on a cancelled (or unknown) order.</summary>
		static decimal GetOverpaidAmount(AggregateID<Order.Order> orderID)
		{
			var paid = PaymentProjection.Instance.GetPaidAmount(orderID);
			var order = OrderProjection.Instance[orderID];
			if (order == null || order.IsCanceled) return paid;
			return paid - order.TotalAmount.GrossAmount - PaymentProjection.Instance[orderID].Sum(p => p.AdditionalCost.GrossAmount);
		}

		/// <summary>A refund of <paramref name="amount"/> must be more than nothing and at most what is paid on the order (less earlier refunds).</summary>
		static void CheckRefundable(AggregateID<Order.Order> orderID, decimal amount)
		{
			var paid = PaymentProjection.Instance.GetPaidAmount(orderID);
			Check(amount > 0 && paid > 0, Tr.NothingToRefund);
			Check(amount <= paid, Tr.RefundExceedsPaid(paid));
		}

		void On(PaymentRegistered e) => (Exists, State) = (true, PaymentState.Succeeded);
		void On(TandemVoucherCompleted e) => (Exists, State) = (true, PaymentState.Succeeded);
		void On(PaymentRequested e) => (Exists, IsEnginePayment, State) = (true, true, PaymentState.Open);
		void On(PaymentReferenceNumberSet e) => State = PaymentState.Registered;
		void On(PaymentStateSet e) => State = e.State;
		void On(RefundRequested e) => (Exists, State) = (true, PaymentState.Succeeded);
	}
}

namespace BC.Billing.Payment.Command
{
	public record RegisterPayment(AggregateID<Payment> ID, PaymentInfo Payment) : AggregateCommand<Payment>(ID);
	/// <summary>Uses up the tandem voucher <paramref name="VoucherCode"/> for the ticket <paramref name="TicketID"/> of the order <paramref name="OrderID"/>.</summary>
	public record CompleteTandemVoucher(AggregateID<Payment> ID, AggregateID<Order.Order> OrderID, string VoucherCode, AggregateID<OrderItem> TicketID)
		: AggregateCommand<Payment>(ID);
	public record RequestPayment(AggregateID<Payment> ID, EnginePaymentInfo Payment) : AggregateCommand<Payment>(ID);
	/// <summary>The provider has taken the payment under its IDPayment <paramref name="ReferenceNumber"/>.</summary>
	public record SetPaymentReferenceNumber(AggregateID<Payment> ID, string ReferenceNumber) : AggregateCommand<Payment>(ID);
	/// <summary>The provider reports the state of the payment (its callback sends this).</summary>
	public record SetPaymentState(AggregateID<Payment> ID, PaymentState State, CreditCardInfo CreditCardInfo = null) : AggregateCommand<Payment>(ID);
	public record SetPaymentRemark(AggregateID<Payment> ID, string Remark) : AggregateCommand<Payment>(ID);
	public record RequestRefund(AggregateID<Payment> ID, RefundInfo Refund) : AggregateCommand<Payment>(ID);
}

namespace BC.Billing.Payment.Event
{
	public record PaymentRegistered(AggregateID<Payment> ID, PaymentInfo Payment) : AggregateEvent<Payment>(ID);
	public record TandemVoucherCompleted(AggregateID<Payment> ID, ServiceVoucherPaymentInfo Payment) : AggregateEvent<Payment>(ID);
	public record PaymentRequested(AggregateID<Payment> ID, EnginePaymentInfo Payment) : AggregateEvent<Payment>(ID);
	public record PaymentReferenceNumberSet(AggregateID<Payment> ID, string ReferenceNumber) : AggregateEvent<Payment>(ID);
	public record PaymentStateSet(AggregateID<Payment> ID, PaymentState State, CreditCardInfo CreditCardInfo) : AggregateEvent<Payment>(ID);
	public record PaymentRemarkSet(AggregateID<Payment> ID, string Remark) : AggregateEvent<Payment>(ID);
	public record RefundRequested(AggregateID<Payment> ID, RefundInfo Refund) : AggregateEvent<Payment>(ID);
}
