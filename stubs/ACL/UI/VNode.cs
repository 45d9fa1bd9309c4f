// Stand-in for the maker's UI framework (ACL.UI.React): a virtual DOM node, rendered to plain HTML by the web host.
using System.Net;
using System.Text;

namespace ACL.UI.React
{
	/// <summary>One element (or text, or fragment) of a session's rendered tree.</summary>
	public class VNode
	{
		public string? Tag { get; internal set; }
		public string? Text { get; internal set; }
		public IList<VNode> Children { get; } = new List<VNode>();
		public List<Style> Styles { get; } = new();
		public Dictionary<string, string?> Attributes { get; } = new();
		public string? CustomStyle { get; private set; }
		public string? Key { get; private set; }
		public Action? Click { get => Acted(click); private set => click = value; }
		public Action<string>? Change { get => Acted(change); internal set => change = value; }
		public Action<byte[], string>? Upload { get => Acted(upload); internal set => upload = value; }
		public Action? FocusIn { get; private set; }
		public Action? FocusOut { get; private set; }
		/// <summary>Keys pressed in this element (the page posts those its <see cref="KeyFilter"/> lets through), and a click that wants the modifier keys.</summary>
		public Action<KeyInfo>? KeyDown { get => Acted(keyDown); private set => keyDown = value; }
		public JSFunc? KeyFilter { get; private set; }
		public Action<KeyInfo>? ExtendedClick { get => Acted(extendedClick); private set => extendedClick = value; }
		Action? click;
		Action<string>? change;
		Action<byte[], string>? upload;
		Action<KeyInfo>? keyDown, extendedClick;
		/// <summary>A handler as the page calls it: the user acts (<see cref="Manager.CurrentSession.UserActions"/>), then it runs.</summary>
		static Action? Acted(Action? a) => a == null ? null : () => { Manager.CurrentSession.UserActions.Value++; a(); };
		static Action<T>? Acted<T>(Action<T>? a) => a == null ? null : v => { Manager.CurrentSession.UserActions.Value++; a(v); };
		static Action<T1, T2>? Acted<T1, T2>(Action<T1, T2>? a) => a == null ? null : (x, y) => { Manager.CurrentSession.UserActions.Value++; a(x, y); };
		/// <summary>Markup written as it is (RawCode, SVG icons).</summary>
		public string? RawHtml { get; private set; }

		public VNode(string? tag, IEnumerable<object?>? content = null)
		{
			Tag = tag;
			if (content != null) Add(content);
		}

		/// <summary>An element of a kind: inputs get their type attribute.</summary>
		public VNode(VNodeType type) : this(type switch { VNodeType.Text => "span", VNodeType.Input or VNodeType.Search or VNodeType.Password => "input", _ => type.ToString().ToLowerInvariant() })
		{
			if (Tag == "input") WithAttribute("type", type == VNodeType.Input ? "text" : type.ToString().ToLowerInvariant());
		}

		/// <summary>The kind of element, as the builders made it.</summary>
		public VNodeType NodeType => Tag switch
		{
			"input" => Attributes.GetValueOrDefault("type") switch { "search" => VNodeType.Search, "password" => VNodeType.Password, _ => VNodeType.Input },
			"span" or null => VNodeType.Text,
			_ => Enum.TryParse<VNodeType>(Tag, true, out var t) ? t : VNodeType.Div
		};

		/// <summary>How the element takes part in input; clickable ones show so.</summary>
		public InputMode InputMode
		{
			get => Attributes.ContainsKey("role") ? InputMode.IsClickable : InputMode.None;
			set { if (value == InputMode.IsClickable) WithAttribute("role", "button").WithCustomStyle("cursor:pointer"); else Attributes.Remove("role"); }
		}

		public static VNode FromText(string? text) => new(null) { Text = text ?? "" };
		public static VNode Fragment(IEnumerable<object?> content) => new("", content);

