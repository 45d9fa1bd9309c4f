using ACL.ES;
using ACL.Sys;
using ACL.Units;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.TaxRate;
using BC.Products;

namespace BC.Billing.ProductCatalog
{
	/// <summary>Whether the net or the gross amount of a price is the one that was set; the other follows from the tax rate.</summary>
	public enum ProductPriceDefinition { Net, Gross, Tax_Inclusive = Gross }

	/// <summary>
	/// How a price is read: as it was defined, or with the net (or the gross) amount held fixed whatever the definition says.
	/// <see cref="None"/>, <see cref="Usual"/> and <see cref="Off"/> are the names other screens give to "as defined".
	/// </summary>
	public enum PriceDefinitionOverride
	{
		NoOverride,
		Net,
		Gross,
		None = NoOverride,
		Usual = NoOverride,
		Off = NoOverride
	}

	/// <summary>
	/// A price with its tax rate. The amount named by <see cref="ProductPriceDefinition"/> is the one that was set; when the
	/// tax rate changes later, <see cref="GetCurrentPrice"/> computes the other amount from the rate in force.
	/// </summary>
	public record ProductPrice(ProductPriceDefinition ProductPriceDefinition, AggregateID<TaxRate.TaxRate> TaxRateID, decimal NetAmount, decimal GrossAmount)
	{
		public static ProductPrice Zero => new(ProductPriceDefinition.Gross, default, 0, 0);
		public decimal Net => NetAmount;
		public decimal Gross => GrossAmount;

		public PriceInfo GetCurrentPrice(PriceDefinitionOverride priceDefinitionOverride = PriceDefinitionOverride.NoOverride)
		{
			var rate = TaxRateProjection.Instance[TaxRateID]?.TaxRateInfo.TaxRate ?? 0;
			var definition = priceDefinitionOverride switch
			{
				PriceDefinitionOverride.Net => ProductPriceDefinition.Net,
				PriceDefinitionOverride.Gross => ProductPriceDefinition.Gross,
				_ => ProductPriceDefinition
			};
			return definition == ProductPriceDefinition.Net
				? PriceInfo.FromNet(NetAmount, rate)
				: PriceInfo.FromGross(GrossAmount, rate);
		}
	}


	/// <summary>What every product has: title, description, the products sold with it, when it can be sold, whether discounts apply.</summary>
	public record ProductInfo(LocalizableString Title, LocalizableString Description, RecordMemberArray<AggregateID<Product>> SubProducts, DateOnly Begin, DateOnly End, bool UnDiscountable)
	{
		public ProductInfo() : this(null, null, [], default, default, false) { }
	}

	/// <summary>A product of a catalog; each kind of product is a record deriving from this one.</summary>
	public abstract record Product
	{
		protected Product() { }
		protected Product(ProductInfo productInfo) => ProductInfo = productInfo;

		public ProductInfo ProductInfo { get; set; }

		/// <summary>A set of restrictions (days, times, date ranges) of a product; a new one has none.</summary>
		public class ProductRestrictions : List<IRestriction>;
	}

	public static class ProductIdentities
	{
		extension(Product product)
		{
			/// <summary>The identity the website names the product by (none for products without one).</summary>
			public string ProductIdentity => (product as BC.Products.IIdentityProduct)?.ProductIdentity;
		}
	}

	public enum TunnelMinuteType { OffPeak, Peak }

	public record TunnelTypePrice(TunnelMinuteType Type, ProductPrice Price);

	/// <summary>A choice a customer makes when buying a product (e.g. a size), each manifestation with its surcharge.</summary>
	public record ProductCharacteristic(Guid ID, LocalizableString Title, RecordMemberArray<ProductCharacteristicSurcharge> Surcharges);

	public record ProductCharacteristicSurcharge(LocalizableString Title, ProductPrice Surcharge);

	public record ProductCharacteristicsInfo(RecordMemberArray<ProductCharacteristic> Characteristics);

	public interface ICharacteristicsProduct
	{
		ProductCharacteristicsInfo CharacteristicsInfo { get; }
	}
}

namespace BC.Products
{
	using BC.Billing.ProductCatalog;
	using BC.Billing.ExpirationDate;

	/// <summary>A premium (e.g. a camera or a coach) with its price, on top of a jump ticket.</summary>
	public readonly record struct PremiumPrice(string Premium, ProductPrice Price)
	{
		/// <summary>The premiums of a ticket product; one saved without any is sold without a premium (none, at no price).</summary>
		public static RecordMemberArray<PremiumPrice> OrNone(RecordMemberArray<PremiumPrice> prices) => prices is { Length: > 0 } ? prices : [new(null, ProductPrice.Zero)];
	}

	/// <summary>The kind of a training level; <see cref="A"/> (the ticket front end) and <see cref="AffExam"/> (the AFF product form) name the course row.</summary>
	public enum TrainingLevelType { Level, Freestyle, Course, AffKnowledgeTicket, AffTeaching, AffExam = Course, A = Course }

	/// <summary>The price of <see cref="Quantity"/> jumps of a training level (or a free text or a course).</summary>
	public record TrainingJumpPrice(int Quantity, string FullName, TrainingLevelType TrainingLevelType, ProductPrice Price);

