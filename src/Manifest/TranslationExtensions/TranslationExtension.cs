using BC.Manifest.Config;
using ACL.Sys;

namespace MainApp.Manifest.TranslationExtensions;

/// <summary>
/// Adding an AutoPermitExpirationDefinition member needs a matching arm in T; unmatched values fall
/// through to BC.Log.MissingTranslation().
/// </summary>
internal static class AutoPermitExpirationDefinitionTranslation
{
	/// <summary>
	/// Returns the user-facing name for the given <see cref="AutoPermitExpirationDefinition">definition</see>
	/// </summary>
	/// <param name="def">The definition to process</param>
	public static InternationalString T(this AutoPermitExpirationDefinition def)
		=> def switch
		{
			AutoPermitExpirationDefinition.AutoPermitDuration
			=> InternationalString.T("Earliest License Expiration", "Frühster Lizenzablauf"),

			AutoPermitExpirationDefinition.EndOfYear
			=> BC.Tr.EndOfYear,

			_ => BC.Log.MissingTranslation(),
		};
}
