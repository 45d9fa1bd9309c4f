using ACL.ES;
using ACL.Sys;
using ACL.Units;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using BC.Products;
using BC.Package.Package;
using BC.Package.PackageGroup;
using BC.Webshop.TandemCheckoutButton;

namespace BC.OrderItems
{
	/// <summary>The order belongs to a registered person.</summary>
	public record RegisteredPersonExtraOrderInfo(AggregateID<BC.Person.Person>? Customer) : IExtraOrderInfo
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
		public static SimpleCodeOrderItem Default => new(default, null, default, new CharacteristicsInfo(), global::BC.Billing.Order.ValueInfo.Default, CodeInfo.Default);
		public OrderItem WithCode(CodeInfo code) => this with { Code = code };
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
		/// <summary>A package given with what its cameras film first (the shop import's order); the store reads it through this one too.</summary>
		[Newtonsoft.Json.JsonConstructor]
		public CameraPackageInfo(PhotoVideoInfo OutsideCamera, PhotoVideoInfo HandCamera, AggregateID<PackageGroup> PackageGroupID,
			AggregateID<Package.Package.Package> PackageID, LocalizableString PackageName, PriceInfo Price)
			: this(PackageID, PackageGroupID, PackageName, Price, HandCamera, OutsideCamera) { }

		public static CameraPackageInfo Default => new(default, default, null, PriceInfo.Zero, new PhotoVideoInfo(), new PhotoVideoInfo());

		/// <summary>A package known only by what the cameras film.</summary>
		public static CameraPackageInfo FromPhotoVideoInfo(bool handCamPhoto, bool handCamVideo, bool outsidePhoto, bool outsideVideo)
			=> Default with { HandCamera = new(handCamPhoto, handCamVideo), OutsideCamera = new(outsidePhoto, outsideVideo) };

		/// <summary>A package known only by what the hand and the outside camera film (nothing where none is given).</summary>
		public static CameraPackageInfo FromPhotoVideoInfo(PhotoVideoInfo handCamera, PhotoVideoInfo outsideCamera)
			=> Default with { HandCamera = handCamera ?? new PhotoVideoInfo(), OutsideCamera = outsideCamera ?? new PhotoVideoInfo() };
	}

	/// <summary>What a tandem jump is booked with: camera package, altitude, the student's level and weight.</summary>
	public record TandemInfo(CameraPackageInfo CameraPackage, Altitude Altitude, TandemLevel TandemLevel = default, Weight Weight = default);

	/// <summary>An item booked for one person, whose contact it carries (may differ from the one who ordered).</summary>
	public interface ISingleContactItem
	{
		ContactInfo Contact { get; }
	}

	/// <summary>A tandem jump, as a ticket or as a voucher; a deposit may be asked for.</summary>
	public abstract record BaseTandemOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID,
		IValueInfo ValueInfo, ContactInfo Contact, decimal NeededDepositAmount, TandemInfo TandemInfo, AggregateID<Product> MultipleJumpProductID,
		RestrictionInfo RestrictionInfo)
		: OrderItem(OrderItemID, Text, ProductID), IValueOrderItem, ICodeOrderItem, INeedDeposit, IRestrictable, ISingleContactItem
	{
		public abstract CodeInfo Code { get; }
		public abstract DateOnly GetExpiry();
		public CodeInfo GetCodeInfo() => Code ?? CodeInfo.Default;
		public abstract OrderItem WithCode(CodeInfo code);
	}

	/// <summary>A tandem jump booked as a ticket for a day.</summary>
	public record TandemTicketOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID,
		IValueInfo ValueInfo, CodeInfo TicketCode, DateOnly Expiry, ContactInfo Contact, decimal NeededDepositAmount, TandemInfo TandemInfo,
		AggregateID<Product> MultipleJumpProductID = default, RestrictionInfo RestrictionInfo = null)
		: BaseTandemOrderItem(OrderItemID, Text, ProductID, ValueInfo, Contact, NeededDepositAmount, TandemInfo, MultipleJumpProductID, RestrictionInfo), IExpirable, ISchedulableOrderItem
	{
		public static TandemTicketOrderItem Default(TandemInfo tandemInfo)
			=> new(default, null, default, global::BC.Billing.Order.ValueInfo.Default, CodeInfo.Default, default, ContactInfo.Default(), 0, tandemInfo, default, new RestrictionInfo());

		public override CodeInfo Code => TicketCode;
		public override DateOnly GetExpiry() => Expiry;
		public override OrderItem WithCode(CodeInfo code) => this with { TicketCode = code };
	}

	/// <summary>A voucher for a service (tandem jump, AFF course) that is redeemed once for a ticket.</summary>
	public interface IServiceVoucherOrderItem : IVoucherOrderItem;

	/// <summary>A tandem jump sold as a voucher, redeemed later.</summary>
	public record TandemVoucherOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID,
		IValueInfo ValueInfo, VoucherInfo VoucherInfo, ContactInfo Contact, decimal NeededDepositAmount, TandemInfo TandemInfo,
		AggregateID<Product> MultipleJumpProductID = default, RestrictionInfo RestrictionInfo = null)
		: BaseTandemOrderItem(OrderItemID, Text, ProductID, ValueInfo, Contact, NeededDepositAmount, TandemInfo, MultipleJumpProductID, RestrictionInfo), IServiceVoucherOrderItem
	{
		public static TandemVoucherOrderItem Default(TandemInfo tandemInfo)
			=> new(default, null, default, global::BC.Billing.Order.ValueInfo.Default, VoucherInfo.Default, ContactInfo.Default(), 0, tandemInfo, default, new RestrictionInfo());

		public override CodeInfo Code => VoucherInfo?.Code ?? CodeInfo.Default;
		public override DateOnly GetExpiry() => VoucherInfo?.Expiry ?? default;
		public override OrderItem WithCode(CodeInfo code) => this with { VoucherInfo = (VoucherInfo ?? VoucherInfo.Default) with { Code = code } };
	}
}

