/*
 * Holds the messages that Client's checks fail with, each given in English and in German. Every
 * read of a property builds its string anew through InternationalString.T.
 */
using ACL.Sys;

namespace BC;

public static partial class Tr
{
	public static string ClientExists => InternationalString.T("The client exists already", "Der Kunde existiert bereits");
	public static string ClientUnknown => InternationalString.T("Unknown client", "Unbekannter Kunde");
	public static string ClientIsClosed => InternationalString.T("The client is closed", "Der Kunde ist geschlossen");
	public static string ClientNeedsName => InternationalString.T("A client needs a name", "Ein Kunde braucht einen Namen");
}
