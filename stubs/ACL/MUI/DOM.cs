// Stand-in for the maker's UI framework (ACL.MUI.DOM): element builders and CSS helpers, plain HTML.
using ACL.CSS;
using ACL.UI.React;

namespace ACL.MUI;

/// <summary>The element and CSS builders; <c>ACL.CSS.DOM</c> and <c>ACL.UI.React.DOM</c> reach the same members.</summary>
public partial class DOM
{
	protected DOM() { }

	public enum ButtonType { Primary, Secondary, Tertiary, Ternary, Default, Normal, Danger, Delete, Destructive, Red, Error, NegativeButton, Negative, AddDanger, DisabledDelete, RemoveRed,
		Success, Sucess, Positive, Confirm, Agreed, DarkGreen, Accept, Warning, Orange, OrangeFilled, Info, Light, LightNeutral, Neutral, Grey, Gray, Dark, Link, Text, Outline, Outlined,
		Contained, Soft, TonalButton, Barebone, Mini, Cancel, Discarding, Standby, Close, Abort, Clear, Reset, Apply, Create, Add, Add2, Action, Accent, Alternative, Vibrant, Cool, FilledMinus, Touchpoint, Touchdown, primary = Primary, secondary = Secondary, success = Success }
	public enum IconButtonType { Delete, DeleteOutline, Trash, Remove, RemoveRed, @RemoveXmark, Cross, Clear, Close, CloseSubChild, Cancel, EscapeKey, Edit, Modify, Add, AddBlankPage, Create, NewSubChild, Plus, Minus,
		Duplicate, Copy, ContentCopy, Apply, Ok, Save, Check, Reset, Refresh, Up, Down, Left, Right, ChevronLeft, ChevronRight, IconGoLeft, IconGoRight, Forward, Search, Info, Print, Download, Upload, x = Close }
	public enum Size { Normal, Mini, Small, Medium, Large, small = Small }
	public enum ModalSize { Small, Medium, Large, ExtraLarge }
	public enum TimeDisplayModes { Minutes, MinutesFirst, ExactDuration, RelativeDaysHoursMinutes }

	static DOM() => StyleRegistry.RegisterAll();

	public static VNode Element(string tag, params object?[] content) => new(tag, content);
	public static VNode Div(params object?[] content) => new("div", content);
	public static VNode Div(Style? style, Delegate? onclick, params object?[] content) => new VNode("div", [style, onclick, .. content ?? []]);
	public static VNode Row(params object?[] content) => new VNode("div", content).WithStyle(BasicStyles.Row);
	public static VNode WrappingRow(params object?[] content) => new VNode("div", content).WithStyle(BasicStyles.WrapRow);
	public static VNode Col(params object?[] content) => new VNode("div", content).WithStyle(BasicStyles.Col);
	/// <summary>A row or column with a style and its children as one list (as a collection expression gives them).</summary>
	public static VNode Row(Style? style, VNode?[]? content) => new VNode("div", [style, .. content ?? []]).WithStyle(BasicStyles.Row);
	public static VNode Col(Style? style, VNode?[]? content) => new VNode("div", [style, .. content ?? []]).WithStyle(BasicStyles.Col);
	/// <summary>A div with a style and its children as one list (a collection expression; generic, so that <c>Div(style, null)</c> stays the styled div).</summary>
	public static VNode Div<TNode>(Style? style, TNode?[] content) where TNode : VNode => new VNode("div", [style, .. content]);
	/// <summary>A row of the items, each rendered by <paramref name="render"/>.</summary>
	public static VNode Row<T>(IEnumerable<T>? items, Func<T, VNode?> render) => Row((items ?? []).Select(render).ToArray<object?>());
	public static VNode Fragment(params object?[] content) => VNode.Fragment(content);

	/// <summary>The text a reader sees for a value (translated strings give their current language through ToString).</summary>
	internal static string? Str(object? text) => text?.ToString();
	/// <summary>A node stays a child; anything else becomes its text.</summary>
	internal static object? Item(object? text) => text is VNode ? text : Str(text);
	public static VNode Text(object? text, Style? style = null, Action? onClick = null) => new VNode("span", [Item(text)]).WithStyle(style).WithOnClick(onClick);
	public static VNode Text(object? text, Action? onClick, Style? style = null) => Text(text, style, onClick);
	public static VNode Text(object? text, params Style?[] styles) => new VNode("span", [Item(text)]).WithStyle(styles);
	/// <summary>The text in the form that <paramref name="render"/> gives it, e.g. <c>Text(error, DangerText)</c>.</summary>
	public static VNode Text(object? text, Func<object?, VNode> render) => render(text);

