using ACL.ES;
using ACL.Sys;
using BC.Billing.Invoice;
using BC.Billing.Payment.Event;

namespace BC.Billing.Payment
{
	/// <summary>
	/// The payments: by their id, by the provider's IDPayment (their reference number) and by order. An entry counts as paid
	/// when its <see cref="PaymentEntry.State"/> is <see cref="PaymentState.Succeeded"/>.
	/// </summary>
	public class PaymentProjection : EntryProjection<PaymentProjection, Payment, PaymentProjection.PaymentEntry>
	{
		/// <summary>
		/// One payment: <see cref="DateTimeOffset"/> is when it was paid (the effective date of a payment registered by hand,
		/// the provider's report for an online one).
		/// </summary>
		public record PaymentEntry(AggregateID<Payment> PaymentID, PaymentInfo PaymentInfo, DateTimeOffset DateTimeOffset, PaymentState State,
			string Remark = null, string ReferenceNumber = null, CreditCardInfo CreditCardInfo = null)
		{
			/// <summary>What the payment adds beyond the order's items: its tip and payment fee.</summary>
			public PriceInfo AdditionalCost => new(
				(PaymentInfo.Tip?.NetAmount ?? 0) + (PaymentInfo.Fee?.NetAmount ?? 0),
				(PaymentInfo.Tip?.GrossAmount ?? 0) + (PaymentInfo.Fee?.GrossAmount ?? 0));

			internal bool IsPaid => State == PaymentState.Succeeded;
		}

		readonly Dictionary<string, AggregateID<Payment>> ByReferenceNumber = new();
		readonly Dictionary<AggregateID<Order.Order>, List<AggregateID<Payment>>> ByOrder = new();

		/// <summary>The payment that the provider knows under <paramref name="idPayment"/>.</summary>
		public PaymentEntry? this[string idPayment] =>
			idPayment != null && ByReferenceNumber.TryGetValue(idPayment, out var id) ? this[id] : null;

		/// <summary>The paid payments (and refunds) of an order, in the order they came.</summary>
		public IEnumerable<PaymentEntry> this[AggregateID<Order.Order> orderID] =>
			ByOrder.TryGetValue(orderID, out var ids) ? ids.Select(id => Entries[id]).Where(e => e.IsPaid).ToArray() : [];

		/// <summary>A money voucher: its code, the value it was sold with and what payments have used of it.</summary>
		public record VoucherPaymentEntry(string Code, decimal Value, decimal UsedValue)
		{
			public decimal RemainingValue => Value - UsedValue;
			/// <summary>The value the voucher was sold with.</summary>
			public decimal InitialValue => Value;
		}

		/// <summary>The money voucher that has <paramref name="code"/> (letter case ignored), with what paid payments used of it; none when no (standing) money voucher has the code.</summary>
		public VoucherPaymentEntry GetVoucherEntry(string code)
		{
			var item = Order.OrderProjection.Instance[Order.VoucherCodeProvider.Instance.GetOrderItemID(code)];
			if (item is not { IsCanceled: false, OrderItem: Order.MoneyVoucherOrderItem voucher }) return null;
			var used = Entries.Values.Where(e => e.IsPaid && string.Equals((e.PaymentInfo switch { VoucherPaymentInfo v => v.VoucherCode, ExternalVoucherPaymentInfo x => x.VoucherCode, _ => null })?.Trim(),
				code.Trim(), StringComparison.OrdinalIgnoreCase)).Sum(e => e.PaymentInfo.Amount);
			return new(voucher.Code.Code, voucher.Amount, used);
		}

		/// <summary>What was paid on an order, less what was paid back.</summary>
		public decimal GetPaidAmount(AggregateID<Order.Order> orderID) => this[orderID].Sum(e => e.PaymentInfo.Amount);

		/// <summary>Whether the service voucher <paramref name="code"/> has been redeemed (letter case ignored).</summary>
		internal bool IsVoucherRedeemed(string code) => Entries.Values.Any(e =>
			e.PaymentInfo is ServiceVoucherPaymentInfo v && string.Equals(v.VoucherCode, code?.Trim(), StringComparison.OrdinalIgnoreCase));

		void Add(AggregateID<Payment> id, PaymentInfo info, DateTimeOffset timestamp, PaymentState state)
		{
			var date = info switch
			{
				ManualPaymentInfo { EffectivePaymentDate: var d } when d != default => d,
				VoucherPaymentInfo { EffectivePaymentDate: var d } when d != default => d,
				ExternalVoucherPaymentInfo { EffectivePaymentDate: var d } when d != default => d,
				ServiceVoucherPaymentInfo { PaymentDate: var d } when d != default => d,
				_ => default
			};
			var time = Time.ToTimeZone(timestamp);
			if (date != default && date != DateOnly.FromDateTime(time.DateTime))
				time = Time.ToOffset(date, TimeOnly.FromDateTime(time.DateTime));
			Entries[id] = new(id, info, time, state, CreditCardInfo: new(null, null, null, null));
			if (!ByOrder.TryGetValue(info.OrderID, out var ids)) ByOrder[info.OrderID] = ids = new();
			ids.Add(id);
		}

		void On(PaymentRegistered e) => Add(e.ID, e.Payment, e.Timestamp, PaymentState.Succeeded);
		void On(TandemVoucherCompleted e) => Add(e.ID, e.Payment, e.Timestamp, PaymentState.Succeeded);
		void On(PaymentRequested e) => Add(e.ID, e.Payment, e.Timestamp, PaymentState.Open);
		void On(RefundRequested e) => Add(e.ID, e.Refund, e.Timestamp, PaymentState.Succeeded);

		void On(PaymentReferenceNumberSet e)
		{
			ByReferenceNumber[e.ReferenceNumber] = e.ID;
			Update(e.ID, entry => entry with { ReferenceNumber = e.ReferenceNumber, State = PaymentState.Registered });
		}

		void On(PaymentStateSet e) => Update(e.ID, entry => entry with
		{
			State = e.State,
			CreditCardInfo = e.CreditCardInfo ?? entry.CreditCardInfo,
			DateTimeOffset = e.State == PaymentState.Succeeded ? Time.ToTimeZone(e.Timestamp) : entry.DateTimeOffset
		});

		void On(PaymentRemarkSet e) => Update(e.ID, entry => entry with { Remark = e.Remark });
	}
}
