using ACL.ES;
using ACL.Sys;
using ACL.Units;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using BC.Package.Package;
using BC.Package.PackageGroup;
using BC.Webshop.TandemCheckoutButton;

namespace BC.OrderItems
{
	/// <summary>The order belongs to a registered person.</summary>
	public record RegisteredPersonExtraOrderInfo(AggregateID<BC.Person.Person> Customer) : IExtraOrderInfo
	{
		/// <summary>The extra info for <paramref name="personID"/>, none without a person.</summary>
		public static RegisteredPersonExtraOrderInfo FromPersonID(AggregateID<BC.Person.Person> personID) => personID == default ? null : new(personID);
	}

	public abstract record BaseSimpleOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID,
		CharacteristicsInfo CharacteristicsInfo, IValueInfo ValueInfo)
		: OrderItem(OrderItemID, Text, ProductID), IValueOrderItem;

	/// <summary>A product sold as it is, in a quantity.</summary>
	public record SimpleOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID,
		CharacteristicsInfo CharacteristicsInfo, IValueInfo ValueInfo, IntegerQuantityInfo QuantityInfo)
		: BaseSimpleOrderItem(OrderItemID, Text, ProductID, CharacteristicsInfo, ValueInfo), IIntegerQuantityOrderItem
	{
		public static SimpleOrderItem Default => new(default, null, default, new CharacteristicsInfo(), global::BC.Billing.Order.ValueInfo.Default, IntegerQuantityInfo.Default);
	}

	/// <summary>A product sold with a code to redeem it by.</summary>
	public record SimpleCodeOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID,
		CharacteristicsInfo CharacteristicsInfo, IValueInfo ValueInfo, CodeInfo Code)
		: BaseSimpleOrderItem(OrderItemID, Text, ProductID, CharacteristicsInfo, ValueInfo), ICodeOrderItem
	{
		public OrderItem WithCode(CodeInfo code) => this with { Code = code };
	}

	/// <summary>A voucher worth an amount of money.</summary>
	public record MoneyVoucherOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID,
		VoucherInfo VoucherInfo, decimal Amount)
		: OrderItem(OrderItemID, Text, ProductID), IValueOrderItem, ICodeOrderItem
	{
		public string Description { get; init; }
		public IValueInfo ValueInfo => new ValueInfo(PriceInfo.FromGross(Amount));
		public CodeInfo Code => VoucherInfo?.Code ?? CodeInfo.Default;
		public OrderItem WithCode(CodeInfo code) => this with { VoucherInfo = (VoucherInfo ?? VoucherInfo.Default) with { Code = code } };
	}

	/// <summary>The cost of sending what was ordered.</summary>
	public record ShippingOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID,
		PriceInfo Price, ShippingMethod ShippingMethod)
		: OrderItem(OrderItemID, Text, ProductID), IValueOrderItem
	{
		public IValueInfo ValueInfo => new ValueInfo(Price);
	}

	/// <summary>The booking system's fee per booking, charged per piece.</summary>
	public record ServiceFeeItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID,
		IValueInfo ValueInfo, IntegerQuantityInfo QuantityInfo)
		: OrderItem(OrderItemID, Text, ProductID), IIntegerQuantityOrderItem
	{
		/// <summary>The fee for one booking, gross, without tax.</summary>
		public static PriceInfo FixedSinglePrice => PriceInfo.FromGross(2m);
	}

	/// <summary>The camera package of a tandem jump: which package of which group, its name and price, and what the cameras film.</summary>
	public record CameraPackageInfo(AggregateID<Package.Package.Package> PackageID, AggregateID<PackageGroup> PackageGroupID, LocalizableString PackageName,
		PriceInfo Price, PhotoVideoInfo HandCamera, PhotoVideoInfo OutsideCamera)
	{
		public static CameraPackageInfo Default => new(default, default, null, PriceInfo.Zero, new PhotoVideoInfo(), new PhotoVideoInfo());

		/// <summary>A package known only by what the cameras film.</summary>
		public static CameraPackageInfo FromPhotoVideoInfo(bool handCamPhoto, bool handCamVideo, bool outsidePhoto, bool outsideVideo)
			=> Default with { HandCamera = new(handCamPhoto, handCamVideo), OutsideCamera = new(outsidePhoto, outsideVideo) };
	}

	/// <summary>What a tandem jump is booked with: camera package, altitude, the student's level and weight.</summary>
	public record TandemInfo(CameraPackageInfo CameraPackage, Altitude Altitude, TandemLevel TandemLevel = default, Weight Weight = default);

	/// <summary>A tandem jump, as a ticket or as a voucher; a deposit may be asked for.</summary>
	public abstract record BaseTandemOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID,
		IValueInfo ValueInfo, ContactInfo Contact, decimal NeededDepositAmount, TandemInfo TandemInfo, AggregateID<Product> MultipleJumpProductID,
		RestrictionInfo RestrictionInfo)
		: OrderItem(OrderItemID, Text, ProductID), IValueOrderItem, ICodeOrderItem, INeedDeposit, IRestrictable
	{
		public abstract CodeInfo Code { get; }
		public abstract DateOnly GetExpiry();
		public CodeInfo GetCodeInfo() => Code ?? CodeInfo.Default;
		public abstract OrderItem WithCode(CodeInfo code);
	}

	/// <summary>A tandem jump booked as a ticket for a day.</summary>
	public record TandemTicketOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID,
		IValueInfo ValueInfo, CodeInfo TicketCode, DateOnly Expiry, ContactInfo Contact, decimal NeededDepositAmount, TandemInfo TandemInfo,
		AggregateID<Product> MultipleJumpProductID, RestrictionInfo RestrictionInfo)
		: BaseTandemOrderItem(OrderItemID, Text, ProductID, ValueInfo, Contact, NeededDepositAmount, TandemInfo, MultipleJumpProductID, RestrictionInfo)
	{
		public static TandemTicketOrderItem Default(TandemInfo tandemInfo)
			=> new(default, null, default, global::BC.Billing.Order.ValueInfo.Default, CodeInfo.Default, default, ContactInfo.Default(), 0, tandemInfo, default, new RestrictionInfo());

		public override CodeInfo Code => TicketCode;
		public override DateOnly GetExpiry() => Expiry;
		public override OrderItem WithCode(CodeInfo code) => this with { TicketCode = code };
	}

	/// <summary>A tandem jump sold as a voucher, redeemed later.</summary>
	public record TandemVoucherOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID,
		IValueInfo ValueInfo, VoucherInfo VoucherInfo, ContactInfo Contact, decimal NeededDepositAmount, TandemInfo TandemInfo,
		AggregateID<Product> MultipleJumpProductID, RestrictionInfo RestrictionInfo)
		: BaseTandemOrderItem(OrderItemID, Text, ProductID, ValueInfo, Contact, NeededDepositAmount, TandemInfo, MultipleJumpProductID, RestrictionInfo)
	{
		public static TandemVoucherOrderItem Default(TandemInfo tandemInfo)
			=> new(default, null, default, global::BC.Billing.Order.ValueInfo.Default, VoucherInfo.Default, ContactInfo.Default(), 0, tandemInfo, default, new RestrictionInfo());

		public override CodeInfo Code => VoucherInfo?.Code ?? CodeInfo.Default;
		public override DateOnly GetExpiry() => VoucherInfo?.Expiry ?? default;
		public override OrderItem WithCode(CodeInfo code) => this with { VoucherInfo = (VoucherInfo ?? VoucherInfo.Default) with { Code = code } };
	}
}
