/*
 * Adds to Translation the English and German label for a message to the customer.
 */
using ACL.Sys;

namespace BC.Webshop;

public static partial class Translation
{
	public static string MessageToCustomer => InternationalString.T("Message to the customer", "Nachricht an den Kunden");
}
