using BC.Billing.ProductCatalog;

namespace MainApp.Controller;

/// <summary>Short names for the projections that the controllers read (partial: each screen's group adds the ones it reads).</summary>
internal static partial class Projections
{
	public static ProductCatalogProjection ProductCatalog => ProductCatalogProjection.Instance;
}
