using ACL.ES;
using ACL.MUI;
using ACL.UI.React;
using BC.Location;

namespace MainApp;

public static partial class ExtensionMethods
{
	/// <summary>The location's short name in its colour, always shown; bold when <paramref name="highlighted"/> (e.g. where an item is scheduled).</summary>
	public static VNode? RenderLocationPill(this AggregateID<Location> locationID, bool highlighted = false)
		=> Projection<LocationProjection>.Instance[locationID] is not { } location
			? null
			: DOM.Text(location.Info.Abbreviation, MainApp.Webshop.Controller.Backend.Planning.Tandem.TandemStyles.ScheduledLocation & (highlighted ? NUI.Styles.FontBold : null))
				.WithCustomStyle($"background-color: {location.Info.Color};");
}
