/*
 * English and German webshop labels for the expiration date menu and for choosing the ticket and
 * voucher expiration.
 */
using ACL.Sys;

namespace BC.Webshop;

public static partial class Translation
{
	public static string None => InternationalString.T("None", "Keine");
	public static string VoucherExpiration => InternationalString.T("Voucher expiration", "Gutscheinablauf");
	public static string TicketExpiration => InternationalString.T("Ticket expiration", "Ticketablauf");
	public static string ExpirationDateMenuEntry => InternationalString.T("Expiration date", "Ablaufdatum");
}
