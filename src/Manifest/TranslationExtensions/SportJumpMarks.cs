using BC.Manifest.LoadSheet;

namespace MainApp.Manifest.TranslationExtensions;

/// <summary>The short mark of a sport jump on a jumper icon.</summary>
internal static class SportJumpMarks
{
	/// <summary>The mark of the jump's sport jumper type (discount, AFF, other); none for a plain sport jump (the icon shows the jumper type's).</summary>
	public static string? I(this SportJumpInfo jump) => jump.Type?.I();
}
