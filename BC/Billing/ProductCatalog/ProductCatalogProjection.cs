using ACL.ES;
using ACL.Sys;
using BC.Billing.ProductCatalog.Event;
using BC.Products;

namespace BC.Billing.ProductCatalog
{
	/// <summary>Why a product (or a catalog) cannot be sold on a day.</summary>
	public enum InvalidReason { None, ProductDisabled, CatalogDisabled, NotYetValid, Expired, CatalogNotYetValid, CatalogExpired }

	public static class InvalidReasonTranslation
	{
		public static string T(this InvalidReason reason) => reason switch
		{
			InvalidReason.ProductDisabled => Tr.ProductIsDisabled,
			InvalidReason.CatalogDisabled => Tr.ProductCatalogIsDisabled,
			InvalidReason.NotYetValid => Tr.ProductNotYetValid,
			InvalidReason.Expired => Tr.ProductExpired,
			InvalidReason.CatalogNotYetValid => Tr.ProductCatalogNotYetValid,
			InvalidReason.CatalogExpired => Tr.ProductCatalogExpired,
			_ => ""
		};
	}

	/// <summary>A catalog as the events left it, with its products.</summary>
	public class ProductCatalogEntry : ISearchable
	{
		internal readonly Dictionary<AggregateID<Product>, ProductEntry> ProductsByID = new();

		public AggregateID<ProductCatalog> ProductCatalogID { get; }
		public ProductCatalogInfo Info { get; internal set; }
		public bool IsDisabled { get; internal set; }
		public IReadOnlyDictionary<AggregateID<Product>, ProductEntry> Products => ProductsByID;

		/// <summary>The product <paramref name="productID"/> of this catalog; null if it is not here.</summary>
		public ProductEntry? this[AggregateID<Product> productID] => ProductsByID.GetValueOrDefault(productID);

		public IEnumerable<string?> GetPropertyStrings() => [Info.Name];

		internal ProductCatalogEntry(AggregateID<ProductCatalog> productCatalogID, ProductCatalogInfo info)
		{
			ProductCatalogID = productCatalogID;
			Info = info;
		}

		/// <summary>Whether the catalog's products can be sold on <paramref name="date"/>.</summary>
		public bool IsValid(DateOnly date, out InvalidReason reason)
		{
			reason = IsDisabled ? InvalidReason.CatalogDisabled
				: date < Info.Begin ? InvalidReason.CatalogNotYetValid
				: date > Info.End ? InvalidReason.CatalogExpired
				: InvalidReason.None;
			return reason == InvalidReason.None;
		}
	}

	/// <summary>A product as the events left it, in the catalog that now holds it.</summary>
	public class ProductEntry : ISearchable
	{
		public AggregateID<Product> ProductID { get; }
		public Product Product { get; internal set; }
		public bool IsDisabled { get; internal set; }
		public ProductCatalogEntry ProductCatalog { get; internal set; }
		public AggregateID<ProductCatalog> ProductCatalogID => ProductCatalog.ProductCatalogID;

		internal ProductEntry(AggregateID<Product> productID, Product product, ProductCatalogEntry productCatalog, bool isDisabled)
		{
			ProductID = productID;
			Product = product;
			ProductCatalog = productCatalog;
			IsDisabled = isDisabled;
		}

		public string GetTitle() => Product.ProductInfo?.Title?.ToString();

		public IEnumerable<string?> GetPropertyStrings() => [GetTitle(), ProductCatalog?.Info.Name];

		public bool IsValid(out InvalidReason reason) => IsValid(Time.Today, out reason);

		/// <summary>Whether the product can be sold on <paramref name="date"/>: enabled, in its days, in an enabled catalog in its days.</summary>
		public bool IsValid(DateOnly date, out InvalidReason reason)
		{
			var info = Product.ProductInfo;
			if (IsDisabled) reason = InvalidReason.ProductDisabled;
			else if (!ProductCatalog.IsValid(date, out reason)) { }
			else if (info != null && date < info.Begin) reason = InvalidReason.NotYetValid;
			else if (info != null && info.End != default && date > info.End) reason = InvalidReason.Expired;
			else reason = InvalidReason.None;
			return reason == InvalidReason.None;
		}
	}

	/// <summary>The product catalogs with their products, by id; a product is found by its own id too.</summary>
	public class ProductCatalogProjection : EntryProjection<ProductCatalogProjection, ProductCatalog, ProductCatalogEntry>
	{
		readonly Dictionary<AggregateID<Product>, ProductEntry> Products = new();

		public ProductEntry? this[AggregateID<Product> id] => Products.GetValueOrDefault(id);

		public IEnumerable<ProductEntry> GetAllProducts() => Entries.Values.SelectMany(c => c.Products.Values);

		/// <summary>The products that are enabled, in enabled catalogs.</summary>
		public IEnumerable<ProductEntry> GetAllEnabledProducts() => GetAllProducts().Where(p => !p.IsDisabled && !p.ProductCatalog.IsDisabled);

		/// <summary>The products that can be sold on <paramref name="date"/>.</summary>
		public IEnumerable<ProductEntry> GetAllValidProducts(DateOnly date) => GetAllProducts().Where(p => p.IsValid(date, out _));

		void On(ProductCatalogAdded e) => Entries[e.ID] = new(e.ID, e.Info);
		void On(ProductCatalogChanged e) => Entries[e.ID].Info = e.Info;
		void On(ProductCatalogDisabled e) => Entries[e.ID].IsDisabled = true;
		void On(ProductCatalogEnabled e) => Entries[e.ID].IsDisabled = false;

		void On(ProductAdded e) => Add(e.ID, e.ProductID, e.Product, false);
		void On(ProductChanged e) => Products[e.ProductID].Product = e.Product;
		void On(ProductDisabled e) => Products[e.ProductID].IsDisabled = true;
		void On(ProductEnabled e) => Products[e.ProductID].IsDisabled = false;
		void On(ProductMovedToOtherCatalog e)
		{
			if (Entries.TryGetValue(e.ID, out var catalog)) catalog.ProductsByID.Remove(e.ProductID);
			Products.Remove(e.ProductID);
		}
		void On(ProductMovedIntoCatalog e) => Add(e.ID, e.ProductID, e.Product, e.IsDisabled);

		void Add(AggregateID<ProductCatalog> catalogID, AggregateID<Product> productID, Product product, bool isDisabled)
		{
			if (!Entries.TryGetValue(catalogID, out var catalog)) return;
			catalog.ProductsByID[productID] = Products[productID] = new ProductEntry(productID, product, catalog, isDisabled);
		}
	}

	public static class ProductEntryExtensions
	{
		/// <summary>The level a tandem instructor needs for this product (tandem products only; none while no product is picked).</summary>
		public static TandemLevel GetTandemLevel(this ProductEntry? entry) => entry?.Product is JumpProductInfo jump ? jump.TandemLevel : default;
	}

	/// <summary>Whether a website identity is given to another product already.</summary>
	public static class ProductIdentityHelperBC
	{
		public static bool IsProductIdentityTaken(AggregateID<Product> productID, string productIdentity) =>
			!string.IsNullOrWhiteSpace(productIdentity) &&
			ProductCatalogProjection.Instance.GetAllProducts().Any(p => p.ProductID != productID &&
				p.Product is IIdentityProduct other && string.Equals(other.ProductIdentity, productIdentity, StringComparison.OrdinalIgnoreCase));
	}
}
