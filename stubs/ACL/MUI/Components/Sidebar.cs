// Stand-in for the maker's UI framework (ACL.MUI.Components.SidebarModule, .MenuClasses, ACL.MUI.Controller): a side menu that picks the page's content.
using ACL.MUI.Components;
using ACL.MUI.Components.MenuClasses;
using ACL.MUI.Components.SidebarModule;
using SideBar = ACL.MUI.Components.SidebarModule.SidebarModule;
using ACL.UI.React;
using static ACL.MUI.DOM;

namespace ACL.MUI.Components.MenuClasses
{
	/// <summary>An entry of a side menu.</summary>
	public interface IMenuElement
	{
		bool IsVisible { get; }
		VNode? Render(SideBar sidebar);
	}

	/// <summary>A heading in the menu.</summary>
	public class TitleEntry(string title) : IMenuElement
	{
		public bool IsVisible => true;
		public VNode? Render(SideBar sidebar) => Div(ComponentStyles.MenuTitle, title);
	}

	/// <summary>An entry that shows a page: either it sets <c>render</c> as the content (selected while it is the content),
	/// or it runs its own action and tells itself whether it is selected. Hidden while <c>isVisible</c> says no; a count above 0 shows as a badge.</summary>
	public class MenuEntry : IMenuElement
	{
		readonly string Label, Icon;
		readonly Func<SideBar, bool> IsSelected;
		readonly Action<SideBar> OnClick;
		readonly Func<bool>? Visible;
		readonly Func<int>? BadgeCount;

		public MenuEntry(string label, string icon, Func<VNode?> render, Func<bool>? isVisible = null)
		{
			(Label, Icon, Visible) = (label, icon, isVisible);
			IsSelected = s => Equals(s.Content, render);
			OnClick = s => s.SetContent(render!);
		}

		public MenuEntry(string label, string icon, Func<bool> isSelected, Action onClick, Func<bool>? isVisible = null, Func<int>? badgeCount = null)
		{
			(Label, Icon, Visible, BadgeCount) = (label, icon, isVisible, badgeCount);
			IsSelected = _ => isSelected();
			OnClick = _ => onClick();
		}

		public bool IsVisible => Visible?.Invoke() ?? true;
		public bool Selected(SideBar sidebar) => IsSelected(sidebar);
		public VNode? Render(SideBar sidebar) => Render(sidebar, true);

		internal VNode Render(SideBar sidebar, bool showIcon) =>
			Div(ComponentStyles.MenuItem, IsSelected(sidebar) ? ComponentStyles.MenuSelected : null, showIcon ? SideBar.Icon(Icon) : null, Text(Label),
				BadgeCount?.Invoke() is > 0 and var n ? Text(n, ComponentStyles.Badge) : null).WithOnClick(() => { OnClick(sidebar); sidebar.OnEntryClicked(); });
	}

	/// <summary>A group of entries that a click opens or closes; it stays open while one of its entries is selected.
	/// <c>showSubItems</c> tells whether the entries show their icons.</summary>
	public class ExpandableEntryContainer(string label, string icon, IEnumerable<IMenuElement> children, Func<bool>? isVisible = null, Func<bool>? showSubItems = null) : IMenuElement
	{
		readonly IMenuElement[] Children = children.ToArray();
		bool IsOpen;

		public bool IsVisible => (isVisible?.Invoke() ?? true) && Children.Any(c => c.IsVisible);

		public VNode? Render(SideBar sidebar)
		{
			var visible = Children.Where(c => c.IsVisible).ToArray();
			var open = IsOpen || visible.OfType<MenuEntry>().Any(e => e.Selected(sidebar));
			var icons = showSubItems?.Invoke() ?? true;
			return Div(
				Div(ComponentStyles.MenuItem, SideBar.Icon(icon), Text(label), Text(open ? " ▾" : " ▸")).WithOnClick(() => IsOpen = !open),
				open ? Div(ComponentStyles.MenuSub, visible.Select(c => c is MenuEntry e ? e.Render(sidebar, icons) : c.Render(sidebar))) : null);
		}
	}
}

namespace ACL.MUI.Components.SidebarModule
{
	/// <summary>The side menu: its entries and the content they choose (read by <c>getContent</c>, set by <c>setContent</c>).</summary>
	public class SidebarModule(IEnumerable<IMenuElement> entries, Func<Func<VNode>?> getContent, Action<Func<VNode>> setContent)
	{
		readonly IMenuElement[] Entries = entries.ToArray();
		internal event Action? EntryClicked;

		public Func<VNode>? Content => getContent();
		public void SetContent(Func<VNode> content) => setContent(content);
		internal void OnEntryClicked() => EntryClicked?.Invoke();

		public VNode Render() => Element("nav", Entries.Where(e => e.IsVisible).Select(e => e.Render(this)));

		internal static VNode? Icon(string? icon) => string.IsNullOrEmpty(icon) ? null : Element("i").WithAttribute("class", icon);
	}

	/// <summary>The user's name (a click shows <paramref name="renderUser"/>) and a button that logs out.</summary>
	public class UserAndLogoutEntry(Func<string?> userName, string logoutIcon, Func<VNode?> renderUser, Action logout) : IMenuElement
	{
		public bool IsVisible => true;
		public VNode? Render(SidebarModule sidebar) => Row(ComponentStyles.MenuItem,
			Text(userName()).WithOnClick(() => { sidebar.SetContent(renderUser!); sidebar.OnEntryClicked(); }),
			Element("span", SidebarModule.Icon(logoutIcon) ?? Text("⏻")).WithAttribute("title", T.Tr("Log out", "Abmelden")).WithCustomStyle("margin-left:auto").WithOnClick(logout));
	}
}

namespace ACL.MUI.Controller
{
	/// <summary>A page of a side menu and a content with an optional header and footer; the subclass makes the menu.</summary>
	public abstract class BaseSidebarController
	{
		SidebarModule? sidebar;
		Func<VNode?>? Header, Footer;
		bool MenuOpen;

		/// <summary>The render function of the content shown.</summary>
		public Func<VNode>? Content { get; private set; }

		protected abstract SidebarModule CreateSidebar();

		SidebarModule Sidebar
		{
			get
			{
				if (sidebar != null) return sidebar;
				sidebar = CreateSidebar();
				sidebar.EntryClicked += () => MenuOpen = false;
				return sidebar;
			}
		}

		/// <summary>Shows <paramref name="content"/>, with <paramref name="header"/> above and <paramref name="footer"/> below when given.</summary>
		public void SetContent(Func<VNode> content, Func<VNode?>? header = null, Func<VNode?>? footer = null) => (Content, Header, Footer) = (content, header, footer);

		VNode Main() => Col(ComponentStyles.SidebarMain, Header?.Invoke(), Div(Content?.Invoke()).WithCustomStyle("flex-grow:1"), Footer?.Invoke());

		/// <summary>The menu as a column along the full height at the left, the content beside it.</summary>
		public VNode RenderFullHeightSidebar() => Div(ComponentStyles.SidebarLayout, Div(ComponentStyles.Sidebar, Sidebar.Render()), Main());

		/// <summary>For small screens: a ☰ button opens the menu above the content; choosing an entry closes it.</summary>
		public VNode Render() => Col(
			Row(Button("☰", ButtonType.Secondary, () => MenuOpen = !MenuOpen)),
			MenuOpen ? Div(ComponentStyles.Sidebar, Sidebar.Render()).WithCustomStyle("width:auto") : null,
			Main());
	}
}
