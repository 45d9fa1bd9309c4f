// Stand-in for the maker's UI framework (ACL.MUI.Components): tabs; the selected one shows its content.
using System.Runtime.CompilerServices;
using ACL.UI.React;
using static ACL.MUI.DOM;

namespace ACL.MUI.Components;

public static class TabComponent
{
	/// <summary>A tab: its label, its content, an optional icon and count (shown when above 0), whether it is selected at first,
	/// and what happens when it is shown.</summary>
	public class TabItem
	{
		public string Label { get; }
		public Func<VNode?> Renderer { get; }
		public VNode? Icon { get; }
		public Func<int?>? Badge { get; }
		public bool IsDefault { get; }
		public Action? OnShow { get; }

		public TabItem(string label, Func<VNode?> renderer, Func<int?>? badge = null, bool isDefault = false, Action? onshow = null)
			: this(label, renderer, null, badge, isDefault, onshow) { }

		public TabItem(string label, Func<VNode?> renderer, VNode? icon, Func<int?>? badge, bool isDefault = false, Action? onshow = null) =>
			(Label, Renderer, Icon, Badge, IsDefault, OnShow) = (label, renderer, icon, badge, isDefault, onshow);
	}

	class State { public string? Selected; }

	static readonly ConditionalWeakTable<object, State> Owned = new();

	/// <summary>Tabs whose selection belongs to <paramref name="owner"/>.</summary>
	public static VNode Use(object owner, TabItem[] items) => Render(Owned.GetOrCreateValue(owner), items);

	/// <summary>Tabs whose selection is kept at this place of the tree.</summary>
	public static VNode Use(params TabItem[] items) => Render(ComponentStore.Get<State>(ComponentStore.Site(items.FirstOrDefault()?.Renderer, "tabs")), items);

	static VNode Render(State state, TabItem[] items)
	{
		if (items.Length == 0) return Fragment();
		var current = items.FirstOrDefault(i => i.Label == state.Selected);
		if (current == null) Select(current = items.FirstOrDefault(i => i.IsDefault) ?? items[0]);
		void Select(TabItem item)
		{
			state.Selected = item.Label;
			item.OnShow?.Invoke();
		}
		return Div(
			Div(ComponentStyles.Tabs, items.Select(i => Div(ComponentStyles.Tab, i == current ? ComponentStyles.TabSelected : null, i.Icon, Text(i.Label),
				i.Badge?.Invoke() is > 0 and var n ? Text(n, ComponentStyles.Badge) : null).WithOnClick(() => Select(i)))),
			Div(current.Renderer()));
	}
}
