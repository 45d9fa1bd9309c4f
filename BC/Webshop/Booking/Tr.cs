using ACL.Sys;

namespace BC;

// The booking screen's and the front desk's strings (integration, group C).
public static partial class Tr
{
	public static string LastSelected => InternationalString.T("Last selected", "Zuletzt ausgewählt");
	public static string NotEnoughMoneyGiven => InternationalString.T("Not enough money given", "Zu wenig Geld gegeben");
	public static string TooMuchMoneyGiven => InternationalString.T("Too much money given", "Zu viel Geld gegeben");
}
