// Stand-in for the maker's UI framework (ACL.MUI): a button action that sends a command.
using ACL.ES;

namespace ACL.MUI;

/// <summary>Sends <paramref name="command"/> through <c>Application.Bus</c>; a refusal goes to <paramref name="onError"/>, success to <paramref name="onSuccess"/>.</summary>
public class CommandAction(ICommand? command, Action<Exception>? onError = null, Action? onSuccess = null)
{
	public ICommand? Command { get; } = command;

	/// <summary>The message of the last refusal, when no error handler took it.</summary>
	public static string? LastError { get; private set; }

	public bool Execute()
	{
		if (Command == null) return false;
		try
		{
			UI.Manager.Application.Bus.Send(Command);
			LastError = null;
		}
		catch (Exception e)
		{
			if (onError != null) onError(e);
			else LastError = e.Message;
			return false;
		}
		onSuccess?.Invoke();
		return true;
	}
}
