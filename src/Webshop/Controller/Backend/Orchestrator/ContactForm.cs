/*
 * Models one contact as a Form with an edit field per attribute and renders it several ways for
 * backend order handling and the webshop frontend. Backend constructors seed every field from a
 * ContactInfo and only check the email. The frontend constructor starts the fields empty and
 * validates them against the frontend order-contact configuration. Render chooses between a
 * person-linked view, the editor and a read-only overview from ShowEdit and its flags, and the
 * editor's Close button calls Apply to leave edit mode. GetContact and GetNewContactInfo copy the
 * current values into new records, parsing phone numbers and clearing birthdays with a year below
 * 1000.
 */
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Form;
using ACL.Sys;
using BC.Billing.Order;
using BC.Manifest.Person;
using BC.Person;
using BC.Webshop;
using BC.Webshop.Email;
using ACL.UI.Manager;
using ACL.UI.React;
using MainApp.Webshop.Controller.CustomFrontends;
using System;
using System.Collections.Generic;
using System.Linq;
using static ACL.MUI.DOM;
using static ACL.MUI.Tools;
using PopperPlacement = ACL.MUI.Components.PopperComponent.Placement;
using NUIStyles = ACL.NUI.Styles;
// ReSharper disable ConvertIfStatementToSwitchStatement

namespace MainApp.Webshop.Controller.Backend.Orchestrator;

public class ContactForm : Form, IContactForm
{
	/// <summary>
	/// Render shows the editor only while this is true and hideEdit is false. It is set for new
	/// orders, by the overview's edit button and by SetNewValues when fields have errors, and Apply
	/// clears it.
	/// </summary>
	public bool ShowEdit { get; set; } = false;
	private readonly EditField<string> FirstName;
	private readonly EditField<string> LastName;
	private readonly EditField<string> Company;
	private readonly EditField<string> EMail;
	private readonly EditField<string> Phone1;
	private readonly EditField<string> Phone2;
	private readonly EditField<string> AddressLine1;
	private readonly EditField<string> AddressLine2;
	private readonly DateEditField Birthday;
	private readonly EditField<string> ZIP;
	private readonly EditField<string> City;
	private readonly EditField<string> Country;
	private readonly EditField<string> StateRegion;
	private readonly EditField<Languages> Language;
	private readonly BoolEditField OptOutOfSms;
	private readonly EditField<string> Initials;
	/// <summary>
	/// Only the four-argument backend constructor and SetNewValues assign this. Apply invokes it
	/// with ?., so a form without a callback simply skips the email hand-off.
	/// </summary>
	private Action<string>? SetEmailForOverride;

	public static ContactForm BackendConstructor(ContactInfo entry, bool isNewOrder, Func<bool> validateEmail, Action<string> setEmailForOverride)
		=> new ContactForm(entry, isNewOrder, validateEmail, setEmailForOverride);

	/// <summary>
	/// Chaining to the three-argument constructor first ensures EMail exists before the handler
	/// subscribes. The handler forwards every email change at once and captures the argument, not
	/// the field, so a later SetNewValues replacing SetEmailForOverride does not change what this
	/// handler calls.
	/// </summary>
	private ContactForm(ContactInfo entry, bool isNewOrder, Func<bool> validateEmail, Action<string> setEmailForOverride)
		: this(entry, isNewOrder, validateEmail)
	{
		SetEmailForOverride = setEmailForOverride;
		EMail.ValueChanged += (_, _) => setEmailForOverride(EMail.Value);
	}

	public static ContactForm BackendConstructor(ContactInfo entry, bool isNewOrder, Func<bool> validateEmail) 
		=> new ContactForm(entry, isNewOrder, validateEmail);

