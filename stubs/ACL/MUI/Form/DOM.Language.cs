// Stand-in for the maker's UI framework (ACL.MUI): a language field shown as one button per language.
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.React;

namespace ACL.MUI;

public partial class DOM
{
	/// <summary>One button per known language for <paramref name="field"/>; the picked one is marked.</summary>
	public static VNode LanguageSelection(EditField<Languages> field) => Row(Enum.GetValues<Languages>().Where(l => l != Languages.None).Distinct().Select(l =>
		Button(l.Code()?.ToUpperInvariant() ?? l.ToString(), l == field.Value ? ButtonType.Primary : ButtonType.Secondary, () => field.Value = l)));
}
