/*
 * Keeps the checkout's product grids as an event-sourced aggregate plus a read projection.
 * ProductGrid takes a command, checks it against its state, then yields one event; its On methods
 * apply that event to Exists, IsRemoved, Info and Tiles, which the next commands are checked
 * against. ProductGridProjection applies the same events to immutable entries for readers and
 * tracks which grid is main. Every tile must lie inside the grid, stay off the top right cell and
 * overlap no other tile, and ChangeProductGrid rechecks every tile against the new size.
 */
using System.Collections.Immutable;
using ACL.ES;
using BC.Billing.ProductCatalog;
using BC.Billing.ProductGrid.Command;
using BC.Billing.ProductGrid.Event;

namespace BC.Billing.ProductGrid
{
	/// <summary>The size and name of a checkout grid: <see cref="RowCount"/> × <see cref="ColumnCount"/> cells.</summary>
	public record GridInfo(int RowCount, int ColumnCount, string Name);

	/// <summary>Where a tile lies on its grid (cells, from the top left) and how it looks.</summary>
	public record TileInfo(int XPos, int YPos, int Width, int Height, string Title, string BackgroundColor);

	/// <summary>A tile of a product grid: a button that sells a product or opens another grid. Its id lives within its grid.</summary>
	public sealed class Tile
	{
		/// <summary>
		/// The private constructor lets no other code create a Tile; in this code the type serves
		/// only as the marker of AggregateID&lt;Tile&gt;.
		/// </summary>
		Tile() { }
	}

	/// <summary>
	/// A grid of tiles at the checkout. The top right cell is kept free: a grid other than the main grid shows the way back there.
	/// </summary>
	public class ProductGrid : Aggregate
	{
		/// <summary>
		/// Removal sets IsRemoved but never clears Exists, so a removed grid's id can never be
		/// opened again, because OpenProductGrid requires !Exists.
		/// </summary>
		bool Exists;
		bool IsRemoved;
		/// <summary>
		/// Info stays null until ProductGridOpened is applied; CheckPlace reads it only after
		/// CheckPresent has passed.
		/// </summary>
		GridInfo Info;
		/// <summary>
		/// Holds each tile's place and size by tile id, for the overlap and fit checks; whether a
		/// tile sells a product or links to a grid is not kept here.
		/// </summary>
		readonly Dictionary<AggregateID<Tile>, TileInfo> Tiles = new();

