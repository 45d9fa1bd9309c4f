using System.Linq;
using ACL.ES;
using BC.Billing.Invoice;
using BC.OrderItems;
using BC.Package.PackageGroup;

namespace BC.Package.Package
{
	public static class CameraPackages
	{
		extension(AggregateID<Package> packageID)
		{
			/// <summary>
			/// The camera package a tandem is booked with: the package's name and cameras and its price in the group. The original
			/// package of the booking is kept (with the price it was sold at) while package and group stay the same.
			/// </summary>
			public CameraPackageInfo GetCameraPackageInfo(AggregateID<PackageGroup.PackageGroup> packageGroupID, CameraPackageInfo? original)
			{
				if (original != null && original.PackageID == packageID && original.PackageGroupID == packageGroupID) return original;
				var package = PackageProjection.Instance[packageID];
				if (package == null) return CameraPackageInfo.Default;
				var price = PackageGroupProjection.Instance[packageGroupID]?.GetPriceForID(packageID)?.Price;
				return new CameraPackageInfo(packageID, packageGroupID, package.PackageInfo.Name, PriceInfo.FromProductPrice(price),
					package.PackageInfo.HandCam, package.PackageInfo.OutsideCam);
			}
		}
	}
}
