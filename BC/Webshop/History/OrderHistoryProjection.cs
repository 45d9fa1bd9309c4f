/*
 * Keeps, per order, every event that touches it, in the order received, including events of other
 * aggregates. Payment and SMS events carry their order only when first seen, so the order is
 * remembered by payment and SMS ID to place later state changes. Events whose order resolves to
 * the default ID are dropped. Events naming several orders are added once to each distinct order.
 * An order's entry is made by its first event.
 */
using ACL.ES;
using BC.Billing.Invoice.Event;
using BC.Billing.Order;
using BC.Billing.Order.Event;
using BC.Billing.Payment;
using BC.Billing.Payment.Event;
using BC.Location.Event;
using BC.Webshop.Email;
using BC.Webshop.Email.Event;
using BC.Webshop.Sms;
using BC.Webshop.Sms.Event;

namespace BC.Webshop.History
{
	/// <summary>What happened to an order, in the order it happened: its own events and those of its payments, messages, invoices and appointments.</summary>
	public record OrderHistoryEntry(AggregateID<Order> OrderID)
	{
		/// <summary>
		/// Appended only by the projection's Add; HistoricalEvents hands the same list out for
		/// reading.
		/// </summary>
		internal readonly List<IAggregateMessage> Events = new();
		public IEnumerable<IAggregateMessage> HistoricalEvents => Events;
	}

	/// <summary>The history of every order (the booking screen's history tab).</summary>
	public class OrderHistoryProjection : Projection<OrderHistoryProjection>
	{
		readonly Dictionary<AggregateID<Order>, OrderHistoryEntry> Entries = new();
		/// <summary>
		/// Filled by PaymentRequested and PaymentRegistered, so that PaymentStateSet, which carries
		/// only the payment ID, can find its order.
		/// </summary>
		readonly Dictionary<AggregateID<Payment>, AggregateID<Order>> PaymentOrders = new();
		/// <summary>
		/// Filled by SmsSent, so that MessageStateSet, which carries only the SMS ID, can find its
		/// order.
		/// </summary>
		readonly Dictionary<AggregateID<Sms.Sms>, AggregateID<Order>> SmsOrders = new();

		/// <summary>The history of <paramref name="orderID"/>; none while nothing happened to it.</summary>
		public OrderHistoryEntry? this[AggregateID<Order> orderID] => Entries.GetValueOrDefault(orderID);

		void Add(AggregateID<Order> orderID, IAggregateMessage e)
		{
			// Without this, events with no order, or with an unmapped payment or SMS, would all
			// collect in one entry under the default ID.
			if (orderID == default) return;
			// Created on first use, so the indexer gives null until an event arrives.
			if (!Entries.TryGetValue(orderID, out var entry)) Entries[orderID] = entry = new(orderID);
			entry.Events.Add(e);
		}

		void On(OrderSubmitted e) => Add(e.ID, e);
		void On(OrderItemAdded e) => Add(e.ID, e);
		void On(OrderItemChanged e) => Add(e.ID, e);
		void On(OrderItemCancelled e) => Add(e.ID, e);
		void On(OrderCanceled e) => Add(e.ID, e);
		void On(CanceledOrderRestored e) => Add(e.ID, e);
		void On(OrderItemTransferredToOtherSystem e) => Add(e.ID, e);
		void On(OrderItemPrinted e) => Add(e.ID, e);
		void On(OrderCommentSubmitted e) => Add(e.ID, e);

		void On(OrderItemsScheduled e)
		{
			// Three scheduled items of one order add the event to that order once, not three
			// times.
			foreach (var orderID in e.ScheduledOrderItems.Select(i => i.OrderID).Distinct()) Add(orderID, e);
		}

		void On(PaymentRequested e) => AddPayment(e.ID, e.Payment.OrderID, e);
		void On(PaymentRegistered e) => AddPayment(e.ID, e.Payment.OrderID, e);
		/// <summary>
		/// A state change for a payment never requested or registered here maps to the default ID
		/// and is dropped.
		/// </summary>
		void On(PaymentStateSet e) => Add(PaymentOrders.GetValueOrDefault(e.ID), e);

		void AddPayment(AggregateID<Payment> paymentID, AggregateID<Order> orderID, IAggregateMessage e)
		{
			// A later event for the same payment replaces the mapped order.
			PaymentOrders[paymentID] = orderID;
			Add(orderID, e);
		}

		void On(InvoiceIssued e) => Add(e.Invoice.OrderID, e);
		void On(InvoiceReversed e) => Add(e.Invoice.OrderID, e);

		void On(EmailSent e) => Add(e.GeneratedEmail.OrderID, e);
		void On(EmailSendingFailed e) => Add(e.OrderID, e);

		void On(EmailAddressBlocked e)
		{
			// Missing OrderIDs count as none.
			foreach (var orderID in (e.Info.OrderIDs ?? []).Distinct()) Add(orderID, e);
		}

		void On(EmailAddressUnblocked e)
		{
			foreach (var orderID in (e.Info.OrderIDs ?? []).Distinct()) Add(orderID, e);
		}

		void On(SmsSent e)
		{
			// Remembers the SMS's order before adding, so that its later MessageStateSet events
			// can be placed.
			SmsOrders[e.ID] = e.Info.OrderID;
			Add(e.Info.OrderID, e);
		}

		void On(MessageStateSet e) => Add(SmsOrders.GetValueOrDefault(e.ID), e);
	}
}
