using ACL.ES;
using ACL.Sys;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;

namespace BC.OrderItems
{
	/// <summary>What kind of special booking a tunnel flight is; <see cref="None"/> is a flight as the product sells it.</summary>
	public enum SpecialTunnelType { None }

	/// <summary>How long a tunnel booking flies: <see cref="NumberOfFligths"/> rounds of <see cref="FlightDuration"/> each.</summary>
	public record SimpleTunnelDuration
	{
		public TimeSpan FlightDuration { get; init; }
		public int NumberOfFligths { get; init; }

		/// <summary>The time all the rounds together take in the tunnel.</summary>
		public TimeSpan GetFullDuration() => FlightDuration * Math.Max(NumberOfFligths, 0);
	}

	/// <summary>
	/// Wind-tunnel flights for the flyers <see cref="Contacts"/>: <see cref="Duration"/> at minutes of the kind <see cref="MinuteType"/>
	/// (peak or off-peak). The item gets a code for its ticket when the order takes it.
	/// </summary>
	public record TunnelOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID,
		IValueInfo ValueInfo, IntegerQuantityInfo QuantityInfo, ContactInfo[] Contacts, SimpleTunnelDuration Duration,
		TunnelMinuteType MinuteType, SpecialTunnelType SpecialType, CodeInfo Code)
		: OrderItem(OrderItemID, Text, ProductID), IIntegerQuantityOrderItem, ICodeOrderItem
	{
		public CodeInfo Code { get; init; } = Code ?? CodeInfo.Default;

		/// <summary>A new tunnel booking: one round of one minute, no flyer yet, nothing to pay yet.</summary>
		public static TunnelOrderItem Default() => new(default, null, default, global::BC.Billing.Order.ValueInfo.Default, IntegerQuantityInfo.Default, [],
			new SimpleTunnelDuration { FlightDuration = TimeSpan.FromMinutes(1), NumberOfFligths = 1 }, default, default, null);

		public OrderItem WithCode(CodeInfo code) => this with { Code = code };
	}

	/// <summary>Tunnel flights of a pro flyer, booked on his account <see cref="AccountID"/> (none until he has one).</summary>
	public record ProTunnelOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID,
		IValueInfo ValueInfo, IntegerQuantityInfo QuantityInfo, ContactInfo[] Contacts, SimpleTunnelDuration Duration,
		TunnelMinuteType MinuteType, SpecialTunnelType SpecialType, AggregateID<BC.Billing.Account.Account> AccountID, CodeInfo Code)
		: TunnelOrderItem(OrderItemID, Text, ProductID, ValueInfo, QuantityInfo, Contacts, Duration, MinuteType, SpecialType, Code);
}
