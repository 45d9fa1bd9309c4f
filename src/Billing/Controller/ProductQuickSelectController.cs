/*
 * Drives a product quick-select screen in two modes. In view mode, a grid of tiles is shown:
 * clicking a product tile reports its product ID to the caller, and clicking a grid tile moves
 * into that grid. In edit mode, one grid is edited next to a list of other grids and a list of
 * searchable catalog products. Picking an item from a list sets InsertMode plus
 * SelectedInsertGridID or SelectedProductID, which turns empty cells into insert buttons that
 * build a TileEntryForm and send its command. Moving works the same way: picking a tile sets
 * SelectedMoveTile, and every cell then offers itself as the move target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ACL.ES;
using ACL.MQ;
using ACL.Sys;
using ACL.UI.React;
using BC;
using BC.Billing.ProductCatalog;
using BC.Billing.ProductGrid;
using BC.Billing.ProductGrid.Command;
using ACL.MUI;
using MainApp.Components;
using MainApp.Billing.Style;
using ACL.MUI.Components;
using static ACL.MUI.Components.ModalComponent;
using static ACL.MUI.DOM;
using ACL.MUI.Form;
using ACL.NUI;
using static ACL.Sys.Local;

namespace MainApp.Billing.Controller
{
    public class ProductQuickSelectController
    {
        #region fields

        /// <summary>
        /// Kind of item the next insert places: a tile linking to another grid or a tile for a
        /// catalog product. None yields no tile form.
        /// </summary>
        private enum InsertTicket
        {
            None,
            Product,
            Grid
        }

        /// <summary>
        /// Form behind the grid create and edit modals. It is replaced each time the new-grid or
        /// edit-grid button is pressed, and it is read by SaveGridButton and by the modal body.
        /// </summary>
        private GridEntryForm CurrentlyEditedGrid;

        /// <summary>
        /// Form of the tile whose pencil icon was clicked last. The tile modal's title, body and
        /// save button all read it.
        /// </summary>
        private TileEntryForm CurrentlyEditedEntry;

        private AggregateID<ProductGrid> _SelectedEditGridID;

        /// <summary>
        /// Changing the edited grid always clears a pending move, so a tile picked on one grid is
        /// never moved on another.
        /// </summary>
        private AggregateID<ProductGrid> SelectedEditGridID
        {
            get => _SelectedEditGridID;
            set { _SelectedEditGridID = value; ResetMoveState(); }
        }
        /// <summary>
        /// Grid shown in view mode. Render falls back to the main grid when this is unset or points
        /// to a grid that no longer exists.
        /// </summary>
        private AggregateID<ProductGrid> SelectedViewGridID;
        /// <summary>
        /// Link target for a grid-tile insert, picked from the list of other grids.
        /// </summary>
        private AggregateID<ProductGrid> SelectedInsertGridID;

        /// <summary>
        /// Catalog filter for the product list. Default means products from all catalogs are
        /// searched.
        /// </summary>
        private AggregateID<ProductCatalog> SelectedProductCatalogID;
        private AggregateID<Product> SelectedProductID;

        /// <summary>
        /// Tile picked for moving. While it is set, every empty cell shows a move button instead of
        /// an insert button.
        /// </summary>
        private AggregateID<Tile> SelectedMoveTile;

        private InsertTicket InsertMode;

        /// <summary>
        /// True only when an edit grid is chosen and the ID for the current mode is set. For
        /// example, mode Product with SelectedProductID at default gives false, so cells show no
        /// insert button.
        /// </summary>
        private bool IsInsertSelectionMade =>
            SelectedEditGridID != default
            && ((InsertMode == InsertTicket.Grid && SelectedInsertGridID != default)
                || (InsertMode == InsertTicket.Product && SelectedProductID != default));

        /// <summary>
        /// Toggle shown in the header. It decides whether catalogs and products that are not valid
        /// today appear in the edit lists.
        /// </summary>
        private BoolEditField ShowDisabled;

        private SearchQuery Search;
        #endregion

        /// <summary>
        /// Starts both view and edit on the main grid. It preselects the first product of the first
        /// catalog that has any, so a product insert works without a click first. If no catalog has
        /// products, the ID stays default.
        /// </summary>
        public ProductQuickSelectController()
        {
            Search = SearchQuery.Empty;
            ResetViewState();

            ResetEditState();

            SelectedProductID = ProductCatalogProjection.Instance.Where(f =>
                f.Products.Any())?.FirstOrDefault()?.Products?.FirstOrDefault().Key ?? default;

            InsertMode = InsertTicket.Product;

            ShowDisabled = new BoolEditField(() => false);
        }

        /// <summary>
        /// Renders the view-mode grid. ticketSelected receives the product ID of a clicked product
        /// tile.
        /// </summary>
        public VNode Render(Action<AggregateID<Product>> ticketSelected)
        {
            // Falls back to the main grid when nothing is selected or the selected grid has been
            // removed.
            if (SelectedViewGridID == default || ProductGridProjection.Instance[SelectedViewGridID] == null) SelectedViewGridID = ProductGridProjection.Instance.MainGridID;
            return RenderGrid(ProductGridProjection.Instance[SelectedViewGridID], ticketSelected);
        }

        /// <summary>
        /// Left half holds the other-grid list, the catalog filter, the search box and the matching
        /// products. Right half holds the editable grid. Each list click clears all selections
        /// before setting the new mode and ID, so only one insert source is active at a time.
        /// </summary>
        public VNode RenderEdit()
        {
            // The grid under edit is left out, so it cannot be picked as a link target inside
            // itself.
            var otherGrids = ProductGridProjection.Instance.Where(w => w.ProductGridID != SelectedEditGridID).OrderBy(g => g.Name);

            var productCatalogs = ProductCatalogProjection.Instance.ConditionalWhere(!ShowDisabled.Value, c => c.IsValid(Time.Today, out _)).OrderBy(c => c.Info.Name);

            // Products with no title sort first, since the default string ordering places null
            // before any string.
            var searchedTickets = GetSearchResults().OrderBy(p => p.Product.ProductInfo?.Title?.ToString());

            return Div(GridStyles.RenderEdit,
                Div(GridStyles.W50 & GridStyles.H100,
                    Col(Styles.HFull & Styles.P2,
                        H2(Tr.Grids, Styles.Shrink0 & BasicStyles.CardChild & Styles.WFull & Styles.P2),
                        Div(GridStyles.ListContainer,
                            otherGrids.Select(grid =>
                            {
                                // Highlights the grid currently chosen as the insert target.
                                var style = grid.ProductGridID == SelectedInsertGridID ? ACL.MUI.MarkerStyles.Selected : null;
                                return Text(grid.Name, GridStyles.ListItem & style,
                                    () =>
                                    {
                                        // Clears the product choice and any pending move before
                                        // switching to grid mode.
                                        ClearSelection();
                                        InsertMode = InsertTicket.Grid;
                                        SelectedInsertGridID = grid.ProductGridID;
                                    });
                            }))
                    ),
                    Row(Styles.ItemsBaseline & BasicStyles.CardChild & Styles.P2 & Styles.WFull & Styles.Shrink0 & Styles.GapX4 & Styles.MT2,
                        H2(Tr.Products),
                        DropdownSearchComponent<ProductCatalogEntry>.Use(Tr.ProductCatalog, productCatalogs,
                            e => SelectedProductCatalogID = e?.ProductCatalogID ?? default,
                            () => ProductCatalogProjection.Instance[SelectedProductCatalogID]?.Info.Name,
                            entry => Text(entry.Info.Name, Styles.DropdownSearchResult)),
                        SearchInput(Tr.Search2(Tr.Product), Search.Query, s => Search = s, Styles.W56)
                    ),
                    Div(GridStyles.ListContainer, Fragment(searchedTickets.Select(entry =>
                    {
                        var style = entry.ProductID == SelectedProductID ? ACL.MUI.MarkerStyles.Selected : null;
                        return Text(entry.Product.ProductInfo?.Title, GridStyles.ListItem & style,
                            () =>
                            {
                                // Clears the grid choice and any pending move before switching to
                                // product mode.
                                ClearSelection();
                                InsertMode = InsertTicket.Product;
                                SelectedProductID = entry.ProductID;
                            });
                    })))
                ),
                RenderEditGrid(ProductGridProjection.Instance[SelectedEditGridID], GridStyles.W50)
            );
        }

        /// <summary>
        /// Uses the chosen catalog's products when that catalog still exists, and otherwise the
        /// products of every catalog. It then filters by the search query and, unless ShowDisabled
        /// is on, by validity today. The filters run lazily when the caller enumerates the result.
        /// </summary>
        private IEnumerable<ProductEntry> GetSearchResults()
        {

            var selectedProducts = SelectedProductCatalogID != default && ProductCatalogProjection.Instance[SelectedProductCatalogID] is {} selectedCatalog
                ? selectedCatalog.Products.Values
                : ProductCatalogProjection.Instance.SelectMany(s => s.Products.Values);

            selectedProducts = selectedProducts.Where(w => Search.Matches(w));

            if (!ShowDisabled.Value) selectedProducts = selectedProducts.Where(w => w.IsValid(Time.Today, out _));

            return selectedProducts;
        }

        /// <summary>
        /// Builds the header: a picker that sets SelectedEditGridID, a new-grid modal, an edit-grid
        /// modal that appears only once a grid is selected, and the ShowDisabled toggle.
        /// </summary>
        public VNode RenderHeader() => Row(ProductStyles.QuickSelectEdit,
            DropdownPickerComponent<ProductGridProjection.ProductGridEntry>.Use(ProductGridProjection.Instance[SelectedEditGridID]?.Name ?? Tr.SelectGrid, ProductGridProjection.Instance.OrderBy(g => g.Name), item => Text(item.Name), item => SelectedEditGridID = item.ProductGridID),
            Use(open => Button(T.Add2(Tr.NewGrid), ButtonType.Primary,
                () =>
                {
                    // A fresh form has a default grid ID, so its Apply opens a new grid instead of
                    // changing one.
                    CurrentlyEditedGrid = new GridEntryForm();
                    open();
                }), T.Add2(Tr.NewGrid), () => CurrentlyEditedGrid?.RenderEdit(), new Func<Action, VNode>[] { Cancel, SaveGridButton }),

            SelectedEditGridID == default
                ? null
                : Use(open => Button(Tr.EditGrid, ButtonType.Primary,
                    () =>
                    {
                        // The selected grid may have been removed since rendering; in that case
                        // the modal is not opened.
                        if (ProductGridProjection.Instance[SelectedEditGridID] is { } gridEntry)
                        {
                            CurrentlyEditedGrid = new GridEntryForm(gridEntry);
                            open();
                        }
                    }),
                    Tr.EditGrid, () => CurrentlyEditedGrid?.RenderEdit(), new Func<Action, VNode>[]
                    {
                        close => CurrentlyEditedGrid?.Entry?.IsMainGrid ?? true ? Text("") :
                            Button(Tr.SetAsMainGrid, ButtonType.Primary, () => CurrentlyEditedGrid.SetAsMainGrid(close)),
                        close => DeletionConfirmationComponent.Use(_ =>
                        {
                            // Clears the edit selection while building the remove command, so the
                            // edit screen no longer points at the grid being deleted.
                            SelectedEditGridID = default;
                            return new RemoveProductGrid(CurrentlyEditedGrid.Entry.ProductGridID);
                        }, null, close),
                        Cancel, SaveGridButton
                    }), ShowDisabled.Render(Tr.ShowDisabled));

    /// <summary>
    /// Also serves as the back-to-start action in view mode.
    /// </summary>
    public void ResetViewState() => SelectedViewGridID = ProductGridProjection.Instance.MainGridID;
    private void ResetEditState() => SelectedEditGridID = ProductGridProjection.Instance.MainGridID;
    private void ResetMoveState()
    {
        SelectedMoveTile = default;
    }

    /// <summary>
    /// Resets both insert targets and the move state. InsertMode is left for the caller to set.
    /// </summary>
    private void ClearSelection()
    {
        SelectedProductID = default;
        SelectedInsertGridID = default;
        ResetMoveState();
    }

    /// <summary>
    /// Draws tiles positioned by percentage. A non-main grid also gets a back-to-start tile in the
    /// top-right cell (column ColumnCount - 1, row 0), which returns the view to the main grid.
    /// </summary>
    private VNode RenderGrid(ProductGridProjection.ProductGridEntry grid, Action<AggregateID<Product>> ticketSelected, ACL.UI.React.Style gridStyle = null)
    {
        if (grid == null) return null;

        return Div(gridStyle,
            Fragment(grid.Tiles.Values.Select(i => RenderTile(i, grid.ColumnWidth, grid.RowHeight, ticketSelected))),
            grid.ProductGridID == ProductGridProjection.Instance.MainGridID ? null
                : RenderBackToStartGridItem(grid.ColumnCount - 1, 0, grid.ColumnWidth, grid.RowHeight, ResetViewState));
    }

    /// <summary>
    /// Lays out one insert cell per grid position, then draws the tiles above them. Row 0 gets
    /// ColumnCount - 1 cells, leaving the top-right cell free for the back-to-start tile. For
    /// example, a 5 by 5 grid yields 4 + 4×5 = 24 insert cells.
    /// </summary>
    private VNode RenderEditGrid(ProductGridProjection.ProductGridEntry grid, ACL.UI.React.Style gridStyle = null)
    {
        if (grid == null) return null;
        return Div(GridStyles.EditGrid & gridStyle,
            Fragment(Enumerable.Range(0, grid.RowCount).SelectMany(y => Enumerable.Range(0, y == 0 ? grid.ColumnCount - 1 : grid.ColumnCount).Select(x => RenderInsertItem(x, y, grid.ColumnWidth, grid.RowHeight)))),
            Fragment(grid.Tiles.Values.Select(i => RenderEditGridItem(grid.ProductGridID, i, grid.ColumnWidth, grid.RowHeight))),
            grid.ProductGridID == ProductGridProjection.Instance.MainGridID ? null
                : RenderBackToStartGridItem(grid.ColumnCount - 1, 0, grid.ColumnWidth, grid.RowHeight, ResetEditState));
    }

    /// <summary>
    /// A pending move takes priority over an insert. Otherwise an insert button appears only when
    /// IsInsertSelectionMade is true. Positions are percentages: column 2 with a cell width of 20
    /// gives left 40%.
    /// </summary>
    private VNode RenderInsertItem(int xPos, int yPos, float cellWidth, float cellHeight) =>
        Div(GridStyles.InsertItem,
                SelectedMoveTile != default
                ? Button(Tr.MoveHere, ButtonType.Alternative,
                    () => new CommandAction(new MoveTile(SelectedEditGridID, SelectedMoveTile, xPos, yPos), null, ResetMoveState))
                    : !IsInsertSelectionMade ? null : Button(Tr.InsertHere, ButtonType.Alternative,
                    () =>
                    {
                        // Builds a 1×1 tile form at this cell, either a grid link or a product
                        // tile. Its tile ID is default, so Apply produces an add command.
                        var uiEntry = InsertMode switch
                        {
                            InsertTicket.Grid => new TileEntryForm(SelectedInsertGridID, null, xPos, yPos),
                            InsertTicket.Product => new TileEntryForm(Tr.InsertGridProduct,
                                new ProductGridProjection.TileProduct(default, new TileInfo(xPos, yPos, 1, 1, null, null), SelectedProductID)),
                            InsertTicket.None => null,
                            _ => Log.Error<TileEntryForm>("not implemented")
                        };
                        // Apply reads SelectedEditGridID only when it builds the command, so the
                        // grid chosen at click time is used.
                        return new CommandAction(uiEntry?.Apply(() => SelectedEditGridID));
                    }))
                .WithCustomStyle(PositionCustomStyle(yPos * cellHeight, xPos * cellWidth, cellHeight, cellWidth));

    /// <summary>
    /// Product tiles are hidden when their product is missing or invalid. Grid-link tiles are
    /// always drawn.
    /// </summary>
    private VNode RenderTile(ProductGridProjection.TileEntry item, float cellWidth, float cellHeight, Action<AggregateID<Product>> ticketSelected)
    {
        if (item == null) return null;

        bool PreconditionsHold()
        {
            return item switch
            {
                ProductGridProjection.TileProduct product =>
                    // if product was invalidated, we do not display the tile on the device
                    ProductCatalogProjection.Instance[product.ProductID] is { } entry &&
                    entry.IsValid(out _),
                _ => true
            };
        }

        if (!PreconditionsHold()) return null;

        return Div(GridStyles.Tile & GridStyles.Hoverable,
                () =>
                    {
                        // A product tile reports its product to the caller; a grid tile switches
                        // the view to the linked grid.
                        if (item is ProductGridProjection.TileProduct product) ticketSelected?.Invoke(product.ProductID);
                        if (item is ProductGridProjection.TileGrid grid) SelectedViewGridID = grid.GridID;
                    },
                Text(item.Info.Title, GridStyles.TileTextMultiLine))
            .WithCustomStyle(PositionCustomStyle(item.Info.YPos * cellHeight, item.Info.XPos * cellWidth, item.Info.Height * cellHeight, item.Info.Width * cellWidth) +
                             $"background-color: {item.Info.BackgroundColor};");
    }

    /// <summary>
    /// Occupies one cell. The passed action decides whether the view selection or the edit
    /// selection is reset to the main grid.
    /// </summary>
    private VNode RenderBackToStartGridItem(int xPos, int yPos, float cellWidth, float cellHeight, Action resetViewState) =>
        Div(GridStyles.Tile, resetViewState,
        Text(Tr.BackToStart, GridStyles.TileText))
        .WithCustomStyle(PositionCustomStyle(yPos * cellHeight, xPos * cellWidth, cellHeight, cellWidth));

    /// <summary>
    /// Unlike view mode, tiles with a missing or invalid product stay visible with an error text,
    /// so they can be edited or deleted. Only grid-link tiles get a button that switches editing to
    /// the linked grid. Product tiles get plain info text, which stays null. Tile types not handled
    /// here are logged and not drawn.
    /// </summary>
    private VNode RenderEditGridItem(AggregateID<ProductGrid> gridID, ProductGridProjection.TileEntry item, float cellWidth, float cellHeight)
    {
        if (item == null) return null;

        string info = null;
        string gridTileName;

        Action setSelection           = null;
        TileEntryForm uiEntry = null;

        string errorMessage = null;

        bool PreconditionsHold()
        {
            switch (item)
            {
                case ProductGridProjection.TileGrid tileGrid:
                {
                    var grid = ProductGridProjection.Instance[tileGrid.GridID];
                    // A link to a removed grid is labelled as deleted rather than being dropped.
                    info = $"{Tr.LinksToGrid} {grid?.Name ?? Tr.Deleted}";
                    gridTileName = $"{Tr.EditGridLink} {grid?.Name}";

                    uiEntry = new TileEntryForm(gridTileName, tileGrid);

                    setSelection = () => SelectedEditGridID = tileGrid.GridID;

                    if (grid == null) errorMessage = Tr.GridNotFound;

                    break;
                }
                case ProductGridProjection.TileProduct product:
                {
                    var prod = ProductCatalogProjection.Instance[product.ProductID];
                    gridTileName = $"{Tr.Edit} {product.Info.Title}";
                    uiEntry = new TileEntryForm(gridTileName, product);

                    if (prod == null) errorMessage = Tr.ProductNotFound;
                    else if (!prod.IsValid(out var reason)) errorMessage = reason.T();
                    break;
                }
                default:
                    Log.Error<VNode>("not implemented");
                    return false;
            }

            return true;
        }

        if (!PreconditionsHold()) return null;

        // Marks the tile currently picked for moving; its button then offers to cancel the move.
        var selected = SelectedMoveTile == item.ID;
        return Div(GridStyles.Tile & (selected ? ACL.MUI.MarkerStyles.Selected : null),
                Text(item.Info.Title, GridStyles.TileTextMultiLine),
                Text(errorMessage, GridStyles.ErrorMessage & GridStyles.TileTextMultiLine),
                setSelection == null ? Text(info, GridStyles.TileText) : Button(info, ButtonType.Alternative, setSelection),
                Use(open => Icon("fas fa-pencil-alt", null, GridStyles.EditIconWrapper, true)
                    .WithOnClick(() =>
                    {
                        // Sets the shared form before opening the modal, because the modal's
                        // title, body and save button read CurrentlyEditedEntry when they render.
                        CurrentlyEditedEntry = uiEntry;
                        open();
                    }),
                    CurrentlyEditedEntry?.ModalTitle, () => CurrentlyEditedEntry?.RenderEdit(),
                    new Func<Action, VNode>[]
                    {
                        close => Button(T.Delete, ButtonType.Error,
                            () => new CommandAction(new RemoveTile(gridID, item.ID), null, close)),
                        Cancel,
                        close => Button(Tr.Save, ButtonType.Primary,
                            () => new CommandAction(CurrentlyEditedEntry.Apply(() => SelectedEditGridID), null, close),
                            CurrentlyEditedEntry != null)
                    },
                    ModalSize.Medium, true, "bar"),
                selected
                    ? Button(Tr.CancelMove, ButtonType.Alternative, ResetMoveState)
                    : Button(Tr.Move, ButtonType.Alternative, () => SelectedMoveTile = item.ID))
            .WithCustomStyle(PositionCustomStyle(item.Info.YPos * cellHeight, item.Info.XPos * cellWidth, item.Info.Height * cellHeight, item.Info.Width * cellWidth) +
                              $"background-color: {item.Info.BackgroundColor};");
    }

    /// <summary>
    /// Invariant formatting keeps '.' as the decimal separator, so 12.5 becomes 'top: 12.5%' even
    /// under cultures that use a comma.
    /// </summary>
    private string PositionCustomStyle(float top, float left, float height, float width) =>
            FormattableString.Invariant($"top: {top}%; left: {left}%; height: {height}%; width: {width}%;");

    /// <summary>
    /// Disabled while no grid form exists. On success, Apply selects the saved grid for editing.
    /// </summary>
    private VNode SaveGridButton(Action close) =>
        Button(Tr.SaveChanges, ButtonType.Primary,
            () => CurrentlyEditedGrid?.Apply(id => SelectedEditGridID = id, close),
            CurrentlyEditedGrid != null);


    #region EntryForm

    /// <summary>
    /// Form for a grid's name, column count and row count. An entry whose ID is default stands for
    /// a grid not yet created.
    /// </summary>
    private class GridEntryForm : Form<ProductGridProjection.ProductGridEntry>
    {
        public EditField<string> Name { get; }
        public EditField<int> ColumnCount { get; }

        public EditField<int> RowCount { get; }

        /// <summary>
        /// A new grid starts with 5 rows and 5 columns, matching the (rows, columns, name) order
        /// used by Apply.
        /// </summary>
        public GridEntryForm() : this(new ProductGridProjection.ProductGridEntry(default, new GridInfo(5, 5, Tr.NewGrid)))
        {
        }

        public GridEntryForm(ProductGridProjection.ProductGridEntry entry) : base(entry)
        {
            Name = new EditField<string>(() => entry.Name, s => s, ErroneousState.NoWhiteSpaceString);
            // The validators are given the grid's counts as they were before editing, so the new
            // values are compared against them.
            ColumnCount = new EditField<int>(() => entry.ColumnCount, int.Parse, i => GetErroneousState(entry.ColumnCount, TError.ColumnCountCannotBeMadeSmaller, i));
            RowCount = new EditField<int>(() => entry.RowCount, int.Parse, i => GetErroneousState(entry.RowCount, TError.RowCountCannotBeMadeSmaller, i));

        }

        private ErroneousState GetErroneousState(int count, string errorText, int i)
        {
            // An existing grid's counts cannot shrink. For example, with 6 columns, entering 4
            // gives the column error. Otherwise, and always for a new grid,
            // ErroneousState.NoLower1Number is applied.
            return Entry.ProductGridID != default && i < count ? new ErroneousState(true, errorText) : ErroneousState.NoLower1Number(i) ;
        }

        /// <summary>
        /// With any field errors, the errors are logged and no grid command is built. A new grid
        /// gets a freshly created ID and an OpenProductGrid command; on success it becomes the
        /// edited grid and the modal closes, and failures are written to the console. An existing
        /// grid gets ChangeProductGrid only when a field changed, and otherwise null.
        /// </summary>
        public CommandAction Apply(Action<AggregateID<ProductGrid>> onSuccess, Action close)
        {
            if (NumberOfErrors > 0) return Log.Error<CommandAction>(string.Join(", ", Errors));
            var gridID = Entry.ProductGridID;
            var info = new GridInfo(RowCount.Value, ColumnCount.Value, Name.Value);
            if (gridID == default)
            {
                gridID = AggregateID<ProductGrid>.Create();
                return new CommandAction(new OpenProductGrid(gridID, info), e => Console.WriteLine(e.Message), () =>
                {
                    onSuccess(gridID);
                    close();
                });
            }

            if (NumberOfChanges > 0) return new CommandAction(new ChangeProductGrid(gridID, info), null, close);
            return null;
        }

        /// <summary>
        /// Returns no command when the grid is already the main grid.
        /// </summary>
        public CommandAction SetAsMainGrid(Action action) => Entry.IsMainGrid ? null : new CommandAction(new SetMainGrid(Entry.ProductGridID), null, action);

        public VNode RenderEdit() => Div(
            Name.Render(T.Name),
            RowCount.Render(Tr.RowCount),
            ColumnCount.Render(Tr.ColCount)
            );
    }

    /// <summary>
    /// Form for a tile's title, size and background colour. Position comes from the entry and is
    /// carried through unchanged by Apply.
    /// </summary>
    private class TileEntryForm : Form<ProductGridProjection.TileEntry>
    {
        public string ModalTitle { get; }
        public AggregateID<Tile> TileID => Entry.ID;

        public EditField<string> Title { get; }
        public ColorEditField BackgroundColor { get; }
        public EditField<int> Width { get; }
        public EditField<int> Height { get; }

        /// <summary>
        /// A new grid-link tile is 1×1 at the given cell, with a fixed starting colour.
        /// </summary>
        public TileEntryForm(AggregateID<ProductGrid> gridID, string modalTitle, int xPos, int yPos)
            : this(modalTitle, new ProductGridProjection.TileGrid(default, gridID,
                new TileInfo(xPos, yPos, 1, 1, null, "#006d0d"))) { }

        public TileEntryForm(string modalTitle, ProductGridProjection.TileEntry entry) : base(entry)
        {
            ModalTitle = modalTitle;
            // Always return the grid/product name
            // The current user defined title (= tile name) is the default value
            Title = new EditField<string>(GetTitle, s => s);
            Width = new EditField<int>(() => entry.Info.Width, int.Parse, ErroneousState.NoLower1Number);
            Height = new EditField<int>(() => entry.Info.Height, int.Parse, ErroneousState.NoLower1Number);
            BackgroundColor = new ColorEditField(() => entry.Info.BackgroundColor);
        }

        /// <summary>
        /// An empty stored title falls back to the linked grid's name, or to the product title
        /// found in the first catalog that contains the product.
        /// </summary>
        private string GetTitle()
        {
            var title = Entry.Info.Title;
            return string.IsNullOrEmpty(title) ? Entry switch
            {
                ProductGridProjection.TileGrid grid => ProductGridProjection.Instance[grid.GridID]?.Name,
                ProductGridProjection.TileProduct product => (string)ProductCatalogProjection.Instance
                    .Where(w => w.Products.ContainsKey(product.ProductID))
                    .FirstOrDefault()?[product.ProductID]?.Product?.ProductInfo?.Title,
                _ => null
            } : title;
        }

        /// <summary>
        /// With errors, they are logged and no tile command is built. A default TileID produces an
        /// add command with a new tile ID. An existing tile produces a change command only when a
        /// field changed. getSelectedID is called only while building a command.
        /// </summary>
        public ICommand Apply(Func<AggregateID<ProductGrid>> getSelectedID)
        {
            if (NumberOfErrors > 0) return Log.Error<ICommand>(string.Join(", ", Errors));

            // Falls back to a fixed colour when none was picked.
            string backgoundColor = BackgroundColor.Value is null ? "#1E90FF" : BackgroundColor.Value;

            var info = new TileInfo(Entry.Info.XPos, Entry.Info.YPos,
                Width.Value,
                Height.Value,
                Title.Value,
                backgoundColor);
            if (TileID == default)
            {
                switch (Entry)
                {
                    case ProductGridProjection.TileGrid grid:
                        return new AddTileGrid(getSelectedID(), grid.GridID, AggregateID<Tile>.Create(), info);
                    case ProductGridProjection.TileProduct product:
                        return new AddTileProduct(getSelectedID(), AggregateID<Tile>.Create(), info, product.ProductID);
                }
            }
            else if (NumberOfChanges > 0)
            {
                switch (Entry)
                {
                    case ProductGridProjection.TileGrid grid:
                        return new ChangeTileGrid(getSelectedID(), grid.GridID, grid.ID, info);
                    case ProductGridProjection.TileProduct product:
                        return new ChangeTileProduct(getSelectedID(), product.ID, info, product.ProductID);
                }
            }

            return null;
        }

        public VNode RenderEdit()
        {
            return Div(
                Title.Render(T.Name),
                Width.Render(Tr.Width),
                Height.Render(Tr.Height),
                BackgroundColor.Render(Tr.Backgroundcolor),
                RenderCustomContent()
            );
        }

        /// <summary>
        /// Adds no extra content to the edit form.
        /// </summary>
        protected VNode RenderCustomContent() => null;
    }

    #endregion
}
}
