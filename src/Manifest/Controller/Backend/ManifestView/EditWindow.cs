using System;
using ACL.MUI;
using ACL.UI.React;
using static ACL.MUI.DOM;
using static ACL.MUI.Icons;
namespace MainApp.Manifest.Controller.Backend.ManifestView;

/// <summary>
/// Subclasses supply only the inner content; the outer layout and the close callback are handled
/// here.
/// </summary>
abstract class EditWindow
{
    /// Calls the callback function that closes the window. Prefer this over taking a closeWindow callback in subclass constructor - it forces all windows to have a set of arguments in the same order. This way, any shared windows can be invoked from multiple locations - and you can also just pattern match on the record type to kown and set the previous state
    private Action<EditWindow> _CloseWindow;

    /// If the window has a search list on the left, it is stored here. Some windows don't have them, and in that case, this field is null.
    protected SearchResultsRenderer SearchResultsRenderer;

    /// Render the main contents of the subclass. Is called by Render(). Don't implement Render as it controls the general layout of the screen.
    protected abstract VNode RenderContent();

    /// Renders the Edit Window. It will call RenderContent() to render the inner content of the classes, and supply the outer presentation (search filter & margins, etc.)
    public VNode Render(Action<EditWindow> closeWindow)
    {
        // The callback is re-stored on every render, so CloseWindow always uses the one from the
        // latest Render call.
        _CloseWindow = closeWindow;

        // Both nodes are keyed by this window instance, so a replacement window gets new keys
        // instead of reusing this window's nodes.
        return Row(ManifestStyles.EditWindowWrapper,
            SearchResultsRenderer?.Render(),
            Div(ManifestStyles.ScrollWrapper, RenderContent().WithStyle(ManifestStyles.EditWindow)).WithKey(this))
            .WithKey(this);
    }

    /// <inheritdoc cref="CloseWindow(EditWindow)"/>
    protected void CloseWindow() => CloseWindow(default(EditWindow));

    /// <summary>
    /// Calls the callback function that closes the window. Prefer this over taking a 'editWindow' callback in subclass constructor - it forces all windows to have a set of arguments in the same order. This way, any shared windows can be invoked from multiple locations - and you can also just pattern match on the record type to kown and set the previous state
    /// </summary>
    /// <param name="replacementWindow">If set, the window is replaced by this argument. If default, the argument to the EditWindow constructor will be called</param>
    protected void CloseWindow(EditWindow replacementWindow)
    {
        // If Render has not run yet, no callback is stored and closing does nothing.
        _CloseWindow?.Invoke(replacementWindow);
    }
}

abstract class SearchResultsRenderer
{
    /// This property should be assigned by the edit window (typically in it's constructor)
    public string SearchQuery { get; set; }

    public abstract VNode Render();
}
