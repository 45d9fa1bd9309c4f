using ACL.ES;
using ACL.Sys;
using ACL.Units;
using BC.Billing.Modification.Command;
using BC.Billing.Modification.Event;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;

namespace BC.Billing.Modification
{
	using Package = global::BC.Package.Package.Package;

	/// <summary>Whether a modification lowers a price (a discount, <see cref="PercentDiscount"/> when it is a share of the price) or raises it (a fee).</summary>
	public enum ModificationType { Discount, Fee, PercentDiscount }

	/// <summary>How much a modification changes a price: <see cref="AlterationValue"/> is an amount or a fraction.</summary>
	public abstract record Alteration(decimal AlterationValue, ModificationType ModificationType)
	{
		/// <summary><paramref name="price"/> with this alteration applied (a fee added, a discount taken off, never below zero); the tax rate stays.</summary>
		public Invoice.PriceInfo UseAlteration(Invoice.PriceInfo price)
		{
			price ??= Invoice.PriceInfo.Zero;
			var change = this is RelativeAlteration ? price.GrossAmount * AlterationValue : AlterationValue;
			var gross = Invoice.PriceInfo.MoneyRounding(Math.Max(price.GrossAmount + (ModificationType == ModificationType.Fee ? change : -change), 0));
			return Invoice.PriceInfo.FromGross(gross, price.VatPercent);
		}

		/// <summary>The change as a customer reads it: "-10 %" off, "+25.00 EUR" on top.</summary>
		public sealed override string ToString() => (ModificationType == ModificationType.Fee ? "+" : "-")
			+ (this is RelativeAlteration ? $"{AlterationValue * 100:0.##} %" : Webshop.Config.ConfigProjection.Instance.GeneralConfig.ToCurrencyString(AlterationValue));
	}

	/// <summary>A fixed amount of money off or on top.</summary>
	public record AbsoluteAlteration(decimal AlterationValue, ModificationType ModificationType) : Alteration(AlterationValue, ModificationType);

	/// <summary>A share of the price (0.1 for 10 %) off or on top; a relative discount is a <see cref="ModificationType.PercentDiscount"/>.</summary>
	public record RelativeAlteration : Alteration
	{
		public RelativeAlteration(decimal AlterationValue, ModificationType ModificationType)
			: base(AlterationValue, ModificationType == ModificationType.Discount ? ModificationType.PercentDiscount : ModificationType) { }
	}

	/// <summary>What a modification may be applied to.</summary>
	public interface IModificationRestriction
	{
		/// <summary>Whether the modification may be applied to <paramref name="item"/>: its product, catalog, kind of booking or weight.</summary>
		bool IsModifiable(OrderItem item) => item != null && this switch
		{
			DiscountEverything or FeeWithoutRestriction => true,
			DiscountProductRestriction r => r.Products?.Any(p => p.ProductID == item.ProductID && (p.Packages == null || p.Packages.Length == 0
				|| item is BC.OrderItems.BaseTandemOrderItem { TandemInfo.CameraPackage: { } camera } && p.Packages.Contains(camera.PackageID))) == true,
			DiscountProductCatalogRestriction r => ProductCatalogProjection.Instance[item.ProductID] is { } product
				&& r.ProductCatalogs?.Contains(product.ProductCatalogID) == true,
			DiscountTypeRestriction r => r.ValidCouponTypes?.Any(t => t switch
			{
				DiscountType.Tandem => item is BC.OrderItems.BaseTandemOrderItem,
				DiscountType.Course => item is BC.OrderItems.ITrainingLevelOrderItem,
				_ => false
			}) == true,
			FeeWeightRestriction r => item is BC.OrderItems.BaseTandemOrderItem { TandemInfo: { } tandem } && tandem.Weight > r.WeightLimit,
			_ => false
		};
	}

	/// <summary>A discount on everything.</summary>
	public record DiscountEverything : IModificationRestriction;

	/// <summary>A discount on the products of these catalogs.</summary>
	public record DiscountProductCatalogRestriction(AggregateID<ProductCatalog.ProductCatalog>[] ProductCatalogs) : IModificationRestriction;

	/// <summary>A product that a discount applies to, with the packages of it that are discounted.</summary>
	public record DiscountableProduct(AggregateID<Product> ProductID, AggregateID<Package>[] Packages);

	/// <summary>A discount on these products.</summary>
	public record DiscountProductRestriction(DiscountableProduct[] Products) : IModificationRestriction;

