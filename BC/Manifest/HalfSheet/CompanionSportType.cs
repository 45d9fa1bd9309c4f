using ACL.ES;
using BC.Manifest.Config;

namespace BC.Manifest.HalfSheet
{
	public static class CompanionSportTypeExtensions
	{
		/// <summary>
		/// The kind of sport jump the companion makes: the enabled sport jumper type whose default altitude is the half-sheet's altitude,
		/// or none (a plain sport jump).
		/// </summary>
		public static SportjumperType? GetSportType(this SportJumpingCompanionHalfsheetInfo companion)
		{
			var config = Projection<ConfigProjection>.Instance.ManifestConfig;
			var enabled = config.GetEnabledSportjumperTypes().ToHashSet();
			return (config.DefaultSportAltitudes ?? Enumerable.Empty<SportjumperTypeDefaultAltitude>())
				.Where(d => enabled.Contains(d.Type) && d.DefaultAltitude == companion.Altitude)
				.Select(d => (SportjumperType?)d.Type)
				.FirstOrDefault();
		}
	}
}
