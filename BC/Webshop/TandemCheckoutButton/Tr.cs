/*
 * Holds the English and German messages that the upsell-button aggregate fails with, in a partial
 * part of the shared Tr class. Each property calls InternationalString.T on every read.
 */
using ACL.Sys;

namespace BC
{
	public static partial class Tr
	{
		public static string TandemCheckoutButtonExists => InternationalString.T("The button exists already", "Der Button existiert bereits");
		public static string TandemCheckoutButtonUnknown => InternationalString.T("Unknown button", "Unbekannter Button");
		/// <summary>
		/// Covers both the internal Name and the shown DisplayName, so a blank value in either one
		/// gives this same message.
		/// </summary>
		public static string TandemCheckoutButtonNeedsName => InternationalString.T("A button needs a name and a display name", "Ein Button braucht einen Namen und einen Anzeigenamen");
		public static string TandemCheckoutButtonNeedsProduct => InternationalString.T("A button needs at least one product to sell", "Ein Button braucht mindestens ein Produkt zum Verkaufen");
		public static string TandemCheckoutButtonNeedsDisplay => InternationalString.T("Where the button shows is missing", "Wo der Button angezeigt wird, fehlt");
		public static string TandemCheckoutButtonNeedsFilter => InternationalString.T("A button needs the order items it matches", "Ein Button braucht die Bestellpositionen, zu denen er passt");
		/// <summary>
		/// Shared by every filter rule: an empty multi-filter, an empty or default product ID list,
		/// a default catalog ID, a null filter and an unknown filter kind. The text therefore
		/// cannot say which node is wrong.
		/// </summary>
		public static string ProductFilterIncomplete => InternationalString.T("A filter of the matching order items is incomplete", "Ein Filter der passenden Bestellpositionen ist unvollständig");
		public static string Level => InternationalString.T("Level", "Level");
		/// <summary>
		/// Used when a button is removed with a reason that is null, empty or whitespace.
		/// </summary>
		public static string ReasonNeeded => InternationalString.T("A reason is needed", "Ein Grund ist erforderlich");
	}
}
