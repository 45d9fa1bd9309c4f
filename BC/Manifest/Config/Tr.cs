/*
 * Holds the labels in blocks following the tabs' order, then a second partial block with jumper
 * role names and timeline bar kinds. Each property rebuilds its text from InternationalString.T,
 * English first and German second, on every read. Most labels pair with a field of
 * ManifestConfigInfo, CustomJumpTypesConfigInfo, LoadViewerConfigInfo or
 * ProgramFunctionsConfigInfo, at times under another name, so renaming one side does not rename
 * the other.
 */
using ACL.Sys;

namespace BC;

/// <summary>The strings of the manifest's config tabs (manifest, custom jumps, load view, program functions, rigs).</summary>
public static partial class Tr
{
	/// <summary>
	/// Typed InternationalString, as are SportJump, Observer, SpecialtyJump and TeamJump below; the
	/// rest are typed string.
	/// </summary>
	public static InternationalString Manifest => InternationalString.T("Manifest", "Manifest");
	public static string CustomJumps => InternationalString.T("Custom jumps", "Eigene Sprungarten");
	public static string LoadView => InternationalString.T("Load view", "Ladeansicht");
	public static string ProgramFunctions => InternationalString.T("Program functions", "Programmfunktionen");
	/// <summary>
	/// Pairs with RigConfigInfo, whose default holds one Rig per RigType: Sport 12 kg, Student 16
	/// kg, Tandem 25 kg.
	/// </summary>
	public static string Rigs => InternationalString.T("Rigs", "Gurtzeuge");

	/// <summary>
	/// With Longitude, pairs with ManifestConfigInfo's coordinates, 51.16 and 10.45 by default.
	/// </summary>
	public static string Latitude => InternationalString.T("Latitude", "Breitengrad");
	public static string Longitude => InternationalString.T("Longitude", "Längengrad");
	public static string Altitude => InternationalString.T("Altitude", "Höhe");
	/// <summary>
	/// The default is 4000 m; the predefined altitudes below default to 1500, 3000 and 4000 m.
	/// </summary>
	public static string DefaultAltitude => InternationalString.T("Default altitude", "Standardhöhe");
	public static string PredefinedAltitudes => InternationalString.T("Predefined altitudes", "Vordefinierte Höhen");
	/// <summary>
	/// Covers DefaultAltitudeUnit and DefaultWeightUnit; the height unit follows the weight unit,
	/// so lb gives inches and kg gives centimetres.
	/// </summary>
	public static string DefaultUnits => InternationalString.T("Default units", "Standardeinheiten");
	/// <summary>
	/// Pairs with HideMismatchedStaffInSearch, a different name from this property's.
	/// </summary>
	public static string HideTandemInstructorsWithWeightMismatch => InternationalString.T("Hide tandem instructors whose weight does not match", "Tandemmaster mit unpassendem Gewicht ausblenden");
	public static string DisableAttendance => InternationalString.T("Disable attendance", "Anwesenheit deaktivieren");
	public static string AutoAttendance => InternationalString.T("Automatic attendance", "Automatische Anwesenheit");
	/// <summary>
	/// Pairs with ApplyChangesToAllGroupedSportsJumpers; this property's name lacks the To.
	/// </summary>
	public static string ApplyChangesAllGroupedSportsJumpers => InternationalString.T("Apply changes to all grouped sport jumpers", "Änderungen auf alle gruppierten Sportspringer anwenden");
	public static string EnableTandemLevels => InternationalString.T("Enable tandem levels", "Tandemstufen aktivieren");
	public static InternationalString SportJump => InternationalString.T("Sport jump", "Sportsprung");
	/// <summary>
	/// Premiums are kept as a plain string array, null by default.
	/// </summary>
	public static string Premiums => InternationalString.T("Premiums", "Zuschläge");
	public static string Premium => InternationalString.T("Premium", "Zuschlag");
	/// <summary>
	/// InAllSlots below pairs with DisplayTeamNamesInAllSlots; by default team names are shown, but
	/// not in all slots.
	/// </summary>
	public static string DisplayTeamNames => InternationalString.T("Display team names", "Teamnamen anzeigen");
	public static string InAllSlots => InternationalString.T("In all slots", "In allen Plätzen");
	public static string DefaultToAbsoluteLoadTimes => InternationalString.T("Absolute load times by default", "Standardmäßig absolute Ladezeiten");
	public static string DefaultToRelativeTimesOnAbsoluteStartDefinition => InternationalString.T("Relative times by default when the start is given absolutely", "Standardmäßig relative Zeiten bei absoluter Startangabe");
	/// <summary>
	/// Each bar is a CustomTimeBar: a kind, an Offset before or after that kind's time, and a
	/// Color, labelled by the next three properties.
	/// </summary>
	public static string ExtraTimelineBars => InternationalString.T("Extra timeline bars", "Zusätzliche Zeitleistenbalken");
	public static string Bar => InternationalString.T("Bar", "Balken");
	public static string Offset => InternationalString.T("Offset", "Versatz");
	public static string Color => InternationalString.T("Color", "Farbe");
	/// <summary>
	/// Labels JumperAppearance.Initials, e.g. "TI" for tandem instructors in the default
	/// appearance.
	/// </summary>
	public static string Initials => InternationalString.T("Initials", "Kürzel");
	public static string DisplayAffStudentsOnTop => InternationalString.T("Display AFF students on top", "AFF-Schüler oben anzeigen");
	/// <summary>
	/// AffJumpEditConfigInfo has no switch for this; a null WeightLimit, the default, means no
	/// limit.
	/// </summary>
	public static string EnableAffWeightLimit => InternationalString.T("Enable AFF weight limit", "AFF-Gewichtsgrenze aktivieren");
	public static string AffWeightLimit => InternationalString.T("AFF weight limit", "AFF-Gewichtsgrenze");
	public static string ShowAffCheckInQueue => InternationalString.T("Show AFF check-in queue", "AFF-Check-in-Warteschlange anzeigen");
	public static string StaffAutoPayment => InternationalString.T("Staff auto payment", "Automatische Bezahlung der Mitarbeiter");
	/// <summary>
	/// Pairs with ExpirationConfigInfo.ReserveParachute, 180 days by default.
	/// </summary>
	public static string ReserveExpiresAfter => InternationalString.T("Reserve expires after (days)", "Reserve läuft ab nach (Tagen)");
	/// <summary>
	/// Pairs with AffNameOverride, null by default.
	/// </summary>
	public static string AffNameOverride => InternationalString.T("Name of AFF", "Bezeichnung für AFF");

