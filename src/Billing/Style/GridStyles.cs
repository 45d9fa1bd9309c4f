/*
 * Defines the classes for the tile grid editor and its side lists: absolutely placed tiles with
 * hover and selected variants, text inside tiles, height and width helpers, and a scrolling list
 * of selectable items. The static constructor registers the type once. Rules reads CurrentTheme,
 * so the instance must be built with a theme, and each tile's 1px border takes the theme
 * background color.
 */
namespace MainApp.Billing.Style;

using ACL.CSS;
using ACL.MUI;
using ACL.NUI;
using ACL.UI.React;

internal class GridStyles
{
    /// <summary>
    /// Theme captured by the constructor; only Tile's border color reads it.
    /// </summary>
    readonly ACL.MUI.Theme CurrentTheme;
    public static Style Tile;
    public static Style EditGrid;
    public static Style InsertItem;
    public static Style RenderEdit;
    public static Style H50;
    public static Style H100;
    public static Style W50;
    /// <summary>
    /// Grows in a flex layout but keeps at least 25% height and scrolls on overflow. Its "&amp; ."
    /// rule styles a ListItem at any depth below it, not only direct children, as a 20rem
    /// selectable card with wrapping text.
    /// </summary>
    public static Style ListContainer;
    public static Style ListItem;
    public static Style ProductSearchRow;
    public static Style ErrorMessage;
    public static Style TileText;
    /// <summary>
    /// Starts from TileText (at most 80% wide, centered, fit to content) and lets the text wrap
    /// with break-spaces. InsertItem also starts from TileText but is placed absolutely.
    /// </summary>
    public static Style TileTextMultiLine;
    public static Style Hoverable;
    public static Style EditIconWrapper;
    readonly static string BarWidth = Unit.Rem(6);

    static GridStyles(){
        ACL.CSS.DOM.RegisterStyles<GridStyles>();
    }

    public GridStyles(ACL.MUI.Theme theme){
        this.CurrentTheme = theme;
    }

	/// <summary>
	/// Tile pairs with two compound selectors. With Hoverable on the same element it gets a pointer
	/// cursor and drops to 80% opacity on hover. With MarkerStyles.Selected it gets a 6px
	/// semi-transparent white border in place of the 1px theme border. EditGrid is relative, so
	/// absolutely placed tiles and InsertItem inside it are positioned against it.
	/// </summary>
	public Rule[] Rules =>
		ACL.CSS.DOM.RuleSet(
		[
            Tile.Def(
                ACL.CSS.DOM.Position("absolute"),
                ACL.CSS.DOM.Display("flex"),
                ACL.CSS.DOM.FlexDirection("column"),
                ACL.CSS.DOM.AlignItems("center"),
                ACL.CSS.DOM.JustifyContent("center"),
                ACL.CSS.DOM.BorderRadius("0.3rem"),
                ACL.CSS.DOM.Border($"1px solid {this.CurrentTheme.BackgroundColor}"),
                Hoverable.AndDef(
                    ACL.CSS.DOM.Cursor("pointer"),
                    ACL.CSS.DOM.Def("&:hover",
                        ACL.CSS.DOM.Opacity("80%")
                    )
                ),
                MarkerStyles.Selected.AndDef(
                    ACL.CSS.DOM.Border("6px solid rgb(255 255 255 / 43%)")
                )
            ),
            EditIconWrapper.Def(
                ACL.CSS.DOM.Position("absolute"),
                ACL.CSS.DOM.Top("1px"),
                ACL.CSS.DOM.Right("1px"),
                ACL.CSS.DOM.Cursor("pointer"),
                ACL.CSS.DOM.Padding("0.5rem"),
                ACL.CSS.DOM.BorderRadius("0.25rem"),
                ACL.CSS.DOM.Def("&:hover",
                    ACL.CSS.DOM.FontSize("1.1rem")
                )
            ),
            TileText.Def(
                ACL.CSS.DOM.MaxWidth("80%"),
                ACL.CSS.DOM.Width("fit-content"),
                ACL.CSS.DOM.TextAlign("center"),
                ACL.CSS.DOM.Padding("0.2rem 0.25rem")
            ),
            TileTextMultiLine.Def(
                TileText,
                ACL.CSS.DOM.WhiteSpace("break-spaces")
            ),
            EditGrid.Def(
                ACL.CSS.DOM.Position("relative"),
                ACL.CSS.DOM.Height("100%")
            ),
            InsertItem.Def(
                TileText,
                ACL.CSS.DOM.Position("absolute")
            ),
            ProductSearchRow.Def(
                ACL.CSS.DOM.AlignItems("baseline"),
                ACL.CSS.DOM.MarginBottom("1rem")
            ),
            RenderEdit.Def(
                ACL.CSS.DOM.Display("flex"),
                ACL.CSS.DOM.FlexDirection("row"),
                ACL.CSS.DOM.Height("100%")
            ),
            H50.Def(
                ACL.CSS.DOM.Height("50%")
            ),
            H100.Def(
                ACL.CSS.DOM.Height("100%")
            ),
            ErrorMessage.Def(
                ACL.CSS.DOM.Color("red")
            ),
            W50.Def(
                ACL.CSS.DOM.Width("50%")
            ),
            ListContainer.Def(
                ACL.CSS.DOM.Overflow("auto"),
                ACL.CSS.DOM.FlexGrow("1"),
                ACL.CSS.DOM.FlexBasis("content"),
                ACL.CSS.DOM.MinHeight("25%"),
                $"& .{ListItem}".Def(
                    BasicStyles.SelectableCardChild,
                    ACL.CSS.DOM.FontSize("1.1rem"),
                    ACL.CSS.DOM.Padding("0.25rem 0.5rem "),
                    ACL.CSS.DOM.Margin("0.2rem"),
                    ACL.CSS.DOM.Width("20rem"),
                    ACL.CSS.DOM.WhiteSpace("break-spaces")
                )
            )
        ]
    );
}
