using ACL.Sys;
using BC;
using BC.Manifest;
using BC.Manifest.LoadSheet;

namespace MainApp.Manifest.TranslationExtensions;

/// <summary>The names of a load's delays, as the load sheet edit window offers them.</summary>
internal static class DelayTypeTranslation
{
	/// <summary>
	/// Each delay kind has its own Tr entry; an unknown kind goes to Log.MissingTranslation.
	/// </summary>
	public static string T(this DelayType type) => type switch
	{
		DelayType.NoDelay => Tr.DelayTypeNoDelay,
		DelayType.Refuel => Tr.DelayTypeRefuel,
		DelayType.Wait => Tr.DelayTypeWait,
		DelayType.Stop => Tr.DelayTypeStop,
		_ => Log.MissingTranslation(),
	};
}

/// <summary>The names of the kinds of jump that the manifest puts on a load (the new-jump mode buttons).</summary>
internal static class ManifestJumpTypeTranslation
{
	/// <summary>
	/// Aff, Tandem and TandemInstructorTraining use the jump texts, not the instructor or student
	/// texts that JumperType uses.
	/// </summary>
	public static string T(this JumpType type) => type switch
	{
		JumpType.Sport => Tr.SportJump,
		JumpType.Observer => Tr.Observer,
		JumpType.Specialty => Tr.SpecialtyJump,
		JumpType.Tandem => Tr.TandemJump,
		JumpType.Aff => Tr.AffJump,
		JumpType.TandemInstructorTraining => Tr.TandemInstructorTrainingJump,
		JumpType.Team => Tr.TeamJump,
		_ => Log.MissingTranslation(),
	};
}

/// <summary>The names and short marks of the sport jumpers' kinds and discounts.</summary>
internal static class SportjumperTypeMarks
{
	/// <summary>The short mark of a sport jumper type (the jumper icon's text).</summary>
	public static string I(this SportjumperType type) => type switch
	{
		SportjumperType.Discount => "D",
		SportjumperType.AFF => "AFF",
		SportjumperType.Other => "O",
		_ => "?",
	};

	/// <summary>
	/// Unlike SportjumperDiscountTypeTranslation.IWithNull, this gives None a name too.
	/// </summary>
	public static string T(this SportjumperDiscountType type) => type switch
	{
		SportjumperDiscountType.None => Tr.SportjumperDiscountNone,
		SportjumperDiscountType.LoadOrganizer => Tr.SportjumperDiscountLoadOrganizer,
		_ => Log.MissingTranslation(),
	};
}
