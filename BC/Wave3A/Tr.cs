using ACL.Sys;

namespace BC;

public static partial class Tr
{
	public static string VoucherCreditExceeded(decimal remaining) => InternationalString.T(
		$"The voucher has only {remaining:0.00} left", $"Der Gutschein hat nur noch {remaining:0.00} Guthaben");

	public static string Code => InternationalString.T("Code", "Code");
}