	/// <summary>A text input; <paramref name="onChange"/> gets the new text when the user leaves the field.</summary>
	public static VNode Input(string? value, Action<string>? onChange, string type = "text")
	{
		var node = new VNode("input").WithAttribute("type", type).WithAttribute("value", value ?? "").WithStyle(BasicStyles.Input);
		node.Change = onChange;
		return node;
	}

	public static VNode CheckBox(bool value, Action<bool>? onChange, string? label = null)
	{
		var box = new VNode("input").WithAttribute("type", "checkbox");
		if (value) box.WithAttribute("checked");
		if (onChange != null) box.Change = v => onChange(v is "true" or "on");
		return label == null ? box : new VNode("label", [box, " ", label]);
	}

	// ---- styles ----

	/// <summary>Fills the static <see cref="Style"/> fields of <typeparamref name="T"/> and keeps its rules for the page (<paramref name="instance"/> gives them when T has no plain constructor).</summary>
	public static void RegisterStyles<T>(object? instance = null)
	{
		StyleRegistry.Register(typeof(T));
		if (instance != null) StyleRegistry.RulesOf(instance);
	}
	public static Rule[] RuleSet(params object?[] rules) => Flatten(rules).ToArray();
	public static Rule[] GetRulesOfType(object styles) => styles is StylesBase sb ? sb.GetRules() : StyleRegistry.RulesOf(styles);

	static IEnumerable<Rule> Flatten(IEnumerable<object?> items)
	{
		foreach (var item in items)
			if (item is Rule r) yield return r;
			else if (item is System.Collections.IEnumerable e and not string) foreach (var m in Flatten(e.Cast<object?>())) yield return m;
	}

	/// <summary>A rule: declarations, styles to take over and nested rules (<c>&amp;</c> stands for this selector).</summary>
	public static Rule Def(Style style, params object?[] items) => Def(style.Selector, items);
	/// <summary>A rule for the selector of the rule it is nested in (or a mixin for <c>Def</c>s that include it).</summary>
	public static Rule Def(Declaration first, params object?[] items) => Def("&", [first, .. items]);
	public static Rule Def(string selector, params object?[] items)
	{
		var flat = Items(items).ToList();
		return StyleRegistry.Define(new(selector, flat.OfType<Declaration>().ToArray())
		{
			Includes = flat.OfType<Style>().ToArray(),
			Children = flat.OfType<Rule>().Select(c => Nest(selector, c)).ToArray()
		});
	}
	static IEnumerable<object> Items(IEnumerable<object?> items)
	{
		foreach (var item in items)
			if (item is Declaration or Style or Rule) yield return item;
			else if (item is System.Collections.IEnumerable e and not string) foreach (var m in Items(e.Cast<object?>())) yield return m;
	}
	static Rule Nest(string parent, Rule child)
	{
		var sel = string.Join(",", parent.Split(',').Select(p => child.Selector.Contains('&') ? child.Selector.Replace("&", p.Trim()) : p.Trim() + " " + child.Selector));
		return StyleRegistry.Define(child with { Selector = sel, Children = child.Children.Select(c => Nest(sel, c with { Selector = c.Selector.Replace(child.Selector, "&") })).ToArray() });
	}
	/// <summary>A rule for this element when it also matches <paramref name="selector"/> (<c>:hover</c>, a marker style…).</summary>
	public static Rule AndDef(string selector, params object?[] items) => Def("&" + selector, items);
	public static Rule AndDef(Style style, params object?[] items) => Def("&" + style.Selector, items);
	public static Rule DirectChildDef(string selector, params object?[] items) => Def("&>" + selector, items);
	public static Rule DirectChildDef(Style style, params object?[] items) => Def("&>" + style.Selector, items);
	public static Rule ChildDef(string selector, params object?[] items) => Def("& " + selector, items);
	public static Rule ChildDef(Style style, params object?[] items) => Def("& " + style.Selector, items);
	/// <summary>An <c>@keyframes</c> block named after <paramref name="name"/>, made of rules such as <c>Def("50%", …)</c>.</summary>
	public static Rule Keyframes(object name, params Rule[] frames) => new("@keyframes " + name, [], $"@keyframes {name}{{{Rule.ToCSS(frames)}}}");
}

