/*
 * Keeps a product catalog as an aggregate. The Handle methods test a command against the current
 * state and yield events, and the On methods apply those events to Exists, IsDisabled and the
 * Products map. The handlers only read that state, and every change goes through an On method, so
 * the state follows from the events alone. The catalog keeps only each product's id and disabled
 * flag, so the add, change and move commands carry the full Product to validate. A move yields two
 * events: one takes the product out of this catalog, the other brings it into the target catalog
 * together with its disabled flag.
 */
using ACL.ES;
using BC.Billing.ProductCatalog.Command;
using BC.Billing.ProductCatalog.Event;
using BC.Products;

namespace BC.Billing.ProductCatalog
{
	/// <summary>Name of a catalog and the days on which its products can be sold.</summary>
	public record ProductCatalogInfo(string Name, DateOnly Begin, DateOnly End);

	/// <summary>
	/// A catalog of products: it holds its products, each with its own id, and answers the commands that add, change,
	/// enable, disable or move them. A product moved away leaves this catalog and joins the other one with its state.
	/// </summary>
	public class ProductCatalog : Aggregate
	{
		/// <summary>
		/// Becomes true only with ProductCatalogAdded. The catalog-level handlers and AddProduct
		/// require it, while the other product handlers check that the product is in Products
		/// instead.
		/// </summary>
		bool Exists;
		/// <summary>The products that are in this catalog, and whether each is disabled.</summary>
		readonly Dictionary<AggregateID<Product>, bool> Products = new();

