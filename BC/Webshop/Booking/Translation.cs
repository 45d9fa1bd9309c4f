using ACL.Sys;

namespace BC.Webshop;

// The booking screen's and the message model's strings (integration, group C).
public static partial class Translation
{
	public static InternationalString CreditCard => InternationalString.T("Credit card", "Kreditkarte");
	public static InternationalString TandemJump => InternationalString.T("Tandem jump", "Tandemsprung");
	public static InternationalString TandemVoucher => InternationalString.T("Tandem voucher", "Tandemgutschein");
}
