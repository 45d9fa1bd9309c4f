/*
 * Implements a searchable dropdown as a stateful component. Use builds a component node whose
 * render lambda reads the per-instance state, shows an input that filters a collection, and opens
 * a popper list of matches. Focus opens the list with an empty query, typing updates Search and
 * highlights the first row, and the arrow keys move the highlight. Focus out or a click commits an
 * element through the setter and clears all state. OnKey and OnFocusOut rely on values that
 * RenderDropdown stores: NumberOfElements bounds the highlight, and CurrentlySelectedElement is
 * what focus out commits.
 */
using ACL.Sys;
using ACL.UI.React;
using System.Linq;
using System;
using System.Collections.Generic;
using MainApp;
using System.Windows.Forms;
using ACL.MUI;
using ACL.NUI;
using ACL.MUI.Components;
using System.Numerics;
using static ACL.MUI.DOM;

namespace MainApp.Components;

internal class DropdownSearchComponent<T>
    where T : class, ISearchable
{
    /// <summary>
    /// Null means no search is active; focus in sets it to an empty query and any commit sets it
    /// back to null.
    /// </summary>
    private SearchQuery? Search = null;
    private bool DroppedDown = false;
    /// <summary>
    /// Index of the highlighted row in the last rendered results, -1 for none.
    /// </summary>
    private int CurrentlySelectedIndex = -1;
    private int NumberOfElements;
    /// <summary>
    /// Set while rendering the row whose index equals CurrentlySelectedIndex; this is the element
    /// that focus out commits.
    /// </summary>
    private T? CurrentlySelectedElement;
    private const bool ShowSelectedElementWhenSearchIsEmpty = true;

    /// <summary>
    /// Keeps the highlight inside the new result count. With index 5 and only 3 results the index
    /// drops to 2; with 0 results it drops to -1. The stored element is cleared until the row at
    /// the new index is rendered and sets it again.
    /// </summary>
    private void SetNumberOfElements(int value)
    {
        this.NumberOfElements = value;
        
        if (this.CurrentlySelectedIndex >= this.NumberOfElements)
        {
            this.CurrentlySelectedIndex = this.NumberOfElements - 1;
            this.CurrentlySelectedElement = null;
        }
    }

    /// <summary>
    /// True when nothing is being searched, or when the query is empty and no row is highlighted;
    /// in those cases the rendered selection is laid over the input.
    /// </summary>
    private bool ShowSelectedElementInInput => 
             this.Search == null 
                || (
                        this.Search.IsEmpty
                    && this.CurrentlySelectedIndex == -1
                   );

    /// <summary>
    /// Static factory. The lambda runs on each render with the component's state object, so every
    /// handler below closes over that state and over the arguments passed here.
    /// </summary>
    public static VNode Use(
            string label
        ,   IEnumerable<T> collection
        ,   Action<T> setter
        ,   Func<VNode?> renderSelected
        ,   Func<T,VNode> renderSearchResult
        ,   PopperComponent.Placement placement = PopperComponent.Placement.BottomStart
        ,   Style? style = null
        ,   int minCharacterCount = 0
        ,   DropdownResultSetter? alternativeSetter = null
        ,    bool isReadOnly = false
        )
        => new ComponentNode<DropdownSearchComponent<T>>(
            (state) =>
            {
                var selected = renderSelected();
                // Read-only mode renders a readonly input with the selection laid over it and
                // attaches no focus, key or dropdown handling.
                if (isReadOnly)
                    return Div(
                        Styles.Relative & style,
                        new VNode(VNodeType.Input)
                            .WithCustomAttributes("readonly")
                            .AndStyle(Styles.InputFieldText & Styles.InputFilled & Styles.CursorNotAllowed),
                        Text(label, Styles.InputFieldLabel),
                        Div(Styles.Absolute & Styles.Top4 & Styles.Inset2p5 & Styles.PointerEventsNone, selected)
                    );

                // The popper anchors the input wrapper and shows RenderDropdown's result, which is
                // null while the list is closed. The clear button appears only when something is
                // selected, and it calls setter with null.
                return PopperComponent.Use(
                        Div(
                            Styles.Relative & style,
                            SearchKeyFilterExtensions.WithUpDownKeyFilterOnSearchInputs(
                                ACL.NUI.DOM.InputField(label, state.Search?.Query, state.SetQuery)
                                   .WithStyle(selected != null ? Styles.InputFilled : null)
                                   .WithOnKey(state.OnKey)
                            )
                               .WithOnFocusIn(state.OnFocusIn)
                               .WithOnFocusOut(() =>  state.OnFocusOut(setter, alternativeSetter))
                               .WithNotify(),
                            state.ShowSelectedElementInInput
                          ? Div(
                                Styles.Absolute & Styles.Top4 & Styles.Inset2p5 & Styles.PointerEventsNone,
                                selected
                            )
                          : Div(),
                            selected != null 
                          ? IconButton(
                                IconButtonType.Clear, 
                                () => setter(null!),
                                Styles.Absolute & Styles.Right2 & Styles.Top2 & Styles.Bottom2,
                                onlyIcon: true
                            )
                          : null
                        ),
                        state.RenderDropdown(collection, setter, renderSearchResult, minCharacterCount),
                        placement
                    );
            }
        );


    private VNode? RenderDropdown(
            IEnumerable<T> collection
        ,   Action<T> setter
        ,   Func<T,VNode> renderSearchResult
        ,   int minCharacterCount
        )
    {
        if ( !this.DroppedDown ) 
            return null;

        // A row passes when the query has at least minCharacterCount characters and Matches does
        // not reject it. With Search null, Matches is skipped and the length counts as 0. Example:
        // minCharacterCount 3 and query "ab" give no rows. At most 100 rows are kept.
        T[] result = collection
                .Where(e => (this.Search?.Query.Length ?? 0) >= minCharacterCount && this.Search?.Matches(e) != false)
                .Take(100)
                .ToArray();
        // Updates the count before the rows are built, so the highlight is clamped to this result
        // set.
        this.SetNumberOfElements(result.Length);

        return Div(
            ( Styles.Absolute & Styles.MaxH60 & Styles.MaxWLg & Styles.HFit & Styles.WFit & Styles.OverflowXHidden & Styles.OverflowYAuto & Styles.BgWhite & Styles.ShadowLg ),
            result.Select((element, index) =>
                {
                    Style? markStyle = null;
                    if (this.CurrentlySelectedIndex == index)
                    {
                        this.CurrentlySelectedElement = element;
                        markStyle = MarkerStyles.Selected;
                    }

                    VNode ret = renderSearchResult(element);
                    // A click commits with no alternative setter, so setter receives the clicked
                    // element and the state is reset.
                    ret.OnClick = () => this.SetElementAndResetState(setter, null!, element);
                    ret.InputMode = InputMode.IsClickable;
                    return ret.WithStyle(markStyle);
                }
            )
        ).WithCustomStyle(
            "z-index: 1000;"
        );
    }


    /// <summary>
    /// Converts the typed string into the search query. Typing a non-empty query while nothing is
    /// highlighted highlights the first row; emptying the text leaves the highlight unchanged.
    /// </summary>
    private void SetQuery(string s)
    {
        this.Search = s;

        if (!this.Search.IsEmpty && this.CurrentlySelectedIndex == -1)
            this.CurrentlySelectedIndex = 0;
    }

    /// <summary>
    /// Receives the element that would be committed, which may be null, together with the raw query
    /// text, so the caller sees the typed text even when no row is highlighted.
    /// </summary>
    internal delegate void DropdownResultSetter(T element, string? rawSearchString);

    private void OnKey(KeyInfo keyInfo)
    {
        switch(keyInfo.Key)
        {
            case Keys.Up:
                // From -1 or 0 this gives 0, so Up also starts the highlight at the first row.
                this.CurrentlySelectedIndex = Math.Max(0,this.CurrentlySelectedIndex - 1);
                UIContext.SetFocusTo(MarkerStyles.Selected);    // search completely to make sure Layout ran once
                keyInfo.Handled = true;
                break;

            case Keys.Down:
                // Clamped to the last rendered row; with no rows this gives -1, so nothing is
                // highlighted.
                this.CurrentlySelectedIndex = Math.Min(this.NumberOfElements -1, this.CurrentlySelectedIndex + 1);
                UIContext.SetFocusTo(MarkerStyles.Selected);    // search completely to make sure Layout ran once    
                keyInfo.Handled = true;
                break;
        }
        
        return;
    }

    /// <summary>
    /// Opens the list with an empty query; with minCharacterCount 0, this lists every element up to
    /// the first 100.
    /// </summary>
    private bool OnFocusIn()
    {
        this.DroppedDown = true;
        this.Search = SearchQuery.Empty;
        return true;
    }
    /// <summary>
    /// Commits the highlighted element when the input loses focus. With an alternative setter this
    /// happens even when no row is highlighted.
    /// </summary>
    private bool OnFocusOut(Action<T> setter, DropdownResultSetter? alternativeSetter)
    {
        this.SetElementAndResetState(setter, alternativeSetter, this.CurrentlySelectedElement);
        return true;
    }

    /// <summary>
    /// The setters run before the state is cleared, so the alternative setter still sees the
    /// current query. Without an alternative setter a null element is not passed on, so leaving
    /// with nothing highlighted keeps the previous value. Afterwards the list closes, the highlight
    /// is removed and Search returns to null, which shows the selection in the input again.
    /// </summary>
    private void SetElementAndResetState(Action<T> setter, DropdownResultSetter? alternativeSetter, T? element)
    {
        // prefer alternative setter
        if (alternativeSetter != null)
            alternativeSetter(element!, Search?.Query);
        else if (element != null)
            setter(element);

        this.DroppedDown = false;
        this.CurrentlySelectedIndex = -1;
        this.CurrentlySelectedElement = null;
        this.Search = null;
    }
}
