// Stand-in for the maker's UI framework (ACL.MUI.DOM): headings, buttons, icons, inputs, pickers, modal and scroll container.
using ACL.CSS;
using ACL.UI.React;

namespace ACL.MUI;

public partial class DOM
{
	public static VNode H1(object? text, Style? style = null, Action? onClick = null) => new VNode("h1", [Item(text)]).WithStyle(style).WithOnClick(onClick);
	public static VNode H2(object? text, Style? style = null, Action? onClick = null) => new VNode("h2", [Item(text)]).WithStyle(style).WithOnClick(onClick);
	/// <summary>Its text parameter is named <c>_</c>, as callers name it.</summary>
	public static VNode H3(object? _, Style? style = null, Action? onClick = null) => new VNode("h3", [Item(_)]).WithStyle(style).WithOnClick(onClick);
	public static VNode H4(object? text, Style? style = null, Action? onClick = null) => new VNode("h4", [Item(text)]).WithStyle(style).WithOnClick(onClick);
	public static VNode FlowText(object? text, Style? style = null) => Text(text, BasicStyles.FlowText & style).WithTooltip(text);
	public static VNode DangerText(object? text) => Text(text, BasicStyles.DangerText);
	public static VNode SuccessText(object? text) => Text(text, BasicStyles.SuccessText);
	public static VNode InfoText(object? text) => Text(text, BasicStyles.InfoText);
	/// <summary>Its text parameter is named <c>_</c>, as callers name it.</summary>
	public static VNode AttentionText(object? _) => Text(_, BasicStyles.AttentionText);
	/// <summary>Markup written into the page as it is.</summary>
	public static VNode RawCode(string html) => new VNode("div").WithRawHtml(html);

	// ---- buttons ----

	static VNode MakeButton(object? text, ButtonType type, Action? onClick, bool enabled, Size size, Style?[] styles)
	{
		var b = new VNode("button", [Str(text)]).WithStyle(BasicStyles.Button, BasicStyles.ButtonOf(type), size is Size.Small or Size.Mini ? BasicStyles.ButtonSmall : null).WithStyle(styles);
		return enabled ? b.WithOnClick(onClick) : b.WithAttribute("disabled").WithStyle(BasicStyles.ButtonDisabled);
	}
	internal static Action? Run(Func<CommandAction?>? func) => func == null ? null : () => func()?.Execute();

