// Stand-in for the maker's UI framework (ACL.MUI): the short names of the units shown after a number.
using ACL.Units;

namespace ACL.MUI;

public static class UnitTranslations
{
	public static string I(this WeightUnit unit) => unit == WeightUnit.lb ? "lb" : "kg";
	public static string I(this AltitudeUnit unit) => unit == AltitudeUnit.Feet ? "ft" : "m";
	public static string I(this HeightUnit unit) => unit == HeightUnit.inch ? "in" : "cm";
}
