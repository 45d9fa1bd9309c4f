// Stand-in for the maker's UI framework (ACL.MUI.BasicStyles): the basic layout, card, text and control classes.
using ACL.CSS;
using ACL.UI.React;
using static ACL.MUI.DOM;

namespace ACL.MUI;

public class BasicStyles : NUI.Styles
{
	public static Style Row, Col, WrapRow, Button, IconButton, ButtonPrimary, ButtonSecondary, ButtonDelete, ButtonSuccess, ButtonOutline, ButtonSmall, ButtonDisabled,
		AlignItemsBaseline, AlignItemsCenter, Section, SectionWithoutMargin, ChildContainer, FloatRight, Underline, GoldenRodAlternating,
		Table, TableHeader, TableRow, TableCell, ErrorText, Field, Label, Modal, ModalBox, ModalHeader, Card, Input, Scroll, ScrollBody,
		CardChild, CardSubChild, CardHover, SelectableCardChild, SelectableCardSubChild, DangerText, SuccessText, InfoText, AttentionText, FlowText,
		TextOverflowEllipsis, TextOverflowMultiLine, W100, W50, W60, WidthFitContent, H1C, H2C, H3C, H6C,
		W1C, W2C, W3C, W4C, W5C, W6C, W7C, W8C, W9C, W10C, W11C, W12C, W13C, W14C, W15C, W17C, W18C, W20C, W22C, W24C, W28C, W30C, W35C, W45C;

	static BasicStyles() => RegisterStyles<BasicStyles>();

	public static Style ButtonOf(ButtonType type) => type switch
	{
		ButtonType.Delete or ButtonType.Danger or ButtonType.Destructive or ButtonType.Red or ButtonType.Error or ButtonType.NegativeButton or ButtonType.Negative or ButtonType.AddDanger or ButtonType.RemoveRed => ButtonDelete,
		ButtonType.Success or ButtonType.Positive or ButtonType.Confirm or ButtonType.Agreed or ButtonType.DarkGreen or ButtonType.Sucess or ButtonType.Accept => ButtonSuccess,
		ButtonType.Outlined or ButtonType.Outline or ButtonType.Text or ButtonType.Link or ButtonType.Barebone or ButtonType.Soft or ButtonType.Light or ButtonType.LightNeutral => ButtonOutline,
		ButtonType.Primary or ButtonType.Contained or ButtonType.Vibrant or ButtonType.Apply or ButtonType.Create or ButtonType.Add or ButtonType.Add2 or ButtonType.Action or ButtonType.Accent => ButtonPrimary,
		_ => ButtonSecondary
	};

	static Rule Card_(Style s, bool selectable, string pad) => Def(s, Css("border", "1px solid #ddd"), Css("border-radius", "6px"), Css("padding", pad), Css("margin", "0.25rem"), Css("background", "#fff"),
		selectable ? AndDef(":hover", Css("cursor", "pointer"), Css("background", "#f1f5f9")) : null, selectable ? AndDef(MarkerStyles.Selected, Css("border-color", "#0d6efd"), Css("background", "#e7f1ff")) : null);

