/*
 * Adds labels to the partial Translation class, each an expression-bodied property that calls
 * InternationalString.T with an English and a German form on every read.
 */
using ACL.Sys;

namespace BC.Webshop;

public static partial class Translation
{
	// the webshop config's UI-Backend tab
	public static string UiSearchType => InternationalString.T("Search results", "Suchergebnisse");
	public static string HideSidebarSubMenuIcons => InternationalString.T("Hide the sidebar's submenu icons", "Untermenü-Symbole der Seitenleiste ausblenden");
	public static string FirstDayInWeek => InternationalString.T("First day of the week", "Erster Wochentag");
	/// <summary>
	/// Labels the colour that UiConfigInfo uses for order items whose kind has no colour of its
	/// own.
	/// </summary>
	public static string OtherItemColor => InternationalString.T("Other order items", "Andere Bestellposten");
	public static string OrderDisplayOptions => InternationalString.T("What an order item shows", "Was ein Bestellposten zeigt");
	public static string ShowInSearchResults => InternationalString.T("Show in search results", "In Suchergebnissen zeigen");
	public static string ShowInOrderItemForm => InternationalString.T("Show in the order item", "Im Bestellposten zeigen");
	public static string HideCheckbox => InternationalString.T("Hide the checkbox", "Auswahlfeld ausblenden");
	/// <summary>
	/// Labels whether the PDF's box starts ticked (PdfProperty.CheckBoxInitialState).
	/// </summary>
	public static string InitialStateEnabled => InternationalString.T("Ticked at first", "Anfangs ausgewählt");
}