	/// <summary>The kinds of booking a discount can be restricted to.</summary>
	public enum DiscountType { Tandem, Tunnel, Course }

	/// <summary>A discount on the bookings of these kinds.</summary>
	public record DiscountTypeRestriction(DiscountType[] ValidCouponTypes) : IModificationRestriction;

	/// <summary>A fee on everything.</summary>
	public record FeeWithoutRestriction : IModificationRestriction;

	/// <summary>A fee for persons heavier than <see cref="WeightLimit"/>.</summary>
	public record FeeWeightRestriction(Weight WeightLimit) : IModificationRestriction;

	/// <summary>When a modification is applied without being chosen.</summary>
	public interface IAutoApplicationRestriction { }

	/// <summary>Applied by itself to appointments that start within <see cref="TimeSpan"/> from now (a last-minute discount or fee), in the shop and/or at the desk.</summary>
	public record AutoApplicationTimeRestriction(TimeSpan TimeSpan, bool AllowedInFrontend, bool AllowedInBackend) : IAutoApplicationRestriction
	{
		public static AutoApplicationTimeRestriction Default() => new(TimeSpan.FromDays(1), true, true);

		/// <summary>Whether an appointment at <paramref name="dateTime"/> lies within the time window from now.</summary>
		public bool IsModifiable(LocalDateTime dateTime)
		{
			var now = Time.NowLocal;
			return dateTime >= now && dateTime <= now.Add(TimeSpan);
		}
	}

	/// <summary>A discount that a customer gets by typing <see cref="ActivationCode"/>, optionally sold as the product <see cref="ProductID"/>.</summary>
	public record CouponInfo(string ActivationCode, AggregateID<Product> ProductID);

	/// <summary>A discount or fee: its group and title, what it applies to, how much, from when to when.</summary>
	public abstract record ModificationInfo(string Group, LocalizableString Title, IModificationRestriction Modifyable,
		IAutoApplicationRestriction[] AutoApplicationRestrictions, Alteration Alteration, DateOnly StartDate, DateOnly EndDate)
	{
		/// <summary>Whether the modification may be used on <paramref name="date"/>.</summary>
		public bool IsValid(DateOnly date) => StartDate <= date && date <= EndDate;
	}

	public record DiscountModificationInfo(string Group, LocalizableString Title, IModificationRestriction Modifyable,
		IAutoApplicationRestriction[] AutoApplicationRestrictions, Alteration Alteration, DateOnly StartDate, DateOnly EndDate, CouponInfo CouponInfo)
		: ModificationInfo(Group, Title, Modifyable, AutoApplicationRestrictions, Alteration, StartDate, EndDate)
	{
		/// <summary>A new discount: nothing off, on everything, from today for a year.</summary>
		public static DiscountModificationInfo Default => new(null, null, new DiscountEverything(), [],
			new AbsoluteAlteration(0, ModificationType.Discount), Time.Today, Time.Today.AddYears(1), null);
	}

	public record FeeModificationInfo(string Group, LocalizableString Title, IModificationRestriction Modifyable,
		IAutoApplicationRestriction[] AutoApplicationRestrictions, Alteration Alteration, DateOnly StartDate, DateOnly EndDate)
		: ModificationInfo(Group, Title, Modifyable, AutoApplicationRestrictions, Alteration, StartDate, EndDate)
	{
		/// <summary>A new fee: nothing on top, on everything, from today for a year.</summary>
		public static FeeModificationInfo Default => new(null, null, new FeeWithoutRestriction(), [],
			new AbsoluteAlteration(0, ModificationType.Fee), Time.Today, Time.Today.AddYears(1));
	}

	/// <summary>A discount or fee that orders can be billed with.</summary>
	public class Modification : Aggregate
	{
		bool Exists;
		bool IsClosed;
		bool IsDiscount;

