/*
 * Adds aircraft texts to the partial class Tr: labels of an aircraft's fields, then messages for
 * rejected input. Each property is expression-bodied and calls InternationalString.T with the
 * English text first and the German second, so it runs anew on each read. A property name must be
 * unique across every partial part of Tr in namespace BC, or the build fails.
 */
using ACL.Sys;

namespace BC;

public static partial class Tr
{
	/// <summary>
	/// Singular and plural share one English word; only the German texts differ.
	/// </summary>
	public static string AircraftSingular => InternationalString.T("Aircraft", "Flugzeug");
	public static string AircraftPlural => InternationalString.T("Aircraft", "Flugzeuge");
	public static string Type => InternationalString.T("Type", "Typ");
	public static string Registration => InternationalString.T("Registration", "Kennzeichen");
	public static string LoadSheetCodePrefix => InternationalString.T("Load sheet code prefix", "Präfix der Ladelistennummer");
	public static string TextColor => InternationalString.T("Text colour", "Textfarbe");
	public static string BackColor => InternationalString.T("Background colour", "Hintergrundfarbe");
	public static string Capacity => InternationalString.T("Capacity", "Kapazität");
	public static string ColumnCount => InternationalString.T("Columns", "Spalten");
	public static string EmptyWeight => InternationalString.T("Empty weight", "Leergewicht");
	/// <summary>
	/// The same abbreviation is given for both languages.
	/// </summary>
	public static string MTOM => InternationalString.T("MTOM", "MTOM");
	/// <summary>
	/// The minutes unit sits in the label text itself, for this and the next two offsets.
	/// </summary>
	public static string FirstCallOffset => InternationalString.T("First call before start (min)", "Erster Aufruf vor dem Start (min)");
	public static string BoardingCallOffset => InternationalString.T("Boarding call before start (min)", "Boarding-Aufruf vor dem Start (min)");
	public static string CycleTime => InternationalString.T("Cycle time (min)", "Umlaufzeit (min)");

	public static string AircraftExists => InternationalString.T("The aircraft exists already", "Das Flugzeug existiert bereits");
	public static string AircraftUnknown => InternationalString.T("Unknown aircraft", "Unbekanntes Flugzeug");
	public static string AircraftIsRemoved => InternationalString.T("The aircraft has been removed", "Das Flugzeug wurde entfernt");
	public static string AircraftNeedsName => InternationalString.T("An aircraft needs a name", "Ein Flugzeug braucht einen Namen");
	public static string AircraftNeedsRegistration => InternationalString.T("An aircraft needs a registration", "Ein Flugzeug braucht ein Kennzeichen");
	/// <summary>
	/// This and the next two name limits where zero fails: the value must be 1 or more.
	/// </summary>
	public static string AircraftCapacityMustBePositive => InternationalString.T("The capacity must be greater than 0", "Die Kapazität muss größer als 0 sein");
	public static string AircraftColumnCountMustBePositive => InternationalString.T("The number of columns must be greater than 0", "Die Anzahl der Spalten muss größer als 0 sein");
	public static string AircraftCycleTimeMustBePositive => InternationalString.T("The cycle time must be greater than 0", "Die Umlaufzeit muss größer als 0 sein");
	public static string AircraftWeightMustNotBeNegative => InternationalString.T("A weight must not be negative", "Ein Gewicht darf nicht negativ sein");
	/// <summary>
	/// By its wording an MTOM equal to the empty weight, e.g. 1200 and 1200, is allowed; only a
	/// smaller MTOM is reported.
	/// </summary>
	public static string AircraftMtomBelowEmptyWeight => InternationalString.T("The MTOM must not be below the empty weight", "Die MTOM darf nicht unter dem Leergewicht liegen");
}
