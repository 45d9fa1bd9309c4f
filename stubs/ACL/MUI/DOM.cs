// Stand-in for the maker's UI framework (ACL.MUI.DOM): element builders and CSS helpers, plain HTML.
using ACL.CSS;
using ACL.UI.React;

namespace ACL.MUI;

public static partial class DOM
{
	public enum ButtonType { Primary, Secondary, Delete, Danger, Success, Warning, Info, Light, Dark, Link, Default, Outline }
	public enum IconButtonType { Delete, Edit, Add, Close, Save, Cancel, Up, Down, Left, Right, Search, Info, Print, Copy, Refresh, Download, Upload, Check, Minus, Plus }

	public static VNode Element(string tag, params object?[] content) => new(tag, content);

	public static VNode Div(params object?[] content) => new("div", content);
	public static VNode Row(params object?[] content) => new VNode("div", content).WithStyle(BasicStyles.Row);
	public static VNode Col(params object?[] content) => new VNode("div", content).WithStyle(BasicStyles.Col);
	public static VNode Fragment(params object?[] content) => VNode.Fragment(content);
	public static VNode Text(string? text, params Style?[] styles) => new VNode("span", [text]).WithStyle(styles);
	public static VNode Text(object? text, params Style?[] styles) => Text(text?.ToString(), styles);

	public static VNode Button(string? text, Action? action, params Style?[] styles) => Button(text, ButtonType.Primary, action, styles);
	public static VNode Button(string? text, ButtonType type, Action? action, params Style?[] styles) =>
		new VNode("button", [text]).WithStyle(BasicStyles.Button).WithStyle(BasicStyles.ButtonOf(type)).WithStyle(styles).OnClick(action);
	public static VNode IconButton(IconButtonType type, Action? action, params Style?[] styles) =>
		new VNode("button", [IconText(type)]).WithAttribute("title", type.ToString()).WithStyle(BasicStyles.IconButton).WithStyle(styles).OnClick(action);

	static string IconText(IconButtonType type) => type switch
	{
		IconButtonType.Delete => "🗑", IconButtonType.Edit => "✎", IconButtonType.Add or IconButtonType.Plus => "+", IconButtonType.Close or IconButtonType.Cancel => "✕",
		IconButtonType.Save or IconButtonType.Check => "✓", IconButtonType.Up => "▲", IconButtonType.Down => "▼", IconButtonType.Left => "◀", IconButtonType.Right => "▶",
		IconButtonType.Minus => "−", _ => type.ToString()
	};

	/// <summary>A text input; <paramref name="onChange"/> gets the new text when the user leaves the field.</summary>
	public static VNode Input(string? value, Action<string>? onChange, string type = "text")
	{
		var node = new VNode("input").WithAttribute("type", type).WithAttribute("value", value ?? "");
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

	/// <summary>Fills the static <see cref="Style"/> fields of <typeparamref name="T"/> and keeps its rules for the page.</summary>
	public static void RegisterStyles<T>() => StyleRegistry.Register(typeof(T));
	public static Rule[] RuleSet(params object?[] rules) => Flatten(rules).ToArray();
	public static Rule[] GetRulesOfType(object styles) => StyleRegistry.RulesOf(styles);

	static IEnumerable<Rule> Flatten(IEnumerable<object?> items)
	{
		foreach (var item in items)
			if (item is Rule r) yield return r;
			else if (item is IEnumerable<Rule> many) foreach (var m in many) yield return m;
			else if (item is System.Collections.IEnumerable e and not string) foreach (var m in Flatten(e.Cast<object?>())) yield return m;
	}

	public static Rule Def(Style style, params Declaration?[] declarations) => Def(style.Selector, declarations);
	public static Rule Def(string selector, params Declaration?[] declarations) => new(selector, declarations.Where(d => d != null).ToArray()!);

	public static Declaration Css(string property, object? value) => new(property, value?.ToString() ?? "");
	public static Declaration Width(string value) => Css("width", value);
	public static Declaration Height(string value) => Css("height", value);
	public static Declaration TextAlign(string value) => Css("text-align", value);
}
