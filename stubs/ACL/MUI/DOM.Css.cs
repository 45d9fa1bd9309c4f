// Stand-in for the maker's UI framework (ACL.MUI.DOM): CSS property functions; a value is a string, a number, a unit or an enum.
using System.Globalization;
using System.Text.RegularExpressions;
using ACL.CSS;

namespace ACL.MUI;

public partial class DOM
{
	/// <summary>A declaration; enum values are written in kebab case (<c>FlexStart</c> -> <c>flex-start</c>).</summary>
	public static Declaration Css(string property, object? value) => new(property, value switch
	{
		null => "",
		Enum e => Regex.Replace(e.ToString(), "(?<=[a-z0-9])([A-Z])", "-$1").ToLowerInvariant(),
		IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
		_ => value.ToString() ?? ""
	});
	public static Declaration Width(object? value) => Css("width", value);
	public static Declaration Height(object? value) => Css("height", value);
	public static Declaration MinWidth(object? value) => Css("min-width", value);
	public static Declaration MaxWidth(object? value) => Css("max-width", value);
	public static Declaration MinHeight(object? value) => Css("min-height", value);
	public static Declaration MaxHeight(object? value) => Css("max-height", value);
	public static Declaration Margin(object? value) => Css("margin", value);
	public static Declaration MarginLeft(object? value) => Css("margin-left", value);
	public static Declaration MarginRight(object? value) => Css("margin-right", value);
	public static Declaration MarginTop(object? value) => Css("margin-top", value);
	public static Declaration MarginBottom(object? value) => Css("margin-bottom", value);
	public static Declaration Padding(object? value) => Css("padding", value);
	public static Declaration PaddingLeft(object? value) => Css("padding-left", value);
	public static Declaration PaddingRight(object? value) => Css("padding-right", value);
	public static Declaration PaddingTop(object? value) => Css("padding-top", value);
	public static Declaration PaddingBottom(object? value) => Css("padding-bottom", value);
	public static Declaration Color(object? value) => Css("color", value);
	public static Declaration BackgroundColor(object? value) => Css("background-color", value);
	public static Declaration Background(object? value) => Css("background", value);
	public static Declaration BorderColor(object? value) => Css("border-color", value);
	public static Declaration BorderRadius(object? value) => Css("border-radius", value);
	public static Declaration Border(object? value) => Css("border", value);
	public static Declaration BorderTop(object? value) => Css("border-top", value);
	public static Declaration BorderBottom(object? value) => Css("border-bottom", value);
	public static Declaration BorderLeft(object? value) => Css("border-left", value);
	public static Declaration BorderRight(object? value) => Css("border-right", value);
	public static Declaration BorderStyle(object? value) => Css("border-style", value);
	public static Declaration BorderBottomColor(object? value) => Css("border-bottom-color", value);
	public static Declaration BorderBottomWidth(object? value) => Css("border-bottom-width", value);
	public static Declaration BorderBottomStyle(object? value) => Css("border-bottom-style", value);
	public static Declaration BorderTopLeftRadius(object? value) => Css("border-top-left-radius", value);
	public static Declaration BorderTopRightRadius(object? value) => Css("border-top-right-radius", value);
	public static Declaration BorderBottomLeftRadius(object? value) => Css("border-bottom-left-radius", value);
	public static Declaration BorderBottomRightRadius(object? value) => Css("border-bottom-right-radius", value);
	public static Declaration FontSize(object? value) => Css("font-size", value);
	public static Declaration FontWeight(object? value) => Css("font-weight", value);
	public static Declaration FontFamily(object? value) => Css("font-family", value);
	public static Declaration TextAlign(object? value) => Css("text-align", value);
	public static Declaration TextOverflow(object? value) => Css("text-overflow", value);
	public static Declaration TextDecoration(object? value) => Css("text-decoration", value);
	public static Declaration TextTransform(object? value) => Css("text-transform", value);
	public static Declaration LineHeight(object? value) => Css("line-height", value);
	public static Declaration WhiteSpace(object? value) => Css("white-space", value);
	public static Declaration Cursor(object? value) => Css("cursor", value);
	public static Declaration Position(object? value) => Css("position", value);
	public static Declaration Top(object? value) => Css("top", value);
	public static Declaration Right(object? value) => Css("right", value);
	public static Declaration Bottom(object? value) => Css("bottom", value);
	public static Declaration Left(object? value) => Css("left", value);
	public static Declaration ZIndex(object? value) => Css("z-index", value);
	public static Declaration Overflow(object? value) => Css("overflow", value);
	public static Declaration OverflowX(object? value) => Css("overflow-x", value);
	public static Declaration OverflowY(object? value) => Css("overflow-y", value);
	public static Declaration Display(object? value) => Css("display", value);
	public static Declaration FlexDirection(object? value) => Css("flex-direction", value);
	public static Declaration FlexWrap(object? value) => Css("flex-wrap", value);
	public static Declaration FlexFlow(object? value) => Css("flex-flow", value);
	public static Declaration FlexGrow(object? value) => Css("flex-grow", value);
	public static Declaration FlexShrink(object? value) => Css("flex-shrink", value);
	public static Declaration FlexBasis(object? value) => Css("flex-basis", value);
	public static Declaration AlignItems(object? value) => Css("align-items", value);
	public static Declaration AlignSelf(object? value) => Css("align-self", value);
	public static Declaration AlignContent(object? value) => Css("align-content", value);
	public static Declaration JustifyContent(object? value) => Css("justify-content", value);
	public static Declaration PlaceContent(object? value) => Css("place-content", value);
	public static Declaration Gap(object? value) => Css("gap", value);
	public static Declaration Opacity(object? value) => Css("opacity", value);
	public static Declaration Visibility(object? value) => Css("visibility", value);
	public static Declaration UserSelect(object? value) => Css("user-select", value);
	public static Declaration PointerEvents(object? value) => Css("pointer-events", value);
	public static Declaration BoxShadow(object? value) => Css("box-shadow", value);
	public static Declaration BoxSizing(object? value) => Css("box-sizing", value);
	public static Declaration BreakInside(object? value) => Css("break-inside", value);
	public static Declaration Content(object? value) => Css("content", value);
	public static Declaration Animation(object? value) => Css("animation", value);
}
