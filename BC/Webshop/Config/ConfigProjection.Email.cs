using BC.Config;

namespace BC.Webshop.Config
{
	public partial class ConfigProjection : ConfigProjectionBase<ConfigProjection>
	{
		/// <summary>The e-mail tab; until it is set: confirmation on order, no BCC, no phone prefix, no default headers, no SMS question.</summary>
		public EmailConfigInfo EmailConfig => Get(() => new EmailConfigInfo(
			OrderConfirmationSendingType.OnOrder,
			null,
			false,
			null,
			new DefaultHeaderFooterConfig(default, default, default),
			SmsSendingPermission.Undefined));
	}
}