	/// <summary>A course of training jumps, priced per level; <see cref="ReducedPrice"/> overrides the sum when set.</summary>
	public abstract record TrainingJumpProduct(RecordMemberArray<TrainingJumpPrice> JumpPrices, ProductPrice ReducedPrice, string ProductIdentity, decimal DepositAmount, RecordMemberArray<IRestriction> Restrictions)
		: Product, IIdentityProduct, IDepositProduct;

	/// <summary>Accelerated freefall training.</summary>
	public record AffJumpProduct(RecordMemberArray<TrainingJumpPrice> JumpPrices, ProductPrice ReducedPrice, string ProductIdentity, decimal DepositAmount, RecordMemberArray<VoucherType> VoucherTypes, ExpirationDates ExpirationDates, RecordMemberArray<IRestriction> Restrictions)
		: TrainingJumpProduct(JumpPrices, ReducedPrice, ProductIdentity, DepositAmount, Restrictions);

	/// <summary>The training jumps of a future tandem instructor.</summary>
	public record TandemInstructorTrainingJumpProduct(RecordMemberArray<TrainingJumpPrice> JumpPrices, ProductPrice ReducedPrice, string ProductIdentity, decimal DepositAmount, RecordMemberArray<IRestriction> Restrictions)
		: TrainingJumpProduct(JumpPrices, ReducedPrice, ProductIdentity, DepositAmount, Restrictions);

	/// <summary>A block of <see cref="Quantity"/> jump tickets, priced by altitude, with premiums.</summary>
	/// <summary>A product that gives the buyer jump tickets of the manifest (blocks of jumps, observer rides).</summary>
	public abstract record TicketProduct : Product;

	public abstract record BlockTicketProduct(RecordMemberArray<AltitudePrice> AltitudePrices, RecordMemberArray<PremiumPrice> PremiumPrices, int Quantity) : TicketProduct
	{
		public RecordMemberArray<PremiumPrice> PremiumPrices { get; init; } = PremiumPrice.OrNone(PremiumPrices);
	}

	public record SportJumpProduct(RecordMemberArray<AltitudePrice> AltitudePrices, RecordMemberArray<PremiumPrice> PremiumPrices, int Quantity, string ProductIdentity)
		: BlockTicketProduct(AltitudePrices, PremiumPrices, Quantity), IIdentityProduct;

	public record SpecialtyJumpProduct(string SpecialtyJump, RecordMemberArray<AltitudePrice> AltitudePrices, RecordMemberArray<PremiumPrice> PremiumPrices, int Quantity, string ProductIdentity)
		: BlockTicketProduct(AltitudePrices, PremiumPrices, Quantity), IIdentityProduct;

	public record PersonalTeamTicketProduct(RecordMemberArray<AltitudePrice> AltitudePrices, RecordMemberArray<PremiumPrice> PremiumPrices, int Quantity)
		: BlockTicketProduct(AltitudePrices, PremiumPrices, Quantity);

	/// <summary>Tickets for a whole team of <see cref="TeamSize"/> members.</summary>
	public record TeamTicketProduct(int TeamSize, RecordMemberArray<AltitudePrice> AltitudePrices, RecordMemberArray<PremiumPrice> PremiumPrices, int Quantity)
		: BlockTicketProduct(AltitudePrices, PremiumPrices, Quantity);

	/// <summary>A seat for an observer riding along, of a configured observer type.</summary>
	public record ObserverProduct(string ObserverType, RecordMemberArray<PremiumPrice> PremiumPrices, int Quantity) : TicketProduct
	{
		public RecordMemberArray<PremiumPrice> PremiumPrices { get; init; } = PremiumPrice.OrNone(PremiumPrices);
	}

	/// <summary>A product sold at one fixed price.</summary>
	public abstract record FixedPriceProduct(ProductPrice Price) : Product;

	public record UnlimitedJumpsProduct(ProductPrice Price) : FixedPriceProduct(Price);

	public record UnlimitedSportJumpsProduct(ProductPrice Price, string ProductIdentity, decimal DepositAmount)
		: UnlimitedJumpsProduct(Price), IIdentityProduct, IDepositProduct;

	public record PerJumpGearRentalProduct(ProductPrice Price) : FixedPriceProduct(Price);

	public record DailyGearRentalProduct(ProductPrice Price) : FixedPriceProduct(Price);

	public record DailyGearRentalPackingProduct(ProductPrice Price) : FixedPriceProduct(Price);

	/// <summary>One tandem product of a <see cref="MultipleJumpsProductInfo"/>, with what it overrides there.</summary>
	public record SubTandemProduct(AggregateID<Product> ProductID, int Quantity, ProductPrice OverrideProductPrice, VoucherType OverrideVoucherType, Altitude? OverrideAltitude, ExpirationDates ExpirationDates);

	/// <summary>Several tandem jumps sold together ("two for one").</summary>
	public record MultipleJumpsProductInfo(ProductInfo ProductInfo, string ProductIdentity, ProductPrice OverrideTotalAmount, decimal DepositAmount,
		RecordMemberArray<AggregateID<Location.Location>> Locations, ExpirationDates ExpirationDates, VoucherType OverrideVoucherType, RecordMemberArray<SubTandemProduct> SubProducts,
		Altitude? OverrideAltitude, RecordMemberArray<IRestriction> Restrictions = null)
		: Product(ProductInfo), IIdentityProduct, IDepositProduct;
}
