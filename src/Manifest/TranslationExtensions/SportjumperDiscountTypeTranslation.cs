using ACL.Sys;
using BC;
using BC.Manifest.LoadSheet;

namespace MainApp.Manifest.TranslationExtensions;

/// <summary>The names of a sport jumper's discounts; none for a jump without discount.</summary>
internal static class SportjumperDiscountTypeTranslation
{
	/// <summary>
	/// None gives null so callers can leave the label out; only LoadOrganizer has a text.
	/// </summary>
	public static string? IWithNull(SportjumperDiscountType type) => type switch
	{
		SportjumperDiscountType.None => null,
		SportjumperDiscountType.LoadOrganizer => InternationalString.T("Load organizer", "Load-Organizer"),
		_ => Log.MissingTranslation(),
	};
}
