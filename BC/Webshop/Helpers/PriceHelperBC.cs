using ACL.ES;
using ACL.Sys;
using ACL.Units;
using BC.Billing.Invoice;
using BC.Billing.Modification;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using BC.OrderItems;
using BC.Package.PackageGroup;
using BC.Products;

namespace BC.Webshop
{
	/// <summary>
	/// What a tandem jump costs: the jump at its altitude from the product catalog, plus the camera package at the price of its
	/// group, with the discounts and fees of the item. A jump that is booked already (the order item itself, or the voucher it is
	/// redeemed from) keeps the prices it was sold at while its product, altitude and package stay the same.
	/// </summary>
	public static class PriceHelperBC
	{
		/// <summary>The price of a jump of <paramref name="jump"/> from <paramref name="altitude"/>; false (and zero) if the product has no price for it.</summary>
		public static bool TryGetJumpPrice(JumpProductInfo jump, Altitude altitude, out PriceInfo price)
		{
			var altitudePrice = jump?.Altitudes.EmptyIfNull().FirstOrDefault(a => a?.Price != null && a.Altitude.CompareTo(altitude) == 0);
			price = altitudePrice == null ? PriceInfo.Zero : altitudePrice.Price.GetCurrentPrice();
			return altitudePrice != null;
		}

		/// <summary>
		/// The parts of the price of a jump of <paramref name="jump"/> (<paramref name="productID"/>) from <paramref name="altitude"/> with
		/// the camera package <paramref name="package"/> (none: the jump alone). False if the jump has no price at that altitude or the
		/// product's package group does not offer the package (the item <paramref name="orderItemID"/> keeps what it was booked with).
		/// </summary>
		public static bool TryGetPrices(JumpProductInfo jump, Altitude altitude, CameraPackageInfo? package, AggregateID<OrderItem> orderItemID,
			AggregateID<Product> productID, out PriceItem[] items)
			=> TryGetPrices(jump, altitude, package, GetBooked(orderItemID, null), productID, out items);

		/// <summary>
		/// The value of the tandem jump <paramref name="orderItemID"/> of the product <paramref name="productID"/> as <paramref name="tandemInfo"/>
		/// books it, with <paramref name="alterationItems"/> (discounts only where the product allows them). <paramref name="packageNamesThePrice"/>:
		/// the price is one part named by the camera package (drop zones that sell tandems by package). A ticket redeemed from
		/// <paramref name="selectedVoucher"/> costs what the voucher was sold at, as far as it books the same.
		/// </summary>
		public static IValueInfo GetValueInfo(AggregateID<Product> productID, TandemInfo tandemInfo, AlterationItem[] alterationItems,
			AggregateID<OrderItem> orderItemID, bool packageNamesThePrice = false, ServiceVoucherOrderItemEntry? selectedVoucher = null)
		{
			var product = ProductCatalogProjection.Instance[productID]?.Product;
			var booked = GetBooked(orderItemID, selectedVoucher);
			TryGetPrices(product as JumpProductInfo, tandemInfo?.Altitude ?? default, tandemInfo?.CameraPackage, booked, productID, out var items);
			if (packageNamesThePrice && items.Length > 1)
				items = [new PriceItem(tandemInfo.CameraPackage.PackageName ?? items[0].Title, items.Select(i => i.PriceInfo).Sum())];
			return BaseValueInfo.CreateInfo(items, Allowed(product, alterationItems));
		}

		/// <summary>
		/// The value of one jump of the sub product <paramref name="subProductID"/> of <paramref name="multipleJumpsProduct"/>: its share of
		/// the bundle's total where one is set, else the sub product's own price where set, else the jump's catalog price at the bundle's
		/// altitude; plus the camera package of <paramref name="tandemInfo"/>, with <paramref name="alterations"/>.
		/// </summary>
		public static IValueInfo GetSinglePriceForSubItem(AggregateID<Product> subProductID, MultipleJumpsProductInfo multipleJumpsProduct, TandemInfo tandemInfo,
			AlterationItem[] alterations)
		{
			var subProducts = multipleJumpsProduct?.SubProducts.EmptyIfNull().Where(s => s != null).ToArray() ?? [];
			var sub = subProducts.FirstOrDefault(s => s.ProductID == subProductID);
			var jump = ProductCatalogProjection.Instance[subProductID]?.Product as JumpProductInfo;
			PriceInfo jumpPrice;
			if (multipleJumpsProduct?.OverrideTotalAmount != null)
				jumpPrice = multipleJumpsProduct.OverrideTotalAmount.GetCurrentPrice() * (1m / Math.Max(subProducts.Sum(s => Math.Max(s.Quantity, 1)), 1));
			else if (sub?.OverrideProductPrice != null)
				jumpPrice = sub.OverrideProductPrice.GetCurrentPrice();
			else
				TryGetJumpPrice(jump, multipleJumpsProduct?.OverrideAltitude ?? sub?.OverrideAltitude ?? tandemInfo?.Altitude ?? default, out jumpPrice);

			var items = new List<PriceItem> { new(multipleJumpsProduct?.ProductInfo?.Title ?? JumpTitle(jump), jumpPrice) };
			if (PackagePart(tandemInfo?.CameraPackage, null) is { } packagePart) items.Add(packagePart);
			return BaseValueInfo.CreateInfo(items.ToArray(), Allowed(multipleJumpsProduct, alterations));
		}

