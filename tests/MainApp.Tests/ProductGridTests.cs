/*
 * Drives the product quick-select editor through its rendered nodes and checks the results in the
 * product grid projection. Grids are created through the "Add New grid" dialog. A tile leading to
 * another grid is then inserted, moved, resized and renamed, and the main grid is switched. The
 * projection is snapshotted and compared after store.Open(). A grid with invalid input must leave
 * the projection empty.
 */
using ACL.UI.React;
using BC.Billing.ProductGrid;
using MainApp.Billing.Controller;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

public class ProductGridTests
{
	/// <summary>
	/// Picks the index-th clickable node whose trimmed text equals text, for labels that repeat on
	/// several targets such as "Insert here" or "Move here".
	/// </summary>
	static VNode Nth(VNode root, string text, int index) => All(root).Where(n => n.Click != null && n.InnerText.Trim() == text).ElementAt(index);

	static void NewGrid(Func<VNode> render, string name, string rows, string columns)
	{
		Click(render, "Add New grid");
		Type(render, "Name", name);
		Type(render, "Rows", rows);
		Type(render, "Columns", columns);
		Click(render, "Save changes");
	}

	[Fact]
	public void GridsAndTiles_SurviveRestart()
	{
		using var store = new TestStore();
		var controller = new ProductQuickSelectController();
		VNode render() => DOM.Div(controller.RenderHeader(), controller.RenderEdit());

		NewGrid(render, "Main", "3", "4");
		NewGrid(render, "Drinks", "2", "3");
		// Main, the first grid made, becomes the main grid without being set as such.
		var grids = ProductGridProjection.Instance.ToDictionary(g => g.Name);
		Assert.Equal((3, 4, true), (grids["Main"].RowCount, grids["Main"].ColumnCount, grids["Main"].IsMainGrid));
		Assert.Equal(grids["Main"].ProductGridID, ProductGridProjection.Instance.MainGridID);

		// Drinks is being edited: put a tile on it that leads back to Main, move it to the second row
		Click(render, "Main");
		Nth(render(), "Insert here", 0).Click!();
		var tile = Assert.Single(ProductGridProjection.Instance[grids["Drinks"].ProductGridID]!.Tiles.Values);
		Assert.Equal(("Main", 0, 0), (tile.Info.Title, tile.Info.XPos, tile.Info.YPos));
		Assert.Equal(grids["Main"].ProductGridID, Assert.IsType<ProductGridProjection.TileGrid>(tile).GridID);
		Click(render, "Move");
		// This is the third "Move here" target; the assertion below shows it puts the tile at the
		// first cell of the second row.
		Nth(render(), "Move here", 2).Click!();
		tile = Assert.Single(ProductGridProjection.Instance[grids["Drinks"].ProductGridID]!.Tiles.Values);
		Assert.Equal((0, 1), (tile.Info.XPos, tile.Info.YPos));

		// a tile wider than the grid is refused, one of two cells is taken
		All(render()).First(n => n.Tag == "i" && n.Click != null).Click!();
		// Drinks has three columns, so a width of 4 cannot fit and the tile keeps its width of 1.
		Type(render, "Width", "4");
		Click(render, "Save");
		Assert.Equal(1, Assert.Single(ProductGridProjection.Instance[grids["Drinks"].ProductGridID]!.Tiles.Values).Info.Width);
		Type(render, "Width", "2");
		Type(render, "Name", "Back to main");
		Click(render, "Save");
		tile = Assert.Single(ProductGridProjection.Instance[grids["Drinks"].ProductGridID]!.Tiles.Values);
		Assert.Equal(("Back to main", 2), (tile.Info.Title, tile.Info.Width));

		Click(render, "Edit grid");
		Click(render, "Set as main grid");
		Assert.Equal(grids["Drinks"].ProductGridID, ProductGridProjection.Instance.MainGridID);

		// Tiles are compared through their joined string form, so the snapshot holds plain values
		// that can still be compared once the store is opened again.
		var before = ProductGridProjection.Instance.Select(g => (g.ProductGridID, g.Name, g.RowCount, g.ColumnCount, g.IsMainGrid, string.Join(";", g.Tiles.Values))).ToArray();
		store.Open();
		Assert.Equal(before, ProductGridProjection.Instance.Select(g => (g.ProductGridID, g.Name, g.RowCount, g.ColumnCount, g.IsMainGrid, string.Join(";", g.Tiles.Values))));
		Assert.Equal(grids["Drinks"].ProductGridID, ProductGridProjection.Instance.MainGridID);
		// A new controller made after reopening still shows the renamed tile, which sits on
		// Drinks, now the main grid.
		Assert.True(Shows(new ProductQuickSelectController().Render(null), "Back to main"));
	}

	[Fact]
	public void WrongGrid_IsNotSaved()
	{
		using var store = new TestStore();
		var controller = new ProductQuickSelectController();
		VNode render() => DOM.Div(controller.RenderHeader(), controller.RenderEdit());

		// A blank name and zero columns: no grid is saved, and the name error is shown.
		NewGrid(render, " ", "3", "0");
		Assert.Empty(ProductGridProjection.Instance);
		Assert.True(Shows(render(), "Must not be empty"));
	}
}
