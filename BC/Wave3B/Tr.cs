using ACL.Sys;

namespace BC;

public static partial class Tr
{
	public static string TunnelNeedsFlightTime => InternationalString.T("A tunnel booking needs at least one flight of some duration", "Eine Tunnelbuchung braucht mindestens einen Flug mit einer Dauer");
}