		IEnumerable<IAggregateMessage> Handle(OpenModification c)
		{
			Check(!Exists, Tr.ModificationExists);
			Validate(c.ID, c.Info);
			yield return new ModificationOpened(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(ChangeModification c)
		{
			Check(Exists && !IsClosed, Tr.ModificationUnknown);
			Check(c.Info is DiscountModificationInfo == IsDiscount, Tr.ModificationKindCannotChange);
			Validate(c.ID, c.Info);
			yield return new ModificationChanged(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(CloseModification c)
		{
			Check(Exists, Tr.ModificationUnknown);
			if (!IsClosed) yield return new ModificationClosed(c.ID);
		}

		static void Validate(AggregateID<Modification> id, ModificationInfo info)
		{
			Check(info is DiscountModificationInfo or FeeModificationInfo, Tr.ModificationKindUnknown);
			var isDiscount = info is DiscountModificationInfo;
			Check(info.Title?.Any(t => !string.IsNullOrWhiteSpace(t.Value)) == true, Tr.ModificationNeedsTitle);
			Check(info.Alteration is { AlterationValue: >= 0 }, Tr.AlterationMustNotBeNegative);
			Check((info.Alteration.ModificationType is ModificationType.Discount or ModificationType.PercentDiscount) == isDiscount, Tr.AlterationKindMismatch);
			Check(!(isDiscount && info.Alteration is RelativeAlteration { AlterationValue: > 1 }), Tr.DiscountAtMostHundredPercent);
			Check(info.StartDate <= info.EndDate, Tr.ModificationEndsBeforeStart);
			Check(info.Modifyable is not null, Tr.ModificationNeedsRestriction);
			Check(IsDiscountRestriction(info.Modifyable) == isDiscount, Tr.RestrictionKindMismatch);
			Check(info.Modifyable switch
			{
				DiscountProductRestriction r => r.Products is { Length: > 0 },
				DiscountProductCatalogRestriction r => r.ProductCatalogs is { Length: > 0 },
				DiscountTypeRestriction r => r.ValidCouponTypes is { Length: > 0 },
				FeeWeightRestriction r => r.WeightLimit.Value > 0,
				_ => true
			}, Tr.RestrictionIsEmpty);
			Check(info.AutoApplicationRestrictions?.All(a => a is not AutoApplicationTimeRestriction t || t.TimeSpan > TimeSpan.Zero) != false,
				Tr.TimeWindowMustBePositive);
			if (info is DiscountModificationInfo { CouponInfo.ActivationCode: { Length: > 0 } code })
				Check(!ModificationProjection.Instance.Any(e => e.ModificationID != id && !e.IsDisabled
						&& e.Info is DiscountModificationInfo { CouponInfo.ActivationCode: { } other }
						&& string.Equals(other, code, StringComparison.OrdinalIgnoreCase)),
					Tr.ActivationCodeInUse);
		}

		static bool IsDiscountRestriction(IModificationRestriction restriction) =>
			restriction is DiscountEverything or DiscountProductCatalogRestriction or DiscountProductRestriction or DiscountTypeRestriction;

		void On(ModificationOpened e) => (Exists, IsDiscount) = (true, e.Info is DiscountModificationInfo);
		void On(ModificationClosed e) => IsClosed = true;
	}

	/// <summary>A discount or fee as it stands; <see cref="IsDisabled"/> once it is closed.</summary>
	public record ModificationEntry(AggregateID<Modification> ModificationID, ModificationInfo Info, bool IsDisabled = false)
	{
		/// <summary>The modification as an order item carries it.</summary>
		public AlterationItem GetAlterationItem() => new(ModificationID, Info.Title, Info.Alteration);
	}

	public class ModificationProjection : EntryProjection<ModificationProjection, Modification, ModificationEntry>
	{
		public IEnumerable<ModificationEntry> EnabledModifications => Entries.Values.Where(e => !e.IsDisabled);

		void On(ModificationOpened e) => Entries[e.ID] = new(e.ID, e.Info);
		void On(ModificationChanged e) => Update(e.ID, entry => entry with { Info = e.Info });
		void On(ModificationClosed e) => Update(e.ID, entry => entry with { IsDisabled = true });
	}
}

namespace BC.Billing.Modification.Command
{
	public record OpenModification(AggregateID<Modification> ID, ModificationInfo Info) : AggregateCommand<Modification>(ID);
	public record ChangeModification(AggregateID<Modification> ID, ModificationInfo Info) : AggregateCommand<Modification>(ID);
	public record CloseModification(AggregateID<Modification> ID) : AggregateCommand<Modification>(ID);
}

namespace BC.Billing.Modification.Event
{
	public record ModificationOpened(AggregateID<Modification> ID, ModificationInfo Info) : AggregateEvent<Modification>(ID);
	public record ModificationChanged(AggregateID<Modification> ID, ModificationInfo Info) : AggregateEvent<Modification>(ID);
	public record ModificationClosed(AggregateID<Modification> ID) : AggregateEvent<Modification>(ID);
}
