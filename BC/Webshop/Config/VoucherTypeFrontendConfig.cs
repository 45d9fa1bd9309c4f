using BC.Webshop.Config;

namespace BC.Products;

public static class VoucherTypeFrontendConfig
{
	/// <summary>The shop's front-end settings for an item of this kind: a voucher's, or else a ticket's.</summary>
	public static WebshopFrontendOrderItemInfo GetFrontendConfig(this VoucherType voucherType)
	{
		var config = ACL.ES.Projection<ConfigProjection>.Instance.UiFrontendConfig;
		return voucherType == VoucherType.Voucher ? config.Voucher : config.Ticket;
	}
}
