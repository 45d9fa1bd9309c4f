// Stand-in for the maker's UI framework (ACL.MUI.Components): a list shown one page at a time, with buttons to turn the pages.
using ACL.UI.React;
using static ACL.MUI.DOM;

namespace ACL.MUI.Components;

public static class PagerComponent<T>
{
	class State { public int Page; }

	/// <summary>The first <paramref name="count"/> of <paramref name="items"/>, <paramref name="pageSize"/> per page; the page is kept per <paramref name="key"/> (else per place in the tree).</summary>
	public static VNode Use(IEnumerable<T> items, int count, int pageSize = 20, Func<T, VNode?>? render = null, object? key = null)
	{
		var state = ComponentStore.Get<State>(key ?? ComponentStore.Site(render, "pager"));
		var pages = Math.Max(1, (count + pageSize - 1) / Math.Max(pageSize, 1));
		state.Page = Math.Clamp(state.Page, 0, pages - 1);
		return Div(
			Fragment(items.Take(count).Skip(state.Page * pageSize).Take(pageSize).Select(i => render?.Invoke(i) ?? Text(i?.ToString()))),
			pages < 2 ? null : Row(BasicStyles.AlignItemsBaseline,
				IconButton(IconButtonType.Left, () => state.Page--, enabled: state.Page > 0),
				Text($"{state.Page + 1} / {pages}"),
				IconButton(IconButtonType.Right, () => state.Page++, enabled: state.Page < pages - 1)));
	}
}