		/// <summary>
		/// The handlers are iterators, so their Check calls run only when the returned sequence is
		/// enumerated, not when Handle is called. The event comes after the checks.
		/// </summary>
		IEnumerable<IAggregateMessage> Handle(AddProductCatalog c)
		{
			Check(!Exists, Tr.ProductCatalogExists);
			Validate(c.Info);
			yield return new ProductCatalogAdded(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(ChangeProductCatalog c)
		{
			Check(Exists, Tr.ProductCatalogUnknown);
			Validate(c.Info);
			yield return new ProductCatalogChanged(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(DisableProductCatalog c)
		{
			Check(Exists, Tr.ProductCatalogUnknown);
			// Disabling a catalog that is already disabled yields no event rather than failing, so
			// repeating the command changes nothing. Enabling works the same way.
			if (!IsDisabled) yield return new ProductCatalogDisabled(c.ID);
		}

		IEnumerable<IAggregateMessage> Handle(EnableProductCatalog c)
		{
			Check(Exists, Tr.ProductCatalogUnknown);
			if (IsDisabled) yield return new ProductCatalogEnabled(c.ID);
		}

		/// <summary>
		/// Toggled by ProductCatalogDisabled and ProductCatalogEnabled, so a new catalog starts out
		/// enabled.
		/// </summary>
		bool IsDisabled;

		IEnumerable<IAggregateMessage> Handle(AddProduct c)
		{
			Check(Exists, Tr.ProductCatalogUnknown);
			// A default product id and an id already held by this catalog are both refused with
			// the same ProductExists text.
			Check(c.ProductID != default && !Products.ContainsKey(c.ProductID), Tr.ProductExists);
			Validate(c.Product);
			yield return new ProductAdded(c.ID, c.ProductID, c.Product);
		}

		IEnumerable<IAggregateMessage> Handle(ChangeProduct c)
		{
			// A product that was moved away has been removed from Products, so changing it through
			// its old catalog fails with ProductUnknown.
			Check(Products.ContainsKey(c.ProductID), Tr.ProductUnknown);
			Validate(c.Product);
			yield return new ProductChanged(c.ID, c.ProductID, c.Product);
		}

		IEnumerable<IAggregateMessage> Handle(DisableProduct c)
		{
			Check(Products.TryGetValue(c.ProductID, out var isDisabled), Tr.ProductUnknown);
			// TryGetValue both tests membership and reads the disabled flag. For example, a
			// product already marked true yields no event.
			if (!isDisabled) yield return new ProductDisabled(c.ID, c.ProductID);
		}

		IEnumerable<IAggregateMessage> Handle(EnableProduct c)
		{
			Check(Products.TryGetValue(c.ProductID, out var isDisabled), Tr.ProductUnknown);
			if (isDisabled) yield return new ProductEnabled(c.ID, c.ProductID);
		}

		/// <summary>Answered by the catalog that holds the product: it lets the product go, the other catalog takes it in.</summary>
		IEnumerable<IAggregateMessage> Handle(MoveProductToOtherCatalog c)
		{
			Check(Products.ContainsKey(c.ProductID), Tr.ProductUnknown);
			// For example, moving a product from catalog A to A, or to the default id, is refused
			// as ProductAlreadyInCatalog.
			Check(c.NewProductCatalogID != default && c.NewProductCatalogID != c.ID, Tr.ProductAlreadyInCatalog);
			// The product is validated as the command gives it, because this aggregate keeps no
			// product contents.
			Validate(c.Product);
			yield return new ProductMovedToOtherCatalog(c.ID, c.ProductID, c.NewProductCatalogID);
			// This event is addressed to the target catalog by its id and hands over the product
			// and its disabled flag, so the target records the product in the same state.
			yield return new ProductMovedIntoCatalog(c.NewProductCatalogID, c.ProductID, c.ID, c.Product, c.IsDisabled);
		}

		static void Validate(ProductCatalogInfo info)
		{
			Check(info != null && !string.IsNullOrWhiteSpace(info.Name), Tr.ProductCatalogNeedsName);
			// Equal dates pass, so a catalog may run for a single day.
			Check(info.Begin <= info.End, Tr.BeginAfterEnd);
		}

		static void Validate(Product product)
		{
			Check(product?.ProductInfo != null, Tr.ProductNeedsInfo);
			var info = product.ProductInfo;
			// At least one entry of the localizable title must hold non-blank text. A title whose
			// entries are all blank fails.
			Check(info.Title != null && info.Title.Any(t => !string.IsNullOrWhiteSpace(t.Value)), Tr.ProductNeedsTitle);
			Check(info.Begin <= info.End, Tr.BeginAfterEnd);
			Check(info.SubProducts == null || info.SubProducts.All(id => id != default), Tr.SubProductUnknown);
			// PricesOf gathers the prices of each product kind. Null prices are skipped and zero
			// is allowed, so a ProductPrice.Zero premium passes, while a net or gross amount below
			// zero fails.
			Check(PricesOf(product).All(p => p == null || p.NetAmount >= 0 && p.GrossAmount >= 0), Tr.PriceMustNotBeNegative);
			Check(product is not IDepositProduct deposit || deposit.DepositAmount >= 0, Tr.PriceMustNotBeNegative);
			// QuantitiesOf takes the first matching case, so TeamTicketProduct must stay ahead of
			// BlockTicketProduct for TeamSize to be checked. Training rows of the course type,
			// also named AffExam and A, are left out. Kinds with no counts give an empty sequence,
			// which passes. For example, a team ticket with TeamSize 4 and Quantity 0 fails.
			Check(QuantitiesOf(product).All(q => q >= 1), Tr.QuantityMustBePositive);
		}

		/// <summary>Every price that a product of each kind is sold with.</summary>
		static IEnumerable<ProductPrice> PricesOf(Product product) => product switch
		{
			FixedPriceProduct p => [p.Price],
			BlockTicketProduct p => p.AltitudePrices.EmptyIfNull().Select(a => a.Price).Concat(p.PremiumPrices.EmptyIfNull().Select(a => a.Price)),
			ObserverProduct p => p.PremiumPrices.EmptyIfNull().Select(a => a.Price),
			TrainingJumpProduct p => p.JumpPrices.EmptyIfNull().Select(j => j.Price).Append(p.ReducedPrice),
			JumpProductInfo p => p.Altitudes.EmptyIfNull().Select(a => a.Price),
			MultipleJumpsProductInfo p => p.SubProducts.EmptyIfNull().Select(s => s.OverrideProductPrice).Append(p.OverrideTotalAmount),
			TunnelProductInfo p => p.Prices.EmptyIfNull().Select(t => t.Price),
			BaseSimpleProductInfo p => p.CharacteristicsInfo?.Characteristics.EmptyIfNull()
				.SelectMany(c => c.Surcharges.EmptyIfNull().Select(s => s.Surcharge)).Append(p.Price) ?? [p.Price],
			_ => []
		};

		/// <summary>The counts a product of each kind is sold in: tickets, team members, jumps of a level, rounds.</summary>
		static IEnumerable<int> QuantitiesOf(Product product) => product switch
		{
			TeamTicketProduct p => [p.TeamSize, p.Quantity],
			BlockTicketProduct p => [p.Quantity],
			ObserverProduct p => [p.Quantity],
			TrainingJumpProduct p => p.JumpPrices.EmptyIfNull().Where(j => j.TrainingLevelType != TrainingLevelType.Course).Select(j => j.Quantity),
			MultipleJumpsProductInfo p => p.SubProducts.EmptyIfNull().Select(s => s.Quantity),
			TunnelProductInfo p => [p.NumberOfRounds],
			_ => []
		};

		void On(ProductCatalogAdded e) => Exists = true;
		void On(ProductCatalogDisabled e) => IsDisabled = true;
		void On(ProductCatalogEnabled e) => IsDisabled = false;
		/// <summary>
		/// A newly added product starts out enabled.
		/// </summary>
		void On(ProductAdded e) => Products[e.ProductID] = false;
		void On(ProductDisabled e) => Products[e.ProductID] = true;
		void On(ProductEnabled e) => Products[e.ProductID] = false;
		/// <summary>
		/// Removing the product here makes any later product command sent to this catalog for it
		/// fail as unknown.
		/// </summary>
		void On(ProductMovedToOtherCatalog e) => Products.Remove(e.ProductID);
		/// <summary>
		/// Unlike ProductAdded, the disabled flag comes from the event, so a product that was
		/// disabled stays disabled after the move.
		/// </summary>
		void On(ProductMovedIntoCatalog e) => Products[e.ProductID] = e.IsDisabled;
	}
}

namespace BC.Billing.ProductCatalog.Command
{
	/// <summary>
	/// Each command names its catalog by ID and is answered by the Handle overload that takes its
	/// type.
	/// </summary>
	public record AddProductCatalog(AggregateID<ProductCatalog> ID, ProductCatalogInfo Info) : AggregateCommand<ProductCatalog>(ID);
	public record ChangeProductCatalog(AggregateID<ProductCatalog> ID, ProductCatalogInfo Info) : AggregateCommand<ProductCatalog>(ID);
	public record DisableProductCatalog(AggregateID<ProductCatalog> ID) : AggregateCommand<ProductCatalog>(ID);
	public record EnableProductCatalog(AggregateID<ProductCatalog> ID) : AggregateCommand<ProductCatalog>(ID);

	public record AddProduct(AggregateID<ProductCatalog> ID, AggregateID<Product> ProductID, Product Product) : AggregateCommand<ProductCatalog>(ID);
	public record ChangeProduct(AggregateID<ProductCatalog> ID, AggregateID<Product> ProductID, Product Product) : AggregateCommand<ProductCatalog>(ID);
	public record DisableProduct(AggregateID<ProductCatalog> ID, AggregateID<Product> ProductID) : AggregateCommand<ProductCatalog>(ID);
	public record EnableProduct(AggregateID<ProductCatalog> ID, AggregateID<Product> ProductID) : AggregateCommand<ProductCatalog>(ID);

	/// <summary>Moves a product (as <paramref name="Product"/> now is) from the catalog <paramref name="ID"/> to <paramref name="NewProductCatalogID"/>.</summary>
	public record MoveProductToOtherCatalog(AggregateID<ProductCatalog> NewProductCatalogID, AggregateID<ProductCatalog> ID, AggregateID<Product> ProductID, Product Product, bool IsDisabled)
		: AggregateCommand<ProductCatalog>(ID);
}

namespace BC.Billing.ProductCatalog.Event
{
	/// <summary>
	/// Each event names the catalog it belongs to by ID and is applied by the On overload of its
	/// type.
	/// </summary>
	public record ProductCatalogAdded(AggregateID<ProductCatalog> ID, ProductCatalogInfo Info) : AggregateEvent<ProductCatalog>(ID);
	public record ProductCatalogChanged(AggregateID<ProductCatalog> ID, ProductCatalogInfo Info) : AggregateEvent<ProductCatalog>(ID);
	public record ProductCatalogDisabled(AggregateID<ProductCatalog> ID) : AggregateEvent<ProductCatalog>(ID);
	public record ProductCatalogEnabled(AggregateID<ProductCatalog> ID) : AggregateEvent<ProductCatalog>(ID);

	public record ProductAdded(AggregateID<ProductCatalog> ID, AggregateID<Product> ProductID, Product Product) : AggregateEvent<ProductCatalog>(ID);
	public record ProductChanged(AggregateID<ProductCatalog> ID, AggregateID<Product> ProductID, Product Product) : AggregateEvent<ProductCatalog>(ID);
	public record ProductDisabled(AggregateID<ProductCatalog> ID, AggregateID<Product> ProductID) : AggregateEvent<ProductCatalog>(ID);
	public record ProductEnabled(AggregateID<ProductCatalog> ID, AggregateID<Product> ProductID) : AggregateEvent<ProductCatalog>(ID);
	/// <summary>The product left the catalog <c>ID</c> for <paramref name="NewProductCatalogID"/>.</summary>
	public record ProductMovedToOtherCatalog(AggregateID<ProductCatalog> ID, AggregateID<Product> ProductID, AggregateID<ProductCatalog> NewProductCatalogID) : AggregateEvent<ProductCatalog>(ID);
	/// <summary>The product came into the catalog <c>ID</c> from <paramref name="OldProductCatalogID"/>.</summary>
	public record ProductMovedIntoCatalog(AggregateID<ProductCatalog> ID, AggregateID<Product> ProductID, AggregateID<ProductCatalog> OldProductCatalogID, Product Product, bool IsDisabled) : AggregateEvent<ProductCatalog>(ID);
}
