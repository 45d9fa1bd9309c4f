/*
 * One webshop label, in English and German, in Translation's shared class.
 */
using ACL.Sys;

namespace BC.Webshop;

public static partial class Translation
{
	public static string AddShopProduct => InternationalString.T("Add shop product", "Shop-Produkt hinzufügen");
}
