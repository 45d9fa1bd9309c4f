namespace BC.Products
{
	using ACL.ES;
	using ACL.Sys;
	using ACL.Units;
	using BC.Billing.ExpirationDate;
	using BC.Billing.Order;
	using BC.Billing.ProductCatalog;
	using BC.Package.PackageGroup;
	using Product = BC.Billing.ProductCatalog.Product;
	using LocationAggregate = BC.Location.Location;

	/// <summary>
	/// How a tandem product is handed out: as a voucher, or as a ticket for a booked day; the shop's other booking kinds
	/// follow. <see cref="ValidVoucher"/> and <see cref="EntryOnLanding"/> are older names of voucher and ticket.
	/// </summary>
	public enum VoucherType
	{
		None,
		Voucher,
		Ticket,
		VoucherCourse,
		ServiceVoucher,
		AFF,
		Code,
		Print,
		/// <summary>A booked appointment (a dated ticket) rather than an open voucher: the shops' name of <see cref="Ticket"/>.</summary>
		Appointment = Ticket,
		/// <summary>A donation bought in the shop: no jump to redeem.</summary>
		Donation = 9, // the value it had before Appointment became a name of Ticket
		/// <summary>A jump of the shop's self-scheduling (a product redeemable as a jump on a booked day).</summary>
		Jump,
		/// <summary>A tandem with video, paid with a deposit in the shop.</summary>
		TandemVideo,
		Default = None,
		ValidVoucher = Voucher,
		EntryOnLanding = Ticket,
		/// <summary>A service voucher, as the booking form adds one.</summary>
		Service = ServiceVoucher,
		/// <summary>A tandem ticket, as a redeemed voucher becomes one.</summary>
		Tandem = Ticket,
		/// <summary>A tandem package sold or redeemed at the drop zone (a half-sheet's booking): a ticket.</summary>
		Package = Ticket
	}

	/// <summary>The price of a jump from <see cref="Altitude"/>.</summary>
	public readonly record struct AltitudePrice(Altitude Altitude, ProductPrice Price);

	/// <summary>Which expiration dates a voucher and a ticket of the product get (none: the defaults).</summary>
	public record ExpirationDates(AggregateID<ExpirationDate> VoucherExpiration, AggregateID<ExpirationDate> TicketExpiration)
	{
		public ExpirationDates() : this(default, default) { }

		public bool HasValues() => VoucherExpiration != default || TicketExpiration != default;
	}

	/// <summary>A product that the website names by an identity of its own.</summary>
	public interface IIdentityProduct
	{
		string ProductIdentity { get; }
	}

	/// <summary>A product of which a deposit may be paid first.</summary>
	public interface IDepositProduct
	{
		decimal DepositAmount { get; }
	}

	/// <summary>A tandem jump, priced by altitude, with its camera package group, locations and voucher kinds.</summary>
	public record JumpProductInfo(ProductInfo ProductInfo, string ProductIdentity, RecordMemberArray<AltitudePrice> Altitudes, AggregateID<PackageGroup> PackageGroupID,
		decimal DepositAmount, RecordMemberArray<AggregateID<LocationAggregate>> Locations, RecordMemberArray<VoucherType> VoucherTypes, ExpirationDates ExpirationDates,
		TandemLevel TandemLevel, RecordMemberArray<IRestriction> Restrictions)
		: Product(ProductInfo), IIdentityProduct, IDepositProduct;

	/// <summary>Wind-tunnel flights: a number of rounds of a duration, priced per kind of minute.</summary>
	public record TunnelProductInfo(ProductInfo ProductInfo, string ProductIdentity, int NumberOfRounds, TimeSpan RoundDuration,
		RecordMemberArray<AggregateID<LocationAggregate>> Locations, RecordMemberArray<TunnelTypePrice> Prices)
		: Product(ProductInfo), IIdentityProduct
	{
		public TunnelProductInfo() : this(new ProductInfo(), null, 1, TimeSpan.FromMinutes(1), [], []) { }
	}

	/// <summary>A product without any jump: a price and the characteristics a customer picks.</summary>
	public abstract record BaseSimpleProductInfo(ProductInfo ProductInfo, ProductCharacteristicsInfo CharacteristicsInfo, string ProductIdentity, ProductPrice Price)
		: Product(ProductInfo), IIdentityProduct, ICharacteristicsProduct;

	public record SimpleProductInfo(ProductInfo ProductInfo, ProductCharacteristicsInfo CharacteristicsInfo, string ProductIdentity, ProductPrice Price)
		: BaseSimpleProductInfo(ProductInfo, CharacteristicsInfo, ProductIdentity, Price)
	{
		public SimpleProductInfo() : this(new ProductInfo(), new ProductCharacteristicsInfo(null), null, ProductPrice.Zero) { }
	}

	/// <summary>A simple product that is sold with a code (e.g. a gift code).</summary>
	public record SimpleCodeProductInfo(ProductInfo ProductInfo, ProductCharacteristicsInfo CharacteristicsInfo, string ProductIdentity, ProductPrice Price)
		: BaseSimpleProductInfo(ProductInfo, CharacteristicsInfo, ProductIdentity, Price)
	{
		public SimpleCodeProductInfo() : this(new ProductInfo(), new ProductCharacteristicsInfo(null), null, ProductPrice.Zero) { }
	}
}
