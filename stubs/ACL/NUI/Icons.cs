// Stand-in for the maker's UI framework (ACL.NUI.Icons): the framework's own SVG icons that a session offers its page.
namespace ACL.NUI;

public class Icons
{
	public static readonly SVGIcon ChevronDown = MUI.Icons.ChevronDown, ChevronLeft = MUI.Icons.ChevronLeft;
}
