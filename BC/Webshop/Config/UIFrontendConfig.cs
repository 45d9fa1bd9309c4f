using ACL.Sys;
using BC.Config;

namespace BC.Webshop.Config
{
	/// <summary>How a package shows in the frontend: not at all, its name, its description, or both.</summary>
	public enum PackageRenderMode { None, PackageOnly, Description, DescriptionOnly, PackageAndDescription }

	/// <summary>How a package's price shows in the frontend: not at all, as its full price, or as the surcharge.</summary>
	public enum PackagePriceRenderMode { Invisible, Absolute, PositiveRelative }

	/// <summary>The headlines above the frontend's choices.</summary>
	public record Headlines(LocalizableString Location, LocalizableString Quantity, LocalizableString AppointmentDate,
		LocalizableString AppointmentTime, LocalizableString Remark, LocalizableString DiscountMoneyVoucher);

	public record TaxUsageInfo(bool UseNetPrices);

	public record MiscellaneousSettings(int MaximumTicketQuantity, bool ShowVatAmountsInTotalAmountRender, bool UseInitialsValidation,
		LocalizableString DisplayName, decimal ShippingFee);

	/// <summary>For a booking of <see cref="Quantity"/> persons, how many slots the frontend may fill (disabled slots included).</summary>
	public record OverbookingSetting(int Quantity, int AllowedSlotsToLookAt);

	public record IntentionalOverbookingSettings(bool UseDisabledSlots, OverbookingSetting[] SettingsPerQuantity);

	/// <summary>One value the frontend asks for: shown or not, mandatory or not, under which name (default: not shown).</summary>
	public readonly record struct ShowFrontendValues(bool ShowRender, bool MakeItMandatory, LocalizableString DisplayName);

	public record FrontendOrderContact(ShowFrontendValues OrderContactCompany, ShowFrontendValues OrderContactFirstName,
		ShowFrontendValues OrderContactLastName, ShowFrontendValues OrderContactEmail, ShowFrontendValues OrderContactPhoneNumber,
		ShowFrontendValues OrderContactAddress, ShowFrontendValues OrderContactZip, ShowFrontendValues OrderContactCity);

	public record FrontendPackageInfo(PackageRenderMode PackageRenderMode, PackagePriceRenderMode PackagePriceRenderMode);

	/// <summary>The message that a voucher's buyer may write to its recipient.</summary>
	public record GiftMessageInfo(bool ShowGiftMessage, LocalizableString MessageDisplayName, LocalizableString SendCheckboxDisplayName,
		LocalizableString EmailAddressDisplayName)
	{
		public static GiftMessageInfo Default { get; } = new(false, LocalizableString.T("Message to the recipient", "Nachricht an den Empfänger"),
			LocalizableString.T("Send the message to the recipient", "Nachricht an den Empfänger senden"),
			LocalizableString.T("E-mail of the recipient", "E-Mail des Empfängers"));
	}

	/// <summary>How an item of an order shows in the frontend.</summary>
	public record BasicFrontendOrderItemInfo(bool ShowSplitPrices, LocalizableString DisplayName, bool AllowCustomerRemark);

	/// <summary>An item that may be a gift: its recipient's name, the gift message, its name when the appointment is changed online.</summary>
	public record WebshopFrontendOrderItemInfo(bool ShowSplitPrices, LocalizableString DisplayName, bool AllowCustomerRemark,
		ShowFrontendValues RecipientFirstName, ShowFrontendValues RecipientLastName, GiftMessageInfo GiftMessageInfo,
		LocalizableString ProductNameOverride)
		: BasicFrontendOrderItemInfo(ShowSplitPrices, DisplayName, AllowCustomerRemark);

