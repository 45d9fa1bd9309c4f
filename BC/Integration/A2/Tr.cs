/*
 * English and German texts, built anew with InternationalString.T on each read, for unpaid jumps,
 * the settling of legacy JumpRun accounts and an order's media items.
 */
using ACL.Sys;

namespace BC;

public static partial class Tr
{
	public static string UnpaidJumps => InternationalString.T("Unpaid jumps", "Unbezahlte Sprünge");
}

public static partial class Tr
{
	/// <summary>
	/// Given when a settle command's JumpRunNo is zero or negative.
	/// </summary>
	public static string JumpRunAccountUnknown => InternationalString.T("Unknown JumpRun account", "Unbekanntes JumpRun-Konto");
	public static string JumpRunSettleReasonMissing => InternationalString.T("Please give a reason", "Bitte einen Grund angeben");
	/// <summary>
	/// Also given when the projection already lists the number, e.g. after a JumpRun import payment
	/// took the account over.
	/// </summary>
	public static string JumpRunAccountSettled => InternationalString.T("This JumpRun account is already settled", "Dieses JumpRun-Konto ist bereits abgerechnet");
}

public static partial class Tr
{
	/// <summary>
	/// Stored as the settle reason when such a payment takes an account over.
	/// </summary>
	public static string PaidFromJumpRunBalance => InternationalString.T("Paid from the JumpRun balance", "Vom JumpRun-Guthaben bezahlt");
}

public static partial class Tr
{
	public static string OrderPaymentMethodUnknown => InternationalString.T("Unknown payment method of the order", "Unbekannte Zahlungsart der Bestellung");
	public static string Photo => InternationalString.T("Photo", "Foto");
	public static string Video => InternationalString.T("Video", "Video");
	public static string PhotoAndVideo => InternationalString.T("Photo + video", "Foto + Video");
	public static string Extras => InternationalString.T("Extras", "Extras");
}
