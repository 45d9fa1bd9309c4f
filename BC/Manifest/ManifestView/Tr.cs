/*
 * Part of the partial class Tr that holds the manifest screen's labels and messages. Each is a
 * read-only property that hands an English and a German text to InternationalString.T. Because the
 * properties are expression-bodied, T is called anew on every read and nothing is stored. The
 * names share one class with the other parts of Tr, so a new property needs a name none of them
 * uses.
 */
using ACL.Sys;

namespace BC;

/// <summary>The manifest screen's strings: load sheets, jump edit windows, half-sheets, ground school, jump requests.</summary>
public static partial class Tr
{
	/// <summary>
	/// The AFF pair splits one group by role, and both texts are plural in each language; the
	/// singular-plural pairs further down follow the same scheme.
	/// </summary>
	public static string AffInstructors => InternationalString.T("AFF instructors", "AFF-Lehrer");
	public static string AffStudents => InternationalString.T("AFF students", "AFF-Schüler");
	public static string AnotherJump => InternationalString.T("Another jump", "Weiterer Sprung");
	public static string AssignBooking => InternationalString.T("Assign booking", "Buchung zuordnen");
	public static string Booking => InternationalString.T("Booking", "Buchung");
	/// <summary>
	/// Plain cancelling has its own text, and Cancel assigning below is kept as a separate
	/// property, so changing one wording leaves the other untouched.
	/// </summary>
	public static string Cancel => InternationalString.T("Cancel", "Abbrechen");
	public static string CancelAssigning => InternationalString.T("Cancel assigning", "Zuordnen abbrechen");
	public static string Candidate => InternationalString.T("Candidate", "Kandidat");
	public static string Candidates => InternationalString.T("Candidates", "Kandidaten");
	public static string CheckedCreditCard => InternationalString.T("Credit card checked", "Kreditkarte geprüft");
	public static string CheckedID => InternationalString.T("ID checked", "Ausweis geprüft");
	public static string ClearSelection => InternationalString.T("Clear selection", "Auswahl aufheben");
	public static string Comment => InternationalString.T("Comment", "Kommentar");
	public static string ConfirmClass => InternationalString.T("Confirm class", "Kurs bestätigen");
	public static string ContinueWithoutSelection => InternationalString.T("Continue without selection", "Ohne Auswahl fortfahren");
	public static string Copy => InternationalString.T("Copy", "Kopieren");
	public static string CreatingWalkIn => InternationalString.T("Creating a walk-in", "Laufkunde wird angelegt");
	public static string CurrentAdjustment => InternationalString.T("Current adjustment", "Aktuelle Anpassung");
	public static string DoesNotHavePermit => InternationalString.T("Does not have the permit", "Hat die Berechtigung nicht");
	/// <summary>
	/// The three messages about something picked more than once (a booking, a waiver, a person)
	/// share one wording pattern in both languages; a new one should follow it so they read alike.
	/// </summary>
	public static string DuplicateOrderItemsSelected => InternationalString.T("A booking is selected more than once", "Eine Buchung ist mehrfach ausgewählt");
	public static string DuplicateWaiversSelected => InternationalString.T("A waiver is selected more than once", "Eine Haftungsfreistellung ist mehrfach ausgewählt");
	public static string EditingLoadSheet => InternationalString.T("Editing load", "Bearbeite Load");
	/// <summary>
	/// German uses Prüfer for both singular and plural, so Examiner and Examiners return the same
	/// German text and differ only in English.
	/// </summary>
	public static string Examiner => InternationalString.T("Examiner", "Prüfer");
	public static string Examiners => InternationalString.T("Examiners", "Prüfer");
	public static string GoToOrder => InternationalString.T("Go to order", "Zur Bestellung");
	/// <summary>
	/// The name ends in Verb because the text is the verb: the German is Gruppieren, not the noun
	/// Gruppe that NewGroup uses.
	/// </summary>
	public static string GroupVerb => InternationalString.T("Group", "Gruppieren");
	public static string HidingMoreResultsUseSearch => InternationalString.T("More results are hidden, use the search", "Weitere Ergebnisse sind ausgeblendet, bitte die Suche verwenden");
	public static string IsRequest => InternationalString.T("Requested", "Angefragt");
	public static string LoadSheetCount => InternationalString.T("Number of loads", "Anzahl Loads");
	public static string ManualDate => InternationalString.T("Set date by hand", "Datum manuell setzen");
	public static string MultipleLoads => InternationalString.T("Multiple loads", "Mehrere Loads");
	public static string NewGroup => InternationalString.T("New group", "Neue Gruppe");
	public static string NewLoadSheet => InternationalString.T("New load", "Neuer Load");
	public static string PersonSelectedMultipleTimes => InternationalString.T("A person is selected more than once", "Eine Person ist mehrfach ausgewählt");
	/// <summary>
	/// PlannedStartAt labels a clock time, while PlannedStartIn names its unit, minutes, in both
	/// languages, so the label itself tells the user what the number means.
	/// </summary>
	public static string PlannedStartAt => InternationalString.T("Planned start at", "Geplanter Start um");
	public static string PlannedStartIn => InternationalString.T("Planned start in (minutes)", "Geplanter Start in (Minuten)");
	public static string PreviousLoadSheet => InternationalString.T("Previous load", "Vorheriger Load");
	public static string RainCheck => InternationalString.T("Rain check", "Gutschein wegen Wetter");
	public static string RemoveFromGroup => InternationalString.T("Remove from group", "Aus Gruppe entfernen");
	public static string RemoveFromLoad => InternationalString.T("Remove from load", "Vom Load entfernen");
	public static string SelectALevel => InternationalString.T("Select a level", "Bitte eine Stufe wählen");
	public static string SelectStudent => InternationalString.T("Select a student", "Schüler wählen");
	public static string ShowNotPresent => InternationalString.T("Show persons not present", "Nicht anwesende Personen anzeigen");
	public static string SkipToEndOfList => InternationalString.T("Skip to the end of the list", "Zum Ende der Liste springen");
	public static string Skydiver => InternationalString.T("Skydiver", "Springer");
	/// <summary>
	/// Waiver is Haftungsfreistellung in German, the same word the duplicate-waiver message uses,
	/// so the terms match across labels.
	/// </summary>
	public static string Waiver => InternationalString.T("Waiver", "Haftungsfreistellung");
	public static string Waivers => InternationalString.T("Waivers", "Haftungsfreistellungen");
	public static string WithExtraSlot => InternationalString.T("With an extra slot", "Mit zusätzlichem Platz");
}