namespace BC.OrderItems
{
	/// <summary>One level of a training course as an order item books it: how many jumps, the level's name and kind, their price.</summary>
	public record TrainingLevelOrderItemPart(int Quantity, string LevelName, TrainingLevelType TrainingLevelType, PriceInfo Price)
	{
		/// <summary>What one jump of the level costs (<see cref="Price"/> is for all of them).</summary>
		public PriceInfo SinglePrice => Quantity > 1 ? Price * (1m / Quantity) : Price;

		/// <summary>
		/// The levels of <paramref name="product"/> from <paramref name="firstLevel"/> on, and their value: each level at its price, or
		/// all at <paramref name="manualPrice"/> if one is given, with the discounts and fees <paramref name="modifications"/>.
		/// </summary>
		public static TrainingLevelOrderItemPart[] GetLevels(TrainingJumpProduct product, int firstLevel, PriceInfo? manualPrice, AlterationItem[] modifications, out IValueInfo value)
			=> GetLevels((product.JumpPrices ?? []).Skip(firstLevel)
				.Select(p => new TrainingLevelOrderItemPart(p.Quantity, p.FullName, p.TrainingLevelType, p.Price.GetCurrentPrice() * p.Quantity)).ToArray(),
				manualPrice, modifications, out value);

		/// <summary>The levels of <paramref name="product"/> from <paramref name="firstLevel"/> on, each at its price read as <paramref name="priceDefinition"/> says,
		/// or all at <paramref name="manualPrice"/> if one is given, with <paramref name="modifications"/>; their value in <paramref name="value"/>.</summary>
		public static TrainingLevelOrderItemPart[] GetLevels(TrainingJumpProduct product, PriceDefinitionOverride priceDefinition, PriceInfo? manualPrice, AlterationItem[] modifications, out IValueInfo value, int firstLevel = 0)
			=> GetLevels((product.JumpPrices ?? []).Skip(firstLevel).Select(p => new TrainingLevelOrderItemPart(p.Quantity, p.FullName, p.TrainingLevelType, p.Price.GetCurrentPrice(priceDefinition) * p.Quantity)).ToArray(),
				manualPrice, modifications, out value);

		/// <summary>The value of <paramref name="levels"/>: their prices, or <paramref name="manualPrice"/>, with <paramref name="modifications"/>.</summary>
		public static TrainingLevelOrderItemPart[] GetLevels(TrainingLevelOrderItemPart[] levels, PriceInfo? manualPrice, AlterationItem[] modifications, out IValueInfo value)
		{
			value = manualPrice != null
				? BaseValueInfo.CreateInfo(manualPrice, modifications, true)
				: BaseValueInfo.CreateInfo(levels.Select(l => new PriceItem(LocalizableString.T(l.LevelName, l.LevelName), l.Price)).ToArray(), modifications);
			return levels;
		}
	}

