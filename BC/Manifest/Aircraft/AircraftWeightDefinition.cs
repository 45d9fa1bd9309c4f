/*
 * Names five aircraft weights and gives each an English and German display text through the
 * extension method I. The members keep the default numbers 0 to 4 in declared order.
 */
using ACL.Sys;

namespace BC.Manifest.Aircraft
{
	/// <summary>The weights of an aircraft that a load sheet lists, from empty to the maximum allowed.</summary>
	public enum AircraftWeightDefinition
	{
		Empty,
		EmptyWithCrew,
		EmptyWithCrewJumpers,
		MaximumTotalWeight,
		MaximumLandingWeight,
	}

	public static class AircraftWeightDefinitionTranslations
	{
		/// <summary>
		/// An undefined value, e.g. one cast from 7, falls to the last arm and shows its ToString()
		/// text "7".
		/// </summary>
		public static InternationalString I(this AircraftWeightDefinition definition) => definition switch
		{
			AircraftWeightDefinition.Empty => InternationalString.T("Empty weight", "Leergewicht"),
			AircraftWeightDefinition.EmptyWithCrew => InternationalString.T("Empty weight with crew", "Leergewicht mit Besatzung"),
			AircraftWeightDefinition.EmptyWithCrewJumpers => InternationalString.T("Empty weight with crew and jumpers", "Leergewicht mit Besatzung und Springern"),
			AircraftWeightDefinition.MaximumTotalWeight => InternationalString.T("Maximum take-off weight", "Maximales Abfluggewicht"),
			AircraftWeightDefinition.MaximumLandingWeight => InternationalString.T("Maximum landing weight", "Maximales Landegewicht"),
			_ => InternationalString.T(definition.ToString()),
		};
	}
}
