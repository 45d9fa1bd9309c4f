using ACL.MUI;
using BC;
using ACL.ES;
using ACL.MUI.Components;
using ACL.UI.React;


namespace MainApp.Manifest;

/// <see cref="VNode" />
internal static class VNodeExtensions
{
	/// <see cref="VNode.OnClick" />
	public static VNode WithOnClick(this VNode node, object onclick)
	{
		// Returns the same node, so a click handler can be set inline while a tree is built.
		node.OnClick = onclick;
		return node;
	}

	/// <summary>
	/// Renders a row with text and dropdown picker selection for the <paramref name="premium"/> edit field
	/// </summary>
	/// <param name="premium">The edit field to bind the value on selection</param>
	public static VNode RenderPremiumPicker(this ACL.MUI.Form.EditField<string> premium)
	{
		// The list always starts with the None placeholder so the field can be cleared. A null
		// value shows as None, and choosing None stores null again.
		return DOM.Row(BasicStyles.AlignItemsBaseline,
			DOM.Text(Tr.Premium),
			DropdownPickerComponent<string>.Use(
				value: premium.Value ?? None,
				items: [None, .. Projection<BC.Manifest.Config.ConfigProjection>.Instance.ManifestConfig.Premiums ?? []],
				renderValue: s => DOM.Text(s),
				setValue: s => premium.Value = (s == None) ? null : s,
				placement: PopperComponent.Placement.BottomEnd
			)
		);
	}

	/// <note>
	/// The dropdown picker can't display <see langword="null"/> properly, use a placeholder entry instead
	/// </note>
	private static readonly string None = $"{T.None}\0";
}
