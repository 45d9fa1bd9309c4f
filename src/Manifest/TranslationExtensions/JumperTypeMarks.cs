using BC.Manifest.LoadSheet;

namespace MainApp.Manifest.TranslationExtensions;

/// <summary>The short marks and the colours of the jumper types, as the load boards, the work rotation and the load sheets show them.</summary>
internal static partial class JumperTypeTranslation
{
	/// <summary>The short mark of a jumper type (the jumper icon's text).</summary>
	public static string I(this JumperType type) => type switch
	{
		JumperType.SportJump => "S",
		JumperType.Observer => "O",
		JumperType.SpecialtyJump => "SJ",
		JumperType.TandemInstructor => "TI",
		JumperType.TandemStudent => "TS",
		JumperType.Videographer => "V",
		JumperType.AffInstructor => "AI",
		JumperType.AffStudent => "AFF",
		JumperType.TandemInstructorTrainingInstructor => "STI",
		JumperType.TandemInstructorTrainingStudent => "TIT",
		JumperType.Team => "T",
		JumperType.Solo => "SO",
		JumperType.Companion => "C",
		JumperType.Students => "ST",
		JumperType.Outplaning => "OP",
		JumperType.Rigger => "R",
		_ => "?",
	};

	/// <summary>The mark of this jumper's own jump where it says more than the type (the AFF level's abbreviation); otherwise none.</summary>
	public static string? II(this JumperEntry? jumper) => jumper?.Jump switch
	{
		AffJumpInfo a when jumper.JumperType == JumperType.AffStudent && !string.IsNullOrWhiteSpace(a.Abbreviation) => a.Abbreviation,
		_ => null,
	};

	/// <summary>The background colour of a jumper type's icon.</summary>
	public static string Bg(this JumperType type) => type switch
	{
		JumperType.SportJump => "#4a7bd0",
		JumperType.Observer => "#8c8c8c",
		JumperType.SpecialtyJump => "#6a4fb3",
		JumperType.TandemInstructor => "#d9822b",
		JumperType.TandemStudent => "#f0b25a",
		JumperType.Videographer => "#3aa17e",
		JumperType.AffInstructor => "#c0392b",
		JumperType.AffStudent => "#e57368",
		JumperType.TandemInstructorTrainingInstructor => "#8e44ad",
		JumperType.TandemInstructorTrainingStudent => "#b07cc6",
		JumperType.Team => "#2c6e91",
		JumperType.Solo => "#e0a3a0",
		JumperType.Companion => "#5c9bd6",
		JumperType.Students => "#7f8c3d",
		JumperType.Outplaning => "#34495e",
		JumperType.Rigger => "#795548",
		_ => "#706565",
	};
}
