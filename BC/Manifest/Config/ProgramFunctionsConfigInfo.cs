using BC.Config;

namespace BC.Manifest.Config
{
	/// <summary>The program functions tab: which parts of the program the drop zone uses.</summary>
	public record ProgramFunctionsConfigInfo(
		bool DisableWeight,
		DirectWebshopOrderManifestConfig WebshopManifest,
		HalfSheetConfig Halfsheet,
		ProgramFunctionsConfigInfo.AffCheckInConfig AffCheckIn,
		ProgramFunctionsConfigInfo.GroundSchoolConfig GroundSchool,
		ProgramFunctionsConfigInfo.PersonControllerConfig PersonController) : IConfigInfo
	{
		/// <summary>Weights on, no check-ins, every person column shown; persons with tickets or a balance cannot be deleted.</summary>
		public static ProgramFunctionsConfigInfo Default => new(false, new(false),
			new(false, false, false, false, false, false, false, false, false),
			new(false, false, false), new(false),
			new(new(false, false, false, false, false), new(true, true, true)));

		public record AffCheckInConfig(bool UseAffCheckIn, bool EnableRequests, bool ShowWithLicenseInsteadOfPermit);

		public record GroundSchoolConfig(bool UseGroundSchool);

		public record PersonControllerConfig(PersonTableColumns TableColumns, PersonDeletionPreventers DeletionPreventers);

		/// <summary>The columns hidden in the persons' table.</summary>
		public record PersonTableColumns(bool HideNickName, bool HideEmailAddress, bool HidePhoneNumber, bool HideOrganization, bool HideAvailableTickets);

		/// <summary>What keeps a person from being deleted.</summary>
		public record PersonDeletionPreventers(bool HasAvailableTickets, bool HasUnpaidTickets, bool HasAccountBalance);
	}

	/// <summary>Whether webshop orders are manifested directly (instead of through half sheets).</summary>
	public record DirectWebshopOrderManifestConfig(bool UseWebshopOrders);

	/// <summary>The tandem check-in (half sheets) and its steps.</summary>
	public record HalfSheetConfig(bool UseHalfsheets, bool EnableClass, bool EnableRequests, bool EnableIDCheck, bool EnableCreditCardCheck,
		bool EnableClassRepetitionRequests, bool SameGroupNumberOnSplit, bool HideCreateNewGroupButton, bool HideAltitude);
}
