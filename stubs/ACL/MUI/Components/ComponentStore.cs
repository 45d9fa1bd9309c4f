// Stand-in for the maker's UI framework (ACL.MUI.Components): the state of static Use(...) components, kept per session and place in the tree.
using System.Runtime.CompilerServices;
using ACL.UI.Manager;

namespace ACL.MUI.Components;

/// <summary>A component's state is found again by its call site (the method of a delegate the caller gives) and how often that site was
/// used before in the same render, so a row's component keeps its state while the rows stay in place. Outside a session one store serves all.</summary>
static class ComponentStore
{
	class Store
	{
		public readonly Dictionary<(object site, int n), object> States = new();
		public readonly Dictionary<object, int> Seen = new();
		public int Render = -1;
	}

	static readonly ConditionalWeakTable<object, Store> Stores = new();
	static readonly object NoSession = new();

	public static TState Get<TState>(object site) where TState : class, new()
	{
		var session = (object?)CurrentSession.Instance ?? NoSession;
		var store = Stores.GetOrCreateValue(session);
		lock (store)
		{
			var render = CurrentSession.Instance?.RenderCount ?? 0;
			if (store.Render != render) { store.Render = render; store.Seen.Clear(); }
			var n = session == NoSession ? 0 : (store.Seen[site] = store.Seen.GetValueOrDefault(site) + 1);
			if (!store.States.TryGetValue((site, n), out var state) || state is not TState typed)
				store.States[(site, n)] = typed = new TState();
			return typed;
		}
	}

	/// <summary>The call site of <paramref name="d"/>: its method (one per lambda in the source) and, when it is a method of a lasting object
	/// (not a closure made anew each render), that object too.</summary>
	public static object Site(Delegate? d, string fallback) => d == null ? fallback
		: d.Target is { } t && !t.GetType().Name.Contains('<') ? (t, d.Method) : d.Method;
}
