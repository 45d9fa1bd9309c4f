/*
 * Exposes four projection singletons under short static names, each read through
 * Projection<T>.Instance on every access.
 */
using ACL.ES;

namespace MainApp.Controller;

/// <summary>Short names for the projections the account and product screens read.</summary>
public static class Projections
{
	public static BC.Webshop.Config.ConfigProjection Config => Projection<BC.Webshop.Config.ConfigProjection>.Instance;
	public static BC.Manifest.Person.PersonProjection Person => Projection<BC.Manifest.Person.PersonProjection>.Instance;
	public static BC.Billing.ProductCatalog.ProductCatalogProjection ProductCatalog => Projection<BC.Billing.ProductCatalog.ProductCatalogProjection>.Instance;
	/// <summary>
	/// User comes from the ACL user-management component, not from a BC namespace.
	/// </summary>
	public static ACL.ContextComponents.UserManagement.BC.User.UserProjection User => Projection<ACL.ContextComponents.UserManagement.BC.User.UserProjection>.Instance;
}