		/// <summary>Adds children and styles: a <see cref="VNode"/>, a <see cref="Style"/>, a string (text), or a sequence of these.</summary>
		public VNode Add(IEnumerable<object?> content)
		{
			foreach (var item in content)
				switch (item)
				{
					case null: break;
					case VNode node: Children.Add(node); break;
					case Style style: Styles.Add(style); break;
					case string text: Children.Add(FromText(text)); break;
					// a CSS declaration maker given where a style class is meant (FlexWrap under `using static BasicStyles, DOM`): its style class
					case Func<object?, CSS.Declaration> css when typeof(NUI.Styles).GetField(css.Method.Name)?.GetValue(null) is Style style: Styles.Add(style); break;
					case Action click: Click = click; break;
					case Delegate d when d.Method.GetParameters().Length == 0: Click = () => Result(d.DynamicInvoke()); break;
					case System.Collections.IEnumerable many: Add(many.Cast<object?>()); break;
					default: Children.Add(FromText(item.ToString())); break;
				}
			return this;
		}

		public VNode With(params object?[] content) => Add(content);
		/// <summary>A click offers the content as a download, after the click action that the node has (a print that is recorded).</summary>
		public VNode WithContent(Func<IMimeContent?>? content) => WithDownload(Click, content);
		VNode WithDownload(Action? click, Func<IMimeContent?>? content) => WithOnClick(content == null ? click : () =>
		{
			click?.Invoke();
			if (content() is not { } c) return;
			using var stream = new MemoryStream();
			c.WriteTo(stream);
			Manager.CurrentSession.Instance?.Download(stream.ToArray(), c.MimeType, c.FileName);
		});
		/// <summary>The same for a getter typed <c>object</c> (reports hand their content on so); it gives an <see cref="IMimeContent"/>.</summary>
		public VNode WithContent(Func<object?>? content) => WithContent(content == null ? null : () => (IMimeContent?)content());
		public VNode WithOnKey(Action<KeyInfo>? onKey) { KeyDown = onKey; return this; }
		public VNode WithOnKeyFilter(JSFunc? filter) { KeyFilter = filter; return this; }
		/// <summary>A click whose command depends on the modifier keys held (shift copies instead of moving…).</summary>
		public VNode WithExtendedClick(Func<KeyInfo, MUI.CommandAction?>? click) { ExtendedClick = click == null ? null : k => click(k)?.Execute(); return this; }
		internal VNode AddStyle(Style? style) { if (style != null) Styles.Add(style); return this; }
		public VNode AndStyle(Style? style) => AddStyle(style);
		object? onClick;
		/// <summary>The click handler: an action, or a function whose result, when it is a command action, is executed.</summary>
		public object? OnClick
		{
			get => onClick;
			set
			{
				onClick = value;
				Click = value switch
				{
					null => null,
					Action a => a,
					Delegate d when d.Method.GetParameters().Length == 0 => () => Result(d.DynamicInvoke()),
					_ => throw new ArgumentException("not a click handler: " + value.GetType().Name)
				};
			}
		}
		public VNode WithOnClick(Action? click) { OnClick = click; return this; }
		public VNode WithOnClick(Func<object?>? click) { OnClick = click; return this; }
		static void Result(object? result) { if (result is ACL.MUI.CommandAction c) c.Execute(); }
		public VNode WithOnFocusIn(Action? action) { FocusIn = action; return this; }
		public VNode WithOnFocusIn(Func<bool>? action) => WithOnFocusIn(action == null ? null : () => { action(); });
		/// <summary>Runs the script that <paramref name="js"/> gives in the browser when the element is clicked.</summary>
		public VNode WithRunJS(Func<string?> js) => WithAttribute("onclick", js());
		public VNode WithOnFocusOut(Action? action) { FocusOut = action; return this; }
		public VNode WithOnFocusOut(Func<bool>? action) => WithOnFocusOut(action == null ? null : () => { action(); });
		public VNode WithTooltip(object? text) => WithAttribute("title", text?.ToString());
		/// <summary>An input that reports every keystroke, not only when the user leaves it.</summary>
		public VNode WithNotify() => WithAttribute("data-notify");
		public VNode WithPassword() => WithAttribute("type", "password");
		public VNode WithRawHtml(string? html) { RawHtml = html; return this; }
		public VNode WithCustomAttributes(params string[] names)
		{
			foreach (var name in names) Attributes[name] = "";
			return this;
		}
		public VNode WithKey(object? key) { Key = key?.ToString(); return this; }
		public VNode WithCustomStyle(string? css) { CustomStyle = CustomStyle == null ? css : CustomStyle + ";" + css; return this; }
		public VNode WithAttribute(string name, string? value = "") { Attributes[name] = value; return this; }