	private ContactForm(ContactInfo entry, bool isNewOrder, Func<bool> validateEmail) : base(false)
	{
		// Each field gets a getter over entry, an input converter and an optional validator. In
		// this constructor only EMail has a validator.
		FirstName = new(() => entry.FirstName, s => s, null);
		LastName = new(() => entry.LastName, s => s, null);
		Company = new(() => entry.Company, s => s, null);
		EMail = new(() => entry.EMail, s => s, s => EmailValid(s, validateEmail));
		Phone1 = new(() => entry.Phone1, PhoneNumberHelper.ParsePhoneNumber, null);
		Phone2 = new(() => entry.Phone2, PhoneNumberHelper.ParsePhoneNumber, null);
		AddressLine1 = new(() => entry.AddressLine1, s => s, null);
		AddressLine2 = new(() => entry.AddressLine2, s => s, null);
		Birthday = new(() => entry.Birthday, null);
		ZIP = new(() => entry.ZIP, s => s, null);
		City = new(() => entry.City, s => s, null);
		Country = new(() => entry.Country, s => s, null);
		StateRegion = new(() => entry.StateRegion, s => s, null);
		// A stored language of 0 counts as unset and falls back to the application default. Input
		// is matched to an enum name by exact, case-sensitive ToString, so an unmatched string
		// yields default(Languages).
		Language = new(() => entry.Language == 0 ? Application.Instance.DefaultLanguage : entry.Language, s => Enum.GetValues<Languages>().FirstOrDefault(f => f.ToString().Equals(s)), null);
		// OptOutOfSms and Initials exist only on OrderContactInfo. For a plain ContactInfo,
		// OptOutOfSms takes the configured default and Initials stays null.
		OptOutOfSms = new(() => (entry as OrderContactInfo)?.OptOutOfSms ?? Projection<BC.Webshop.Config.ConfigProjection>.Instance.EmailConfig.OptOutOfSms(), null);
		Initials = new(() => (entry as OrderContactInfo)?.Initials, s => s, null);

		// New orders open directly in the editor.
		if (isNewOrder) ShowEdit = true;
	}

	/// <summary>
	/// When validateEmail returns false, the field reports no error at all, so the callback acts as
	/// an on/off switch. Otherwise the backend uses the blank-string check, not NoInvalidEmail as
	/// the frontend email field does.
	/// </summary>
	private ErroneousState EmailValid(string s, Func<bool> validateEmail)
	{
		if (!validateEmail.Invoke()) return ErroneousState.False;
		return ErroneousState.NoWhiteSpaceString(s);
	}

	public static ContactForm FrontendContact(Func<bool>? skipValidation = null) => new ContactForm(skipValidation);
	
	/// <summary>
	/// Every field starts empty, Birthday starts at default(DateOnly) and Language starts at the
	/// application default. skipValidation is invoked each time a validator runs, not once here, so
	/// its answer can change after construction.
	/// </summary>
	private ContactForm(Func<bool>? skipValidation = null) : base(true)
	{
		BC.Webshop.Config.EmailConfigInfo emailConfig = ACL.ES.Projection<BC.Webshop.Config.ConfigProjection>.Instance.EmailConfig;
		// The validator lambdas capture this fc instance, so they use the field configuration as
		// read here.
		BC.Webshop.Config.FrontendOrderContact fc = ACL.ES.Projection<BC.Webshop.Config.ConfigProjection>.Instance.UiFrontendConfig.FrontendOrderContact;
		FirstName = new(() => null, s => s, s => GetErroneousState(s, fc.OrderContactFirstName, skipValidation));
		LastName = new(() => null, s => s, s => GetErroneousState(s, fc.OrderContactLastName, skipValidation));
		Company = new(() => null, s => s, s => GetErroneousState(s, fc.OrderContactCompany, skipValidation));
		EMail = new(() => null, s => s,  s => GetErroneousState(s, fc.OrderContactEmail, skipValidation, isEmail:true));
		Phone1 = new(() => null, s => s, s => GetErroneousState(s, fc.OrderContactPhoneNumber, skipValidation));
		AddressLine1 = new(() => null, s => s, s => GetErroneousState(s, fc.OrderContactAddress, skipValidation));
		ZIP = new(() => null, s => s, s => GetErroneousState(s, fc.OrderContactZip, skipValidation));
		City = new(() => null, s => s, s => GetErroneousState(s, fc.OrderContactCity, skipValidation));
		Country = new(() => null, s => s, null);
		Language = new(() => Application.Instance.DefaultLanguage, null, null);
		OptOutOfSms = new(() => emailConfig.OptOutOfSms(), null);
		Initials = new(() => null, s => s, s => GetInitialsErroneousState(s, skipValidation));
		Phone2 = new(() => null, s => s, null);
		AddressLine2 = new(() => null, s => s, null);
		Birthday = new(() => default(DateOnly), null);
		StateRegion = new(() => null, s => s, null);
	}

