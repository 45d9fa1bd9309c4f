using ACL.Sys;
using BC;
using BC.License;

namespace MainApp.Manifest;

/// <summary>The names of the places a ground school was taken.</summary>
internal static class GroundSchoolLocationTranslation
{
	/// <summary>
	/// Any location without an arm here goes to Log.MissingTranslation, so a new location needs its
	/// own line.
	/// </summary>
	public static string T(this GroundSchoolLocation location) => location switch
	{
		GroundSchoolLocation.Dzi => InternationalString.T("At the drop zone", "Am Sprungplatz"),
		GroundSchoolLocation.External => InternationalString.T("External", "Extern"),
		_ => Log.MissingTranslation(),
	};
}
