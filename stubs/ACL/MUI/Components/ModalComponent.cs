// Stand-in for the maker's UI framework (ACL.MUI.Components): a dialog over the page, opened by a button of the caller.
using ACL.UI.React;
using static ACL.MUI.DOM;

namespace ACL.MUI.Components;

public static class ModalComponent
{
	class State { public bool IsOpen; }

	/// <summary>Renders the opener (<paramref name="renderOpener"/> gets the action that opens); while open, a dialog with the title,
	/// the content and the buttons (each gets the action that closes).</summary>
	public static VNode Use(Func<Action, VNode?> renderOpener, string? title, Func<VNode?> renderContent, Func<Action, VNode?>[]? buttons = null)
	{
		var state = ComponentStore.Get<State>(ComponentStore.Site(renderOpener, "modal"));
		void Close() => state.IsOpen = false;
		return Fragment(renderOpener(() => state.IsOpen = true),
			state.IsOpen ? Frame(title, renderContent(), (buttons ?? [Cancel]).Select(b => b(Close)), Close) : null);
	}

	/// <summary>As the other overload, with the dialog's size and the maker's two further dialog options; the stand-in draws every dialog alike.</summary>
	public static VNode Use(Func<Action, VNode?> renderOpener, string? title, Func<VNode?> renderContent, Func<Action, VNode?>[]? buttons, ModalSize size, bool option = false, string? name = null) =>
		Use(renderOpener, title, renderContent, buttons);

	/// <summary>A button that closes the dialog.</summary>
	public static VNode Cancel(Action close) => Button(T.Cancel, ButtonType.Secondary, close);

	/// <summary>The dialog box over a darkened page; ✕ closes it.</summary>
	internal static VNode Frame(string? title, VNode? body, IEnumerable<VNode?> buttons, Action close) =>
		Div(ComponentStyles.Backdrop,
			Div(ComponentStyles.Modal,
				Div(ComponentStyles.ModalHeader, Text(title), IconButton(IconButtonType.Close, close)),
				Div(ComponentStyles.ModalBody, body),
				Div(ComponentStyles.ModalFooter, buttons)));
}