	/// <summary>
	/// Expected initials are the first characters of the first and last name. For example, "Anna"
	/// and "Berg" give "AB", and "ab" is accepted because the comparison ignores case. With only
	/// "Berg" set, the expected value is "B". Since &amp;&amp; binds tighter than ||, any of the
	/// first three conditions passes the check on its own.
	/// </summary>
	private ErroneousState GetInitialsErroneousState(string? s, Func<bool>? skipValidation)
	{
		bool validateInitials = ACL.ES.Projection<BC.Webshop.Config.ConfigProjection>.Instance.UiFrontendConfig.MiscellaneousSettings.UseInitialsValidation;
		string initials = $"{FirstName.Value?.FirstOrDefault()}{LastName.Value?.FirstOrDefault()}";
		bool isValid = HideErrors || skipValidation is not null && skipValidation() || !validateInitials
		               || !string.IsNullOrWhiteSpace(s) &&  string.Equals(s, initials, StringComparison.OrdinalIgnoreCase);
		
		if (isValid)
			return ErroneousState.False;
		
		return new(true, InternationalString.T("Initials do not match", "Initialen stimmen nicht überein"));
	}

	/// <summary>
	/// Checks short-circuit in order: hidden errors, a true skip callback or a non-mandatory field
	/// all mean no error. Mandatory emails get a format check, and other mandatory fields a blank
	/// check with null treated as "".
	/// </summary>
	private ErroneousState GetErroneousState(string? s,  BC.Webshop.Config.ShowFrontendValues displayTrigger, Func<bool>? skipValidation = null, bool isEmail = false)
	{
		if (HideErrors || skipValidation is not null && skipValidation() || !displayTrigger.MakeItMandatory)
			return ErroneousState.False;
		if (isEmail)
			return ErroneousState.NoInvalidEmail(s);
		return ErroneousState.NoWhiteSpaceString(s??"");
	}
	
	/// <summary>
	/// Shows the fixed set of frontend fields in paired rows regardless of the ShowRender flags,
	/// with W8C as the default field style.
	/// </summary>
	public VNode FrontendRenderHurricane(Style? editfields = null, Style? containerStyle = null)
	{
		Style f = editfields ?? BasicStyles.W8C;
		return Div(Styles.ContactContainer & containerStyle,
			Row(FirstName.Render(T.FirstName, f), LastName.Render(T.LastName, f)),
			Company.Render(Translation.Company, f),
			Row(EMail.Render(Translation.Email, f), Phone1.Render(T.PhoneNumber, f)),
			AddressLine1.Render(T.Address, f),
			Row(ZIP.Render(T.ZipCode, f), City.Render(T.City, f)),
			Country.Render(T.Country, f));
	}

