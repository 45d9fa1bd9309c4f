using ACL.ES;
using BC.Location;
using BC.Products;

namespace MainApp;

public static partial class ExtensionMethods
{
	/// <summary>Whether the location sells a tandem on <paramref name="date"/> (as <paramref name="voucherType"/>, any kind if null).</summary>
	public static bool HasValidTandemProducts(this AggregateID<Location> locationID, DateOnly date, VoucherType? voucherType = null)
		=> Projection<LocationProjection>.Instance[locationID]?.HasValidTandemProducts(date, voucherType) ?? false;
}
