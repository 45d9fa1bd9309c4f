// Stand-in for the maker's UI framework (ACL.MUI.Components): a button that drops down a list to pick from, and a menu of actions.
using ACL.UI.Manager;
using ACL.UI.React;
using static ACL.MUI.DOM;

namespace ACL.MUI.Components;

/// <summary>Items shown under a group title in a picker.</summary>
public record DropdownPickerGroup<T>(string Title, T[] Items);

/// <summary>The items of several groups: a picker shows each group under its title.</summary>
public class DropdownPickerGroupCollection<T>(IEnumerable<DropdownPickerGroup<T>> groups) : IEnumerable<T>
{
	public DropdownPickerGroup<T>[] Groups { get; } = groups.ToArray();
	public IEnumerator<T> GetEnumerator() => Groups.SelectMany(g => g.Items).GetEnumerator();
	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public static class DropdownPickerComponent<T>
{
	/// <summary>An entry of a menu: its label and what a click on it does.</summary>
	public interface IOnClick
	{
		string Label { get; }
		bool IsEnabled { get; }
		void OnClick();
	}

	/// <summary>Runs <paramref name="action"/>; when <paramref name="download"/> is given, offers its content as a download.</summary>
	public class ActionWrapper(string label, Action? action, Func<object?>? download = null) : IOnClick
	{
		public string Label { get; } = label;
		public bool IsEnabled => true;
		public void OnClick()
		{
			action?.Invoke();
			if (download?.Invoke() is not IMimeContent content) return;
			using var stream = new MemoryStream();
			content.WriteTo(stream);
			CurrentSession.Instance?.Download(stream.ToArray(), content.MimeType, content.FileName);
		}
	}

	/// <summary>Sends the command that <paramref name="action"/> makes; shown greyed out while <paramref name="isEnabled"/> says no.</summary>
	public class CommandActionWrapper(string label, Func<CommandAction> action, Func<bool>? isEnabled = null) : IOnClick
	{
		public string Label { get; } = label;
		public bool IsEnabled => isEnabled?.Invoke() ?? true;
		public void OnClick() { if (IsEnabled) action().Execute(); }
	}

	class State { public object? Pending; public bool HasPending; }

	/// <summary>Shows <paramref name="value"/>; a click drops down <paramref name="items"/>, a click on one gives it to <paramref name="setValue"/>.</summary>
	public static VNode Use(string? value, IEnumerable<T> items, Func<T, VNode?> renderValue, Action<T> setValue,
		PopperComponent.Placement placement = PopperComponent.Placement.BottomStart, object? key = null, bool confirm = false) =>
		Render(value, items, renderValue, setValue, placement, confirm);

	/// <summary>As the other overload, for callers that name the parts title, renderItem and select.</summary>
	public static VNode Use(object? title, IEnumerable<T> items, Func<T, VNode?> renderItem, Action<T> select,
		PopperComponent.Placement placement = PopperComponent.Placement.BottomStart, object? key = null, bool confirm = false) =>
		Render(title?.ToString(), items, renderItem, select, placement, confirm);

	/// <summary>With <paramref name="confirm"/> a click only marks the item; the ✓ button then selects it.</summary>
	static VNode Render(string? title, IEnumerable<T> items, Func<T, VNode?> render, Action<T> select, PopperComponent.Placement placement, bool confirm)
	{
		var state = confirm ? ComponentStore.Get<State>(ComponentStore.Site(select, "dropdown")) : null;
		VNode Item(T item) => Div(ComponentStyles.DropdownItem, state?.HasPending == true && Equals(state.Pending, item) ? MarkerStyles.Selected : null, render(item))
			.WithOnClick(state == null ? () => select(item) : () => (state.Pending, state.HasPending) = (item, true));
		var list = items is DropdownPickerGroupCollection<T> groups
			? groups.Groups.Select(g => Fragment(Div(ComponentStyles.DropdownGroup, g.Title), g.Items.Select(Item)))
			: items.Select(Item);
		var picker = Menu(Text((title ?? "") + " ▾"), list, placement);
		return state is { HasPending: true }
			? Row(picker, IconButton(IconButtonType.Check, () => { state.HasPending = false; select((T)state.Pending!); }))
			: picker;
	}

	/// <summary>A ☰ button that drops down the entries; a click on one runs it.</summary>
	public static VNode HamburgerMenu(params IOnClick[] items) => HamburgerMenu(null, items);

	/// <summary>As <see cref="HamburgerMenu(IOnClick[])"/>, with <paramref name="button"/> in place of ☰ when given.</summary>
	public static VNode HamburgerMenu(VNode? button, IOnClick[] items) =>
		Menu(button ?? Text("☰"), items.Select(i => Div(ComponentStyles.DropdownItem, i.IsEnabled ? null : ComponentStyles.Disabled, i.Label).WithOnClick(i.IsEnabled ? i.OnClick : null)),
			PopperComponent.Placement.BottomEnd);

	/// <summary>A details element: the browser opens it; the render after a click closes it again.</summary>
	static VNode Menu(VNode button, IEnumerable<VNode> entries, PopperComponent.Placement placement) =>
		Element("details", ComponentStyles.Dropdown,
			Element("summary", ComponentStyles.DropdownButton, button),
			Div(ComponentStyles.Popper, BasicStyles.Card, entries).WithCustomStyle(PopperComponent.Css(placement) + ";max-height:20rem;overflow:auto"));
}
