/*
 * Declares named style handles for the half-sheet view and the CSS rules bound to them. The static
 * constructor hands the class to DOM.RegisterStyles, and the Rules property pairs each handle with
 * its declarations.
 */
using ACL.CSS;
using ACL.MUI;
using Style = ACL.UI.React.Style;

namespace MainApp.Manifest.Controller.Backend.HalfSheetView;

class HalfSheetStyles
{
	public static Style
		ScrollableColContainer,
		ScrollableCol,
		NeedsClass,
		UsedBooking,
		HalfSheetRemoveButton,
		IdCheck,
		PhotoVideoOption,
		PhotoVideoTitle;

	/// <summary>
	/// A static constructor runs before any static field is first read, so registration happens
	/// before any handle is used.
	/// </summary>
	static HalfSheetStyles()
	{
		DOM.RegisterStyles<HalfSheetStyles>();
	}

	/// <summary>
	/// In PhotoVideoOption, the two AndDef entries add rules that apply when the Selected or
	/// NotInteractable marker is also present. They replace the grey background with darkgreen or
	/// lightgray, and NotInteractable also resets the cursor.
	/// </summary>
	public Rule[] Rules => DOM.RuleSet(
		DOM.Def(ScrollableColContainer, Styles.H100, DOM.Display("flex"), DOM.FlexDirection("column")),
		DOM.Def(ScrollableCol, DOM.Overflow("auto"), BasicStyles.W20C),
		DOM.Def(NeedsClass, DOM.BackgroundColor("#ff9245"), DOM.PaddingLeft("0.25rem"), DOM.PaddingRight("0.25rem"), DOM.BorderRadius("0.25rem")),
		DOM.Def(UsedBooking, DOM.TextDecoration("line-through")),
		DOM.Def(HalfSheetRemoveButton, DOM.Height("fit-content")),
		DOM.Def(IdCheck, DOM.MarginLeft("auto")),
		DOM.Def(PhotoVideoOption,
			DOM.BackgroundColor("#7e7e7f"),
			DOM.Padding("0.5rem"),
			DOM.MarginLeft("0.5rem"),
			DOM.MarginBottom("0.5rem"),
			DOM.Width("4rem"),
			DOM.Display("flex"),
			DOM.FlexDirection("column"),
			DOM.AlignItems("center"),
			DOM.BorderRadius("0.25rem"),
			DOM.Color("white"),
			DOM.Cursor("pointer"),
			DOM.AndDef(MarkerStyles.Selected, DOM.BackgroundColor("darkgreen"), DOM.BorderColor("darkgreen")),
			DOM.AndDef(MarkerStyles.NotInteractable, DOM.BackgroundColor("lightgray"), DOM.BorderColor("lightgray"), DOM.Cursor("default"))),
		DOM.Def(PhotoVideoTitle, DOM.Width("7rem"), DOM.MarginBottom("0.2rem"))
	);
}
