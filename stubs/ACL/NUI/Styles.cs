// Stand-in for the maker's UI framework (ACL.NUI.Styles): utility classes in the manner of Tailwind, their CSS made from their names.
using System.Globalization;
using System.Text.RegularExpressions;
using ACL.CSS;
using ACL.UI.React;

namespace ACL.NUI;

public class Styles
{
	public static Style Absolute, Fixed, Relative, Static, Inset0, Inset2p5, Top0, Top1, Top2, Top4, Left0, Right0, Right2, Bottom2, Z40, Z50,
		BgAmber200, BgAmber300, BgBlue100, BgBlue500, BgEmerald400, BgGray50, BgGray100, BgGray200, BgGray300, BgGreen500, BgRed500, BgSky300, BgSlate100, BgWhite, BgHoverGray300,
		BorderBlue300, BorderGreen800, BorderL2, BorderLBlack, CursorDefault, CursorNotAllowed, CursorPointer, PointerEventsNone, Invisible, Visible,
		FlexWrap, FloatRight, Grow, Grow0, Shrink0, SelfCenter, ItemsBaseline, ItemsCenter, Gap1, Gap2, GapX1, GapX2, GapX3, GapX4, GapX8, GapY1, GapY2, GapY4,
		FontBold, FontLight, FontMedium, FontSemiBold, FontThin, H4, H5, H6, H10, HFit, HFull, MaxH56, MaxH60, MaxH80, MaxHFull, W50C, H30C, MaxW2Xl, MaxW4Xl, MaxWLg, MaxWMd, MaxWProse, MaxWSm, MaxWXl,
		M0, M2, MAuto, MB1, MB2, MB4, MB6, MBAuto, ML0, ML1, ML2, ML4, ML8, ML10, ML12, MLAuto, MR1, MR2, MR4, MR8, MRAuto, MT0, MT1, MT2, MT4, MT8, MTAuto, MX0, MX2, MX4, MY0, MY2,
		P0, P1, P1p5, P2, P4, PB1, PB2, PB4, PB8, PL0, PL1, PL2, PL4, PR1, PR2, PT0, PT2, PT4, PT6, PX0, PX1, PX2, PX4, PX8, PY0p5, PY1, PY2,
		Opacity30, Opacity75, OverflowAuto, OverflowVisible, OverflowXHidden, OverflowYAuto, Rounded, RoundedR, Rounded2xl, Rounded3xl, RoundedFull, RoundedLg, Shadow, ShadowLg, ShadowMd, ShadowXl,
		Text2Xl, Text4Xl, TextBase, TextLg, TextSm, TextXl, TextXs, TextCenter, TextEnd, TextRight, TextStart, TextEllipsis, Truncate, WhitespacePreWrap,
		TextBlue600, TextGray300, TextGray400, TextGray500, TextGray600, TextGreen400, TextGreen500, TextGreen600, TextGreen700, TextOrange300, TextRed400, TextRed500, TextRed600, TextWhite,
		W1, W4, W5, W6, W8, W10, W12, W14, W16, W20, W24, W28, W32, W36, W40, W48, W52, W56, W60, W64, W72, W80, W96, WFit, WFull, W1_3, InputFieldLabel, InputFieldText, InputFilled;

	static Styles() => MUI.DOM.RegisterStyles<Styles>();

	/// <summary>One rule per utility class, made from its name.</summary>
	public Rule[] GetRules() => typeof(Styles).GetFields().Where(f => f.FieldType == typeof(Style) && f.DeclaringType == typeof(Styles))
		.Select(f => (Style)f.GetValue(null)!)
		.Select(s => s.Name.Contains("Hover") ? new Rule(s.Selector + ":hover", Utility(s.Name.Replace("Hover", "")).ToArray()) : new Rule(s.Selector, Utility(s.Name).ToArray())).ToArray();

