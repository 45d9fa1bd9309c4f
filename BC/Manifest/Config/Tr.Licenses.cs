/*
 * Adds to Tr the labels for auto permits, licenses, jump currency, ride-downs and fees, each built
 * by InternationalString.T from an English and a German text on every read.
 */
using ACL.Sys;

namespace BC;

/// <summary>The strings of the manifest config's tabs for permits, licenses, payment and tickets.</summary>
public static partial class Tr
{
	public static string AutoPermits => InternationalString.T("Auto permits", "Automatische Berechtigungen");
	public static string LicensesAndPermits => InternationalString.T("Licenses and permits", "Lizenzen und Berechtigungen");
	public static string Tickets => InternationalString.T("Tickets", "Tickets");
	public static string AddAnotherAutoPermit => InternationalString.T("Add another auto permit", "Weitere automatische Berechtigung hinzufügen");
	/// <summary>
	/// Labels the permit type an AutoPermit creates once its required licenses are held.
	/// </summary>
	public static string PermitToCreate => InternationalString.T("Permit to create", "Zu erstellende Berechtigung");
	public static string Licenses => InternationalString.T("Licenses", "Lizenzen");
	/// <summary>
	/// The config keeps the opposite list: LicensesWithoutLicenseNumber holds the types that carry
	/// no number.
	/// </summary>
	public static string CanHaveLicenseNumber => InternationalString.T("Can have a license number", "Kann eine Lizenznummer haben");
	public static string DefaultExpiration => InternationalString.T("Default expiration", "Standardablauf");
	/// <summary>
	/// Together with Days, labels the number of days in LicensesAndPermitsConfigInfo.Currency; 0 or
	/// a missing kind means the currency is not checked.
	/// </summary>
	public static string JumpCurrency => InternationalString.T("Jump currency", "Sprungpraxis");
	public static string Days => InternationalString.T("Days", "Tage");
	public static string Never => InternationalString.T("Never", "Nie");
	/// <summary>
	/// Typed InternationalString, unlike its neighbours; an EndOfYear default expiration dates a
	/// new license 31 December of the current year.
	/// </summary>
	public static InternationalString EndOfYear => InternationalString.T("End of year", "Jahresende");
	public static string Cash => InternationalString.T("Cash", "Bar");
	public static string Aff => InternationalString.T("AFF", "AFF");
	public static string Jump => InternationalString.T("Jump", "Sprung");
	public static string Maximum => InternationalString.T("Maximum", "Maximum");
	public static string RideDown => InternationalString.T("Ride-down", "Runterflug");
	/// <summary>
	/// Matches TicketConfigInfo.MaximumFreeRideDowns, where -1, the default, means no total limit.
	/// </summary>
	public static string RestrictTotalRideDownCount => InternationalString.T("Restrict the total number of free ride-downs", "Gesamtzahl freier Runterflüge begrenzen");
	public static string MaximumRideDownCount => InternationalString.T("Maximum ride-downs", "Maximale Runterflüge");
	/// <summary>
	/// Matches a NumberOfAllowedRideDowns of -1 in a RideDownReimbursement.
	/// </summary>
	public static string UnlimitedRideDowns => InternationalString.T("Unlimited ride-downs", "Unbegrenzte Runterflüge");
	public static string Fee => InternationalString.T("Fee", "Gebühr");
	public static string FeeFrom => InternationalString.T("From amount", "Ab Betrag");
	public static string FeeTo => InternationalString.T("To amount", "Bis Betrag");
	public static string FlatFee => InternationalString.T("Flat fee", "Pauschale Gebühr");
	public static string PercentFee => InternationalString.T("Fee %", "Gebühr %");
	public static string TestAmount => InternationalString.T("Test amount", "Testbetrag");
}
