/*
 * Holds the product grid screen's labels and the messages that ProductGrid raises through Check,
 * as expression-bodied properties of the partial class Tr, each built by InternationalString.T on
 * every read.
 */
using ACL.Sys;

namespace BC;

public static partial class Tr
{
	public static string Grids => InternationalString.T("Grids", "Raster");
	/// <summary>
	/// Since all parts of Tr merge into one class, no other part may declare Product.
	/// </summary>
	public static string Product => InternationalString.T("Product", "Produkt");
	/// <summary>
	/// The German pattern puts the text first, so Search2("Raster") gives "Raster suchen";
	/// string.Format turns a null what into an empty string, giving "Search " in English.
	/// </summary>
	public static string Search2(string? what) => string.Format(InternationalString.T("Search {0}", "{0} suchen"), what);
	public static string SelectGrid => InternationalString.T("Select grid", "Raster auswählen");
	public static string NewGrid => InternationalString.T("New grid", "Neues Raster");
	public static string EditGrid => InternationalString.T("Edit grid", "Raster bearbeiten");
	public static string SetAsMainGrid => InternationalString.T("Set as main grid", "Als Hauptraster setzen");
	public static string MoveHere => InternationalString.T("Move here", "Hierher verschieben");
	public static string InsertHere => InternationalString.T("Insert here", "Hier einfügen");
	public static string InsertGridProduct => InternationalString.T("Insert product", "Produkt einfügen");
	public static string BackToStart => InternationalString.T("Back to start", "Zurück zum Start");
	public static string LinksToGrid => InternationalString.T("Links to grid", "Verweist auf Raster");
	public static string Deleted => InternationalString.T("Deleted", "Gelöscht");
	public static string EditGridLink => InternationalString.T("Edit link to grid", "Verweis bearbeiten auf Raster");
	/// <summary>
	/// CheckPresent raises GridNotFound both for a grid never opened and for a removed one.
	/// </summary>
	public static string GridNotFound => InternationalString.T("Grid not found", "Raster nicht gefunden");
	public static string ProductNotFound => InternationalString.T("Product not found", "Produkt nicht gefunden");
	public static string Edit => InternationalString.T("Edit", "Bearbeiten");
	public static string Save => InternationalString.T("Save", "Speichern");
	public static string CancelMove => InternationalString.T("Cancel move", "Verschieben abbrechen");
	public static string Move => InternationalString.T("Move", "Verschieben");
	public static string SaveChanges => InternationalString.T("Save changes", "Änderungen speichern");
	public static string RowCount => InternationalString.T("Rows", "Zeilen");
	public static string ColCount => InternationalString.T("Columns", "Spalten");
	public static string Width => InternationalString.T("Width", "Breite");
	public static string Height => InternationalString.T("Height", "Höhe");
	public static string Backgroundcolor => InternationalString.T("Background color", "Hintergrundfarbe");
	public static string ProductGridExists => InternationalString.T("The grid exists already", "Das Raster existiert bereits");
	public static string GridNeedsName => InternationalString.T("A grid needs a name", "Ein Raster braucht einen Namen");
	public static string GridSizeInvalid => InternationalString.T("A grid needs at least one row and one column", "Ein Raster braucht mindestens eine Zeile und eine Spalte");
	/// <summary>
	/// Covers both failures of Fits, past the right or bottom edge or onto the top right cell, and
	/// ChangeProductGrid also raises it for existing tiles.
	/// </summary>
	public static string TilesOutsideGrid => InternationalString.T("A tile would lie outside the grid or on its top right cell", "Eine Kachel läge außerhalb des Rasters oder auf seinem Feld oben rechts");
	public static string TilesOverlap => InternationalString.T("The tile would cover another tile", "Die Kachel würde eine andere Kachel verdecken");
	public static string TileSizeInvalid => InternationalString.T("A tile is at least one cell wide and high", "Eine Kachel ist mindestens ein Feld breit und hoch");
	/// <summary>
	/// CheckNewTile also raises TileExists for a default tile id.
	/// </summary>
	public static string TileExists => InternationalString.T("The tile exists already", "Die Kachel existiert bereits");
	public static string TileUnknown => InternationalString.T("Unknown tile", "Unbekannte Kachel");
	/// <summary>
	/// Raised for a default target or a link to the same grid; any other id passes.
	/// </summary>
	public static string GridLinkInvalid => InternationalString.T("A tile must link to another grid", "Eine Kachel muss auf ein anderes Raster verweisen");
}