		public static implicit operator VNode(string? text) => FromText(text);

		/// <summary>The text of this node and its children, as a reader sees it.</summary>
		public string InnerText => Text ?? string.Concat(Children.Select(c => c.InnerText));

		public override string ToString() => InnerText;
	}

	/// <summary>A key the page posts back: its code (<see cref="Keys"/>) and the modifiers; a handler sets <see cref="Handled"/> when it used the key.</summary>
	public class KeyInfo
	{
		public System.Windows.Forms.Keys Key { get; init; }
		public bool Shift { get; init; }
		public bool Control { get; init; }
		public bool Alt { get; init; }
		public bool Handled { get; set; }
		/// <summary>From the page's value "keyCode,shift,ctrl,alt" (1/0).</summary>
		public static KeyInfo Parse(string? value)
		{
			var p = (value ?? "").Split(',');
			bool F(int i) => p.Length > i && p[i] == "1";
			return new() { Key = (System.Windows.Forms.Keys)(int.TryParse(p[0], out var k) ? k : 0), Shift = F(1), Control = F(2), Alt = F(3) };
		}
	}

	/// <summary>A JavaScript function the page runs (a key filter gets keyCode and down, and says whether to post the key).</summary>
	public record JSFunc(string Code);

	/// <summary>The kinds of element (the numbers are the maker's: 10 is a text input).</summary>
	public enum VNodeType { Text, Div, Span, Button, Label, Table, Row, Cell, Image, Link, Input = 10, Search, Password, Select, Option, TextArea }

	public enum InputMode { None, IsClickable }

	/// <summary>Renders a tree to HTML; every handler gets an id for this render.</summary>
	public class HtmlRenderer
	{
		readonly StringBuilder Html = new();
		public Dictionary<string, Delegate> Handlers { get; } = new();

		public string Render(VNode? node)
		{
			Html.Clear();
			Handlers.Clear();
			Write(node);
			return Html.ToString();
		}

		string Register(Delegate handler)
		{
			var id = "h" + Handlers.Count;
			Handlers[id] = handler;
			return id;
		}

		void Write(VNode? node)
		{
			if (node == null) return;
			if (node.Text != null && node.Tag == null) { Html.Append(WebUtility.HtmlEncode(node.Text)); return; }
			if (string.IsNullOrEmpty(node.Tag)) { foreach (var c in node.Children) Write(c); return; }
			Html.Append('<').Append(node.Tag);
			var classes = string.Join(' ', node.Styles.Where(s => s != null).SelectMany(s => s.ClassNames).Distinct());
			if (classes.Length > 0) Html.Append(" class=\"").Append(classes).Append('"');
			if (node.CustomStyle != null) Attribute("style", node.CustomStyle);
			foreach (var (name, value) in node.Attributes) Attribute(name, value);
			if (node.Click != null || node.ExtendedClick != null) Attribute("data-click", Register(node.ExtendedClick ?? (Delegate)node.Click!));
			if (node.KeyDown != null) Attribute("data-key", Register(node.KeyDown));
			if (node.KeyFilter != null) Attribute("data-keyfilter", node.KeyFilter.Code);
			if (node.Key != null) Attribute("data-nodekey", node.Key);
			if (node.Change != null) Attribute("data-change", Register(node.Change));
			if (node.Upload != null) Attribute("data-upload", Register(node.Upload));
			if (node.FocusIn != null) Attribute("data-focusin", Register(node.FocusIn));
			if (node.FocusOut != null) Attribute("data-focusout", Register(node.FocusOut));
			Html.Append('>');
			if (node.Tag is "input" or "img" or "br" or "hr") return;
			if (node.Text != null) Html.Append(WebUtility.HtmlEncode(node.Text));
			if (node.RawHtml != null) Html.Append(node.RawHtml);
			foreach (var c in node.Children) Write(c);
			Html.Append("</").Append(node.Tag).Append('>');
		}

