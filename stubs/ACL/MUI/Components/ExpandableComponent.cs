// Stand-in for the maker's UI framework (ACL.MUI.Components): a title that shows or hides its content, and a long text shown shortened.
using ACL.UI.React;
using static ACL.MUI.DOM;

namespace ACL.MUI.Components;

public static class ExpandableComponent
{
	class State { public bool IsOpen; }

	/// <summary>A click on <paramref name="title"/> shows or hides what <paramref name="GetChildren"/> renders.</summary>
	public static VNode Use(VNode title, Func<VNode?> GetChildren)
	{
		var s = ComponentStore.Get<State>(ComponentStore.Site(GetChildren, "expandable"));
		return Div(Div(ComponentStyles.Expander, Text(s.IsOpen ? "▼" : "▶"), title).WithOnClick(() => s.IsOpen = !s.IsOpen), s.IsOpen ? GetChildren() : null);
	}
}

public static class ExpandableTextComponent
{
	const int ShortLength = 80;

	class State { public bool IsOpen; }

	/// <summary>Shows <paramref name="text"/>; a long one first shortened, a click shows all (and shortens again).</summary>
	public static VNode Use(string? text, Style? style = null)
	{
		if (string.IsNullOrEmpty(text) || text.Length <= ShortLength) return Text(text, style);
		var s = ComponentStore.Get<State>("expandable-text:" + text);
		return Text(s.IsOpen ? text + " ▲" : text[..ShortLength] + "… ▼", style).WithAttribute("title", text).WithOnClick(() => s.IsOpen = !s.IsOpen);
	}
}
