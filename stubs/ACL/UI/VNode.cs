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
		public List<VNode> Children { get; } = new();
		public List<Style> Styles { get; } = new();
		public Dictionary<string, string?> Attributes { get; } = new();
		public string? CustomStyle { get; private set; }
		public string? Key { get; private set; }
		public Action? Click { get; private set; }
		public Action<string>? Change { get; internal set; }
		public Action<byte[], string>? Upload { get; internal set; }
		public Action? FocusIn { get; private set; }
		public Action? FocusOut { get; private set; }
		/// <summary>Markup written as it is (RawCode, SVG icons).</summary>
		public string? RawHtml { get; private set; }

		public VNode(string? tag, IEnumerable<object?>? content = null)
		{
			Tag = tag;
			if (content != null) Add(content);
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
					case Action click: Click = click; break;
					case Delegate d when d.Method.GetParameters().Length == 0: Click = () => Result(d.DynamicInvoke()); break;
					case System.Collections.IEnumerable many: Add(many.Cast<object?>()); break;
					default: Children.Add(FromText(item.ToString())); break;
				}
			return this;
		}

		public VNode WithStyle(Style? style) { if (style != null) Styles.Add(style); return this; }
		public VNode AndStyle(Style? style) => WithStyle(style);
		public VNode WithStyle(params Style?[] styles) { foreach (var s in styles) WithStyle(s); return this; }
		public VNode OnClick(Action? click) { Click = click; return this; }
		public VNode WithOnClick(Action? click) => OnClick(click);
		/// <summary>A click whose result, when it is a command action, is executed.</summary>
		public VNode WithOnClick(Func<object?>? click) => OnClick(click == null ? null : () => Result(click()));
		static void Result(object? result) { if (result is ACL.MUI.CommandAction c) c.Execute(); }
		public VNode WithOnFocusIn(Action? action) { FocusIn = action; return this; }
		public VNode WithOnFocusOut(Action? action) { FocusOut = action; return this; }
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
		public VNode WithCustomAttributes(params (string name, string value)[] attributes)
		{
			foreach (var (name, value) in attributes) Attributes[name] = value;
			return this;
		}
		public VNode WithCustomAttributes(IDictionary<string, string> attributes)
		{
			foreach (var (name, value) in attributes) Attributes[name] = value;
			return this;
		}
		public VNode InputMode(string mode) => WithAttribute("inputmode", mode);

		public static implicit operator VNode(string? text) => FromText(text);

		/// <summary>The text of this node and its children, as a reader sees it.</summary>
		public string InnerText => Text ?? string.Concat(Children.Select(c => c.InnerText));

		public override string ToString() => InnerText;
	}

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
			if (node.Key != null) Attribute("data-key", node.Key);
			if (node.Click != null) Attribute("data-click", Register(node.Click));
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
