using ACL.Sys;

namespace BC.Webshop;

/// <summary>The webshop's strings used by the location screens.</summary>
public static partial class Translation
{
	public static string Locations => InternationalString.T("Locations", "Standorte");
	public static string AddLocation => InternationalString.T("Add location", "Standort hinzufügen");
	public static string ShowDisabled => InternationalString.T("Show disabled", "Deaktivierte anzeigen");
	public static string Abbreviation => InternationalString.T("Abbreviation", "Abkürzung");
	public static string Color => InternationalString.T("Color", "Farbe");
	public static string Description => InternationalString.T("Description", "Beschreibung");
	public static string Type => InternationalString.T("Type", "Typ");
	public static string ShopProducts => InternationalString.T("Shop products", "Shop-Produkte");
	public static string NotBetweenNumber1And2(int min, int max) => InternationalString.T($"Must be between {min} and {max} characters", $"Muss zwischen {min} und {max} Zeichen haben");
}
