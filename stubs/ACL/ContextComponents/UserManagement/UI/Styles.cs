// Stand-in for the maker's user management (ACL.ContextComponents.UserManagement.UI): the styles of its screens.
using ACL.CSS;
using ACL.UI.React;
using static ACL.MUI.DOM;

namespace ACL.ContextComponents.UserManagement.UI;

public class Styles
{
	public static Style Screen, Title, LoginBox, PermissionGrid, Hint;

	static Styles() => RegisterStyles<Styles>();

	public Rule[] Rules => RuleSet(
		Def(Screen, Css("display", "flex"), Css("flex-direction", "column"), Css("gap", "0.75rem"), Css("padding", "1rem")),
		Def(Title, Css("margin", "0 0 0.5rem 0")),
		Def(LoginBox, Css("max-width", "22rem"), Css("margin", "4rem auto"), Css("padding", "1.5rem"), Css("border", "1px solid #ddd"), Css("border-radius", "8px"),
			Css("display", "flex"), Css("flex-direction", "column"), Css("gap", "0.5rem")),
		Def(PermissionGrid, Css("display", "grid"), Css("grid-template-columns", "repeat(auto-fill, minmax(16rem, 1fr))"), Css("gap", "0.25rem 1rem")),
		Def(Hint, Css("color", "#555"), Css("font-size", "0.9em")));
}
