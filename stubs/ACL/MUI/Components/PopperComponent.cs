// Stand-in for the maker's UI framework (ACL.MUI.Components): content shown next to a reference element.
using ACL.UI.React;
using static ACL.MUI.DOM;

namespace ACL.MUI.Components;

public static class PopperComponent
{
	public enum Placement
	{
		Bottom, BottomStart, BottomEnd, Top, TopStart, TopEnd, Left, LeftStart, LeftEnd, Right, RightStart, RightEnd,
		BOTTOMSTART = BottomStart, bottom_end = BottomEnd
	}

	/// <summary>Renders <paramref name="reference"/> with <paramref name="popper"/> (when not null) placed beside it; the caller keeps whether it shows.</summary>
	public static VNode Use(VNode reference, VNode? popper, Placement placement = Placement.BottomStart) =>
		Div(ComponentStyles.Anchor, reference, popper == null ? null : Div(ComponentStyles.Popper, popper).WithCustomStyle(Css(placement)));

	/// <summary>The CSS that puts an absolutely placed box at <paramref name="placement"/> of its relatively placed parent.</summary>
	internal static string Css(Placement placement)
	{
		var (side, vertical) = placement switch
		{
			<= Placement.BottomEnd => ("top:100%", true),
			<= Placement.TopEnd => ("bottom:100%", true),
			<= Placement.LeftEnd => ("right:100%", false),
			_ => ("left:100%", false)
		};
		var align = ((int)placement % 3) switch
		{
			1 => vertical ? "left:0" : "top:0",
			2 => vertical ? "right:0" : "bottom:0",
			_ => vertical ? "left:50%;transform:translateX(-50%)" : "top:50%;transform:translateY(-50%)"
		};
		return side + ";" + align;
	}
}
