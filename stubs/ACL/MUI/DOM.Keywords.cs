// Stand-in for the maker's UI framework (ACL.MUI.DOM): CSS keywords that style classes pass to the property functions by name.
namespace ACL.MUI;

public partial class DOM
{
	public const string absolute = "absolute", relative = "relative", center = "center", flex = "flex", hidden = "hidden", row = "row", ellipsis = "ellipsis",
		wrap = "wrap", nowrap = "nowrap", pointer = "pointer", none = "none", auto = "auto", uppercase = "uppercase", text = "text", overlay = "overlay",
		lightgray = "lightgray", bold = "bold", black = "black";
}
