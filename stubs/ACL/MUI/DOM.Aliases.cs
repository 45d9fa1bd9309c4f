// Stand-in for the maker's UI framework (ACL.CSS.DOM, ACL.UI.React.DOM, ACL.NUI.DOM): the names under which src also reaches the DOM builders.
namespace ACL.CSS
{
	public class DOM : MUI.DOM { }
}

namespace ACL.UI.React
{
	public class DOM : MUI.DOM { }
}

namespace ACL.NUI
{
	public class DOM : MUI.DOM { }
}