	public static InternationalString Observer => InternationalString.T("Observer", "Beobachter");
	public static string SpecialtyJumps => InternationalString.T("Specialty jumps", "Spezialsprünge");
	public static string AffLevels => InternationalString.T("AFF levels", "AFF-Stufen");
	public static string Course => InternationalString.T("Course", "Kurs");
	public static string CourseType => InternationalString.T("Course type", "Kursart");
	public static string FullName => InternationalString.T("Full name", "Vollständiger Name");
	public static string Abbreviation => InternationalString.T("Abbreviation", "Abkürzung");
	/// <summary>
	/// Shared by ObserverDefinition and SpecialtyJumpDefinition, which both carry NoTicketNeeded.
	/// </summary>
	public static string NoTicketNeeded => InternationalString.T("No ticket needed", "Kein Ticket nötig");
	/// <summary>
	/// The four limits map to TrainingDefinition; in the default AFF levels, levels 1 and 2 take a
	/// minimum and maximum of 2 instructors, the rest 1.
	/// </summary>
	public static string MinInstructors => InternationalString.T("Min. instructors", "Min. Lehrer");
	public static string MaxInstructors => InternationalString.T("Max. instructors", "Max. Lehrer");
	public static string MinStudents => InternationalString.T("Min. students", "Min. Schüler");
	public static string MaxStudents => InternationalString.T("Max. students", "Max. Schüler");
	/// <summary>
	/// Labels AffDefinition.TicketGroup, null in every default level.
	/// </summary>
	public static string TicketGroup => InternationalString.T("Ticket group", "Ticketgruppe");
	public static string PossibleWithCoachPermit => InternationalString.T("Possible with coach permit", "Mit Coach-Berechtigung möglich");
	/// <summary>
	/// Pairs with AffDefinition.PossibleWithoutPermit, named without the word Student.
	/// </summary>
	public static string PossibleWithoutStudentPermit => InternationalString.T("Possible without student permit", "Ohne Schülerausweis möglich");
	public static string CanBeConvertedTo => InternationalString.T("Tickets can be converted to it", "Tickets können umgewandelt werden");
	/// <summary>
	/// Labels TandemInstructorTrainingDefinition.ParachuteType, whose default is
	/// CourseJumpParachuteType.Tandem.
	/// </summary>
	public static string TandemParachute => InternationalString.T("Tandem parachute", "Tandemschirm");
	/// <summary>
	/// Labels IsNoWorkJump, false in the default definition.
	/// </summary>
	public static string IsNotAWorkJump => InternationalString.T("Is not a work jump", "Ist kein Arbeitssprung");

