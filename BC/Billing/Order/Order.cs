using ACL.ES;
using ACL.Sys;
using BC.Billing.Invoice;
using BC.Billing.Order.Command;
using BC.Billing.Order.Event;
using BC.Billing.ProductCatalog;
using BC.OrderItems;

namespace BC.Billing.Order
{
	/// <summary>Where an order or a change of it was made.</summary>
	public enum PointOfSale { Uninitialized, Backend, Webshop, FrontendWebshop, BookingPage, WebshopSelfScheduling, BusinessInvoice, Manifest, Kiosk, External, Disaster, JumpRun, JumpOperator, WOOCOMMERCE,
		/// <summary>Sold through a trader (a reseller), not by the drop zone itself.</summary>
		Trader,
		/// <summary>Not a place of sale: the colour the booking screen gives orders that have no invoice yet.</summary>
		Reservation_Package,
		/// <summary>The webshop as the front ends name it.</summary>
		Web = Webshop, WebShop = Webshop, OnlineShop = Webshop,
		/// <summary>The backend (booking) and the customers' front ends as the statistic names them.</summary>
		Backoffice = Backend, SelfServicePortal = FrontendWebshop,
		/// <summary>The customers' own front ends (the booking pages), as opposed to the backend.</summary>
		Frontend = FrontendWebshop }

	// RedeemVoucher: an order that only redeems a voucher the customer already holds.
	/// <summary>A reservation is an order that holds its items until it is paid (or confirmed to be paid by invoice).</summary>
	public enum OrderType { Normal, Default, Payment, Voucher, Reservation, RedeemVoucher, Regular = Normal, /** <summary>An order of the shop (a purchase).</summary> */ Shop = Normal }

	/// <summary>More about whom an order is for, besides the contact.</summary>
	public interface IExtraOrderInfo;

	/// <summary>An order as a whole: its contact, the person it belongs to, where it was made and what for.</summary>
	/// <summary>How an order is paid when it is submitted: open (paid later), or paid in advance by PayPal.</summary>
	public enum OrderPaymentMethod
	{
		Open,
		PrePaypal,
	}

	/// <summary>The state an order is taken over in from an outside shop: reserved (held until it is paid here, a reservation), or paid
	/// there (a normal order; its payment is registered on its own).</summary>
	public enum OrderState { Reserved, Paid }

	public record OrderInfo(OrderContactInfo Contact, IExtraOrderInfo ExtraInfo = null)
	{
		public string ExternalReference { get; init; }
		public string Remarks { get; init; }
		public PointOfSale PointOfSale { get; init; }
		public OrderType OrderType { get; init; }
	}

