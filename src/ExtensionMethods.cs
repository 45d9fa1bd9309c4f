using ACL.ES;
using ACL.MUI;
using ACL.UI.React;
using BC.Location;
using MainApp.Webshop.Controller.Backend;

namespace MainApp;

/// <summary>Small render helpers that many screens call on ids.</summary>
public static partial class ExtensionMethods
{
	/// <summary>The location's short name in its colour, where more than one location can be chosen (else nothing).</summary>
	public static VNode? RenderLocationPill(this AggregateID<Location> locationID, LocationSelectionModule locations)
		=> locations.EnabledLocations.Count() <= 1 || Projection<LocationProjection>.Instance[locationID] is not { } location
			? null
			: DOM.Text(location.Info.Abbreviation, MainApp.Webshop.Controller.Backend.Planning.Tandem.TandemStyles.ScheduledLocation)
				.WithCustomStyle($"background-color: {location.Info.Color};");
}
