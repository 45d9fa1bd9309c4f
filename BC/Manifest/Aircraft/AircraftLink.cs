using ACL.ES;
using BC.Manifest.Aircraft;

namespace BC.Manifest.LoadSheet
{
	/// <summary>What a load sheet is flown with, as the load sheet keeps it: its name and the colours it is shown in.</summary>
	public interface IAircraftLink
	{
		string GetName();

		/// <summary>The CSS of a load sheet's header: the aircraft's text and background colours.</summary>
		string GetColorStyle();
	}

	/// <summary>A load sheet flown with a registered aircraft.</summary>
	public record AircraftIDLink(AggregateID<Aircraft.Aircraft> AircraftID) : IAircraftLink
	{
		AircraftProjection.AircraftEntry? Entry => Projection<AircraftProjection>.Instance[AircraftID];

		public string GetName() => Entry?.Info.Name;

		public string GetColorStyle() => Entry?.Info is { } info
			? string.Concat(
				string.IsNullOrWhiteSpace(info.TextColor) ? null : $"color: {info.TextColor};",
				string.IsNullOrWhiteSpace(info.BackColor) ? null : $"background-color: {info.BackColor};")
			: null;
	}
}