		/// <summary>
		/// As an iterator, the Check calls run only when the caller enumerates the result, and a
		/// failing Check stops enumeration before the event is yielded.
		/// </summary>
		IEnumerable<IAggregateMessage> Handle(OpenProductGrid c)
		{
			Check(!Exists, Tr.ProductGridExists);
			Validate(c.Info);
			yield return new ProductGridOpened(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(ChangeProductGrid c)
		{
			CheckPresent();
			Validate(c.Info);
			// Shrinking can fail where growing cannot: a tile at column 1, row 0, width 1 fits a
			// 3-column grid, but at 2 columns (1,0) becomes the top right cell, so the change is
			// refused.
			Check(Tiles.Values.All(t => Fits(t, c.Info)), Tr.TilesOutsideGrid);
			yield return new ProductGridChanged(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(RemoveProductGrid c)
		{
			CheckPresent();
			yield return new ProductGridRemoved(c.ID);
		}

		IEnumerable<IAggregateMessage> Handle(SetMainGrid c)
		{
			CheckPresent();
			yield return new MainGridSet(c.ID);
		}

		IEnumerable<IAggregateMessage> Handle(AddTileProduct c)
		{
			CheckNewTile(c.TileID, c.Info);
			// Only a default product id is refused; the product itself is not looked up.
			Check(c.ProductID != default, Tr.ProductNotFound);
			yield return new TileProductAdded(c.ID, c.TileID, c.Info, c.ProductID);
		}

		IEnumerable<IAggregateMessage> Handle(AddTileGrid c)
		{
			CheckNewTile(c.TileID, c.Info);
			CheckLink(c.GridID);
			yield return new TileGridAdded(c.ID, c.GridID, c.TileID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(ChangeTileProduct c)
		{
			// CheckTile only checks that the tile id exists, so this command also turns a
			// grid-link tile into a product tile, and ChangeTileGrid does the reverse.
			CheckTile(c.TileID, c.Info);
			Check(c.ProductID != default, Tr.ProductNotFound);
			yield return new TileProductChanged(c.ID, c.TileID, c.Info, c.ProductID);
		}

		IEnumerable<IAggregateMessage> Handle(ChangeTileGrid c)
		{
			CheckTile(c.TileID, c.Info);
			CheckLink(c.GridID);
			yield return new TileGridChanged(c.ID, c.GridID, c.TileID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(MoveTile c)
		{
			CheckPresent();
			Check(Tiles.TryGetValue(c.TileID, out var tile), Tr.TileUnknown);
			// The with-expression keeps the tile's size, title and color and changes only its
			// position, so all placement rules are checked at the new spot.
			CheckPlace(c.TileID, tile with { XPos = c.XPos, YPos = c.YPos });
			yield return new TileMoved(c.ID, c.TileID, c.XPos, c.YPos);
		}

		IEnumerable<IAggregateMessage> Handle(RemoveTile c)
		{
			CheckPresent();
			Check(Tiles.ContainsKey(c.TileID), Tr.TileUnknown);
			yield return new TileRemoved(c.ID, c.TileID);
		}

		void CheckPresent() => Check(Exists && !IsRemoved, Tr.GridNotFound);

		void CheckNewTile(AggregateID<Tile> tileID, TileInfo info)
		{
			CheckPresent();
			// A default tile id is refused with the TileExists message too.
			Check(tileID != default && !Tiles.ContainsKey(tileID), Tr.TileExists);
			CheckPlace(tileID, info);
		}

		void CheckTile(AggregateID<Tile> tileID, TileInfo info)
		{
			CheckPresent();
			Check(Tiles.ContainsKey(tileID), Tr.TileUnknown);
			CheckPlace(tileID, info);
		}

		/// <summary>
		/// Compares the underlying id with this grid's own id, so only a link to itself or to no
		/// grid is refused; the target grid is not checked for existence.
		/// </summary>
		void CheckLink(AggregateID<ProductGrid> gridID) => Check(gridID != default && gridID.ID != ID, Tr.GridLinkInvalid);

		/// <summary>The tile lies within the grid, off the top right cell, and covers no other tile.</summary>
		void CheckPlace(AggregateID<Tile> tileID, TileInfo tile)
		{
			// The size is checked first, because with a width or height below 1, Fits and Overlap
			// would treat an empty tile as fitting and overlapping nothing.
			Check(tile.Width >= 1 && tile.Height >= 1, Tr.TileSizeInvalid);
			Check(Fits(tile, Info), Tr.TilesOutsideGrid);
			// Skipping the tile's own id lets a change or move overlap its own old cells: a tile
			// of width 2 at x 0 may move to x 1.
			Check(Tiles.Where(t => t.Key != tileID).All(t => !Overlap(t.Value, tile)), Tr.TilesOverlap);
		}

		/// <summary>
		/// Example for a 4-column, 3-row grid, whose top right cell is (3,0): a tile at x 2, y 0,
		/// width 2 stays within bounds (2+2 ≤ 4) but covers (3,0), so it is refused; the same tile
		/// at y 1 fits.
		/// </summary>
		static bool Fits(TileInfo tile, GridInfo grid) =>
			tile.XPos >= 0 && tile.YPos >= 0 && tile.XPos + tile.Width <= grid.ColumnCount && tile.YPos + tile.Height <= grid.RowCount
			&& !Covers(tile, grid.ColumnCount - 1, 0);

		/// <summary>
		/// Cells are half-open ranges: a tile at x 1 with width 2 covers columns 1 and 2, not 3.
		/// </summary>
		static bool Covers(TileInfo tile, int x, int y) =>
			x >= tile.XPos && x < tile.XPos + tile.Width && y >= tile.YPos && y < tile.YPos + tile.Height;

		/// <summary>
		/// Strict comparisons mean that tiles sharing only an edge do not overlap: a at x 0 with
		/// width 2 and b at x 2 give 2 &lt; 0+2, which is false.
		/// </summary>
		static bool Overlap(TileInfo a, TileInfo b) =>
			a.XPos < b.XPos + b.Width && b.XPos < a.XPos + a.Width && a.YPos < b.YPos + b.Height && b.YPos < a.YPos + a.Height;

		static void Validate(GridInfo info)
		{
			Check(!string.IsNullOrWhiteSpace(info.Name), Tr.GridNeedsName);
			Check(info.RowCount >= 1 && info.ColumnCount >= 1, Tr.GridSizeInvalid);
		}

		void On(ProductGridOpened e) => (Exists, Info) = (true, e.Info);
		void On(ProductGridChanged e) => Info = e.Info;
		void On(ProductGridRemoved e) => IsRemoved = true;
		void On(TileProductAdded e) => Tiles[e.TileID] = e.Info;
		void On(TileGridAdded e) => Tiles[e.TileID] = e.Info;
		void On(TileProductChanged e) => Tiles[e.TileID] = e.Info;
		void On(TileGridChanged e) => Tiles[e.TileID] = e.Info;
		/// <summary>
		/// Relies on the tile being present, which MoveTile checked; the Dictionary indexer would
		/// throw otherwise.
		/// </summary>
		void On(TileMoved e) => Tiles[e.TileID] = Tiles[e.TileID] with { XPos = e.XPos, YPos = e.YPos };
		void On(TileRemoved e) => Tiles.Remove(e.TileID);
	}

	/// <summary>The checkout's grids with their tiles, and which grid the checkout starts on.</summary>
	public class ProductGridProjection : EntryProjection<ProductGridProjection, ProductGrid, ProductGridProjection.ProductGridEntry>
	{
		/// <summary>
		/// TileProduct and TileGrid share TileEntry's ID and Info, so readers can tell a tile's
		/// kind by its type.
		/// </summary>
		public abstract record TileEntry(AggregateID<Tile> ID, TileInfo Info);
		public record TileProduct(AggregateID<Tile> ID, TileInfo Info, AggregateID<Product> ProductID) : TileEntry(ID, Info);
		public record TileGrid(AggregateID<Tile> ID, AggregateID<ProductGrid> GridID, TileInfo Info) : TileEntry(ID, Info);

		public record ProductGridEntry(AggregateID<ProductGrid> ProductGridID, GridInfo Info)
		{
			/// <summary>
			/// An immutable dictionary lets each with-copy of an entry share its tiles safely while
			/// an update builds a new dictionary.
			/// </summary>
			public ImmutableDictionary<AggregateID<Tile>, TileEntry> Tiles { get; init; } = ImmutableDictionary<AggregateID<Tile>, TileEntry>.Empty;
			public bool IsMainGrid { get; init; }
			public string Name => Info.Name;
			public int RowCount => Info.RowCount;
			public int ColumnCount => Info.ColumnCount;
			/// <summary>The width of a column and the height of a row, in percent of the grid.</summary>
			public float ColumnWidth => 100f / ColumnCount;
			public float RowHeight => 100f / RowCount;
		}

		/// <summary>The grid the checkout starts on: the one set as main grid, else the first one opened.</summary>
		public AggregateID<ProductGrid> MainGridID { get; private set; }

		/// <summary>
		/// Walks a copy of the values so that replacing entries does not change the collection
		/// being enumerated; a default id leaves every IsMainGrid false.
		/// </summary>
		void SetMain(AggregateID<ProductGrid> id)
		{
			MainGridID = id;
			foreach (var entry in Entries.Values.ToArray())
				Entries[entry.ProductGridID] = entry with { IsMainGrid = entry.ProductGridID == id };
		}

		void On(ProductGridOpened e)
		{
			Entries[e.ID] = new(e.ID, e.Info);
			// The first grid opened becomes main whenever no main grid is set, including after all
			// grids were removed.
			if (MainGridID == default) SetMain(e.ID);
		}

		void On(ProductGridChanged e) => Update(e.ID, entry => entry with { Info = e.Info });

		void On(ProductGridRemoved e)
		{
			Entries.Remove(e.ID);
			// The new main grid is the first key the dictionary yields, or default when none
			// remain.
			if (MainGridID == e.ID) SetMain(Entries.Keys.FirstOrDefault());
		}

		void On(MainGridSet e) => SetMain(e.ID);

		void On(TileProductAdded e) => SetTile(e.ID, new TileProduct(e.TileID, e.Info, e.ProductID));
		void On(TileGridAdded e) => SetTile(e.ID, new TileGrid(e.TileID, e.GridID, e.Info));
		void On(TileProductChanged e) => SetTile(e.ID, new TileProduct(e.TileID, e.Info, e.ProductID));
		void On(TileGridChanged e) => SetTile(e.ID, new TileGrid(e.TileID, e.GridID, e.Info));
		/// <summary>
		/// An unknown tile or grid leaves the entry as it is, rather than throwing as the
		/// aggregate's indexer would.
		/// </summary>
		void On(TileMoved e) => Update(e.ID, entry => entry.Tiles.TryGetValue(e.TileID, out var tile)
			? entry with { Tiles = entry.Tiles.SetItem(e.TileID, tile with { Info = tile.Info with { XPos = e.XPos, YPos = e.YPos } }) }
			: entry);
		void On(TileRemoved e) => Update(e.ID, entry => entry with { Tiles = entry.Tiles.Remove(e.TileID) });

		/// <summary>
		/// SetItem adds or replaces, so Added and Changed events share this path; Update ignores an
		/// unknown grid.
		/// </summary>
		void SetTile(AggregateID<ProductGrid> gridID, TileEntry tile) => Update(gridID, entry => entry with { Tiles = entry.Tiles.SetItem(tile.ID, tile) });
	}
}

namespace BC.Billing.ProductGrid.Command
{
	/// <summary>
	/// Each command carries the target grid's id as ID, which the base type receives; in the tile
	/// commands, GridID is instead the grid a tile opens.
	/// </summary>
	public record OpenProductGrid(AggregateID<ProductGrid> ID, GridInfo Info) : AggregateCommand<ProductGrid>(ID);
	public record ChangeProductGrid(AggregateID<ProductGrid> ID, GridInfo Info) : AggregateCommand<ProductGrid>(ID);
	public record RemoveProductGrid(AggregateID<ProductGrid> ID) : AggregateCommand<ProductGrid>(ID);
	/// <summary>The checkout starts on this grid from now on.</summary>
	public record SetMainGrid(AggregateID<ProductGrid> ID) : AggregateCommand<ProductGrid>(ID);
	public record AddTileProduct(AggregateID<ProductGrid> ID, AggregateID<Tile> TileID, TileInfo Info, AggregateID<Product> ProductID) : AggregateCommand<ProductGrid>(ID);
	/// <summary>Adds a tile to grid <paramref name="ID"/> that opens grid <paramref name="GridID"/>.</summary>
	public record AddTileGrid(AggregateID<ProductGrid> ID, AggregateID<ProductGrid> GridID, AggregateID<Tile> TileID, TileInfo Info) : AggregateCommand<ProductGrid>(ID);
	public record ChangeTileProduct(AggregateID<ProductGrid> ID, AggregateID<Tile> TileID, TileInfo Info, AggregateID<Product> ProductID) : AggregateCommand<ProductGrid>(ID);
	public record ChangeTileGrid(AggregateID<ProductGrid> ID, AggregateID<ProductGrid> GridID, AggregateID<Tile> TileID, TileInfo Info) : AggregateCommand<ProductGrid>(ID);
	public record MoveTile(AggregateID<ProductGrid> ID, AggregateID<Tile> TileID, int XPos, int YPos) : AggregateCommand<ProductGrid>(ID);
	public record RemoveTile(AggregateID<ProductGrid> ID, AggregateID<Tile> TileID) : AggregateCommand<ProductGrid>(ID);
}

namespace BC.Billing.ProductGrid.Event
{
	/// <summary>
	/// The events carry the same data as their commands; MainGridSet changes only the projection,
	/// as the aggregate keeps no main flag.
	/// </summary>
	public record ProductGridOpened(AggregateID<ProductGrid> ID, GridInfo Info) : AggregateEvent<ProductGrid>(ID);
	public record ProductGridChanged(AggregateID<ProductGrid> ID, GridInfo Info) : AggregateEvent<ProductGrid>(ID);
	public record ProductGridRemoved(AggregateID<ProductGrid> ID) : AggregateEvent<ProductGrid>(ID);
	public record MainGridSet(AggregateID<ProductGrid> ID) : AggregateEvent<ProductGrid>(ID);
	public record TileProductAdded(AggregateID<ProductGrid> ID, AggregateID<Tile> TileID, TileInfo Info, AggregateID<Product> ProductID) : AggregateEvent<ProductGrid>(ID);
	public record TileGridAdded(AggregateID<ProductGrid> ID, AggregateID<ProductGrid> GridID, AggregateID<Tile> TileID, TileInfo Info) : AggregateEvent<ProductGrid>(ID);
	public record TileProductChanged(AggregateID<ProductGrid> ID, AggregateID<Tile> TileID, TileInfo Info, AggregateID<Product> ProductID) : AggregateEvent<ProductGrid>(ID);
	public record TileGridChanged(AggregateID<ProductGrid> ID, AggregateID<ProductGrid> GridID, AggregateID<Tile> TileID, TileInfo Info) : AggregateEvent<ProductGrid>(ID);
	public record TileMoved(AggregateID<ProductGrid> ID, AggregateID<Tile> TileID, int XPos, int YPos) : AggregateEvent<ProductGrid>(ID);
	public record TileRemoved(AggregateID<ProductGrid> ID, AggregateID<Tile> TileID) : AggregateEvent<ProductGrid>(ID);
}
