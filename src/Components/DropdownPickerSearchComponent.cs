/*
 * Renders a searchable dropdown: clicking the toggle opens a panel with a search input and the
 * collection items that match the query, and picking an item closes the panel, clears the query
 * and passes the item to selectItem. The open flag and the query live on the state object that the
 * render lambda receives. A separate extension walks a node tree and attaches an up/down arrow key
 * filter to each search input in it.
 */
using System.Diagnostics.CodeAnalysis;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.NUI;
using ACL.Sys;
using ACL.UI.React;
using BC;

namespace MainApp.Components
{
    class DropdownPickerSearchComponent<T> where T : ISearchable
    {
        private bool IsExpanded;
        private SearchQuery SearchQuery = SearchQuery.Empty;
        /// <summary>
        /// Serves both as the search input's style and as the handle given to UIContext.SetFocusTo,
        /// so opening the panel moves focus into the input.
        /// </summary>
        private static readonly Style InputMarkerStyle = Styles.MY0 & Styles.MX0 & Styles.Static & Styles.MB2;
        /// <summary>
        /// A toggle click only ever sets IsExpanded to true. Collapsing happens through an item
        /// click, or through the fixed full-viewport layer at z-index 40, which sits under the
        /// panel's 50 and catches clicks outside the panel. Only the item path clears the query, so
        /// reopening after an outside click shows the old filter.
        /// </summary>
        public static ComponentNode<DropdownPickerSearchComponent<T>> Use(string label, IEnumerable<T> collection, Func<T, VNode> renderItem, Action<T> selectItem, object? key = null) =>
            new(state => DOM.Fragment(
                 PopperComponent.Use(
                        DOM.Div(new("ACL-MUI_Styles_DropBtn"), () => {state.IsExpanded = true;
                                                                                              UIContext.SetFocusTo(InputMarkerStyle);}
                        ,
                    DOM.Row(Styles.ItemsBaseline, DOM.Text(label),
                    state.IsExpanded ? DOM.Icon("fas fa-caret-down") : DOM.Icon("fas fa-caret-right"))
                    ),
            !state.IsExpanded ? null : DOM.Div(Styles.BgWhite & Styles.ShadowLg & Styles.Z50 & Styles.P2,
                DOM.SearchInput(Tr.Search, state.SearchQuery.Query, s => state.SearchQuery = s, InputMarkerStyle),
                DOM.Div(Styles.MaxH56 & Styles.OverflowAuto,
                    collection.Where(i => state.SearchQuery.Matches(i)).Select(i => DOM.Div(Styles.P1 & Styles.BgHoverGray300 & Styles.CursorPointer & Styles.Rounded2xl,
                        () => { state.IsExpanded = false; state.SearchQuery = SearchQuery.Empty; selectItem(i); },
                        renderItem(i))))
                )),
                !state.IsExpanded ? null : DOM.Div(Styles.Fixed & Styles.Inset0 & Styles.Z40, () => state.IsExpanded = false)
                ), key);
    }
    public static class SearchKeyFilterExtensions
    {

        /// <summary>
        /// Returns true exactly for key codes 40 and 38, the down and up arrows, and false for
        /// every other code.
        /// </summary>
        public readonly static JSFunc FilterUpDown = new("function(keyCode, down){\r\n" +
            "if (keyCode == 40 || keyCode == 38)\r\n" +
            "    return true;\r\n" +
            "return false;\r\n" +
            "}");

        [return: NotNullIfNotNull("node")]
        public static VNode? WithUpDownKeyFilterOnSearchInputs(this VNode? node)
        {
            // A null node gives an empty child list, so null comes back unchanged. The recursion
            // reaches every descendant, not just direct children.
            foreach (var child in node?.Children ?? Array.Empty<VNode>())
            {
                if (child == null) continue;
                if (child.NodeType == VNodeType.Search)
                    child.WithOnKeyFilter(FilterUpDown);
                WithUpDownKeyFilterOnSearchInputs(child);
            }
            return node;
        }
    }
}
