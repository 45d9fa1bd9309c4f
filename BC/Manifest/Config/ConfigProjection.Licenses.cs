using ACL.Sys;
using BC.Billing.Payment;
using BC.Config;
using BC.License;
using BC.Permit;

namespace BC.Manifest.Config
{
	/// <summary>The manifest's sections for permits, licenses, payment and tickets (the other sections are in ConfigProjection.cs).</summary>
	public partial class ConfigProjection : ConfigProjectionBase<ConfigProjection>
	{
		public PermitConfigInfo PermitConfig => Get(() => new PermitConfigInfo(null));
		public LicensesAndPermitsConfigInfo LicensesAndPermitsConfig => Get(() => new LicensesAndPermitsConfigInfo(null, null, null, new()));
		public PaymentConfigInfo PaymentConfig => Get(() => PaymentConfigInfo.Default);
		public TicketConfigInfo TicketConfig => Get(() => new TicketConfigInfo(-1, null, false, false, false));
	}

	/// <summary>How long a permit given automatically (from the licenses a person has) is valid.</summary>
	public enum AutoPermitExpirationDefinition
	{
		Permanent,
		AutoPermitDuration,
		EndOfYear,
		LowestLicenseExpirationDate,
		EndOfCurrentYear
	}

	/// <summary>A permit that a person is offered as soon as he holds all <see cref="RequiredLicenses"/>.</summary>
	public record AutoPermit(PermitType Type, AutoPermitExpirationDefinition ExpirationDefinition, LicenseType[] RequiredLicenses);

	/// <summary>The permits given automatically; null if none are configured.</summary>
	public record PermitConfigInfo(AutoPermit[]? AutoPermits) : IConfigInfo;

	/// <summary>When a new license of a type expires unless another date is entered.</summary>
	public enum ExpirationDefinition
	{
		Never,
		EndOfYear
	}

	public record DefaultExpiration(LicenseType LicenseType, ExpirationDefinition Definition);

	/// <summary>The jumps whose currency (days since the last such jump) is checked.</summary>
	public enum JumpCurrencyType
	{
		AffStudent,
		TandemMaster,
		TandemJumpsOnly
	}

	/// <summary>
	/// The license types in use, those that carry no license number, the default expiration per license type and
	/// the currency in days per kind of jump (a kind not in <see cref="Currency"/> is not checked).
	/// </summary>
	public record LicensesAndPermitsConfigInfo(
		LicenseType[]? EnabledLicenseTypes,
		LicenseType[]? LicensesWithoutLicenseNumber,
		DefaultExpiration[]? DefaultExpirations,
		Dictionary<JumpCurrencyType, int> Currency,
		Dictionary<UspaLicenseLevel, int> UspaCurrency = null) : IConfigInfo
	{
		/// <summary>The days within which the last jump of <paramref name="type"/> must lie; 0 if not checked.</summary>
		public int GetJumpPermissionCurrency(JumpCurrencyType type) => Currency?.GetValueOrDefault(type) ?? 0;

		/// <summary>The days within which a holder of a USPA license of <paramref name="level"/> must have jumped last; 0 if not checked.</summary>
		public int GetJumpPermissionCurrency(UspaLicenseLevel level) => UspaCurrency?.GetValueOrDefault(level) ?? 0;

		/// <summary>
		/// The expiration a new license of <paramref name="type"/> gets: <c>UseBSRData</c> false = it never expires;
		/// true with a date = it expires then; true without a date = no default, the date has to be entered.
		/// </summary>
		public (DateOnly DefaultDate, bool UseBSRData) GetDefaultExpirationDate(LicenseType type) =>
			DefaultExpirations?.FirstOrDefault(e => e.LicenseType == type)?.Definition switch
			{
				ExpirationDefinition.Never => (default, false),
				ExpirationDefinition.EndOfYear => (new DateOnly(Time.Today.Year, 12, 31), true),
				_ => (default, true)
			};
	}

	/// <summary>How many ride-downs of a kind a jump of a kind includes for free; -1 = unlimited.</summary>
	public record RideDownReimbursement(BC.LoadSheet.JumpType JumpType, BC.LoadSheet.RideDownType RideDownType, int NumberOfAllowedRideDowns);

	/// <summary>
	/// Ticket and rental rules: the free ride-downs in total (-1 = unrestricted) and per kind of jump, and how AFF students'
	/// and daily rentals are charged.
	/// </summary>
	public record TicketConfigInfo(
		int MaximumFreeRideDowns,
		RideDownReimbursement[]? RideDownReimbursement,
		bool AlwaysShowAffStudentsAsRenting,
		bool NeverChargeAffStudentsForRental,
		bool ConvertSingleDailyRentalToPerJump) : IConfigInfo;
}
