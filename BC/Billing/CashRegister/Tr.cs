/*
 * English and German texts for the cash register screens and for the messages that CashRegister's
 * checks report; CardReaderMissing covers both a null reader list and an empty reader id.
 */
using ACL.Sys;

namespace BC;

public static partial class Tr
{
	public static string CashRegister => InternationalString.T("Cash register", "Kasse");
	public static string CardReader => InternationalString.T("Card reader", "Kartenleser");
	public static string NoCashRegister => InternationalString.T("No cash register", "Keine Kasse");
	public static string CashRegisterExists => InternationalString.T("The cash register exists already", "Die Kasse existiert bereits");
	public static string CashRegisterUnknown => InternationalString.T("Unknown cash register", "Unbekannte Kasse");
	public static string CashRegisterNeedsName => InternationalString.T("A cash register needs a name", "Eine Kasse braucht einen Namen");
	public static string CardReaderMissing => InternationalString.T("Select a card reader", "Kartenleser auswählen");
	public static string CardReaderTwice => InternationalString.T("A card reader is named twice", "Ein Kartenleser ist doppelt angegeben");
}
