// Stand-in for the maker's UI framework (ACL.MUI.MarkerStyles): marker classes that other rules refer to (selected, highlighted…).
using ACL.CSS;
using ACL.UI.React;
using static ACL.MUI.DOM;

namespace ACL.MUI;

public class MarkerStyles
{
	public static Style Selected, Highlighted, NotInteractable, Clickable;

	static MarkerStyles() => RegisterStyles<MarkerStyles>();

	public Rule[] Rules => RuleSet(
		Def(Selected, Css("background", "#e7f1ff")),
		Def(Highlighted, Css("outline", "2px solid #ffc107")),
		Def(NotInteractable, Css("pointer-events", "none"), Css("opacity", "0.6")),
		Def(Clickable, Css("cursor", "pointer")));
}
