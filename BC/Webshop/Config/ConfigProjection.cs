/*
 * Exposes each section of the webshop configuration through Get, handing it a factory for that
 * section's default. GeneralConfig and SelfSchedulingConfig build their defaults inline as new
 * records, and the other sections use their type's static Default.
 */
using BC.Config;
using BC.Config.Webshop;

namespace BC.Webshop.Config
{
	/// <summary>The webshop's configuration, one section per tab of its config screen; a section never set answers its defaults.</summary>
	public partial class ConfigProjection : ConfigProjectionBase<ConfigProjection>
	{
		/// <summary>
		/// Defaults: EUR after the amount, 4000 meters, kilograms, 30-minute tandem slots, no due
		/// date, German then English in the picker, 30 for the expiration warning period, all flags
		/// off, and package prices summed.
		/// </summary>
		public GeneralConfigInfo GeneralConfig => Get(() => new GeneralConfigInfo("EUR", CurrencyDisplayPosition.Suffix,
			ACL.Units.AltitudeUnit.Meter, 4000, ACL.Units.WeightUnit.kg, TimeSpan.FromMinutes(30), null,
			[ACL.Sys.Languages.German, ACL.Sys.Languages.English], null, 30, false, false, false, false, false, false, false, null,
			new ExpirationSetting(false, false), PackagePriceCalculationType.Sum, new BusinessInvoiceSetting(false, null)));

		/// <summary>
		/// With no permits, IsAllowed is false for every type; email links live 7 days and payment
		/// links 3 days.
		/// </summary>
		public SelfSchedulingConfigInfo SelfSchedulingConfig => Get(() => new SelfSchedulingConfigInfo([], null,
			TimeSpan.FromDays(7), TimeSpan.FromDays(3), false, false, SelfSchedulingPaymentType.Request, null, null, null));

		public UIFrontendConfigInfo UiFrontendConfig => Get(() => UIFrontendConfigInfo.Default);

		public FrontEndTextConfigInfo FrontEndTextConfig => Get(() => FrontEndTextConfigInfo.Default);

		public CommentConfig CommentConfig => Get(() => CommentConfig.Default);

		public ICalConfigInfo ICalConfigInfo => Get(() => ICalConfigInfo.Default);

		public PaymentConfigInfo PaymentConfig => Get(() => PaymentConfigInfo.Default);

		public EventConfigInfo EventConfig => Get(() => EventConfigInfo.Default);
		public UiConfigInfo UiConfig => Get(() => UiConfigInfo.Default);
	}
}
