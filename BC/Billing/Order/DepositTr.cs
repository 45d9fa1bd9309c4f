/*
 * Adds the two failure messages for deposit use to the partial Tr class; the deposit-use checks
 * pass them to Check.
 */
using ACL.Sys;

namespace BC;

public static partial class Tr
{
	public static string DepositUsageInvalid => InternationalString.T("This use of the deposit is not possible", "Diese Verwendung der Anzahlung ist nicht möglich");
	public static string DepositNotEnough => InternationalString.T("Not enough deposit available", "Nicht genug Anzahlung verfügbar");
}
