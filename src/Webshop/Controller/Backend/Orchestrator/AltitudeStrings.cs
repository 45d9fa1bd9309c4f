using ACL.ES;
using ACL.MUI;
using BC.Webshop.Config;

namespace MainApp.Webshop.Controller.Backend.Orchestrator;

public static class AltitudeStrings
{
	/// <summary>An altitude with the drop zone's altitude unit, e.g. "4000 m".</summary>
	public static string ToAltitudeString(this decimal altitude) =>
		$"{altitude:0.##} {Projection<ConfigProjection>.Instance.GeneralConfig.DefaultAltitudeUnit.I()}";
}
