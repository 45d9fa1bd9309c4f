/*
 * Works out which locations a set of tandem order items can be moved to, and what the move would
 * cost. Each SelectableLocation pairs one order item with one location and, if needed, a
 * replacement product and its price. SelectableLocationFactory builds the per-item candidates and
 * groups them by location. A location is kept only if every item has a candidate for it.
 * GetLocations narrows the location list when the configuration asks for allowed locations only.
 */
using System.Runtime.CompilerServices;
using ACL.ES;
using ACL.MUI;
using ACL.Sys;
using BC;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using BC.Location;
using BC.OrderItems;
using BC.Products;
using BC.Webshop.Config;
using BC.Webshop.SelfBooking;

namespace MainApp.Webshop.Controller.CustomFrontends.SelfScheduling;

internal record SelectableLocation(
	AggregateID<OrderItem> OrderItemID,
	LocationEntry NewLocation,
	ProductEntry? NewProductEntry,
	PriceInfo OldPrice,
	PriceInfo NewPriceInfo,
	bool IsAllowed)
{
	/// <summary>
	/// A location already allowed for the item costs nothing extra. Otherwise the gross price rise
	/// is charged and a cheaper product never gives a refund: old 200 and new 250 give 50, while
	/// new 180 gives 0.
	/// </summary>
	public decimal PriceDifference
		=> IsAllowed ? 0 : Math.Max(0, NewPriceInfo.GrossAmount - OldPrice.GrossAmount);

	/// <summary>
	///     Gets the possible locations a new location can be chosen from. This depends on the item type and configured rules.
	/// </summary>
	private static IEnumerable<LocationEntry> GetLocations(IEnumerable<ValidTandemOrderItemForm> orderItemForms)
	{
		var orderItems = orderItemForms.Select(form => form.Entry.OrderItem).OfType<BaseTandemOrderItem>().ToArray();
		// Both flags test for at least one item of their kind, so a mixed set of vouchers and
		// tickets sets both.
		var containsOnlyVouchers = orderItems.Any(i => i is TandemVoucherOrderItem);
		var containsOnlyTickets = orderItems.Any(i => i is TandemTicketOrderItem);
		var selfSchedulingConfig = Projection<ConfigProjection>.Instance.SelfSchedulingConfig;
		// When filtering applies, only locations allowed for the given items are offered, and IDs
		// with no location entry are dropped; otherwise all locations for today are returned.
		var filterNotAllowed = containsOnlyVouchers && selfSchedulingConfig.ShowOnlyAllowedLocationsForVouchers
		                       || containsOnlyTickets && selfSchedulingConfig.ShowOnlyAllowedLocationsForTickets;
		var notFiltered = Projection<LocationProjection>.Instance[Time.Today];
		var filtered =
			Projection<LocationProjection>.Instance.GetAllowedLocations(orderItems.Select(item => item.OrderItemID))
			                              .Select(id => Projection<LocationProjection>.Instance[id]).WhereNotNull();
		return filterNotAllowed ? filtered : notFiltered;
	}

	public static IEnumerable<SelectableLocation[]> SelectableLocationFactory(
		IEnumerable<ValidTandemOrderItemForm> orderItemForms)
	{
		// This query is deferred, so the loop below runs it again, and rebuilds each item's
		// candidates, once per location.
		var perOrderItem = orderItemForms.Select(form => InternalSelectableLocationFactory(form).ToArray());
		foreach (var airfieldEntry in GetLocations(orderItemForms).ToArray())
		{
			var airfieldSelectables = perOrderItem.Select(orderItemSelectables =>
			                                                  orderItemSelectables.FirstOrDefault(s => s.NewLocation.LocationID == airfieldEntry.LocationID))
			                                      .ToArray();
			// skip airfieldSelectables arrays where one orderItem does not have a product for the airfield
			if (airfieldSelectables.Any(s => s == null)) continue;
			// Each array holds one entry per order item form, in form order, all for the same
			// location.
			yield return airfieldSelectables!;
		}
	}

	/// <summary>
	/// Create one SelectableLocation for each possible combination between a given Airfield and an item of the OrderItemForm 
	/// </summary>
	private static IEnumerable<SelectableLocation> InternalSelectableLocationFactory(
		ValidTandemOrderItemForm orderItemForm)
	{
		foreach (var airfield in GetLocations(orderItemForm.Yield()).ToArray())
		{
			// Tries the location's default products in order, skipping IDs missing from the
			// catalog, and keeps the first that yields a candidate. If DefaultProducts is null the
			// whole chain is null and the location is skipped, even when it is allowed.
			var firstPossibleProduct =
				airfield.Info.DefaultProducts?.Select(p => Projection<ProductCatalogProjection>.Instance[p])
				        .WhereNotNull()
				        .Select(p => GetSelectableLocation(p, orderItemForm, airfield)).WhereNotNull()
				        .FirstOrDefault();
			if (firstPossibleProduct != null) yield return firstPossibleProduct;
		}
	}

	/// <summary>
	/// Given a airfield and a jump product, create a matching SelectableLocation, if applicable.
	/// </summary>
	private static SelectableLocation? GetSelectableLocation(ProductEntry newProduct,
	                                                        ValidTandemOrderItemForm orderItemForm,
	                                                        LocationEntry airfieldEntry)
	{
		if (orderItemForm.Entry.OrderItem is BaseTandemOrderItem orderItem)
		{
			var isAllowed = Projection<LocationProjection>.Instance.GetAllowedLocations(orderItem.OrderItemID)
			                                              .Contains(airfieldEntry.LocationID);
			// An allowed location keeps the item's current product and price, so both prices match
			// and PriceDifference is 0.
			if (isAllowed)
				return new SelectableLocation(orderItem.OrderItemID, airfieldEntry, null, orderItem.ValueInfo.Amount,
				                              orderItem.ValueInfo.Amount, isAllowed);
			// Any other location needs a jump product whose voucher types include Jump.
			if (!(newProduct.Product is JumpProductInfo { VoucherTypes: var types } && types.Contains(VoucherType.Jump))) return null;
			var modifiers = orderItem.ValueInfo is ModifyableValueInfo modifyableValueInfo
				                 ? modifyableValueInfo.Modifiers
				                 : Array.Empty<AlterationItem>();
			if (orderItem.TandemInfo is { } tandemInfo)
			{
				if (newProduct.Product is not JumpProductInfo) return null;
				var newPriceInfo = PriceHelper.GetValueInfo(newProduct.ProductID, tandemInfo, modifiers,
				                                            orderItem.OrderItemID);
				// A zero price is treated as having no usable price for this item.
				if (newPriceInfo.Amount == PriceInfo.Zero) return null;
				return new SelectableLocation(orderItem.OrderItemID, airfieldEntry, newProduct, orderItem.ValueInfo.Amount,
				                              newPriceInfo.Amount, isAllowed);
			}
		}

		// Reached for items that are not tandem items and for tandem items with no TandemInfo;
		// either way the error is logged and null is passed as the value.
		return Log.Error<SelectableLocation?>(
			"unhandled order item type " + orderItemForm.Entry.OrderItem.GetType().FullName, null);
	}
}
