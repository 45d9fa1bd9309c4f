// Stand-in for the maker's UI framework (ACL.MUI.Components.Search): a search field whose matches drop down to be picked.
using ACL.UI.React;
using static ACL.MUI.DOM;
using Texts = ACL.MUI.T;

namespace ACL.MUI.Components.Search;

public static class DropdownSearchComponent<T>
{
	const int MaxResults = 20;

	class State { public string Query = ""; }

	/// <summary>A search field labelled <paramref name="label"/>; <paramref name="search"/> gives the matches of the text typed, a click on one
	/// gives it to <paramref name="select"/> and empties the field.</summary>
	public static VNode Use(string? label, Func<string, IEnumerable<T>> search, Func<T, VNode?> renderResult, Action<T> select,
		PopperComponent.Placement placement = PopperComponent.Placement.BottomStart) =>
		Render(label, search, renderResult, select, placement);

	/// <summary>As the other overload, over <paramref name="items"/>: those for which <paramref name="matches"/>(item, text) holds.</summary>
	public static VNode Use(string? label, IEnumerable<T> items, Func<T, string, bool> matches, Func<T, VNode?> render, Action<T> select,
		PopperComponent.Placement placement = PopperComponent.Placement.BottomStart) =>
		Render(label, q => items.Where(i => matches(i, q)), render, select, placement);

	static VNode Render(string? label, Func<string, IEnumerable<T>> search, Func<T, VNode?> render, Action<T> select, PopperComponent.Placement placement)
	{
		var s = ComponentStore.Get<State>(ComponentStore.Site(select, "search"));
		var results = s.Query.Length == 0 ? [] : search(s.Query).Take(MaxResults + 1).ToArray();
		return PopperComponent.Use(
			Input(s.Query, q => s.Query = q.Trim()).WithAttribute("placeholder", label ?? Texts.Search).WithAttribute("title", label ?? Texts.Search),
			s.Query.Length == 0 ? null : Div(BasicStyles.Card,
				results.Length == 0 ? Text(Texts.Tr("No matches", "Keine Treffer")) : null,
				results.Take(MaxResults).Select(r => Div(ComponentStyles.DropdownItem, render(r)).WithOnClick(() => { s.Query = ""; select(r); })),
				results.Length > MaxResults ? Text("…") : null,
				Div(ComponentStyles.DropdownItem, Texts.Cancel).WithOnClick(() => s.Query = "")).WithCustomStyle("max-height:20rem;overflow:auto"),
			placement);
	}
}