	public static VNode Button(object? text, ButtonType type, Action? onClick = null, bool enabled = true, Size size = Size.Normal, params Style?[] styles) => MakeButton(text, type, onClick, enabled, size, styles);
	public static VNode Button(object? text, Action? onClick, Size style, bool enabled = true, ButtonType type = ButtonType.Primary) => MakeButton(text, type, onClick, enabled, style, []);
	public static VNode Button(object? text, ButtonType type, Action? onClick, Size size, params Style?[] styles) => MakeButton(text, type, onClick, true, size, styles);
	public static VNode Button(object? text, ButtonType type, Func<CommandAction?> func, bool enabled = true, Size size = Size.Normal, params Style?[] styles) => MakeButton(text, type, Run(func), enabled, size, styles);
	public static VNode Button(object? text, ButtonType type, Func<CommandAction?> func, Style? styled) => MakeButton(text, type, Run(func), true, Size.Normal, [styled]);
	/// <summary>For callers that name the style <c>style</c>.</summary>
	public static VNode Button(object? text, ButtonType type, Func<CommandAction?> func, Style? style, bool enabled = true, Size size = Size.Normal) => MakeButton(text, type, Run(func), enabled, size, [style]);
	public static VNode Button(object? text, Action? onClick = null, bool enabled = true, ButtonType type = ButtonType.Primary, Size variant = Size.Normal, Style? style = null) => MakeButton(text, type, onClick, enabled, variant, [style]);
	public static VNode Button(object? text, Func<CommandAction?> onClick, bool enabled = true, ButtonType type = ButtonType.Primary, Style? style = null) => MakeButton(text, type, Run(onClick), enabled, Size.Normal, [style]);
	public static VNode Button(object? text, Action? action, params Style?[] styles) => MakeButton(text, ButtonType.Primary, action, true, Size.Normal, styles);
	public static VNode Button(object? text, ButtonType type, Action? action, params Style?[] styles) => MakeButton(text, type, action, true, Size.Normal, styles);
	public static VNode Button(object? text, Func<CommandAction?> action, params Style?[] styles) => MakeButton(text, ButtonType.Primary, Run(action), true, Size.Normal, styles);
	/// <summary>For callers that name the handler <c>onclick</c> (and <c>canSubmit</c>); the trailing params keep positional calls on the overloads above.</summary>
	public static VNode Button(object? text, Action? onclick = null, bool canSubmit = true, params Style?[] styles) => MakeButton(text, ButtonType.Primary, onclick, canSubmit, Size.Normal, styles);
	/// <summary>For callers that name the handler <c>Click</c> and the style <c>Style</c>.</summary>
	public static VNode Button(object? text, Action? Click = null, Style? Style = null, params Style?[] styles) => MakeButton(text, ButtonType.Primary, Click, true, Size.Normal, [Style, .. styles]);
	/// <summary>For callers that name the parameters <c>display</c>, <c>type</c> and <c>OnClick</c>.</summary>
	public static VNode Button(object? display, ButtonType type, Action? OnClick) => MakeButton(display, type, OnClick, true, Size.Normal, []);
	/// <summary>For callers that name the command maker <c>act</c>.</summary>
	public static VNode Button(object? text, Func<CommandAction?> act, bool enabled = true, params char[] _) => MakeButton(text, ButtonType.Primary, Run(act), enabled, Size.Normal, []);
	/// <summary>For callers that ask for an outlined (or line) button by name: <c>outlined: true</c>, <c>line: true</c>.</summary>
	public static VNode Button(object? text, ButtonType type, Action? onClick, bool? outlined = null, bool? line = null) =>
		MakeButton(text, type, onClick, true, Size.Normal, [outlined == true || line == true ? BasicStyles.ButtonOutline : null]);
	public static VNode Button(object? text, ButtonType type, Func<CommandAction?> func, bool? outlined = null, bool? line = null) =>
		Button(text, type, Run(func), outlined, line);
	/// <summary>For callers that name the action <c>add</c>.</summary>
	public static VNode Button(object? text, Action? add) => MakeButton(text, ButtonType.Primary, add, true, Size.Normal, []);
	/// <summary>A small delete button (✕).</summary>
	public static VNode DeleteButton(Action onClick) => IconButton(IconButtonType.Delete, onClick, BasicStyles.DangerText);

	public static VNode IconButton(IconButtonType type, Action? onClick = null, Style? style = null, Style? iconStyle = null, bool styleAbsolute = false, bool right = false, bool enabled = true, bool visible = true, bool onlyIcon = false) =>
		MakeIconButton(IconText(type), type.ToString(), onClick, style, iconStyle, styleAbsolute, enabled, visible);
	public static VNode IconButton(IconButtonType type, Func<CommandAction?> runCommand, Style? style = null, Style? iconStyle = null, bool styleAbsolute = false, bool right = false, bool enabled = true) =>
		MakeIconButton(IconText(type), type.ToString(), Run(runCommand), style, iconStyle, styleAbsolute, enabled, true);
	/// <summary>A button showing a Font Awesome icon such as <c>fas fa-save</c>.</summary>
	public static VNode IconButton(object? icon, Action? onClick = null, Style? style = null, Style? iconStyle = null, bool styleAbsolute = false) =>
		MakeIconButton(Icon(icon?.ToString(), iconStyle), null, onClick, style, null, styleAbsolute, true, true);
	public static VNode IconButton(string icon, Func<CommandAction?> onClick, Style? style = null, Style? iconStyle = null, bool styleAbsolute = false) =>
		MakeIconButton(Icon(icon, iconStyle), null, Run(onClick), style, null, styleAbsolute, true, true);

	static VNode MakeIconButton(VNode icon, string? title, Action? onClick, Style? style, Style? iconStyle, bool absolute, bool enabled, bool visible)
	{
		if (!visible) return Fragment();
		var b = new VNode("button", [icon.WithStyle(iconStyle)]).WithAttribute("title", title).WithStyle(BasicStyles.IconButton, style, absolute ? NUI.Styles.Absolute : null);
		return enabled ? b.WithOnClick(onClick) : b.WithAttribute("disabled");
	}

