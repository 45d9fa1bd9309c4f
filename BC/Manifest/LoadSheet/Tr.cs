/*
 * Supplies the user-facing texts of the load sheet and jump moving rules, each as a static
 * property that passes an English text and a German text to InternationalString.T. Both parts of
 * Tr are partial, so the compiler merges them into the one class Tr. Most entries are
 * full-sentence messages for refused changes to a load or its jumps; the entries from Load sheet
 * to Parachutes are short captions, and PersonalizedAffEquivalent reads the manifest configuration
 * rather than a text pair.
 */
using ACL.Sys;

namespace BC;

public static partial class Tr
{
	/// <summary>
	/// Each property is expression-bodied, so InternationalString.T runs anew on every read and
	/// nothing is stored in this class.
	/// </summary>
	public static string LoadSheetExists => InternationalString.T("This load sheet exists already.", "Diese Ladeliste gibt es schon.");
	public static string LoadSheetUnknown => InternationalString.T("This load sheet does not exist.", "Diese Ladeliste gibt es nicht.");
	/// <summary>
	/// Speaks of slots taken against the load's capacity, while LoadSheetFull below speaks of free
	/// slots for a jump still to be added; the two texts are not interchangeable.
	/// </summary>
	public static string LoadSheetTooManyJumpersForCapacity => InternationalString.T("More slots are taken than the load would have.", "Es sind mehr Plätze belegt, als die Ladung hätte.");
	public static string LoadSheetAlreadyInState => InternationalString.T("The load is in this state already.", "Die Ladung ist schon in diesem Zustand.");
	/// <summary>
	/// A landed load is described as unchangeable, whereas LoadSheetFlownCannotBeClosed further
	/// down covers any load that took off.
	/// </summary>
	public static string LoadSheetLanded => InternationalString.T("The load has landed and cannot be changed.", "Die Ladung ist gelandet und kann nicht mehr geändert werden.");
	public static string LoadSheetStateNotSettable => InternationalString.T("A load cannot be put into this state by hand.", "In diesen Zustand kann eine Ladung nicht von Hand gesetzt werden.");
	/// <summary>
	/// The English and German texts of each pair carry the same rule; a change to one text should
	/// be made to the other as well.
	/// </summary>
	public static string LoadSheetLandsOnlyAfterTakeoff => InternationalString.T("Only a load that took off can land.", "Nur eine gestartete Ladung kann landen.");
	public static string LoadSheetTakesOffEmpty => InternationalString.T("A load without jumpers cannot take off.", "Eine Ladung ohne Springer kann nicht starten.");
	public static string JumpMissing => InternationalString.T("No jump given.", "Kein Sprung angegeben.");
	public static string JumpAlreadyOnLoad => InternationalString.T("This jump is on the load already.", "Dieser Sprung ist schon auf der Ladung.");
	public static string JumpSlotInvalid => InternationalString.T("This slot does not exist.", "Diesen Platz gibt es nicht.");
	/// <summary>
	/// Phrased as not enough free slots, so it also fits a jump that needs several slots, not only
	/// a full load.
	/// </summary>
	public static string LoadSheetFull => InternationalString.T("The load has not enough free slots.", "Die Ladung hat nicht genug freie Plätze.");
	public static string PersonAlreadyOnLoad => InternationalString.T("This person is on the load already.", "Diese Person ist schon auf der Ladung.");
	public static string TooManyObservers => InternationalString.T("The load has as many observers as allowed.", "Die Ladung hat schon so viele Beobachter wie erlaubt.");
	public static string JumpNotOnLoad => InternationalString.T("This jump is not on the load.", "Dieser Sprung ist nicht auf der Ladung.");
	/// <summary>
	/// The count is jumps of the same load, not persons: a group of two needs two jumps.
	/// </summary>
	public static string JumpGroupNeedsTwoJumps => InternationalString.T("A group needs at least two jumps of the load.", "Eine Gruppe braucht mindestens zwei Sprünge der Ladung.");
	public static string LoadSheetNeedsLocation => InternationalString.T("A load sheet needs a location.", "Eine Ladeliste braucht einen Standort.");
	/// <summary>
	/// Capacity is a count, so at least one; the delay text below says longer than zero because a
	/// delay is a span of time.
	/// </summary>
	public static string LoadSheetCapacityMustBePositive => InternationalString.T("A load needs at least one slot.", "Eine Ladung braucht mindestens einen Platz.");
	public static string LoadSheetNeedsDate => InternationalString.T("A load sheet needs a date.", "Eine Ladeliste braucht ein Datum.");
	public static string LoadSheetNeedsStart => InternationalString.T("A load sheet needs a start.", "Eine Ladeliste braucht einen Start.");
	public static string LoadSheetDelayMustBePositive => InternationalString.T("A delay must be longer than zero.", "Eine Verzögerung muss länger als null sein.");
	public static string LoadSheetFlownCannotBeClosed => InternationalString.T("A load that took off cannot be removed.", "Eine gestartete Ladung kann nicht entfernt werden.");
	public static string LoadSheetClosed => InternationalString.T("The load sheet was removed.", "Die Ladeliste wurde entfernt.");
	/// <summary>
	/// From here to Parachutes the entries are captions with no closing period, unlike the messages
	/// above.
	/// </summary>
	public static string LoadSheet => InternationalString.T("Load sheet", "Ladeliste");
	public static string JumpType => InternationalString.T("Jump type", "Sprungart");
	public static string JumperType => InternationalString.T("Jumper type", "Springerart");
	public static string Slots => InternationalString.T("Slots", "Plätze");
	public static string Time => InternationalString.T("Time", "Zeit");
	public static string Total => InternationalString.T("Total", "Gesamt");
	public static string CoPilot => InternationalString.T("Copilot", "Copilot");
	public static string Fuel => InternationalString.T("Fuel", "Treibstoff");
	public static string Parachutes => InternationalString.T("Parachutes", "Fallschirme");
}

public static partial class Tr
{
	/// <summary>What the drop zone calls AFF (its override in the manifest settings, else "AFF").</summary>
	public static string PersonalizedAffEquivalent =>
		global::BC.Manifest.Config.ConfigProjection.Instance.ManifestConfig.AffNameOverride is { Length: > 0 } name ? name : "AFF";
	/// <summary>
	/// Past-tense caption for jumps already moved; the next entry, with a near name, is the rule
	/// message for a move or copy onto the same load.
	/// </summary>
	public static string JumpsMovedToOtherLoad => InternationalString.T("Moved to another load", "Auf eine andere Ladung verschoben");
	public static string JumpsMoveToOtherLoad => InternationalString.T("Jumps can only be moved or copied to another load.", "Sprünge können nur auf eine andere Ladung verschoben oder kopiert werden.");
	/// <summary>
	/// Names the way out, moving instead of copying, whereas JumpCannotBeCopied below offers none.
	/// </summary>
	public static string BookedTandemCannotBeCopied => InternationalString.T("A booked tandem cannot be copied; move it instead.", "Ein gebuchter Tandemsprung kann nicht kopiert werden; verschiebe ihn stattdessen.");
	public static string JumpCannotBeCopied => InternationalString.T("This kind of jump cannot be copied.", "Diese Art Sprung kann nicht kopiert werden.");
	/// <summary>
	/// Refers to a request on any load, not only the current one, unlike JumpAlreadyOnLoad.
	/// </summary>
	public static string JumpRequestAlreadyOnLoad => InternationalString.T("This request is on a load already.", "Diese Anfrage ist schon auf einer Ladung.");
}
