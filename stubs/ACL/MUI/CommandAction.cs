// Stand-in for the maker's UI framework (ACL.MUI): a button action that sends a command.
using ACL.ES;

namespace ACL.MUI;

/// <summary>Sends <see cref="Command"/> through <c>Application.Bus</c>; a refusal goes to <see cref="OnError"/> (else the session shows it), success to <see cref="OnSuccess"/>.</summary>
public record CommandAction
{
	public ICommand? Command { get; init; }
	public Action<Exception>? OnError { get; init; }
	public Action? OnSuccess { get; init; }

	public CommandAction(ICommand? command = null, Action<Exception>? onError = null, Action? onSuccess = null) => (Command, OnError, OnSuccess) = (command, onError, onSuccess);
	// The same under the other parameter names callers use (the trailing empty params only tell the overloads apart).
	public CommandAction(ICommand? command, Action<Exception>? onError = null, Action? OnSuccess = null, params byte[] _) : this(command, onError, OnSuccess) { }
	public CommandAction(ICommand? command, Action<Exception>? fail = null, Action? success = null, params sbyte[] _) : this(command, fail, success) { }
	public CommandAction(ICommand? command, Action<Exception>? onError = null, Action? close = null, params short[] _) : this(command, onError, close) { }
	public CommandAction(ICommand? command, Action<Exception>? onError = null, Action? onApplied = null, params ushort[] _) : this(command, onError, onApplied) { }

	public bool Execute()
	{
		if (Command == null) return false;
		try
		{
			UI.Manager.Application.Bus.Send(Command);
		}
		catch (Exception e)
		{
			if (OnError != null) OnError(e);
			else UI.Manager.CurrentSession.Instance?.ShowError(e.Message);
			return false;
		}
		OnSuccess?.Invoke();
		return true;
	}
}
