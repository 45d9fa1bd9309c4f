using System.Security.Cryptography;
using ACL.ES;
using BC.Billing.Invoice;
using BC.Billing.Order.Event;
using BC.Billing.Payment;
using BC.OrderItems;

namespace BC.Billing.Order
{
	/// <summary>An item of an order as the order holds it now; <see cref="PaidAmount"/> is what payments have paid on it.</summary>
	public record OrderItemEntry(AggregateID<Order> OrderID, OrderItem OrderItem, DateTimeOffset Submitted = default)
	{
		public bool IsCanceled { get; init; }
		public decimal PaidAmount { get; init; }
		/// <summary>The outside system the item was handed to, if any.</summary>
		public AggregateID<BC.TransferSystem.TransferSystem> TransferredTo { get; init; }
		/// <summary>When the item's ticket or voucher was last printed.</summary>
		public DateOnly LastPrinted { get; init; }
		/// <summary>The day the item was cancelled (taken off its order).</summary>
		public DateOnly DateOfRemoval { get; init; }
		/// <summary>Where the item was first sold (the item's own point of sale, else its order's).</summary>
		public PointOfSale InitialPointOfSale { get; init; }

		public bool IsTransferred => TransferredTo != default;
		public AggregateID<OrderItem> OrderItemID => OrderItem.OrderItemID;
		public PriceInfo Amount => (OrderItem as IValueOrderItem)?.ValueInfo.Amount ?? PriceInfo.Zero;
		/// <summary>The item's gross value; nothing once it is cancelled.</summary>
		public decimal TotalAmount => IsCanceled ? 0 : Amount.GrossAmount;
		public decimal UnpaidAmount => IsCanceled ? 0 : Math.Max(Amount.GrossAmount - PaidAmount, 0);
		public bool IsPaidFully => UnpaidAmount <= 0;
		public OrderInfo OrderInfo => GetOrderEntry()?.Order;

		public OrderEntry GetOrderEntry() => OrderProjection.Instance[OrderID];
	}

	/// <summary>An item taken off its order, and the day it was.</summary>
	public record RemovedOrderItemEntry(OrderItemEntry OrderItemEntry, DateOnly DateOfRemoval);

	/// <summary>A service voucher's item; <see cref="ResultingTicket"/> is the ticket it was redeemed for (once).</summary>
	public record ServiceVoucherOrderItemEntry(AggregateID<Order> OrderID, OrderItem OrderItem, DateTimeOffset Submitted = default)
		: OrderItemEntry(OrderID, OrderItem, Submitted)
	{
		public AggregateID<OrderItem> ResultingTicket { get; init; }
	}

	/// <summary>
	/// An order as it is now: its info, its items (cancelled ones apart), its total and what of it is unpaid.
	/// <see cref="Payments"/> are read from <paramref name="PaymentSource"/> (the payments projection; none without one).
	/// </summary>
	public record OrderEntry(AggregateID<Order> OrderID, OrderInfo Order, DateTimeOffset Submitted = default, PaymentProjection PaymentSource = null) : ACL.Sys.ISearchable
	{
		/// <summary>What the booking screen's search looks at: the contact (name, company, e-mail, phones, city), the external reference and the items' codes.</summary>
		public IEnumerable<string> GetPropertyStrings() =>
			[Order?.Contact?.FirstName, Order?.Contact?.LastName, Order?.Contact?.Company, Order?.Contact?.EMail, Order?.Contact?.Phone1, Order?.Contact?.Phone2,
				Order?.Contact?.City, Order?.ExternalReference, .. AllOrderItems.Select(i => i.OrderItem?.GetCode())];

		/// <summary>When the order or one of its items was last changed after it was submitted (none while it was not).</summary>
		public DateTimeOffset Edited { get; init; }

		public OrderItemEntry[] AllOrderItems { get; init; } = [];
		public bool IsCanceled { get; init; }
		public decimal PaidAmount { get; init; }
		/// <summary>The day the order was cancelled (reversed), and why; none while it stands.</summary>
		public DateOnly ReversionDate { get; init; }
		public string ReasonForCancellation { get; init; }

		public OrderItemEntry[] OrderItems => AllOrderItems.Where(i => !i.IsCanceled).ToArray();
		/// <summary>How many items the order has that are not cancelled.</summary>
		public int OrderItemCount => AllOrderItems.Count(i => !i.IsCanceled);
		/// <summary>The order's cancelled items, each with the day it was taken off the order.</summary>
		public RemovedOrderItemEntry[] RemovedOrderItemEntries => AllOrderItems.Where(i => i.IsCanceled).Select(i => new RemovedOrderItemEntry(i, i.DateOfRemoval)).ToArray();

