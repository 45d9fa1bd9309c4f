// Stand-in for the maker's user management (ACL.ContextComponents.UserManagement.UI): a password input field.
using ACL.MUI.Form;
using ACL.UI.React;

namespace ACL.ContextComponents.UserManagement.UI;

/// <summary>A text field shown as a password input; starts empty.</summary>
public class PasswordField(Func<string?, ErroneousState>? validator = null) : EditField<string?>(() => null, s => s.Length == 0 ? null : s, validator)
{
	protected override VNode RenderInput(string? format = null) => MUI.DOM.Input(Value, SetText, "password");
}
