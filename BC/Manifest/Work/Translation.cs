/*
 * Adds the lowercase word for removed, in English and German.
 */
using ACL.Sys;

namespace BC.Webshop
{
	public static partial class Translation
	{
		public static string Removed => InternationalString.T("removed", "entfernt");
	}
}