		static bool TryGetPrices(JumpProductInfo? jump, Altitude altitude, CameraPackageInfo? package, BaseTandemOrderItem? booked,
			AggregateID<Product> productID, out PriceItem[] items)
		{
			var keepsJump = booked != null && booked.ProductID == productID && (booked.TandemInfo?.Altitude ?? default).CompareTo(altitude) == 0;
			var ok = TryGetJumpPrice(jump, altitude, out var jumpPrice) || keepsJump;
			if (keepsJump) jumpPrice = BookedJumpPrice(booked);

			var parts = new List<PriceItem>();
			if (jump != null || keepsJump) parts.Add(new PriceItem(JumpTitle(jump) ?? booked.Text, jumpPrice));

			if (PackagePart(package, booked) is { } packagePart)
			{
				var offeredGroup = jump != null ? PackageGroupProjection.Instance.WebshopDefault(productID)?.PackageGroupID : null;
				ok &= offeredGroup == null || package.PackageGroupID == offeredGroup || booked?.TandemInfo?.CameraPackage?.PackageID == package.PackageID;
				parts.Add(packagePart);
			}
			items = parts.ToArray();
			return ok && (jump != null || keepsJump);
		}

		/// <summary>The package as a part of the price: at the price it was booked at where the booked item has the same package.</summary>
		static PriceItem? PackagePart(CameraPackageInfo? package, BaseTandemOrderItem? booked)
		{
			if (package == null || package.PackageID == default && (package.Price?.GrossAmount ?? 0) == 0) return null;
			var bookedPackage = booked?.TandemInfo?.CameraPackage;
			var price = bookedPackage != null && bookedPackage.PackageID == package.PackageID ? bookedPackage.Price : package.Price;
			return new PriceItem(package.PackageName ?? Translation.CameraPackage.ToLocalizableString(), price ?? PriceInfo.Zero);
		}

		/// <summary>The tandem the prices are kept from: the voucher it is redeemed from, else the item as it is booked.</summary>
		static BaseTandemOrderItem? GetBooked(AggregateID<OrderItem> orderItemID, ServiceVoucherOrderItemEntry? voucher)
			=> voucher?.OrderItem as BaseTandemOrderItem
				?? (orderItemID == default ? null : OrderProjection.Instance[orderItemID]?.OrderItem as BaseTandemOrderItem);

		/// <summary>What the jump of <paramref name="booked"/> was sold at: its value before discounts and fees, without its camera package.</summary>
		static PriceInfo BookedJumpPrice(BaseTandemOrderItem booked)
		{
			var original = booked.ValueInfo is ModifyableValueInfo modified ? modified.OriginalAmount : booked.ValueInfo?.Amount ?? PriceInfo.Zero;
			return original - (booked.TandemInfo?.CameraPackage?.Price ?? PriceInfo.Zero);
		}

		static LocalizableString? JumpTitle(JumpProductInfo? jump) => jump == null ? null : jump.ProductInfo?.Title ?? Tr.Tandem.ToLocalizableString();

		/// <summary>The alterations a product takes: fees always, discounts only where the product is discountable.</summary>
		static AlterationItem[] Allowed(Product? product, AlterationItem[] alterations)
			=> product?.ProductInfo?.UnDiscountable == true
				? alterations.EmptyIfNull().Where(a => a?.Alteration?.ModificationType == ModificationType.Fee).ToArray()
				: alterations.EmptyIfNull().Where(a => a != null).ToArray();
	}
}
