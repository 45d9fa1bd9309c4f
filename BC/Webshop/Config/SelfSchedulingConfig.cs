using ACL.Sys;
using BC.Config;

namespace BC.Webshop.Config
{
	/// <summary>What a customer may do on his own through the self-scheduling links (the names of each frontend's version).</summary>
	public enum SchedulePermitType
	{
		Schedule, Change, Cancel, Redeem, RedeemVoucher, GiftVoucherGeneration, SchedulingWithoutCredit,
		Scheduling = Schedule, RescheduleAndLocationChange = Change, Cancellation = Cancel
	}

	/// <summary>Whether a price difference after rescheduling is requested online or received at the drop zone.</summary>
	public enum SelfSchedulingPaymentType { Request, Receive }

	/// <summary>One self-scheduling permit: allowed or not, and up to how long before the appointment.</summary>
	public record SelfSchedulingPermit(SchedulePermitType Type, bool IsAllowed = false, TimeSpan Deadline = default);

	/// <summary>The self-scheduling frontend: its permits, how long its links live, its links to legal texts.</summary>
	public record SelfSchedulingConfigInfo(
		SelfSchedulingPermit[] Permits,
		LocalizableString MessageDeadlineCrossed,
		TimeSpan EmailLinkTTL,
		TimeSpan PaymentLinkTTL,
		bool ShowOnlyAllowedLocationsForVouchers,
		bool ShowOnlyAllowedLocationsForTickets,
		SelfSchedulingPaymentType SelfSchedulingPaymentType,
		string Tos,
		string VoucherRedemptionLink,
		string RightOfWithdrawalLink) : IConfigInfo
	{
		public bool IsAllowed(SchedulePermitType type) => Permits?.Any(p => p.Type == type && p.IsAllowed) ?? false;
	}

	/// <summary>The names of the self-scheduling enums in the current language.</summary>
	public static class MyEnumTranslation
	{
		public static string T(SchedulePermitType type) => type switch
		{
			SchedulePermitType.Schedule or SchedulePermitType.Scheduling => InternationalString.T("Schedule", "Terminieren"),
			SchedulePermitType.Change => InternationalString.T("Change appointment", "Termin ändern"),
			SchedulePermitType.Cancel or SchedulePermitType.Cancellation => InternationalString.T("Cancel", "Stornieren"),
			SchedulePermitType.Redeem => InternationalString.T("Redeem", "Einlösen"),
			SchedulePermitType.RedeemVoucher => InternationalString.T("Redeem voucher", "Gutschein einlösen"),
			SchedulePermitType.GiftVoucherGeneration => InternationalString.T("Turn into a gift voucher", "In Geschenkgutschein umwandeln"),
			SchedulePermitType.SchedulingWithoutCredit => InternationalString.T("Schedule without credit", "Ohne Guthaben terminieren"),
			_ => type.ToString()
		};

		/// <summary>The button of a permit, for one appointment or for several (<paramref name="plural"/>).</summary>
		public static string T(this SchedulePermitType type, bool plural) => !plural ? T(type) : type switch
		{
			SchedulePermitType.Change => InternationalString.T("Change appointments", "Termine ändern"),
			SchedulePermitType.RedeemVoucher => InternationalString.T("Redeem vouchers", "Gutscheine einlösen"),
			_ => T(type)
		};
	}
}
