/*
 * Lets plain, localizable and international strings call DOM.Text or DOM.H4 as extension methods,
 * passing every argument on unchanged.
 */
using ACL.Sys;
using ACL.UI.React;

namespace ACL.MUI;

/// <summary>`"text".Text(style)`: a text node, as <see cref="DOM.Text(object?, Style?[])"/>.</summary>
public static class TextExtensions
{
	public static VNode Text(this string? text, params Style?[] styles) => DOM.Text(text, styles);
	public static VNode Text(this LocalizableString? text, params Style?[] styles) => DOM.Text(text, styles);
	public static VNode Text(this InternationalString? text, params Style?[] styles) => DOM.Text(text, styles);
	public static VNode H4(this string? text, Style? style = null) => DOM.H4(text, style);
}
