/*
 * Maps each delay type to a flipped Font Awesome icon node, with no icon for no delay.
 */
using ACL.MUI;
using ACL.UI.React;
using BC.Manifest.LoadSheet;

#nullable enable
namespace MainApp.Manifest.Controller.RenderHelpers;

internal static class DelayIconRenderer
{
	/// <summary>
	/// NoDelay yields null, so callers get nothing to render.
	/// </summary>
	public static VNode? Render(this DelayType delay) => delay switch
	{
		DelayType.NoDelay => null,
		DelayType.Refuel => DOM.Icon("fas fa-gas-pump", flip: true),
		DelayType.Wait => DOM.Icon("fas fa-pause-circle", flip: true),
		DelayType.Stop => DOM.Icon("fas fa-stop-circle", flip: true),
	};
}