	/// <summary>A money voucher: the amounts offered and whether the buyer may pick his own.</summary>
	public record FrontendMoneyVoucherOrderItemInfo(bool ShowSplitPrices, LocalizableString DisplayName, LocalizableString CustomDisplayName,
		bool AllowCustomerRemark, ShowFrontendValues RecipientFirstName, ShowFrontendValues RecipientLastName, GiftMessageInfo GiftMessageInfo,
		LocalizableString ProductNameOverride, bool ShowCustomAmount, decimal MinimumAmount, decimal[] AllowedValues)
		: WebshopFrontendOrderItemInfo(ShowSplitPrices, DisplayName, AllowCustomerRemark, RecipientFirstName, RecipientLastName, GiftMessageInfo, ProductNameOverride);

	/// <summary>The frontend's look: headlines, prices, the contact values asked for, and each kind of item.</summary>
	public record UIFrontendConfigInfo(
		Headlines Headlines,
		TaxUsageInfo TaxUsageInfo,
		MiscellaneousSettings MiscellaneousSettings,
		IntentionalOverbookingSettings IntentionalOverbookingSettings,
		FrontendOrderContact FrontendOrderContact,
		FrontendPackageInfo FrontendPackageInfo,
		WebshopFrontendOrderItemInfo Ticket,
		WebshopFrontendOrderItemInfo Voucher,
		FrontendMoneyVoucherOrderItemInfo MoneyVoucher,
		WebshopFrontendOrderItemInfo MultipleJumps,
		BasicFrontendOrderItemInfo Aff,
		BasicFrontendOrderItemInfo TandemInstructorTraining,
		BasicFrontendOrderItemInfo SportJump,
		BasicFrontendOrderItemInfo SpecialtyJump,
		BasicFrontendOrderItemInfo UnlimitedSportJump,
		BasicFrontendOrderItemInfo Event) : IConfigInfo
	{
		public static UIFrontendConfigInfo Default { get; } = Defaults();

		static UIFrontendConfigInfo Defaults()
		{
			static ShowFrontendValues Ask(string english, string german, bool mandatory = true) => new(true, mandatory, LocalizableString.T(english, german));
			static BasicFrontendOrderItemInfo Basic(string english, string german) => new(false, LocalizableString.T(english, german), false);
			static WebshopFrontendOrderItemInfo Gift(string english, string german) => new(false, LocalizableString.T(english, german), false,
				Ask("First name of the recipient", "Vorname des Empfängers", false), Ask("Last name of the recipient", "Nachname des Empfängers", false),
				GiftMessageInfo.Default, null);
			return new(
				new(LocalizableString.T("Location", "Ort"), LocalizableString.T("Quantity", "Anzahl"), LocalizableString.T("Date", "Datum"),
					LocalizableString.T("Time", "Uhrzeit"), LocalizableString.T("Remark", "Bemerkung"), LocalizableString.T("Discount or money voucher", "Rabatt oder Geldgutschein")),
				new(false),
				new(10, true, false, LocalizableString.T("Initials", "Initialen"), 0m),
				new(false, []),
				new(default, Ask("First name", "Vorname"), Ask("Last name", "Nachname"), Ask("E-mail", "E-Mail"), Ask("Phone number", "Telefonnummer"),
					default, default, default),
				new(PackageRenderMode.PackageAndDescription, PackagePriceRenderMode.PositiveRelative),
				Gift("Ticket", "Ticket"),
				Gift("Voucher", "Gutschein"),
				new(false, LocalizableString.T("Money voucher", "Geldgutschein"), LocalizableString.T("Amount of your choice", "Wunschbetrag"), false,
					Ask("First name of the recipient", "Vorname des Empfängers", false), Ask("Last name of the recipient", "Nachname des Empfängers", false),
					GiftMessageInfo.Default, null, false, 10m, [50m, 100m, 200m]),
				Gift("Multiple jumps", "Mehrere Sprünge"),
				Basic("AFF", "AFF"),
				Basic("Tandem instructor training", "Tandemlehrer-Ausbildung"),
				Basic("Sport jump", "Sportsprung"),
				Basic("Specialty jump", "Spezialsprung"),
				Basic("Unlimited sport jumps", "Unbegrenzte Sportsprünge"),
				Basic("Event", "Event"));
		}
	}
}