	/// <summary>
	/// Unlike FrontendRenderHurricane, each field here appears only if its configuration entry has
	/// ShowRender set and takes its label from that entry. Company comes first, and the opt-out and
	/// initials controls follow the address.
	/// </summary>
	public VNode LimitedFrontendRender(Style? editfields = null, Style? containerStyle = null)
	{
		Style f = editfields ?? BasicStyles.W30C;
		BC.Webshop.Config.FrontendOrderContact fc = ACL.ES.Projection<BC.Webshop.Config.ConfigProjection>.Instance.UiFrontendConfig.FrontendOrderContact;
		return Div(Styles.ContactContainer & containerStyle,
			RenderValue(Company, fc.OrderContactCompany, f),
			RenderValue(FirstName, fc.OrderContactFirstName, f),
			RenderValue(LastName, fc.OrderContactLastName, f),
			RenderValue(EMail, fc.OrderContactEmail, f),
			RenderValue(Phone1, fc.OrderContactPhoneNumber, f),
			RenderValue(AddressLine1, fc.OrderContactAddress, f),
			RenderValue(ZIP, fc.OrderContactZip, f),
			RenderValue(City, fc.OrderContactCity, f),
			RenderOptOut(),
			RenderInitials(f)
			);
	}

	/// <summary>
	/// Returns null for a hidden field instead of an empty node.
	/// </summary>
	private static VNode? RenderValue(EditField<string> field, BC.Webshop.Config.ShowFrontendValues displayTrigger, Style style)
	{
		if (!displayTrigger.ShowRender)
			return null;

		return field.Render(displayTrigger.DisplayName, style);
	}

	/// <summary>
	/// The input appears only when UseInitialsValidation is on. GetInitialsErroneousState checks
	/// the same flag, so a hidden initials field never produces an error.
	/// </summary>
	public VNode? RenderInitials(Style style)
	{
		BC.Webshop.Config.MiscellaneousSettings ms = Projection<BC.Webshop.Config.ConfigProjection>.Instance.UiFrontendConfig.MiscellaneousSettings;
		bool useInitAsSignature = ms.UseInitialsValidation;
		LocalizableString displayname = ms.DisplayName;
		if (!useInitAsSignature)
			return null;
		return Initials.Render(displayname, style);
	}
	
	/// <summary>
	/// Replaces every value and the email callback. Language 0 again maps to the default, and plain
	/// ContactInfo resets OptOutOfSms to the config default and clears Initials. Setting ShowEdit
	/// to HasErrors opens the editor exactly when the loaded contact fails validation.
	/// </summary>
	public void SetNewValues(ContactInfo info, Action<string> setEmailForOverride)
	{
		FirstName.Value = info.FirstName;
		LastName.Value = info.LastName;
		Company.Value = info.Company;
		EMail.Value = info.EMail;
		Phone1.Value = info.Phone1;
		Phone2.Value = info.Phone2;
		AddressLine1.Value = info.AddressLine1;
		AddressLine2.Value = info.AddressLine2;
		Birthday.Value = info.Birthday;
		ZIP.Value = info.ZIP;
		City.Value = info.City;
		Country.Value = info.Country;
		StateRegion.Value = info.StateRegion;
		Language.Value = info.Language == 0 ? Application.Instance.DefaultLanguage : info.Language;
		SetEmailForOverride = setEmailForOverride;
		if (info is OrderContactInfo ci)
		{
			OptOutOfSms.Value = ci.OptOutOfSms;
			Initials.Value = ci.Initials;
		}
		else
		{
			OptOutOfSms.Value = ACL.ES.Projection<BC.Webshop.Config.ConfigProjection>.Instance.EmailConfig.OptOutOfSms();
			Initials.Value = null;
		}
		ShowEdit = HasErrors;
	}

	/// <summary>
	/// Precedence: a non-default personID outside person creation gets the person view, which may
	/// be null if the person is unknown. Otherwise ShowEdit selects the editor unless hideEdit is
	/// set, and everything else falls to the overview, where hideEdit also drops the edit button.
	/// </summary>
	public VNode? Render(bool hideEdit, bool renderPersonCreation, AggregateID<Person> personID = default)
	{
		if (personID != default && !renderPersonCreation)
			return RenderPerson(personID);
		if (ShowEdit && !hideEdit)
			return RenderEdit();
		return RenderOverview(hideEdit);
	}

	public VNode RenderOrderItemOverview() =>
		Row(Text(FirstName.Value, OrderStyles.OrderItemCardText), Text(LastName.Value, OrderStyles.OrderItemCardText));

