using System;
using BC.Billing.ProductCatalog;
using BC.Manifest.HalfSheet;
using BC.Manifest.LoadSheet;
using BC.Products;
using BC.Webshop.TandemCheckoutButton;


namespace MainApp
{
	/// <summary>
	/// Each method returns the exception rather than throwing it. Call sites write "throw
	/// ThrowHelper.X(...)", so the compiler still sees the throw, as in switch expression arms and
	/// in paths that must otherwise return a value.
	/// </summary>
	internal static class ThrowHelper
	{
		public static NotImplementedException UnknownHalfSheetInfoType(BaseHalfSheetInfo halfSheet)
		{
			// The runtime type's full name identifies the unhandled concrete subclass.
			return new NotImplementedException(halfSheet.GetType().FullName + " not implemented");
		}

		public static NotImplementedException ParachuteInfoTypeNotHandled(CourseJumpParachuteType type)
		{
			return new NotImplementedException($"{type} not handled");
		}

		/// <summary>
		/// This is used for a "should never be reached" case.
		/// Purposefully no "did you mean to handle X" as that doesn't apply to the case where the item is shrouded in some ProductTypeFilter
		/// </summary>
		public static NotImplementedException ProductNotHandled<T>(T product) where T : Product
		{
			// The message relies on the product's ToString.
			return new NotImplementedException($"{product} not handled");
		}

		public static NotImplementedException ProductFilterNotHandled(IProductFilter filter)
		{
			return new NotImplementedException($"{filter.GetType()} not handled");
		}
		public static NotImplementedException ProductTypeNotHandled(ProductType productType)
		{
			return new NotImplementedException($"{productType} not handled");
		}

		public static NotImplementedException UnknownSimpleProductInfo(BaseSimpleProductInfo simpleProduct)
		{
			return new NotImplementedException(simpleProduct.GetType().FullName + " not implemented");
		}
		
	}
}
