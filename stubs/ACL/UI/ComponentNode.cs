// Stand-in for the maker's UI framework (ACL.UI.React): a node whose state object lasts from one render to the next.
namespace ACL.UI.React;

/// <summary>Renders <paramref name="render"/> with the state kept for this place in the tree (or for <paramref name="key"/>) in the session.</summary>
public class ComponentNode<TState> : VNode where TState : class, new()
{
	public ComponentNode(Func<TState, VNode?> render, object? key = null) : base("")
	{
		var state = MUI.Components.ComponentStore.Get<TState>(key ?? MUI.Components.ComponentStore.Site(render, typeof(TState).FullName!));
		if (render(state) is { } node) Children.Add(node);
	}
}