	public VNode RenderOrderItemEdit() =>
		Div(Row(FirstName.Render(T.FirstName, BasicStyles.W10C), LastName.Render(T.LastName, BasicStyles.W10C)),
			Row(Birthday.Render(Translation.Birthday, BasicStyles.W10C), Phone1.Render(T.PhoneNumber, BasicStyles.W10C)),
			EMail.Render(Translation.Email, BasicStyles.W20C));

	/// <summary>
	/// Empty names render as "?" through ValueOrPlaceholder, so the two name slots always show
	/// something.
	/// </summary>
	public VNode? RenderShortOverview()
	{
		return Div(Text(ValueOrPlaceholder(FirstName.Value), OrderStyles.ClipboardName),
			Text(ValueOrPlaceholder(LastName.Value), OrderStyles.ClipboardName & OrderStyles.ClipboardLastName)
		);
	}

	/// <summary>
	/// Returns null for null or empty text so the caller omits the node.
	/// </summary>
	private static VNode? RenderTextItem(string? text, Style style)
	{
		if (string.IsNullOrEmpty(text))
			return null;
		return Text(text, style);
	}

	/// <summary>
	/// default(DateOnly) means no birthday and renders nothing. "d" formats the short date pattern
	/// of the current culture.
	/// </summary>
	private static VNode? RenderDateItem(DateOnly date, Style style)
	{
		if (date == default)
			return null;
		return Text(date.ToString("d"), style);
	}

	/// <summary>
	/// A missing email is shown as the EmailRequired text in error style. An address on the email
	/// block list adds a warning that review mails are disabled. Initials appear only when
	/// non-whitespace, and the SMS line only when the contact opted out.
	/// </summary>
	private VNode RenderOverview(bool hideEdit)
	{
		bool isEmailBlocked = Projection<EmailProjection>.Instance.IsBlockedEmailAddress(EMail.Value);
		return Div(OrderStyles.ContactOverview,
			Row(Col(OrderStyles.ContactImportant,
					Row(RenderTextItem(FirstName.Value, OrderStyles.ContactTextLarge),
						RenderTextItem(LastName.Value, OrderStyles.ContactTextLarge),
						string.IsNullOrWhiteSpace(Initials.Value) ? null : RenderTextItem(Initials.Value, OrderStyles.ContactTextSmall)),
					Row(RenderTextItem(Phone1.Value, OrderStyles.ContactTextLarge), RenderTextItem(Phone2.Value, OrderStyles.ContactTextLarge)),
					string.IsNullOrEmpty(EMail.Value)
						? RenderTextItem(Translation.EmailRequired, OrderStyles.ContactTextSmall & OrderStyles.ErrorMessage)
						: RenderTextItem(EMail.Value, OrderStyles.ContactTextSmall),
					isEmailBlocked ? Text(Translation.ReviewMailDisabled, OrderStyles.ContactTextSmall & OrderStyles.ErrorMessage) : null
				),
				Col(RenderTextItem(Company.Value, OrderStyles.ContactTextSmall),
					RenderDateItem(Birthday.Value, OrderStyles.ContactTextSmall),
					RenderTextItem(AddressLine1.Value, OrderStyles.ContactTextSmall),
					RenderTextItem(AddressLine2.Value, OrderStyles.ContactTextSmall),
					Row(RenderTextItem(ZIP.Value, OrderStyles.ContactTextSmall), RenderTextItem(City.Value, OrderStyles.ContactTextSmall)),
					RenderTextItem(Country.Value, OrderStyles.ContactTextSmall),
					RenderTextItem(StateRegion.Value, OrderStyles.ContactTextSmall),
					RenderTextItem(Language.Value.Translation(), OrderStyles.ContactTextSmall),
					!OptOutOfSms.Value?null:RenderTextItem(InternationalString.T("Opted out of SMS","möchte keine SMS erhalten"), OrderStyles.ContactTextSmall)
				)),
			hideEdit ? null : IconButton(IconButtonType.Edit, () => ShowEdit = true, OrderStyles.IconColor & Styles.FloatRight & Styles.HeightFitContent, null)
		);
	}