	/// <summary>An order item of training levels, as the shop lists them one by one.</summary>
	public interface ITrainingLevelOrderItem
	{
		IReadOnlyList<TrainingLevelOrderItemPart> Levels { get; }
	}

	/// <summary>An AFF course, booked as a ticket (with a student) or sold as a voucher.</summary>
	public interface IAffOrderItem : ITrainingLevelOrderItem, IValueOrderItem, INeedDeposit, IExpirable
	{
		new TrainingLevelOrderItemPart[] Levels { get; }
		CodeInfo Code { get; }
	}

	/// <summary>Training jumps booked for a person: levels, quantity, a deposit, a comment, the ticket's code and expiry.</summary>
	public abstract record BaseTrainingOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID,
		IValueInfo ValueInfo, decimal NeededDepositAmount, IntegerQuantityInfo QuantityInfo, TrainingLevelOrderItemPart[] Levels,
		AggregateID<BC.Person.Person> PersonID, string Comment, CodeInfo Code, DateOnly Expiry)
		: PersonTicketOrderItem(OrderItemID, Text, ProductID, ValueInfo, QuantityInfo, PersonID, Comment), ITrainingLevelOrderItem, ICodeOrderItem, INeedDeposit, IExpirable
	{
		IReadOnlyList<TrainingLevelOrderItemPart> ITrainingLevelOrderItem.Levels => Levels;
		public abstract OrderItem WithCode(CodeInfo code);
	}

	public record AffJumpOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID,
		IValueInfo ValueInfo, decimal NeededDepositAmount, IntegerQuantityInfo QuantityInfo, TrainingLevelOrderItemPart[] Levels,
		AggregateID<BC.Person.Person> PersonID, string Comment = null, CodeInfo Code = null, DateOnly Expiry = default)
		: BaseTrainingOrderItem(OrderItemID, Text, ProductID, ValueInfo, NeededDepositAmount, QuantityInfo, Levels, PersonID, Comment, Code ?? CodeInfo.Default, Expiry), IAffOrderItem, ISchedulableOrderItem
	{
		public static AffJumpOrderItem Default() => new(default, null, default, global::BC.Billing.Order.ValueInfo.Default, 0, IntegerQuantityInfo.Default, [], default);
		public override OrderItem WithCode(CodeInfo code) => this with { Code = code };
	}

	public record TandemInstructorTrainingOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID,
		IValueInfo ValueInfo, decimal NeededDepositAmount, IntegerQuantityInfo QuantityInfo, TrainingLevelOrderItemPart[] Levels,
		AggregateID<BC.Person.Person> PersonID, string Comment = null, CodeInfo Code = null, DateOnly Expiry = default)
		: BaseTrainingOrderItem(OrderItemID, Text, ProductID, ValueInfo, NeededDepositAmount, QuantityInfo, Levels, PersonID, Comment, Code ?? CodeInfo.Default, Expiry)
	{
		public override OrderItem WithCode(CodeInfo code) => this with { Code = code };
	}

	/// <summary>An AFF course sold as a voucher.</summary>
	public record AffVoucherOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID,
		IValueInfo ValueInfo, decimal NeededDepositAmount, TrainingLevelOrderItemPart[] Levels, VoucherInfo VoucherInfo)
		: OrderItem(OrderItemID, Text, ProductID), IAffOrderItem, ICodeOrderItem, IServiceVoucherOrderItem
	{
		public static AffVoucherOrderItem Default() => new(default, null, default, global::BC.Billing.Order.ValueInfo.Default, 0, [], VoucherInfo.Default);
		IReadOnlyList<TrainingLevelOrderItemPart> ITrainingLevelOrderItem.Levels => Levels;
		public CodeInfo Code => VoucherInfo?.Code ?? CodeInfo.Default;
		public DateOnly Expiry => VoucherInfo?.Expiry ?? default;
		public OrderItem WithCode(CodeInfo code) => this with { VoucherInfo = (VoucherInfo ?? VoucherInfo.Default) with { Code = code } };
	}
}