		void Attribute(string name, string? value)
		{
			Html.Append(' ').Append(name);
			if (value != null) Html.Append("=\"").Append(WebUtility.HtmlEncode(value)).Append('"');
		}
	}
}

namespace ACL.UI.React
{
	/// <summary>Utility classes put on a node, as in <c>Text(title).W40</c> or <c>Text(name).W3C()</c>.</summary>
	/// <summary>The node builders also as plain static calls, as <c>VNodeExtensions.WithStyle(VNodeExtensions.WithContent(node, content), style)</c>.</summary>
	public static class VNodeExtensions
	{
		public static VNode WithContent(VNode node, Func<IMimeContent?>? content) => node.WithContent(content);
		public static VNode WithStyle(VNode node, Style? style) => node.WithStyle(style);
	}

	public static class VNodeStyleExtensions
	{
		extension(VNode node)
		{
			public VNode W40 => node.WithStyle(NUI.Styles.W40);
			public VNode ML2 => node.WithStyle(NUI.Styles.ML2);
			public VNode TextDanger => node.WithStyle(MUI.BasicStyles.DangerText);
		}
		public static VNode MR2(this VNode node) => node.WithStyle(NUI.Styles.MR2);
		public static VNode MRAuto(this VNode node) => node.WithStyle(NUI.Styles.MRAuto);
		public static VNode PR2(this VNode node) => node.WithStyle(NUI.Styles.PR2);
		public static VNode W3C(this VNode node) => node.WithStyle(MUI.BasicStyles.W3C);
		public static VNode W11C(this VNode node) => node.WithStyle(MUI.BasicStyles.W11C);
		/// <summary>The nodes side by side as one fragment.</summary>
		public static VNode Fragment(this IEnumerable<VNode?> nodes) => VNode.Fragment(nodes);
	}
}

namespace System.Windows.Forms
{
	/// <summary>Key codes as the browser's keyCode gives them (the values of the Windows key enumeration, which the maker's callers use).</summary>
	public enum Keys { None = 0, Back = 8, Tab = 9, Enter = 13, Escape = 27, Space = 32, PageUp = 33, PageDown = 34, End = 35, Home = 36, Left = 37, Up = 38, Right = 39, Down = 40, Delete = 46 }
}

/// <summary>Styles put on a node, as extensions: on no node (a part that renders nothing) they give no node, as in <c>Form.Render()?.…</c> chains
/// like <c>Controller.Render().WithStyle(…)</c>. In the global namespace, as every caller finds them without an import.</summary>
public static class VNodeStyleNullSafeExtensions
{
	[return: System.Diagnostics.CodeAnalysis.NotNullIfNotNull(nameof(node))]
	public static ACL.UI.React.VNode? WithStyle(this ACL.UI.React.VNode? node, ACL.UI.React.Style? style) => node?.AddStyle(style);
	[return: System.Diagnostics.CodeAnalysis.NotNullIfNotNull(nameof(node))]
	public static ACL.UI.React.VNode? WithStyle(this ACL.UI.React.VNode? node, params ACL.UI.React.Style?[] styles)
	{
		foreach (var s in styles) node?.AddStyle(s);
		return node;
	}
}
