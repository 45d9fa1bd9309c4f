// Stand-in for the maker's UI framework (ACL.MUI.BasicStyles): the basic layout and control classes.
using ACL.CSS;
using ACL.UI.React;
using static ACL.MUI.DOM;

namespace ACL.MUI;

public class BasicStyles
{
	public static Style Row, Col, Button, IconButton, ButtonPrimary, ButtonSecondary, ButtonDelete, AlignItemsBaseline, Section,
		Table, TableHeader, TableRow, TableCell, Selected, ErrorText, Field, Label, Modal, Card;

	static BasicStyles() => RegisterStyles<BasicStyles>();

	public static Style ButtonOf(ButtonType type) => type switch
	{
		ButtonType.Delete or ButtonType.Danger => ButtonDelete,
		ButtonType.Primary => ButtonPrimary,
		_ => ButtonSecondary
	};

	public Rule[] Rules => RuleSet(
		Def(Row, Css("display", "flex"), Css("flex-direction", "row"), Css("gap", "0.5rem"), Css("align-items", "center"), Css("flex-wrap", "wrap")),
		Def(Col, Css("display", "flex"), Css("flex-direction", "column"), Css("gap", "0.5rem")),
		Def(Button, Css("padding", "0.3rem 0.8rem"), Css("border-radius", "4px"), Css("border", "1px solid #ccc"), Css("cursor", "pointer")),
		Def(ButtonPrimary, Css("background", "#0d6efd"), Css("color", "#fff")),
		Def(ButtonDelete, Css("background", "#dc3545"), Css("color", "#fff")),
		Def(IconButton, Css("border", "none"), Css("background", "none"), Css("cursor", "pointer")),
		Def(AlignItemsBaseline, Css("align-items", "baseline")),
		Def(Section, Css("margin", "0.5rem 0")),
		Def(Table, Css("width", "100%"), Css("border-collapse", "collapse")),
		Def(TableRow, Css("cursor", "pointer")),
		Def(TableCell, Css("padding", "0.25rem 0.5rem"), Css("border-bottom", "1px solid #eee")),
		Def(Selected, Css("background", "#e7f1ff")),
		Def(ErrorText, Css("color", "#dc3545"), Css("font-size", "0.85em")),
		Def(Field, Css("display", "flex"), Css("flex-direction", "column"), Css("margin", "0.25rem")),
		Def(Label, Css("font-size", "0.85em"), Css("color", "#555")),
		Def(Card, Css("border", "1px solid #ddd"), Css("border-radius", "6px"), Css("padding", "0.75rem")));
}
