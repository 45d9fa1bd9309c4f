// Stand-in for the maker's UI framework (ACL.MUI.Icons): SVG icons callers show with DOM.Icon.
using ACL.NUI;

namespace ACL.MUI;

public static class Icons
{
	static SVGIcon Chevron(string name, string points) => new(name, $"<svg viewBox=\"0 0 16 16\" width=\"1em\" height=\"1em\"><polyline points=\"{points}\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"/></svg>");
	public static readonly SVGIcon ChevronDown = Chevron("chevron-down", "3,6 8,11 13,6"), ChevronLeft = Chevron("chevron-left", "10,3 5,8 10,13");
}
