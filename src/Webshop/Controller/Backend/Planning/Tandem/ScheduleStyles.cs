/*
 * Declares shared style handles and their CSS rules for the planning views: utilization bars,
 * their overlay text, slot lists and location pills. The static constructor calls
 * DOM.RegisterStyles for this class, and .NET runs it before any static member is first used.
 * Rules pairs each handle with its declarations.
 */
using ACL.CSS;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.UI.React;
using BC.Location;
using static ACL.MUI.DOM;

namespace MainApp.Webshop.Controller.Backend.Planning.Tandem;

public class TandemStyles
{
	public static Style Bar, RedBar, OrangeBar, GreenBar, GrayBar, TextInBar;
	public static Style InputPadding, SkydivingSlotContainer, SkydivingSlot;
	public static Style LocationRow, ScheduledLocation, ScheduledLocationRow, UtilizationText;
	/// <summary>
	/// Shared by Bar and TextInBar so the overlaid count text spans exactly the bar's 6rem width.
	/// </summary>
	private static readonly string BarWidth = Unit.Rem(6);

	static TandemStyles()
	{
		DOM.RegisterStyles<TandemStyles>();
	}

	/// <summary>
	/// TextInBar is absolutely positioned, so Bar must keep position relative for the text to sit
	/// on the bar. The green and gray bars get only a height and colour here, because their widths
	/// are set per day as percentages when they are rendered.
	/// </summary>
	public Rule[] Rules
		=> DOM.RuleSet(
					   Bar.Def(Width(BarWidth), DOM.Height("1rem"), DOM.MarginLeft("1rem"), DOM.Position("relative")),
					   UtilizationText.Def(TextAlign("right"), PaddingRight("1rem")),
					   ScheduledLocation.Def(Overflow("visible"),
											 Padding("0.1rem"),
											 BorderRadius("0.25rem"),
											 MarginRight("0.1rem"),
											 MarginBottom("0.1rem")),
					   ScheduledLocationRow.Def(BasicStyles.FlexWrap, DOM.MarginLeft("1rem"), DOM.MarginTop("0.2rem")),
					   LocationRow.Def(MarginLeft("2rem")),
					   SkydivingSlotContainer.Def(MarginTop("1rem"), Overflow("auto"), Height("5rem"), FlexBasis("fit-content")),
					   SkydivingSlot.Def(BasicStyles.CardChild, Width("30rem")),
					   GrayBar.Def(DOM.Height("1rem"), BackgroundColor("gray")),
					   GreenBar.Def(DOM.Height("1rem"), BackgroundColor("green")),
					   RedBar.Def(DOM.Height("1rem"), BackgroundColor("red")),
					   OrangeBar.Def(DOM.Height("1rem"), BackgroundColor("orange")),
					   TextInBar.Def(Position("absolute"), Bottom("-0.1rem"), Color("white"), Width(BarWidth)),
					   InputPadding.Def(Padding("0.5rem 0 0 0 ")));
}
