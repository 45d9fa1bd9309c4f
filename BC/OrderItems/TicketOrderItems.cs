using ACL.ES;
using ACL.Sys;
using ACL.Units;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;

namespace BC.OrderItems
{
	/// <summary>
	/// An order item that gives tickets (BC.Manifest.Ticket): <see cref="QuantityInfo"/> pieces, each worth its single amount.
	/// Declared by the tickets work (area 9) in the namespace its callers name; the orders work may reconcile it.
	/// </summary>
	public abstract record TicketOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID,
		IValueInfo ValueInfo, IntegerQuantityInfo QuantityInfo)
		: OrderItem(OrderItemID, Text, ProductID), IIntegerQuantityOrderItem;

	/// <summary>Tickets of one person, with the seller's comment.</summary>
	public abstract record PersonTicketOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID,
		IValueInfo ValueInfo, IntegerQuantityInfo QuantityInfo, AggregateID<BC.Person.Person> PersonID, string Comment)
		: TicketOrderItem(OrderItemID, Text, ProductID, ValueInfo, QuantityInfo);

	/// <summary>Each piece is a block of <see cref="TicketQuantity"/> sport jumps from <see cref="Altitude"/>.</summary>
	public record SportJumpOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID,
		IValueInfo ValueInfo, IntegerQuantityInfo QuantityInfo, Altitude Altitude, string Premium, AggregateID<BC.Person.Person> PersonID,
		int TicketQuantity, string Comment = null)
		: PersonTicketOrderItem(OrderItemID, Text, ProductID, ValueInfo, QuantityInfo, PersonID, Comment)
	{
		public static SportJumpOrderItem Default => new(default, null, default, global::BC.Billing.Order.ValueInfo.Default, IntegerQuantityInfo.Default, default, null, default, 1);
	}

	/// <summary>Each piece is a block of <see cref="TicketQuantity"/> specialty jumps <see cref="JumpName"/>.</summary>
	public record SpecialJumpOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID,
		IValueInfo ValueInfo, IntegerQuantityInfo QuantityInfo, string JumpName, Altitude Altitude, string Premium,
		AggregateID<BC.Person.Person> PersonID, int TicketQuantity, string Comment = null)
		: PersonTicketOrderItem(OrderItemID, Text, ProductID, ValueInfo, QuantityInfo, PersonID, Comment);

	/// <summary>Each piece is a block of <see cref="TicketQuantity"/> rides as an observer of the kind <see cref="ObserverType"/>.</summary>
	public record ObserverOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID,
		IValueInfo ValueInfo, IntegerQuantityInfo QuantityInfo, string ObserverType, string Premium, AggregateID<BC.Person.Person> PersonID,
		int TicketQuantity, string Comment = null)
		: PersonTicketOrderItem(OrderItemID, Text, ProductID, ValueInfo, QuantityInfo, PersonID, Comment);

	/// <summary>Each piece is a block of <see cref="TicketQuantity"/> jumps of the person in a team.</summary>
	public record PersonalTeamTicketOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID,
		IValueInfo ValueInfo, IntegerQuantityInfo QuantityInfo, Altitude Altitude, string Premium, AggregateID<BC.Person.Person> PersonID,
		int TicketQuantity, string Comment = null)
		: PersonTicketOrderItem(OrderItemID, Text, ProductID, ValueInfo, QuantityInfo, PersonID, Comment);

	/// <summary>Each piece is a block of <see cref="TicketQuantity"/> jumps of a whole team.</summary>
	public record TeamTicketOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID,
		IValueInfo ValueInfo, IntegerQuantityInfo QuantityInfo, int TeamSize, Altitude Altitude, string Premium, AggregateID<BC.Team.Team> TeamID,
		int TicketQuantity, string Comment = null)
		: TicketOrderItem(OrderItemID, Text, ProductID, ValueInfo, QuantityInfo);

	/// <summary>Jumps without count from <see cref="StartDate"/> to <see cref="EndDate"/>.</summary>
	public record UnlimitedJumpsOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID,
		IValueInfo ValueInfo, IntegerQuantityInfo QuantityInfo, DateOnly StartDate, DateOnly EndDate, AggregateID<BC.Person.Person> PersonID,
		string Comment = null)
		: PersonTicketOrderItem(OrderItemID, Text, ProductID, ValueInfo, QuantityInfo, PersonID, Comment);

	/// <summary>Sport jumps without count from <see cref="StartDate"/> to <see cref="EndDate"/>.</summary>
	public record UnlimitedSportJumpsOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID,
		IValueInfo ValueInfo, IntegerQuantityInfo QuantityInfo, DateOnly StartDate, DateOnly EndDate, AggregateID<BC.Person.Person> PersonID,
		string Comment = null)
		: PersonTicketOrderItem(OrderItemID, Text, ProductID, ValueInfo, QuantityInfo, PersonID, Comment);

	/// <summary>Rental gear: <see cref="TicketQuantity"/> tickets a piece.</summary>
	public record PerJumpGearRentalOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID,
		IValueInfo ValueInfo, IntegerQuantityInfo QuantityInfo, AggregateID<BC.Person.Person> PersonID, int TicketQuantity, string Comment = null)
		: PersonTicketOrderItem(OrderItemID, Text, ProductID, ValueInfo, QuantityInfo, PersonID, Comment);

	public record DailyGearRentalOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID,
		IValueInfo ValueInfo, IntegerQuantityInfo QuantityInfo, AggregateID<BC.Person.Person> PersonID, int TicketQuantity, string Comment = null)
		: PersonTicketOrderItem(OrderItemID, Text, ProductID, ValueInfo, QuantityInfo, PersonID, Comment);

	public record DailyGearRentalPackingOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID,
		IValueInfo ValueInfo, IntegerQuantityInfo QuantityInfo, AggregateID<BC.Person.Person> PersonID, int TicketQuantity, string Comment = null)
		: PersonTicketOrderItem(OrderItemID, Text, ProductID, ValueInfo, QuantityInfo, PersonID, Comment);
}
