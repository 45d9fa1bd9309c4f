// Stand-in for the maker's UI framework (ACL.MUI.Components): a delete button that asks for a reason and sends the command.
using ACL.ES;
using ACL.UI.React;
using static ACL.MUI.DOM;

namespace ACL.MUI.Components;

public static class DeletionConfirmationComponent
{
	class State { public bool IsOpen; public string Reason = ""; public string? Error; }

	/// <summary>Renders the button (<paramref name="renderButton"/> gets the opening action; else a Delete button). Opened, a dialog shows
	/// <paramref name="text"/>, <paramref name="content"/> and a reason field; confirming sends <paramref name="command"/>(reason), a refusal
	/// is shown, success closes and calls <paramref name="onSuccess"/>.</summary>
	public static VNode Use(Func<string, ICommand?> command, string? text = null, Action? onSuccess = null, Func<Action, VNode?>? renderButton = null, VNode? content = null)
	{
		var s = ComponentStore.Get<State>(ComponentStore.Site(command, "delete"));
		void Close() => (s.IsOpen, s.Reason, s.Error) = (false, "", null);
		void Done() { Close(); onSuccess?.Invoke(); }
		void Confirm()
		{
			if (command(s.Reason) is { } c) new CommandAction(c, e => s.Error = e.Message, Done).Execute();
			else Done();
		}
		return Fragment(
			renderButton?.Invoke(() => s.IsOpen = true) ?? Button(text ?? T.Delete, ButtonType.Delete, () => s.IsOpen = true),
			!s.IsOpen ? null : ModalComponent.Frame(text ?? T.Delete, Col(
					Text(T.Tr("Are you sure?", "Sind Sie sicher?")),
					content,
					Input(s.Reason, r => s.Reason = r).WithAttribute("placeholder", T.Reason),
					s.Error == null ? null : Text(s.Error, BasicStyles.ErrorText)),
				[Button(text ?? T.Delete, ButtonType.Delete, Confirm), ModalComponent.Cancel(Close)], Close));
	}

	/// <summary>As the first overload; <paramref name="fn"/> runs after success.</summary>
	public static VNode Use(Func<string, ICommand?> cf, Action? fn) => Use(cf, null, fn);

	public static VNode Use(Func<string, ICommand?> cf, Func<Action, VNode?> openButton) => Use(cf, null, null, openButton);

	public static VNode Use(Func<string, ICommand?> cf, Action? fn, Func<Action, VNode?>? openButton) => Use(cf, null, fn, openButton);
}