	public static string LoadViewInExitOrder => InternationalString.T("Load view in exit order", "Ladeansicht in Absetzreihenfolge");
	/// <summary>
	/// GearUpTime and Altitude each take a LoadViewDisplayOptions; by default gear-up time shows in
	/// both views and altitude only in the load view, so Show(false, true) gives true for gear-up
	/// time and false for altitude.
	/// </summary>
	public static string GearUpTime => InternationalString.T("Gear up time", "Anziehzeit");
	public static string ShowLandedLoads => InternationalString.T("Show landed loads", "Gelandete Ladungen anzeigen");
	/// <summary>
	/// This pairs with OldLoadsheetCount (default 1), the next with LoadsheetCount (default 4).
	/// </summary>
	public static string OldLoadSheetCount => InternationalString.T("Number of past loads", "Anzahl vergangener Ladungen");
	public static string UpcomingLoadSheetCount => InternationalString.T("Number of upcoming loads", "Anzahl kommender Ladungen");
	/// <summary>
	/// Both maximum distances default to TimeSpan.Zero.
	/// </summary>
	public static string MaxTakenOffStartTimeDistance => InternationalString.T("Max. time since take-off", "Max. Zeit seit dem Start");
	public static string MaxUpcomingStartTimeDistance => InternationalString.T("Max. time until take-off", "Max. Zeit bis zum Start");
	/// <summary>
	/// Labels RemPixelModifier, whose default is 40.
	/// </summary>
	public static string RemPixelModifier => InternationalString.T("Lines per screen height", "Zeilen pro Bildschirmhöhe");
	/// <summary>
	/// Labels LoadViewerConfigInfo.DefaultColor "#4caf50", the colour before any offset colour
	/// applies.
	/// </summary>
	public static string Default => InternationalString.T("Default", "Standard");
	/// <summary>
	/// Labels LoadViewStartOffsetColor.Offset; by default yellow starts 20 and red 10 minutes
	/// before take-off.
	/// </summary>
	public static string OffsetToTakeOff => InternationalString.T("Time before take-off", "Zeit vor dem Start");
	public static string TandemLoadView => InternationalString.T("Tandem load view", "Tandem-Ladeansicht");
	/// <summary>
	/// Pairs with LoadViewPersonNameDisplay.ShowNickname and with PersonTableColumns.HideNickName.
	/// </summary>
	public static string NickName => InternationalString.T("Nickname", "Spitzname");
	/// <summary>
	/// These four follow UsedSlotDisplayMode's members in order; the default is
	/// ShowUsedAndTotalSlots.
	/// </summary>
	public static string ShowUsedSlots => InternationalString.T("Used slots", "Belegte Plätze");
	public static string ShowFreeSlots => InternationalString.T("Free slots", "Freie Plätze");
	public static string ShowUsedAndTotalSlots => InternationalString.T("Used / total slots", "Belegte / alle Plätze");
	public static string ShowFreeAndTotalSlots => InternationalString.T("Free / total slots", "Freie / alle Plätze");
	/// <summary>
	/// With Hidden, two of the three LoadViewPersonNameDisplayMode members; the default display
	/// shows first and last name in full.
	/// </summary>
	public static string FirstLetter => InternationalString.T("First letter", "Anfangsbuchstabe");
	public static string Hidden => InternationalString.T("Hidden", "Versteckt");