	/// <summary>
	/// Reads the person's phone numbers, emails and addresses and returns null when the projection
	/// has no such person. Each of those values shows as text or as a picker depending on how many
	/// the person has.
	/// </summary>
	public VNode? RenderPerson(AggregateID<Person> personID)
	{
		bool isEmailBlocked = Projection<EmailProjection>.Instance.IsBlockedEmailAddress(EMail.Value);
		PersonProjection.PersonEntry? p = Projection<PersonProjection>.Instance[personID];
		IEnumerable<PersonProjection.PhoneNumberEntry> phoneNumbers = p?.PhoneNumbers ?? [];
		IEnumerable<PersonProjection.EmailAddressEntry> emailAddresses = p?.EmailAddresses ?? [];
		IEnumerable<PersonProjection.AddressEntry> addresses = p?.Addresses ?? [];
		if (Projection<PersonProjection>.Instance[personID] == null)
			return null;
		return Row(NUIStyles.ML2,
			Col(OrderStyles.ContactImportant,
				Row(RenderTextItem(FirstName.Value, OrderStyles.ContactTextLarge),
					RenderTextItem(LastName.Value, OrderStyles.ContactTextLarge)),
				Row(RenderPersonValue(phoneNumbers, phone => phone.Info.Number, Phone1)
				),
				RenderPersonValue(emailAddresses, email => email.Info.Address, EMail),
				isEmailBlocked ? Text(Translation.ReviewMailDisabled, OrderStyles.ContactTextSmall & OrderStyles.ErrorMessage) : null
			),
			Col(RenderTextItem(Company.Value, OrderStyles.ContactTextSmall),
				RenderDateItem(Birthday.Value, OrderStyles.ContactTextSmall),
				RenderPersonValue(addresses, address => address.Info.StreetAddress, AddressLine1, SetAddress),
				Row(RenderTextItem(ZIP.Value, OrderStyles.ContactTextSmall), RenderTextItem(City.Value, OrderStyles.ContactTextSmall)),
				RenderTextItem(Country.Value, OrderStyles.ContactTextSmall),
				RenderTextItem(StateRegion.Value, OrderStyles.ContactTextSmall),
				RenderTextItem(Language.Value.Translation(), OrderStyles.ContactTextSmall),
				RenderOptOut())
		);
	}

	/// <summary>
	/// The checkbox is hidden only when the contact has not opted out and the SMS permission is
	/// Undefined. An opted-out contact always sees it and can change it.
	/// </summary>
	private VNode? RenderOptOut()
	{
		BC.Webshop.Config.EmailConfigInfo emailConfig = Projection<BC.Webshop.Config.ConfigProjection>.Instance.EmailConfig;
		var smsSendingPermission = emailConfig.SmsSendingPermission;
		if (!OptOutOfSms.Value && smsSendingPermission == BC.Webshop.Config.SmsSendingPermission.Undefined)
			return null;
		return OptOutOfSms.Render(Translation.DontReceiveSmsMessages);
	}

	/// <summary>
	/// Picking one of the person's addresses copies street, ZIP, city, country and region into the
	/// form. AddressLine2 keeps its old value.
	/// </summary>
	private void SetAddress(PersonProjection.AddressEntry address)
	{
		AddressLine1.Value = address.Info.StreetAddress;
		ZIP.Value = address.Info.ZipCode;
		City.Value = address.Info.City;
		Country.Value = address.Info.Country;
		StateRegion.Value = address.Info.Region;
	}