	static VNode IconText(IconButtonType type) => new VNode("span", [type switch
	{
		IconButtonType.Delete or IconButtonType.DeleteOutline or IconButtonType.Trash => "🗑",
		IconButtonType.Edit or IconButtonType.Modify => "✎",
		IconButtonType.Add or IconButtonType.Plus or IconButtonType.AddBlankPage or IconButtonType.Create or IconButtonType.NewSubChild => "+",
		IconButtonType.Close or IconButtonType.Cancel or IconButtonType.Cross or IconButtonType.Clear or IconButtonType.Remove or IconButtonType.RemoveRed or IconButtonType.RemoveXmark
			or IconButtonType.CloseSubChild or IconButtonType.EscapeKey => "✕",
		IconButtonType.Save or IconButtonType.Check or IconButtonType.Ok or IconButtonType.Apply => "✓",
		IconButtonType.Duplicate or IconButtonType.Copy or IconButtonType.ContentCopy => "⧉",
		IconButtonType.Up => "▲", IconButtonType.Down => "▼", IconButtonType.Left or IconButtonType.ChevronLeft or IconButtonType.IconGoLeft => "◀",
		IconButtonType.Right or IconButtonType.ChevronRight or IconButtonType.IconGoRight or IconButtonType.Forward => "▶",
		IconButtonType.Minus => "−", IconButtonType.Reset or IconButtonType.Refresh => "↺", _ => type.ToString()
	}]);

	/// <summary>A Font Awesome icon (<c>fas fa-check</c>) as an <c>&lt;i&gt;</c> element with its classes.</summary>
	public static VNode Icon(string? icon, Style? style = null, Style? size = null, bool Solid = false, bool flip = false, bool faSize = false, Style? className = null, bool trackHover = true, Style? iconClasses = null)
	{
		var node = new VNode("i").WithStyle(style, size, className, iconClasses).WithAttribute("aria-hidden", "true");
		node.Styles.Add(new Style(icon ?? ""));
		foreach (var c in (icon ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1)) node.Styles.Add(new Style(c));
		if (flip) node.WithCustomStyle("transform:scaleX(-1)");
		return node;
	}
	/// <summary>The icon in the form that <paramref name="render"/> gives it, e.g. <c>Icon("fas fa-exclamation-triangle", DangerText)</c>.</summary>
	public static VNode Icon(string? icon, Func<object?, VNode> render) => render(Icon(icon));
	public static VNode Icon(NUI.SVGIcon icon, Style? style = null) => new VNode("span").WithRawHtml(icon.Svg).WithStyle(style).WithAttribute("title", icon.Name);

	// ---- inputs ----

	public static VNode CheckBox(object? label, Func<bool> getter, Action<bool> setter, Style? style = null, Style? labelStyle = null, bool inline = true)
	{
		var box = CheckBox(getter(), setter);
		return new VNode(inline ? "label" : "div", [box, label == null ? null : Text(label, labelStyle)]).WithStyle(style);
	}

