/*
 * English and German texts of the package and camera option screens, added to the shared Webshop
 * Translation class.
 */
using ACL.Sys;

namespace BC.Webshop
{
	public static partial class Translation
	{
		public static string PackageGroup => InternationalString.T("Package group", "Paketgruppe");
		public static string CameraOptionGroup => InternationalString.T("Camera option group", "Kameraoptionsgruppe");
		public static string CameraPackage => InternationalString.T("Camera package", "Kamerapaket");
		public static string PackagePriceForBothCamsWithPhotoAndVideo => InternationalString.T("Package price for both cameras with photo and video", "Paketpreis für beide Kameras mit Foto und Video");
		/// <summary>
		/// CamProps.GetButtonTitle picks Photo, Video or PhotoAndVideo for one camera's options.
		/// </summary>
		public static string Photo => InternationalString.T("Photo", "Foto");
		public static string Video => InternationalString.T("Video", "Video");
		public static string PhotoAndVideo => InternationalString.T("Photo + video", "Foto + Video");
		public static InternationalString AllInclusive => InternationalString.T("All inclusive", "Alles inklusive");
		/// <summary>
		/// Shown when neither camera has photo or video selected.
		/// </summary>
		public static string NoCamera => InternationalString.T("No camera", "Keine Kamera");
		public static string Cancel => InternationalString.T("Cancel", "Abbrechen");
	}
}
