using ACL.Sys;
using ACL.Units;
using BC.Config;

namespace BC.Webshop.Config
{
	/// <summary>Whether the currency stands before or after an amount.</summary>
	public enum CurrencyDisplayPosition { None, Prefix, Suffix }

	/// <summary>How the price of a package is computed from its parts.</summary>
	public enum PackagePriceCalculationType { Sum, Fixed }

	public enum CameraType { None, HandCam, OutsideCam }

	/// <summary>How many days after ordering a payment is due, and whether that may be after the appointment.</summary>
	public record PaymentDueDateConfig(int NumberOfDays, bool CanBeAfterAppointment);

	/// <summary>The business invoice backend; its own due date replaces the general one when set.</summary>
	public record BusinessInvoiceSetting(bool IsEnabled, PaymentDueDateConfig PaymentDueDateOverride);

	/// <summary>How the expiration of a ticket relates to the expiration of the voucher it came from.</summary>
	public record ExpirationSetting(bool TicketExpirationCannotBeAfterVoucherExpiration, bool TicketExpirationCannotBeBeforeVoucherExpiration);

	/// <summary>What a camera offers in the frontend.</summary>
	public record CameraConfig(CameraType Type, bool IsEnabled, bool ShowPhoto, bool ShowVideo, bool ShowPackageOnly, bool HidePhotoOrVideoSelection);

	/// <summary>The general webshop settings: units and currency, backend and search, expirations and due dates, the languages offered.</summary>
	public record GeneralConfigInfo(
		string Currency,
		CurrencyDisplayPosition CurrencyDisplayPosition,
		AltitudeUnit DefaultAltitudeUnit,
		int DefaultAltitude,
		WeightUnit DefaultWeightUnit,
		TimeSpan DefaultTandemSlotDuration,
		PaymentDueDateConfig PaymentDueDate,
		Languages[] LanguagePickerLanguages,
		string BaseURL,
		int ExpirationWarningPeriod,
		bool IncludeRemovedOrderItemsInSearch,
		bool UseOldDepositValueIfPaymentReceived,
		bool DayViewIsChangeableWhileRescheduling,
		bool AutoSelectFittingTandemProductInBackend,
		bool AutoExpandManualMessageContent,
		bool RemoveNoShowAppointments,
		bool CanRevertInvoice,
		VTurnIt.Waiver.Api.WaiverType[] EnabledWaiverTypesForContactSearch,
		ExpirationSetting ExpirationSetting,
		PackagePriceCalculationType PackagePriceCalculationType,
		BusinessInvoiceSetting BusinessInvoiceSetting) : IConfigInfo
	{
		/// <summary>The default jump altitude in its unit.</summary>
		public Altitude DefaultAltitudeWithUnit => new(DefaultAltitude, DefaultAltitudeUnit);

		public string ToCurrencyString(int value) => WithCurrency(value.ToString("N0"));
		public string ToCurrencyString(decimal value) => WithCurrency(value.ToString("N2"));

		string WithCurrency(string amount) => CurrencyDisplayPosition == CurrencyDisplayPosition.Prefix
			? $"{Currency} {amount}".Trim()
			: $"{amount} {Currency}".Trim();
	}
}