	/// <summary>A labelled text input; <paramref name="onChange"/> gets the new text.</summary>
	public static VNode InputField(object? label, string? value, Action<string> onChange, Style? style = null) =>
		Input(value, onChange).WithAttribute("placeholder", Str(label)).WithAttribute("title", Str(label)).WithStyle(style);
	/// <summary>A labelled text area of several lines; <paramref name="onChange"/> gets the new text.</summary>
	public static VNode InputArea(object? label, string? value, Action<string> onChange, Style? style = null) =>
		AreaOf(Element("textarea", value ?? ""), onChange).WithAttribute("placeholder", Str(label)).WithAttribute("title", Str(label)).WithStyle(style);
	static VNode AreaOf(VNode area, Action<string> onChange)
	{
		area.Change = onChange;
		return area;
	}
	/// <summary>A labelled date input; <paramref name="onChange"/> gets the date entered (a text that is no date is ignored).</summary>
	public static VNode DateInput(object? label, DateOnly value, Action<DateOnly> onChange) =>
		Div(BasicStyles.Field, Element("label", Text(label), " ", Input(value == default ? "" : value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture),
			s => { if (DateOnly.TryParseExact(s, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var d)) onChange(d); }, "date")));
	public static VNode SearchInput(object? label, string? query, Action<string> onChange, Style? style = null) =>
		Input(query, onChange, "search").WithAttribute("placeholder", Str(label)).WithStyle(style);
	public static VNode SearchInput(object? label, ACL.Sys.SearchQuery? query, Action<string> onChange, Style? style = null) => SearchInput(label, query?.Query, onChange, style);

	/// <summary>A select of the values of an enum field; disabled values are left out (or only the enabled ones are offered).</summary>
	public static VNode EnumPicker<T>(Form.EditField<T> field, Func<T, object?>? translate = null, IEnumerable<T>? disabledValues = null, object? placement = null, IEnumerable<T>? enabledValues = null, object? popperPlacement = null) where T : struct, Enum
	{
		var values = Enum.GetValues<T>().Distinct().Where(v => enabledValues == null || enabledValues.Contains(v)).Where(v => disabledValues == null || !disabledValues.Contains(v) || v.Equals(field.Value));
		var select = new VNode("select", values.Select(v =>
		{
			var o = new VNode("option", [Str(translate == null ? v : translate(v) ?? v)]).WithAttribute("value", v.ToString());
			return v.Equals(field.Value) ? o.WithAttribute("selected") : o;
		})).WithStyle(BasicStyles.Input);
		select.Change = s => { if (Enum.TryParse<T>(s, out var v)) field.Value = v; };
		return select;
	}

	/// <summary>Shows <paramref name="title"/>; a click drops down <paramref name="items"/>, a click on one gives it to <paramref name="select"/> (as <see cref="Components.DropdownPickerComponent{T}"/>).</summary>
	public static VNode DropdownPicker<T>(object? title, IEnumerable<T> items, Func<T, VNode?> renderItem, Action<T> select, object? key = null) =>
		Components.DropdownPickerComponent<T>.Use(title, items, renderItem, select, key: key);

	/// <summary>A select of items; the field holds the index of the selected one.</summary>
	public static VNode IDSelection<TItem>(string? label, Form.EditField<int> field, IEnumerable<TItem> items, Func<int, TItem> getItem, Func<TItem, object?> getName, Func<TItem, int> getIndex, bool enabled = true, Style? style = null, object? placement = null)
	{
		var select = new VNode("select", items.Select(item =>
		{
			var i = getIndex(item);
			var o = new VNode("option", [Str(getName(getItem(i)))]).WithAttribute("value", i.ToString());
			return i == field.Value ? o.WithAttribute("selected") : o;
		})).WithStyle(BasicStyles.Input);
		if (!enabled) select.WithAttribute("disabled");
		select.Change = s => { if (int.TryParse(s, out var i)) field.Value = i; };
		return Row(label == null ? null : Text(label, style), select);
	}

	// ---- containers ----

	/// <summary>A header, a scrolling body and a footer.</summary>
	public static VNode ScrollContainer(VNode? header = null, VNode? content = null, VNode? footer = null) =>
		Div(BasicStyles.Scroll, header, Div(BasicStyles.ScrollBody, content), footer);
	public static VNode ScrollContainer(VNode? body, VNode? children) => ScrollContainer(body, children, null);

	/// <summary>A modal dialog while <paramref name="isOpen"/>: title with a close button, content, error and buttons; while closed an
	/// empty hidden node (callers style it: the modal stays in the tree so that it can animate its closing).</summary>
	public static VNode Modal(bool isOpen, object? title, Func<VNode?> content, IEnumerable<VNode?>? buttons = null, string? error = null, Action? onClose = null, ModalSize size = ModalSize.Medium,
		Action? close = null, IEnumerable<VNode?>? renderExtraButtons = null, IEnumerable<VNode?>? buttonsWithoutLabel = null)
	{
		if (!isOpen) return Div().WithCustomStyle("display:none");
		var closer = onClose ?? close;
		var width = size switch { ModalSize.Small => "24rem", ModalSize.Large => "60rem", ModalSize.ExtraLarge => "90vw", _ => "40rem" };
		return Div(BasicStyles.Modal, Div(BasicStyles.ModalBox,
			Row(BasicStyles.ModalHeader, Text(title), closer == null ? null : IconButton(IconButtonType.Close, closer)),
			content(),
			string.IsNullOrEmpty(error) ? null : Text(error, BasicStyles.ErrorText),
			Row(buttons, buttonsWithoutLabel, renderExtraButtons)).WithCustomStyle($"width:{width}"));
	}
	public static VNode Modal(bool isOpen, Func<VNode?> render, ModalSize size = ModalSize.Medium, Action? close = null, object? title = null) =>
		Modal(isOpen, title, render, null, null, close, size);
}
