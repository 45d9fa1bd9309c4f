/*
 * Holds the webshop's English and German texts for what a discount or fee applies to, and labels
 * for weight and booking kinds.
 */
using ACL.Sys;

namespace BC.Webshop;

/// <summary>The webshop's strings of discounts and fees.</summary>
public static partial class Translation
{
	/// <summary>
	/// These three pairs repeat the texts of Tr.Products, Tr.ProductCatalogs and Tr.Everything,
	/// kept separately in the webshop's class.
	/// </summary>
	public static string Products => InternationalString.T("Products", "Produkte");
	public static string ProductCatalogs => InternationalString.T("Product catalogs", "Produktkataloge");
	public static string Everything => InternationalString.T("Everything", "Alles");
	public static string Weight => InternationalString.T("Weight", "Gewicht");
	public static InternationalString Tandem => InternationalString.T("Tandem", "Tandem");
	public static string Tunnel => InternationalString.T("Tunnel", "Tunnel");
	public static string Course => InternationalString.T("Course", "Kurs");
	public static string OverweightFee => InternationalString.T("Overweight fee", "Übergewichtszuschlag");
	public static string WeightLimit => InternationalString.T("Weight limit", "Gewichtsgrenze");
	/// <summary>
	/// This member has no pair of texts: its value comes from Log.MissingTranslation, which is
	/// called on every read.
	/// </summary>
	public static string MissingTranslation => Log.MissingTranslation();
}
