// Stand-in for the maker's UI framework (ACL.MUI): the file upload input of a FileUploadManager.
using ACL.MUI.Components;
using ACL.UI.React;

namespace ACL.MUI;

public partial class DOM
{
	public static VNode Upload(FileUploadManager manager) => manager.Render();
}