		/// <summary>The order's item <paramref name="orderItemID"/> (cancelled or not); none when it is not on this order.</summary>
		public OrderItemEntry this[AggregateID<OrderItem> orderItemID] => AllOrderItems.FirstOrDefault(i => i.OrderItemID == orderItemID);

		/// <summary>The sum of the items' values (net and gross), each with its discounts, fees and tax.</summary>
		public PriceInfo TotalAmount => IsCanceled ? PriceInfo.Zero : OrderItems.Select(i => i.Amount).Sum();

		public decimal UnpaidAmount => TotalAmount.GrossAmount - PaidAmount;

		/// <summary>The order's paid payments and refunds, in the order they came.</summary>
		public PaymentProjection.PaymentEntry[] Payments => PaymentSource?[OrderID].ToArray() ?? [];

		/// <summary>What the paid payments carried as deposits (refunds take nothing off: they pay back what was paid above the total).</summary>
		public decimal PaidDepositAmount => Payments.Sum(p => p.PaymentInfo.Deposit);

		/// <summary>The deposits paid on the order that can still be set against its items.</summary>
		public decimal DepositAmountAvailable => IsCanceled ? 0 : Math.Max(PaidDepositAmount - DepositAmountUsed, 0);

		/// <summary>The paid deposits set against items, each use with its amounts per item.</summary>
		public DepositUsageInfo[] DepositUsages { get; init; } = [];
		public decimal DepositAmountUsed => DepositUsages.Sum(u => u.DepositItems.Sum(i => i.Amount));

		/// <summary>The deposit use <paramref name="depositUsageID"/>, if it was made and not cancelled.</summary>
		public DepositUsageInfo? this[AggregateID<decimal> depositUsageID] => DepositUsages.FirstOrDefault(u => u.DepositUsageID == depositUsageID);

		/// <summary>The deposits the items ask for, less what has been paid.</summary>
		public decimal DepositAmountLeftToPay => Math.Max(OrderItems.Select(i => i.OrderItem).OfType<INeedDeposit>().Sum(d => d.NeededDepositAmount) - PaidAmount, 0);

		/// <summary>Whether the customer asked for the order's vouchers to be sent.</summary>
		public bool NeedsShipping => OrderItems.Select(i => i.OrderItem).OfType<ShippingOrderItem>().Any(s => s.ShippingMethod == ShippingMethod.Shipping);

		public bool IsDeposit => OrderItems.Select(i => i.OrderItem).OfType<INeedDeposit>().Any(d => d.NeededDepositAmount > 0);
	}

	/// <summary>
	/// All orders and their items, built from the order events. Payments feed <see cref="OrderEntry.PaidAmount"/> through
	/// <see cref="RecordPayment"/>, which the payment events' <c>On</c> methods call (OrderProjection.Payments.cs).
	/// </summary>
	public partial class OrderProjection : EntryProjection<OrderProjection, Order, OrderEntry>
	{
		readonly Dictionary<AggregateID<OrderItem>, AggregateID<Order>> ItemOrders = new();
		readonly Dictionary<AggregateID<Order>, List<Comment>> Comments = new();

		/// <summary>The comments on an order, in the order they were written.</summary>
		public IEnumerable<Comment> GetOrderedCommentsByID(AggregateID<Order> orderID)
			=> Comments.TryGetValue(orderID, out var comments) ? comments.OrderBy(c => c.DateTime).ToArray() : [];

		public OrderItemEntry this[AggregateID<OrderItem> orderItemID] =>
			ItemOrders.TryGetValue(orderItemID, out var orderID) ? this[orderID]?.AllOrderItems.FirstOrDefault(i => i.OrderItemID == orderItemID) : null;

		/// <summary>The items (not cancelled) of the orders (not cancelled) submitted on <paramref name="date"/>, in the order they came.</summary>
		public IEnumerable<OrderItemEntry> this[DateOnly date] => Entries.Values.Where(o => !o.IsCanceled)
			.SelectMany(o => o.OrderItems).Where(i => ACL.Sys.Time.ToTimeZoneDate(i.Submitted) == date).ToArray();