	/// <summary>
	/// Pairs with ProgramFunctionsConfigInfo.DisableWeight, false by default.
	/// </summary>
	public static string DisableWeight => InternationalString.T("Disable weight", "Gewicht deaktivieren");
	public static string UseWebshopOrdersToManifest => InternationalString.T("Manifest webshop orders directly", "Webshop-Bestellungen direkt manifestieren");
	/// <summary>
	/// Pairs with HalfSheetConfig.UseHalfsheets; the next five texts match its flags EnableClass,
	/// EnableRequests, EnableIDCheck, EnableCreditCardCheck and EnableClassRepetitionRequests, all
	/// false by default.
	/// </summary>
	public static string TandemCheckIn => InternationalString.T("Tandem check-in", "Tandem-Check-in");
	public static string TandemClass => InternationalString.T("tandem class", "Tandemeinweisung");
	public static string Requests => InternationalString.T("requests", "Anfragen");
	public static string CheckID => InternationalString.T("ID check", "Ausweiskontrolle");
	public static string CheckCreditCard => InternationalString.T("credit card check", "Kreditkartenkontrolle");
	public static string RepeatClass => InternationalString.T("repeating the class", "Einweisung wiederholen");
	public static string SameGroupNumberOnSplit => InternationalString.T("Same group number on split", "Gleiche Gruppennummer beim Teilen");
	public static string HideCreateNewGroupButton => InternationalString.T("Hide the button to create a new group", "Schaltfläche für neue Gruppe verstecken");
	/// <summary>
	/// Pairs with AffCheckInConfig.UseAffCheckIn, and the next with
	/// GroundSchoolConfig.UseGroundSchool.
	/// </summary>
	public static string AffCheckIn => InternationalString.T("AFF check-in", "AFF-Check-in");
	public static string GroundSchool => InternationalString.T("Ground school", "Theorieunterricht");
	/// <summary>
	/// This and the next two match the flags of PersonDeletionPreventers, all three true by
	/// default.
	/// </summary>
	public static string AvailableTickets => InternationalString.T("Available tickets", "Verfügbare Tickets");
	public static string UnpaidTickets => InternationalString.T("Unpaid tickets", "Unbezahlte Tickets");
	public static string AccountBalance => InternationalString.T("Account balance", "Kontostand");

	public static string Weight => InternationalString.T("Weight", "Gewicht");
}

public static partial class Tr
{
	/// <summary>
	/// A second partial declaration of Tr in the same file; its members join the same class, so
	/// names still must not clash.
	/// </summary>
	public static InternationalString SpecialtyJump => InternationalString.T("Specialty jump", "Spezialsprung");
	/// <summary>
	/// Role names match the default initials in JumpAppearanceConfigInfo: TI, T and V for tandem,
	/// AI and A for AFF, TTI and TTS for instructor training.
	/// </summary>
	public static string TandemInstructor => InternationalString.T("Tandem instructor", "Tandemmaster");
	public static string TandemStudent => InternationalString.T("Tandem student", "Tandemgast");
	public static string Videographer => InternationalString.T("Videographer", "Videograf");
	public static string AffInstructor => InternationalString.T("AFF instructor", "AFF-Lehrer");
	public static string AffStudent => InternationalString.T("AFF student", "AFF-Schüler");
	public static string TandemInstructorTrainingInstructor => InternationalString.T("Tandem instructor trainer", "Tandemmaster-Ausbilder");
	public static string TandemInstructorTrainingStudent => InternationalString.T("Tandem instructor candidate", "Tandemmaster-Anwärter");
	public static InternationalString TeamJump => InternationalString.T("Team jump", "Teamsprung");
	public static string DiscountJumper => InternationalString.T("Discount jumper", "Rabattspringer");
	public static string AffJumper => InternationalString.T("AFF jumper", "AFF-Springer");
	public static string OtherJumper => InternationalString.T("Other", "Sonstige");
	/// <summary>
	/// These six follow CustomTimeBarType's members in declared order, from BeforeSunrise to
	/// AfterSunset.
	/// </summary>
	public static string BeforeSunrise => InternationalString.T("Before sunrise", "Vor Sonnenaufgang");
	public static string AfterSunrise => InternationalString.T("After sunrise", "Nach Sonnenaufgang");
	public static string BeforeCurrentTime => InternationalString.T("Before the current time", "Vor der aktuellen Zeit");
	public static string AfterCurrentTime => InternationalString.T("After the current time", "Nach der aktuellen Zeit");
	public static string BeforeSunset => InternationalString.T("Before sunset", "Vor Sonnenuntergang");
	public static string AfterSunset => InternationalString.T("After sunset", "Nach Sonnenuntergang");
}
