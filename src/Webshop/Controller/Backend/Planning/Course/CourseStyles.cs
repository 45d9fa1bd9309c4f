/*
 * Defines the CSS for the course planning views: bars, form cards, a delete mark, and a course
 * list where overbooked availability turns red.
 */
using ACL.CSS;
using ACL.UI.React;
using static ACL.MUI.DOM;
using static ACL.MUI.BasicStyles;
using static ACL.NUI.Styles;
using static MainApp.Webshop.Controller.Backend.Planning.Tunnel.TunnelStyles;

namespace MainApp.Webshop.Controller.Backend.Planning.Course;

public class CourseStyles
{
	/// <summary>
	/// These are set when the static constructor registers this class, and are then used as class
	/// names.
	/// </summary>
	public static Style CourseBar, Text, CourseFormCard, DeleteButton, CourseList, CourseListTitle, CourseAvailability, CourseOverbooked;

	private static readonly string BarWidth = Unit.Rem(6), OverbookedColor = "red";

	/// <summary>
	/// The nested rules style titles and availability only as direct children of a course list, and
	/// apply the red colour only to overbooked elements inside availability.
	/// </summary>
	public Rule[] Rules => RuleSet(
		Def(CourseBar, Width(BarWidth), Height("1rem"), MarginLeft("1rem"), Position("relative"), BackgroundColor("gray")),
		Def(Text, PaddingLeft("0.5rem"), Width("8rem"), PaddingTop("1.45rem"), LineHeight("1.4"), Height("3rem")),
		Def(CourseFormCard, ActiveDayEdit, MT8, HFit, P2),
		Def(DeleteButton, Color("red"), Width("1rem"), PaddingTop("1.2rem"),  PaddingLeft("0.5rem"), FontSize("1.2rem"), FontWeight("800")),
		Def(CourseList, FontSize("1.2rem"), MarginTop("1rem"),LineHeight("3rem"),
				Def($"& > .{CourseListTitle}", MarginRight("1rem"), MarginLeft("0.5rem"), Width("10rem")),
				Def($"& > .{CourseAvailability}", Def($"& .{CourseOverbooked}", Color(OverbookedColor)))
			));

	/// <summary>
	/// Runs on first use of the class, so the style fields are set before anything reads them.
	/// </summary>
	static CourseStyles() => DOM.RegisterStyles<CourseStyles>();
}