		/// <summary>The item whose ticket or voucher carries <paramref name="code"/> (letter case ignored).</summary>
		public OrderItemEntry GetOrderItemByVoucherCode(string code) => string.IsNullOrWhiteSpace(code) ? null
			: Entries.Values.SelectMany(o => o.AllOrderItems).FirstOrDefault(i => string.Equals(i.OrderItem.GetCode(), code.Trim(), StringComparison.OrdinalIgnoreCase));

		/// <summary>The voucher that was redeemed for the ticket <paramref name="ticketID"/>.</summary>
		public ServiceVoucherOrderItemEntry GetServiceVoucherByUsedTicket(AggregateID<OrderItem> ticketID) => ticketID == default ? null
			: Entries.Values.SelectMany(o => o.AllOrderItems).OfType<ServiceVoucherOrderItemEntry>().FirstOrDefault(v => v.ResultingTicket == ticketID);

		/// <summary>
		/// Marks the voucher with <paramref name="voucherCode"/> as redeemed on <paramref name="date"/> for the ticket <paramref name="ticketID"/>;
		/// called by the payment events that pay a ticket with a voucher (written with the payments).
		/// </summary>
		protected void RecordVoucherRedemption(string voucherCode, AggregateID<OrderItem> ticketID, DateOnly date)
		{
			if (GetOrderItemByVoucherCode(voucherCode) is not ServiceVoucherOrderItemEntry voucher) return;
			UpdateItem(voucher.OrderID, voucher.OrderItemID, i => i is ServiceVoucherOrderItemEntry v ? v with
			{
				ResultingTicket = ticketID,
				OrderItem = v.OrderItem switch
				{
					TandemVoucherOrderItem t => t with { VoucherInfo = t.VoucherInfo with { Redemption = date } },
					AffVoucherOrderItem a => a with { VoucherInfo = a.VoucherInfo with { Redemption = date } },
					var other => other
				}
			} : i);
		}

		static OrderItemEntry NewEntry(AggregateID<Order> orderID, OrderItem item, DateTimeOffset submitted, PointOfSale orderPointOfSale)
			=> (item is IServiceVoucherOrderItem ? new ServiceVoucherOrderItemEntry(orderID, item, submitted) : new OrderItemEntry(orderID, item, submitted))
				with { InitialPointOfSale = item.PointOfSaleForLastChange != PointOfSale.Uninitialized ? item.PointOfSaleForLastChange : orderPointOfSale };

		/// <summary>Counts <paramref name="amount"/> as paid on the order and, in their order, on its items (a negative amount is a refund).</summary>
		protected void RecordPayment(AggregateID<Order> orderID, decimal amount, IEnumerable<AggregateID<OrderItem>> orderItemIDs = null) => Update(orderID, order =>
		{
			var ids = orderItemIDs?.ToHashSet() is { Count: > 0 } set ? set : null; // none named: all items, in their order
			var left = amount;
			var items = order.AllOrderItems.Select(i =>
			{
				if (i.IsCanceled || ids != null && !ids.Contains(i.OrderItemID) || left == 0) return i;
				var share = left > 0 ? Math.Min(left, i.UnpaidAmount) : Math.Max(left, -i.PaidAmount);
				left -= share;
				return i with { PaidAmount = i.PaidAmount + share };
			}).ToArray();
			return order with { PaidAmount = order.PaidAmount + amount, AllOrderItems = items };
		});

		void On(OrderSubmitted e)
		{
			Entries[e.ID] = new(e.ID, e.Order, e.Timestamp, PaymentProjection.Instance)
			{
				AllOrderItems = e.OrderItems.Select(i => NewEntry(e.ID, i, e.Timestamp, e.Order.PointOfSale)).ToArray()
			};
			foreach (var item in e.OrderItems) ItemOrders[item.OrderItemID] = e.ID;
		}

		void On(OrderInfoChanged e) => Update(e.ID, o => o with { Order = e.Order, Edited = e.Timestamp });
		void On(ReservationConfirmed e) => Update(e.ID, o => o with { Order = o.Order with { OrderType = OrderType.Normal } });

		void On(OrderItemAdded e)
		{
			Update(e.ID, o => o with { AllOrderItems = [..o.AllOrderItems, NewEntry(e.ID, e.OrderItem, e.Timestamp, o.Order.PointOfSale)], Edited = e.Timestamp });
			ItemOrders[e.OrderItem.OrderItemID] = e.ID;
		}

		void On(OrderItemChanged e) => Update(e.ID, o => o with
		{
			Edited = e.Timestamp,
			AllOrderItems = o.AllOrderItems.Select(i => i.OrderItemID == e.OrderItem.OrderItemID ? i with { OrderItem = e.OrderItem } : i).ToArray()
		});