	public Rule[] Rules => RuleSet(
		Def(Row, Css("display", "flex"), Css("flex-direction", "row"), Css("gap", "0.5rem"), Css("align-items", "center")),
		Def(WrapRow, Row, Css("flex-wrap", "wrap")),
		Def(Col, Css("display", "flex"), Css("flex-direction", "column"), Css("gap", "0.5rem")),
		Def(Button, Css("padding", "0.3rem 0.8rem"), Css("border-radius", "4px"), Css("border", "1px solid #ccc"), Css("cursor", "pointer"), Css("background", "#e9ecef")),
		Def(ButtonPrimary, Css("background", "#0d6efd"), Css("color", "#fff")),
		Def(ButtonDelete, Css("background", "#dc3545"), Css("color", "#fff")),
		Def(ButtonSuccess, Css("background", "#198754"), Css("color", "#fff")),
		Def(ButtonOutline, Css("background", "none"), Css("color", "#0d6efd")),
		Def(ButtonSmall, Css("padding", "0.1rem 0.4rem"), Css("font-size", "0.85em")),
		Def(ButtonDisabled, Css("opacity", "0.5"), Css("cursor", "not-allowed")),
		Def(IconButton, Css("border", "none"), Css("background", "none"), Css("cursor", "pointer")),
		Def(AlignItemsBaseline, Css("align-items", "baseline")),
		Def(AlignItemsCenter, Css("align-items", "center")),
		Def(Section, Css("margin", "0.5rem 0")),
		Def(ChildContainer, Css("margin-left", "1rem")),
		Def(FloatRight, Css("margin-left", "auto")),
		Def(Underline, Css("text-decoration", "underline")),
		Def(GoldenRodAlternating, DirectChildDef(":nth-child(even)", Css("background", "#fff8dc"))),
		Def(Table, Css("width", "100%"), Css("border-collapse", "collapse")),
		Def(TableRow, Css("cursor", "pointer")),
		Def(TableCell, Css("padding", "0.25rem 0.5rem"), Css("border-bottom", "1px solid #eee")),
		Def(ErrorText, Css("color", "#dc3545"), Css("font-size", "0.85em")),
		Def(Field, Css("display", "flex"), Css("flex-direction", "column"), Css("margin", "0.25rem")),
		Def(Label, Css("font-size", "0.85em"), Css("color", "#555")),
		Def(Input, Css("padding", "0.25rem 0.5rem"), Css("border", "1px solid #ccc"), Css("border-radius", "4px")),
		Def(Modal, Css("position", "fixed"), Css("inset", "0"), Css("background", "rgb(0 0 0 / 0.4)"), Css("display", "flex"), Css("align-items", "center"), Css("justify-content", "center"), Css("z-index", "100")),
		Def(ModalBox, Css("background", "#fff"), Css("border-radius", "6px"), Css("padding", "1rem"), Css("max-height", "90vh"), Css("overflow", "auto"), Css("min-width", "20rem")),
		Def(ModalHeader, Css("display", "flex"), Css("justify-content", "space-between"), Css("font-weight", "bold"), Css("margin-bottom", "0.5rem")),
		Def(Scroll, Css("display", "flex"), Css("flex-direction", "column"), Css("height", "100%"), Css("min-height", "0")),
		Def(ScrollBody, Css("overflow", "auto"), Css("flex", "1")),
		Card_(Card, false, "0.75rem"), Card_(CardChild, false, "0.5rem"), Card_(CardSubChild, false, "0.25rem"),
		Card_(SelectableCardChild, true, "0.5rem"), Card_(SelectableCardSubChild, true, "0.25rem"),
		Def(CardHover, AndDef(":hover", Css("background", "#f1f5f9"))),
		Def(DangerText, Css("color", "#dc3545")), Def(SuccessText, Css("color", "#198754")), Def(InfoText, Css("color", "#0d6efd")), Def(AttentionText, Css("color", "#fd7e14")),
		Def(FlowText, Css("overflow", "hidden"), Css("text-overflow", "ellipsis"), Css("white-space", "nowrap")),
		Def(TextOverflowEllipsis, Css("overflow", "hidden"), Css("text-overflow", "ellipsis"), Css("white-space", "nowrap")),
		Def(TextOverflowMultiLine, Css("overflow-wrap", "anywhere"), Css("white-space", "normal")),
		Def(W100, Css("width", "100%")), Def(W50, Css("width", "50%")), Def(W60, Css("width", "60%")), Def(WidthFitContent, Css("width", "fit-content")),
		Def(H1C, Css("height", "1rem")), Def(H2C, Css("height", "2rem")), Def(H3C, Css("height", "3rem")), Def(H6C, Css("height", "6rem")),
		typeof(BasicStyles).GetFields().Where(f => f.Name.Length > 2 && f.Name[0] == 'W' && f.Name[^1] == 'C' && char.IsDigit(f.Name[1]))
			.Select(f => Def((Style)f.GetValue(null)!, Css("width", f.Name[1..^1] + "rem"), Css("min-width", f.Name[1..^1] + "rem"))));
}