	/// <summary>An item of an order: a product (or a free text) with its value.</summary>
	public abstract record OrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID)
	{
		public string Remarks { get; init; }
		/// <summary>The item's key in an outside system it came from.</summary>
		public string ExtKey { get; init; }
		public DateOnly PaymentDueDate { get; init; }
		/// <summary>The item this one was booked from, if any.</summary>
		public IOrderItemReferral ReferralSource { get; init; }
		public PointOfSale PointOfSaleForLastChange { get; init; }

		/// <summary>The code printed on the item's ticket or voucher, if it has one.</summary>
		public virtual string GetCode() => (this as ICodeOrderItem)?.Code?.Code;

		/// <summary>What must be paid now: the deposit where one is asked for, else the whole value.</summary>
		public decimal GetImmediatelyPayableAmount() => this is INeedDeposit { NeededDepositAmount: > 0 } deposit
			? deposit.NeededDepositAmount
			: (this as IValueOrderItem)?.ValueInfo.Amount.GrossAmount ?? 0;
	}

	/// <summary>Where an item was booked from.</summary>
	public interface IOrderItemReferral;

	/// <summary>Booked from another item of this program's orders.</summary>
	public record OwnOrderReferral(AggregateID<OrderItem> OrderItemID) : IOrderItemReferral;

	public interface IValueOrderItem
	{
		IValueInfo ValueInfo { get; }
	}

	/// <summary>An item counted in pieces: how many, and what one costs.</summary>
	public interface IQuantityOrderItem
	{
		IntegerQuantityInfo QuantityInfo { get; }
	}

	public interface IIntegerQuantityOrderItem : IQuantityOrderItem, IValueOrderItem;

	/// <summary>An item that carries a code (ticket or voucher), given by the order when it is empty.</summary>
	public interface ICodeOrderItem
	{
		CodeInfo Code { get; }
		OrderItem WithCode(CodeInfo code);
	}

	/// <summary>An appointment of an order item, at a location or in a course.</summary>
	public interface IScheduledOrderItem
	{
		AggregateID<OrderItem> OrderItemID { get; }
		AggregateID<Order> OrderID { get; }
	}

	public interface INeedDeposit
	{
		decimal NeededDepositAmount { get; }
	}

	public enum ShippingMethod { Shipping, Delivery, Dispatch, Customer, Organizer }

	/// <summary>A note on an order, kept by staff or also sent to the customer by e-mail and/or SMS.</summary>
	public record Comment(AggregateID<Comment> CommentID, LocalDateTime DateTime, string Message, bool SendAsEmail, bool SendAsSms)
	{
		public bool SendToCustomer => SendAsEmail || SendAsSms;
	}

	/// <summary>An order and its items: submitted once, then items are added, changed or cancelled, and the order may be cancelled and restored.</summary>
	public partial class Order : Aggregate
	{
		bool Exists;
		bool IsCanceled;
		bool IsReservation;
		bool IsReservationConfirmed;
		readonly Dictionary<AggregateID<OrderItem>, OrderItem> Items = new();
		readonly HashSet<AggregateID<OrderItem>> Cancelled = new();
		readonly HashSet<AggregateID<OrderItem>> Transferred = new();
		readonly HashSet<AggregateID<Comment>> Comments = new();

		IEnumerable<IAggregateMessage> Handle(SubmitOrder c)
		{
			Check(!Exists, Tr.OrderExists);
			Check(c.Info?.Contact != null, Tr.OrderNeedsContact);
			Check(c.OrderItems is { Length: > 0 }, Tr.OrderNeedsItems);
			Check(c.OrderItems.Select(i => i.OrderItemID).Distinct().Count() == c.OrderItems.Length, Tr.OrderItemExists);
			foreach (var item in c.OrderItems) Validate(item);
			Check(Enum.IsDefined(c.PaymentMethod), Tr.OrderPaymentMethodUnknown);
			Check(Enum.IsDefined(c.Source) && Enum.IsDefined(c.StockHandling), Tr.OrderSourceUnknown);
			var items = c.OrderItems.Select(i => GiveCode(i, c.VoucherCodeProvider)).ToArray();
			yield return new OrderSubmitted(c.ID, c.Info, items) { PaymentMethod = c.PaymentMethod, Source = c.Source, StockHandling = c.StockHandling, Timestamp = c.Timestamp };
		}

		IEnumerable<IAggregateMessage> Handle(ChangeOrderInfo c)
		{
			Check(Exists, Tr.OrderUnknown);
			Check(c.Info?.Contact != null, Tr.OrderNeedsContact);
			yield return new OrderInfoChanged(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(AddOrderItem c)
		{
			Check(Exists, Tr.OrderUnknown);
			Check(!IsCanceled, Tr.OrderCanceled);
			Check(!Items.ContainsKey(c.OrderItem.OrderItemID), Tr.OrderItemExists);
			Validate(c.OrderItem);
			yield return new OrderItemAdded(c.ID, GiveCode(c.OrderItem, c.VoucherCodeProvider));
		}

		IEnumerable<IAggregateMessage> Handle(RequestOrderItemChange c)
		{
			Check(Exists, Tr.OrderUnknown);
			Check(!IsCanceled, Tr.OrderCanceled);
			Check(Items.TryGetValue(c.OrderItem.OrderItemID, out var old) && !Cancelled.Contains(c.OrderItem.OrderItemID), Tr.OrderItemUnknown);
			Validate(c.OrderItem);
			var item = c.OrderItem is ICodeOrderItem { Code.IsEmpty: true } codeItem && old is ICodeOrderItem oldCode ? codeItem.WithCode(oldCode.Code) : c.OrderItem;
			if (item != old) yield return new OrderItemChanged(c.ID, item);
		}

		IEnumerable<IAggregateMessage> Handle(RequestOrderItemCancellation c)
		{
			Check(Exists, Tr.OrderUnknown);
			Check(Items.ContainsKey(c.OrderItemID), Tr.OrderItemUnknown);
			if (!Cancelled.Contains(c.OrderItemID)) yield return new OrderItemCancelled(c.ID, c.OrderItemID);
		}

		IEnumerable<IAggregateMessage> Handle(RequestOrderCancellation c)
		{
			Check(Exists, Tr.OrderUnknown);
			if (!IsCanceled) yield return new OrderCanceled(c.ID, c.Reason);
		}

		IEnumerable<IAggregateMessage> Handle(RequestCanceledOrderRestoration c)
		{
			Check(Exists, Tr.OrderUnknown);
			if (IsCanceled) yield return new CanceledOrderRestored(c.ID);
		}

		/// <summary>An order item goes to another system; without one (as the order form sends for each item it saves) nothing is transferred.</summary>
		IEnumerable<IAggregateMessage> Handle(TransferOrderItemToOtherSystem c)
		{
			if (c.OtherSystemID == default) yield break;
			Check(Exists, Tr.OrderUnknown);
			Check(Items.ContainsKey(c.OrderItemID) && !Cancelled.Contains(c.OrderItemID), Tr.OrderItemUnknown);
			Check(BC.TransferSystem.TransferSystemProjection.Instance[c.OtherSystemID] != null, Tr.TransferSystemUnknown);
			Check(!Transferred.Contains(c.OrderItemID), Tr.OrderItemTransferredAlready);
			yield return new OrderItemTransferredToOtherSystem(c.ID, c.OrderItemID, c.OtherSystemID);
		}

		/// <summary>A ticket or voucher is printed (as a PDF); the order keeps when.</summary>
		IEnumerable<IAggregateMessage> Handle(PrintOrderItem c)
		{
			Check(Exists, Tr.OrderUnknown);
			Check(Items.ContainsKey(c.OrderItemID) && !Cancelled.Contains(c.OrderItemID), Tr.OrderItemUnknown);
			yield return new OrderItemPrinted(c.ID, c.OrderItemID);
		}

		IEnumerable<IAggregateMessage> Handle(SubmitOrderComment c)
		{
			Check(Exists, Tr.OrderUnknown);
			Check(c.Comment != null && c.Comment.CommentID != default && !Comments.Contains(c.Comment.CommentID), Tr.CommentExists);
			Check(!string.IsNullOrWhiteSpace(c.Comment.Message), Tr.CommentNeedsText);
			yield return new OrderCommentSubmitted(c.ID, c.Comment);
		}

		IEnumerable<IAggregateMessage> Handle(RemoveOrderComment c)
		{
			Check(Exists, Tr.OrderUnknown);
			if (Comments.Contains(c.CommentID)) yield return new OrderCommentRemoved(c.ID, c.CommentID);
		}

		/// <summary>The order's invoice is to show its items as they are now (the invoices' process manager issues it).</summary>
		IEnumerable<IAggregateMessage> Handle(ConfirmReservation c)
		{
			Check(Exists, Tr.OrderUnknown);
			Check(!IsCanceled, Tr.OrderCanceled);
			Check(IsReservation, Tr.OrderIsNoReservation);
			yield return new ReservationConfirmed(c.ID);
		}

		IEnumerable<IAggregateMessage> Handle(RequestInvoice c)
		{
			Check(Exists, Tr.OrderUnknown);
			yield return new InvoiceRequested(c.ID);
		}

		static void Validate(OrderItem item)
		{
			Check(item != null && item.OrderItemID != default, Tr.OrderItemNeedsID);
			Check(item is SimpleOrderItem || item is not IValueOrderItem v || v.ValueInfo?.Amount is { GrossAmount: >= 0 }, Tr.OrderItemAmountNegative); // a plain line may be a discount or a fee
			Check(item is not IIntegerQuantityOrderItem q || q.QuantityInfo is null || q.QuantityInfo.Quantity >= 0, Tr.OrderItemAmountNegative);
			Check(item is not MoneyVoucherOrderItem m || m.Amount > 0, Tr.MoneyVoucherNeedsAmount);
			Check(item is not TunnelOrderItem t || t.Duration?.GetFullDuration() > TimeSpan.Zero, Tr.TunnelNeedsFlightTime);
		}

		/// <summary>An item with a code gets a new one where it has none; a code given by hand must not be in use.</summary>
		static OrderItem GiveCode(OrderItem item, VoucherCodeProvider codes)
		{
			if (item is not ICodeOrderItem codeItem) return item;
			if (codeItem.Code is { IsEmpty: false } code)
			{
				Check(codes == null || !codes.IsInUse(code.Code, item.OrderItemID), Tr.VoucherCodeInUse);
				return item;
			}
			Check(codes != null, Tr.VoucherCodeInUse);
			return codeItem.WithCode(new CodeInfo(codes.NewCode()));
		}

		void On(OrderSubmitted e)
		{
			Exists = true;
			IsReservation = e.Order.OrderType == OrderType.Reservation;
			foreach (var item in e.OrderItems) Items[item.OrderItemID] = item;
		}

		void On(OrderItemAdded e) => Items[e.OrderItem.OrderItemID] = e.OrderItem;
		void On(OrderItemChanged e) => Items[e.OrderItem.OrderItemID] = e.OrderItem;
		void On(OrderItemCancelled e) => Cancelled.Add(e.OrderItemID);
		void On(OrderItemTransferredToOtherSystem e) => Transferred.Add(e.OrderItemID);
		void On(OrderCommentSubmitted e) => Comments.Add(e.Comment.CommentID);
		void On(OrderCommentRemoved e) => Comments.Remove(e.CommentID);
		void On(OrderCanceled e) => IsCanceled = true;
		void On(CanceledOrderRestored e) => IsCanceled = false;
		void On(OrderInfoChanged e) => IsReservation = !IsReservationConfirmed && e.Order.OrderType == OrderType.Reservation;
		void On(ReservationConfirmed e)
		{
			IsReservation = false;
			IsReservationConfirmed = true;
		}
	}
}

namespace BC.Billing.Order.Command
{
	public record SubmitOrder(AggregateID<Order> ID, OrderInfo Info, OrderItem[] OrderItems, int VoucherRedemptionDeposit, VoucherCodeProvider VoucherCodeProvider)
		: AggregateCommand<Order>(ID)
	{
		/// <summary>An order that is paid with the given method (e.g. a withdrawal from an account balance).</summary>
		public SubmitOrder(AggregateID<Order> ID, OrderInfo Info, OrderItem[] OrderItems, OrderPaymentMethod PaymentMethod, VoucherCodeProvider VoucherCodeProvider)
			: this(ID, Info, OrderItems, 0, VoucherCodeProvider) => this.PaymentMethod = PaymentMethod;

		public OrderPaymentMethod PaymentMethod { get; init; }

		/// <summary>An order placed from <paramref name="Source"/> (e.g. the ticket front end).</summary>
		public SubmitOrder(AggregateID<Order> ID, OrderInfo Info, OrderItem[] OrderItems, OrderSource Source, VoucherCodeProvider VoucherCodeProvider)
			: this(ID, Info, OrderItems, 0, VoucherCodeProvider) => this.Source = Source;

		/// <summary>An order whose items are handled as <paramref name="StockHandling"/> says (e.g. taken from the stock of an event's places).</summary>
		public SubmitOrder(AggregateID<Order> ID, OrderInfo Info, OrderItem[] OrderItems, StockOperationHandlingType StockHandling, VoucherCodeProvider VoucherCodeProvider)
			: this(ID, Info, OrderItems, 0, VoucherCodeProvider) => this.StockHandling = StockHandling;

		/// <summary>An order taken over from an outside shop in <paramref name="State"/>: a reserved one is a reservation, a paid one a normal order.</summary>
		public SubmitOrder(AggregateID<Order> ID, OrderInfo Info, OrderItem[] OrderItems, OrderState State, VoucherCodeProvider VoucherCodeProvider)
			: this(ID, Info with { OrderType = State == OrderState.Reserved ? OrderType.Reservation : OrderType.Normal }, OrderItems, 0, VoucherCodeProvider) { }

		public OrderSource Source { get; init; }
		public StockOperationHandlingType StockHandling { get; init; }
		/// <summary>The order's own time (e.g. when an outside shop took it), the time of the stored order; none: now.</summary>
		public DateTimeOffset Timestamp { get; init; }
	}
	public record ChangeOrderInfo(AggregateID<Order> ID, OrderInfo Info) : AggregateCommand<Order>(ID);
	public record AddOrderItem(AggregateID<Order> ID, OrderItem OrderItem, int VoucherRedemptionDeposit, VoucherCodeProvider VoucherCodeProvider)
		: AggregateCommand<Order>(ID);
	public record RequestOrderItemChange(AggregateID<Order> ID, OrderItem OrderItem) : AggregateCommand<Order>(ID);
	public record RequestOrderItemCancellation(AggregateID<Order> ID, AggregateID<OrderItem> OrderItemID) : AggregateCommand<Order>(ID);
	public record TransferOrderItemToOtherSystem(AggregateID<Order> ID, AggregateID<OrderItem> OrderItemID, AggregateID<BC.TransferSystem.TransferSystem> OtherSystemID)
		: AggregateCommand<Order>(ID);
	public record PrintOrderItem(AggregateID<Order> ID, AggregateID<OrderItem> OrderItemID) : AggregateCommand<Order>(ID);
	public record SubmitOrderComment(AggregateID<Order> ID, Comment Comment) : AggregateCommand<Order>(ID);
	public record RemoveOrderComment(AggregateID<Order> ID, AggregateID<Comment> CommentID) : AggregateCommand<Order>(ID);
	public record RequestOrderCancellation(AggregateID<Order> ID, string Reason) : AggregateCommand<Order>(ID);
	public record RequestCanceledOrderRestoration(AggregateID<Order> ID) : AggregateCommand<Order>(ID);
	public record RequestInvoice(AggregateID<Order> ID) : AggregateCommand<Order>(ID);
	/// <summary>The reservation was paid (or is to be paid by invoice): it becomes a normal order.</summary>
	public record ConfirmReservation(AggregateID<Order> ID) : AggregateCommand<Order>(ID);
}

namespace BC.Billing.Order.Event
{
	public record OrderSubmitted(AggregateID<Order> ID, OrderInfo Order, OrderItem[] OrderItems) : AggregateEvent<Order>(ID)
	{
		public OrderPaymentMethod PaymentMethod { get; init; }
		public OrderSource Source { get; init; }
		public StockOperationHandlingType StockHandling { get; init; }
	}
	public record OrderInfoChanged(AggregateID<Order> ID, OrderInfo Order) : AggregateEvent<Order>(ID);
	public record OrderItemAdded(AggregateID<Order> ID, OrderItem OrderItem) : AggregateEvent<Order>(ID);
	public record OrderItemChanged(AggregateID<Order> ID, OrderItem OrderItem) : AggregateEvent<Order>(ID);
	public record OrderItemCancelled(AggregateID<Order> ID, AggregateID<OrderItem> OrderItemID) : AggregateEvent<Order>(ID);
	public record OrderItemTransferredToOtherSystem(AggregateID<Order> ID, AggregateID<OrderItem> OrderItemID, AggregateID<BC.TransferSystem.TransferSystem> OtherSystemID)
		: AggregateEvent<Order>(ID);
	public record OrderItemPrinted(AggregateID<Order> ID, AggregateID<OrderItem> OrderItemID) : AggregateEvent<Order>(ID);
	public record OrderCommentSubmitted(AggregateID<Order> ID, Comment Comment) : AggregateEvent<Order>(ID);
	public record OrderCommentRemoved(AggregateID<Order> ID, AggregateID<Comment> CommentID) : AggregateEvent<Order>(ID);
	public record OrderCanceled(AggregateID<Order> ID, string Reason) : AggregateEvent<Order>(ID);
	public record CanceledOrderRestored(AggregateID<Order> ID) : AggregateEvent<Order>(ID);
	public record InvoiceRequested(AggregateID<Order> ID) : AggregateEvent<Order>(ID);
	public record ReservationConfirmed(AggregateID<Order> ID) : AggregateEvent<Order>(ID);
}