		void On(OrderItemCancelled e)
		{
			UpdateItem(e.ID, e.OrderItemID, i => i with { IsCanceled = true, DateOfRemoval = ACL.Sys.Time.ToTimeZoneDate(e.Timestamp) });
			Update(e.ID, o => o with { Edited = e.Timestamp });
		}

		void UpdateItem(AggregateID<Order> orderID, AggregateID<OrderItem> orderItemID, Func<OrderItemEntry, OrderItemEntry> change) => Update(orderID, o => o with
		{
			AllOrderItems = o.AllOrderItems.Select(i => i.OrderItemID == orderItemID ? change(i) : i).ToArray()
		});

		void On(OrderItemTransferredToOtherSystem e) => UpdateItem(e.ID, e.OrderItemID, i => i with { TransferredTo = e.OtherSystemID });
		void On(OrderItemPrinted e) => UpdateItem(e.ID, e.OrderItemID, i => i with { LastPrinted = ACL.Sys.Time.ToTimeZoneDate(e.Timestamp) });
		void On(OrderCommentSubmitted e)
		{
			if (!Comments.TryGetValue(e.ID, out var comments)) Comments[e.ID] = comments = new();
			comments.Add(e.Comment);
		}

		void On(OrderCommentRemoved e)
		{
			if (Comments.TryGetValue(e.ID, out var comments)) comments.RemoveAll(c => c.CommentID == e.CommentID);
		}

		/// <summary>The merged person's orders, and the ticket items of any order that name him, become those of the person he was merged into.</summary>
		void On(BC.Person.Event.PersonMerged e)
		{
			foreach (var order in this.Where(o => o.Order.ExtraInfo is RegisteredPersonExtraOrderInfo r && r.Customer == e.MergedPersonID).ToArray())
				Update(order.OrderID, o => o with { Order = o.Order with { ExtraInfo = new RegisteredPersonExtraOrderInfo(e.ID) } });
			foreach (var order in Entries.Values.ToArray())
				Update(order.OrderID, o => o with { AllOrderItems = o.AllOrderItems.Select(i => i.OrderItem is PersonTicketOrderItem p && p.PersonID == e.MergedPersonID ? i with { OrderItem = p with { PersonID = e.ID } } : i).ToArray() });
		}

		void On(OrderCanceled e) => Update(e.ID, o => o with { IsCanceled = true, ReversionDate = DateOnly.FromDateTime(e.Timestamp.LocalDateTime), ReasonForCancellation = e.Reason });
		void On(CanceledOrderRestored e) => Update(e.ID, o => o with { IsCanceled = false, ReversionDate = default, ReasonForCancellation = null });
	}

	/// <summary>The ticket and voucher codes in use; hands out new ones that no order uses yet.</summary>
	public class VoucherCodeProvider : Projection<VoucherCodeProvider>
	{
		const string Alphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
		readonly Dictionary<string, AggregateID<OrderItem>> Codes = new(StringComparer.OrdinalIgnoreCase);
		readonly HashSet<string> HandedOut = new(StringComparer.OrdinalIgnoreCase);

		/// <summary>Whether another item than <paramref name="orderItemID"/> has <paramref name="code"/>.</summary>
		public bool IsInUse(string code, AggregateID<OrderItem> orderItemID = default)
			=> Codes.TryGetValue(code.Trim(), out var owner) && owner != orderItemID;

		/// <summary>The item that has <paramref name="code"/>; none when no item has it.</summary>
		public AggregateID<OrderItem> GetOrderItemID(string code)
			=> code != null && Codes.TryGetValue(code.Trim(), out var owner) ? owner : default;

		/// <summary>A code of eight letters and digits (no 0/O, 1/I) that no item has.</summary>
		public string NewCode()
		{
			string code;
			do code = new string(Enumerable.Range(0, 8).Select(_ => Alphabet[RandomNumberGenerator.GetInt32(Alphabet.Length)]).ToArray());
			while (Codes.ContainsKey(code) || !HandedOut.Add(code));
			return code;
		}

		void Add(OrderItem item)
		{
			if (item.GetCode() is { Length: > 0 } code) Codes[code] = item.OrderItemID;
		}

		void On(OrderSubmitted e)
		{
			foreach (var item in e.OrderItems) Add(item);
		}

		void On(OrderItemAdded e) => Add(e.OrderItem);
		void On(OrderItemChanged e) => Add(e.OrderItem);
	}
}