	/// <summary>
	/// With no entries this returns null. With one entry it shows the field's current value, not
	/// the entry. With two or more it shows a dropdown whose default action writes the picked
	/// entry's string into the field.
	/// </summary>
	private static VNode? RenderPersonValue<T>(IEnumerable<T> collection, Func<T, string> getString, EditField<string> field, Action<T>? setValues = null)
	{
		int count = collection.Count();
		if (count == 0)
			return null;
		if (collection.Count() == 1)
			return RenderTextItem(field.Value, OrderStyles.ContactTextLarge);
		if (setValues == null)
			setValues = entry => field.Value = getString(entry);
		return DropdownPickerComponent<T>.Use(field.Value, collection, entry => Text(getString(entry), OrderStyles.ContactTextLarge),
			setValues, PopperPlacement.BottomStart);
	}


	public ContactInfo GetNewContactInfo()
	{
		// A year below 1000 counts as no birthday. For example, 0024-05-01 becomes
		// default(DateOnly), which RenderDateItem then hides.
		DateOnly bday = Birthday.Value.Year >= 1000 ? Birthday.Value : default;
		return new ContactInfo(FirstName.Value, LastName.Value, Company.Value, EMail.Value,
			PhoneNumberHelper.ParsePhoneNumber(Phone1.Value), PhoneNumberHelper.ParsePhoneNumber(Phone2.Value),
			AddressLine1.Value, AddressLine2.Value, bday,
			ZIP.Value, City.Value, Country.Value, StateRegion.Value, Language.Value);
	}

	/// <summary>
	/// Same conversion as GetNewContactInfo, and also carries OptOutOfSms and Initials, which only
	/// OrderContactInfo holds.
	/// </summary>
	public OrderContactInfo GetContact()
	{
		DateOnly bday = Birthday.Value.Year >= 1000 ? Birthday.Value : default;
		return new OrderContactInfo(FirstName.Value, LastName.Value, Company.Value, EMail.Value,
			PhoneNumberHelper.ParsePhoneNumber(Phone1.Value), PhoneNumberHelper.ParsePhoneNumber(Phone2.Value),
			AddressLine1.Value, AddressLine2.Value, bday,
			ZIP.Value, City.Value, Country.Value, StateRegion.Value, Language.Value, OptOutOfSms.Value, Initials.Value);
	}

	/// <summary>
	/// Leaves edit mode and passes the final email to the callback, if one was set.
	/// </summary>
	private void Apply()
	{
		ShowEdit = false;
		SetEmailForOverride?.Invoke(EMail.Value);
	}

	/// <summary>
	/// Close is enabled only while NumberOfErrors is 0, so the editor cannot be left with invalid
	/// fields. The language picker excludes Languages.Undefined.
	/// </summary>
	public VNode RenderEdit()
	{
		return Div(BasicStyles.Section,
			Row(FirstName.Render(T.FirstName, OrderStyles.ContactItemWidth).WithNotify(), LastName.Render(T.LastName, OrderStyles.ContactItemWidth).WithNotify()),
			EMail.Render(T.Email, Styles.W27C).WithNotify(),
			Row(Phone1.Render(T.PhoneNumber, OrderStyles.ContactItemWidth), Phone2.Render(T.PhoneNumber, OrderStyles.ContactItemWidth)),
			AddressLine1.Render(T.Address, Styles.W27C),
			AddressLine2.Render(T.Address, Styles.W27C),
			Row(ZIP.Render(T.ZipCode, BasicStyles.W9C), City.Render(T.City, BasicStyles.W9C), Country.Render(T.Country, BasicStyles.W9C)),
			Row(StateRegion.Render(T.State, OrderStyles.ContactItemWidth), Company.Render(Translation.Company, OrderStyles.ContactItemWidth)),
			Row(Birthday.Render(Translation.Birthday, OrderStyles.ContactItemWidth), EnumPicker(Language, type => type.Translation() ?? Translation.Language, Yield(Languages.Undefined))),
			RenderOptOut(),
			Row(Button(T.Close, ButtonType.Text, () => Apply(), NumberOfErrors == 0))
		);
	}

	/// <summary>
	/// Both null and "" yield "?".
	/// </summary>
	internal static string ValueOrPlaceholder(string? value) => string.IsNullOrEmpty(value) ? "?" : value;
}