	static readonly Dictionary<string, string> Colors = new()
	{
		["Gray"] = "107 114 128", ["Red"] = "239 68 68", ["Green"] = "34 197 94", ["Blue"] = "59 130 246", ["Amber"] = "245 158 11", ["Orange"] = "249 115 22",
		["Emerald"] = "16 185 129", ["Sky"] = "14 165 233", ["Slate"] = "100 116 139",
	};
	static readonly Dictionary<string, string> Sizes = new() { ["Xs"] = "0.75rem", ["Sm"] = "0.875rem", ["Base"] = "1rem", ["Lg"] = "1.125rem", ["Xl"] = "1.25rem", ["2Xl"] = "1.5rem", ["4Xl"] = "2.25rem" };
	static readonly Dictionary<string, string> MaxWidths = new() { ["Sm"] = "24rem", ["Md"] = "28rem", ["Lg"] = "32rem", ["Xl"] = "36rem", ["2Xl"] = "42rem", ["4Xl"] = "56rem", ["Prose"] = "65ch" };

	/// <summary>The declarations of a utility class name such as <c>ML2</c>, <c>TextGray500</c> or <c>ACL-NUI_Styles_ML2</c>.</summary>
	public static IEnumerable<Declaration> Utility(string name)
	{
		if (Regex.Match(name, @"^W(\d+)_(\d+)$") is { Success: true } fraction)
			return [new("width", (100m * int.Parse(fraction.Groups[1].Value) / int.Parse(fraction.Groups[2].Value)).ToString("0.###", CultureInfo.InvariantCulture) + "%")];
		name = name[(name.LastIndexOf('_') + 1)..];
		static Declaration D(string p, string v) => new(p, v);
		static string Len(string n) => n switch { "Auto" => "auto", "Full" => "100%", "Fit" => "fit-content", "0" => "0", _ => (decimal.Parse(n.Replace('p', '.'), CultureInfo.InvariantCulture) / 4).ToString(CultureInfo.InvariantCulture) + "rem" };
		static string Shade(string c, string n) => Colors.TryGetValue(c, out var rgb) ? $"rgb({Lighten(rgb, int.Parse(n))})" : c.ToLowerInvariant();
		static string Lighten(string rgb, int shade) => string.Join(' ', rgb.Split(' ').Select(int.Parse).Select(v => shade <= 500 ? v + (255 - v) * (500 - shade) / 500 : v * (1000 - shade) / 500));
		var m = Regex.Match(name, @"^(M|P)([XYTBLR]?)(Auto|\d+(?:p\d)?)$");
		if (m.Success)
		{
			var prop = m.Groups[1].Value == "M" ? "margin" : "padding";
			var v = Len(m.Groups[3].Value);
			string[] sides = m.Groups[2].Value switch { "X" => ["left", "right"], "Y" => ["top", "bottom"], "T" => ["top"], "B" => ["bottom"], "L" => ["left"], "R" => ["right"], _ => [] };
			return sides.Length == 0 ? [D(prop, v)] : sides.Select(s => D($"{prop}-{s}", v)).ToArray();
		}
		if ((m = Regex.Match(name, @"^(W|H|MaxH|Top|Left|Right|Bottom|Inset)(Auto|Full|Fit|\d+(?:p\d)?)$")).Success)
		{
			var prop = m.Groups[1].Value switch { "W" => "width", "H" => "height", "MaxH" => "max-height", "Inset" => "inset", var p => p.ToLowerInvariant() };
			return [D(prop, Len(m.Groups[2].Value))];
		}
		if ((m = Regex.Match(name, @"^(W|H)(\d+)C$")).Success)
			return [D(m.Groups[1].Value == "W" ? "width" : "height", m.Groups[2].Value + "rem")];
		if ((m = Regex.Match(name, @"^Gap([XY]?)(\d+)$")).Success)
			return [D(m.Groups[1].Value switch { "X" => "column-gap", "Y" => "row-gap", _ => "gap" }, Len(m.Groups[2].Value))];
		if ((m = Regex.Match(name, @"^(Bg|Text|Border)(Hover)?([A-Z][a-z]+)(\d*)$")).Success && (m.Groups[4].Value != "" || m.Groups[3].Value is "White" or "Black"))
		{
			var color = m.Groups[4].Value == "" ? m.Groups[3].Value.ToLowerInvariant() : Shade(m.Groups[3].Value, m.Groups[4].Value);
			var prop = m.Groups[1].Value switch { "Bg" => "background-color", "Text" => "color", _ => "border-color" };
			return [D(prop, color)];
		}
		if ((m = Regex.Match(name, @"^Text(Xs|Sm|Base|Lg|Xl|2Xl|4Xl)$")).Success) return [D("font-size", Sizes[m.Groups[1].Value])];
		if ((m = Regex.Match(name, @"^MaxW(\w+)$")).Success && MaxWidths.TryGetValue(m.Groups[1].Value, out var mw)) return [D("max-width", mw)];
		if ((m = Regex.Match(name, @"^Z(\d+)$")).Success) return [D("z-index", m.Groups[1].Value)];
		if ((m = Regex.Match(name, @"^Opacity(\d+)$")).Success) return [D("opacity", m.Groups[1].Value + "%")];
		return name switch
		{
			"Absolute" or "Fixed" or "Relative" or "Static" => [D("position", name.ToLowerInvariant())],
			"CursorDefault" => [D("cursor", "default")], "CursorNotAllowed" => [D("cursor", "not-allowed")], "CursorPointer" => [D("cursor", "pointer")],
			"PointerEventsNone" => [D("pointer-events", "none")], "Invisible" => [D("visibility", "hidden")], "Visible" => [D("visibility", "visible")],
			"FlexWrap" => [D("flex-wrap", "wrap")], "FloatRight" => [D("float", "right")], "Grow" => [D("flex-grow", "1")], "Grow0" => [D("flex-grow", "0")], "Shrink0" => [D("flex-shrink", "0")], "SelfCenter" => [D("align-self", "center")],
			"ItemsBaseline" => [D("align-items", "baseline")], "ItemsCenter" => [D("align-items", "center")],
			"FontBold" => [D("font-weight", "700")], "FontLight" => [D("font-weight", "300")], "FontMedium" => [D("font-weight", "500")], "FontSemiBold" => [D("font-weight", "600")], "FontThin" => [D("font-weight", "100")],
			"OverflowAuto" => [D("overflow", "auto")], "OverflowVisible" => [D("overflow", "visible")], "OverflowXHidden" => [D("overflow-x", "hidden")], "OverflowYAuto" => [D("overflow-y", "auto")],
			"Rounded" => [D("border-radius", "0.25rem")], "RoundedR" => [D("border-top-right-radius", "0.25rem"), D("border-bottom-right-radius", "0.25rem")], "RoundedLg" => [D("border-radius", "0.5rem")],
			"Rounded2xl" => [D("border-radius", "1rem")], "Rounded3xl" => [D("border-radius", "1.5rem")], "RoundedFull" => [D("border-radius", "9999px")],
			"Shadow" => [D("box-shadow", "0 1px 3px rgb(0 0 0 / 0.1)")], "ShadowMd" => [D("box-shadow", "0 4px 6px rgb(0 0 0 / 0.1)")],
			"ShadowLg" => [D("box-shadow", "0 10px 15px rgb(0 0 0 / 0.1)")], "ShadowXl" => [D("box-shadow", "0 20px 25px rgb(0 0 0 / 0.1)")],
			"TextCenter" => [D("text-align", "center")], "TextEnd" => [D("text-align", "end")], "TextRight" => [D("text-align", "right")], "TextStart" => [D("text-align", "start")],
			"TextEllipsis" => [D("text-overflow", "ellipsis")], "Truncate" => [D("overflow", "hidden"), D("text-overflow", "ellipsis"), D("white-space", "nowrap")],
			"WhitespacePreWrap" => [D("white-space", "pre-wrap")], "BorderL2" => [D("border-left", "2px solid")], "BorderLBlack" => [D("border-left-color", "black")],
			"InputFieldLabel" => [D("font-size", "0.85em"), D("color", "#555")], "InputFieldText" => [D("padding", "0.25rem 0.5rem")], "InputFilled" => [D("background-color", "#f1f5f9")],
			_ => []
		};
	}
}

public static class StyleUtilities
{
	extension(Style style)
	{
		/// <summary>The style with <see cref="Styles.Grow"/> added.</summary>
		public Style Grow => style & Styles.Grow;
	}
}
