// Stand-in for the maker's UI framework (ACL.MUI.Components): the CSS classes of the components.
using ACL.CSS;
using ACL.UI.React;
using static ACL.MUI.DOM;

namespace ACL.MUI.Components;

public class ComponentStyles
{
	public static Style Anchor, Popper, Dropdown, DropdownButton, DropdownItem, DropdownGroup, Backdrop, Modal, ModalHeader, ModalBody, ModalFooter,
		Tabs, Tab, TabSelected, Badge, Expander, Sidebar, SidebarLayout, SidebarMain, MenuItem, MenuSelected, MenuTitle, MenuSub, Disabled;

	static ComponentStyles() => RegisterStyles<ComponentStyles>();

	public Rule[] Rules => RuleSet(
		Def(Anchor, Css("position", "relative"), Css("display", "inline-block")),
		Def(Popper, Css("position", "absolute"), Css("z-index", "1000"), Css("background", "#fff"), Css("min-width", "10rem")),
		Def(Dropdown, Css("position", "relative"), Css("display", "inline-block")),
		Def(DropdownButton, Css("cursor", "pointer"), Css("list-style", "none"), Css("padding", "0.3rem 0.6rem"), Css("border", "1px solid #ccc"), Css("border-radius", "4px")),
		Def(DropdownItem, Css("padding", "0.3rem 0.6rem"), Css("cursor", "pointer"), Css("white-space", "nowrap")),
		Def(DropdownItem.Selector + ":hover", Css("background", "#e7f1ff")),
		Def(DropdownGroup, Css("padding", "0.3rem 0.6rem"), Css("font-weight", "bold"), Css("color", "#555")),
		Def(Backdrop, Css("position", "fixed"), Css("inset", "0"), Css("background", "rgba(0,0,0,0.4)"), Css("z-index", "2000"), Css("display", "flex"), Css("align-items", "center"), Css("justify-content", "center")),
		Def(Modal, Css("background", "#fff"), Css("border-radius", "6px"), Css("max-width", "90vw"), Css("max-height", "90vh"), Css("display", "flex"), Css("flex-direction", "column"), Css("min-width", "20rem")),
		Def(ModalHeader, Css("padding", "0.75rem"), Css("background", "#f8f9fa"), Css("font-weight", "bold"), Css("display", "flex"), Css("justify-content", "space-between")),
		Def(ModalBody, Css("padding", "0.75rem"), Css("overflow", "auto")),
		Def(ModalFooter, Css("padding", "0.75rem"), Css("display", "flex"), Css("gap", "0.5rem"), Css("justify-content", "flex-end")),
		Def(Tabs, Css("display", "flex"), Css("gap", "0.25rem"), Css("border-bottom", "1px solid #ddd"), Css("margin-bottom", "0.5rem")),
		Def(Tab, Css("padding", "0.4rem 0.8rem"), Css("cursor", "pointer"), Css("border", "1px solid transparent")),
		Def(TabSelected, Css("border", "1px solid #ddd"), Css("border-bottom", "2px solid #0d6efd"), Css("font-weight", "bold")),
		Def(Badge, Css("margin-left", "0.3rem"), Css("padding", "0 0.4rem"), Css("border-radius", "1rem"), Css("background", "#dc3545"), Css("color", "#fff"), Css("font-size", "0.75em")),
		Def(Expander, Css("cursor", "pointer"), Css("display", "flex"), Css("gap", "0.5rem"), Css("align-items", "baseline")),
		Def(SidebarLayout, Css("display", "flex"), Css("min-height", "100vh")),
		Def(Sidebar, Css("width", "14rem"), Css("background", "#343a40"), Css("color", "#fff"), Css("padding", "0.5rem 0"), Css("flex-shrink", "0")),
		Def(SidebarMain, Css("flex-grow", "1"), Css("display", "flex"), Css("flex-direction", "column"), Css("min-width", "0"), Css("padding", "0.5rem")),
		Def(MenuItem, Css("padding", "0.4rem 1rem"), Css("cursor", "pointer"), Css("display", "flex"), Css("gap", "0.5rem"), Css("align-items", "center")),
		Def(MenuItem.Selector + ":hover", Css("background", "#ffffff52")),
		Def(MenuSelected, Css("background", "#0d6efd")),
		Def(MenuTitle, Css("padding", "0.5rem 1rem"), Css("font-weight", "bold"), Css("font-size", "1.1em")),
		Def(MenuSub, Css("padding-left", "1rem")),
		Def(Disabled, Css("opacity", "0.5"), Css("pointer-events", "none")));
}
