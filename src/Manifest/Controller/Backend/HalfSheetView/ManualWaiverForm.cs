/*
 * Edits the personal details of a tandem waiver entry and turns them into a command that stores a
 * manual waiver. Each edit field reads its start value from the waiver passed in, so with a null
 * waiver every field starts empty or at its default. GetCommand applies the form, returns null if
 * any field is invalid, and otherwise builds the entry through GetInfo. GetInfo takes the edited
 * personal fields and keeps the entry's other values, or fills in new ones when there is no entry.
 */
namespace MainApp.Manifest.Controller.Backend.HalfSheetView;
using GarreMex.Waiver.Api;
using ACL;
using ACL.MUI;
using static ACL.MUI.DOM;
using ACL.MUI.Form;
using static ACL.MUI.Components.PopperComponent;
using BC.Config;
using BC.Manifest.Config;
using BC.Manifest.SchoolTandem;
using BC.Manifest.SchoolTandem.Command;
using BC.Webshop;
using ACL.UI.React;
using ACL.NUI;
using BC;
using ACL.MQ;
using ACL.ES;
using ACL.Sys;
using ACL.Units;

internal class ManualWaiverForm : Form<WaiverEntry<AggregateID<SchoolTandem>>>
{
	readonly EditField<string> FirstName;
	readonly EditField<string> LastName;
	readonly WeightEditField Weight;
	readonly HeightEditField Height;
	readonly EditField<Gender> Gender;
	readonly DateEditField DateOfBirth;
	readonly EditField<string> StreetAddress;
	readonly EditField<string> City;
	readonly EditField<string> State;
	readonly EditField<string> ZipCode;
	readonly EditField<string> Country;
	readonly EditField<string> HomePhone;
	readonly EditField<string> WorkPhone;
	readonly EditField<string> EmailAddress;
	readonly EditField<string> EmergencyContactName;
	readonly EditField<string> EmergencyContactPhone;

	public ManualWaiverForm(WaiverEntry<AggregateID<SchoolTandem>> waiver) : base(waiver, false, false)
	{
		// Both names reject whitespace-only values through NoWhiteSpaceString, while the other
		// text fields have no validation rule.
		FirstName = new(() => waiver?.FirstName, s => s, ErroneousState.NoWhiteSpaceString);
		LastName = new(() => waiver?.LastName, s => s, ErroneousState.NoWhiteSpaceString);
		// The weight unit is read from the manifest config once, when the form is built, while
		// height uses the fixed default unit from ManifestConfigInfo.
		Weight = new(() => waiver?.Weight ?? default, Projection<ConfigProjection>.Instance.ManifestConfig.DefaultWeightUnit);
		Height = new(() => waiver?.Height ?? default, ManifestConfigInfo.DefaultHeightUnit);
		Gender = new(() => waiver?.Gender ?? default);
		DateOfBirth = new(() => waiver?.DateOfBirth ?? default);
		StreetAddress = new(() => waiver?.StreetAddress, s => s);
		City = new(() => waiver?.City, s => s);
		State = new(() => waiver?.State, s => s);
		ZipCode = new(() => waiver?.ZipCode, s => s);
		Country = new(() => waiver?.Country, s => s);
		HomePhone = new(() => waiver?.HomePhoneNumber, s => s);
		WorkPhone = new(() => waiver?.WorkPhoneNumber, s => s);
		EmailAddress = new(() => waiver?.EMail, s => s);
		EmergencyContactName = new(() => waiver?.EmergencyContactName, s => s);
		EmergencyContactPhone = new(() => waiver?.EmergencyContactPhoneNumber, s => s);
	}

	public VNode Render()
	{
		// Layout only: the rows are names with weight, birth date with gender and height, street,
		// the rest of the address, the contact fields, then the emergency contact.
		return Div(
			Row(
				FirstName.Render(Translation.FirstName, Styles.W60),
				LastName.Render(Translation.LastName, Styles.W60),
				Weight.Render(Translation.Weight, Styles.W28)
			),
			Row(
				DateOfBirth.Render(Translation.Birthday),
				EnumPicker(Gender),
				Height.Render(T("Height", "Größe"), Styles.W28)
			),
			Row(
				StreetAddress.Render(Translation.Street)
			),
			Row(
				ZipCode.Render(Translation.ZipCode, Styles.W28),
				City.Render(Translation.City, Styles.W40),
				State.Render(Translation.State, Styles.W40),
				Country.Render(Translation.Country, Styles.W40)
			),
			EmailAddress.Render(Translation.Email),
			HomePhone.Render(T("Phone (Home)", "Telefon (zu hause)")),
			WorkPhone.Render(T("Phone (Work)", "Telefon (Arbeit)")),
			H3(T.EmergencyContact),
			Row(
				EmergencyContactName.Render(Translation.Name),
				EmergencyContactPhone.Render(Translation.PhoneNumber)
			)
		);
	}
	public WaiverEntry<AggregateID<SchoolTandem>> GetInfo()
	{
		// The argument order must match the WaiverEntry constructor. With no Entry, a new waiver
		// gets a fresh ID, the FirstJump type, Created and Signed set to the current UTC time,
		// Valid status and today as reservation date. Printed and Deleted stay default, and the
		// four video and photo flags stay false.
		return new(
			Entry?.ID ?? AggregateID<SchoolTandem>.Create(),
			Entry?.WaiverType ?? WaiverType.FirstJump,
			Entry?.Created ?? DateTimeOffset.UtcNow,
			Entry?.Status ?? WaiverStatus.Valid,
			Entry?.Printed ?? default,
			Entry?.Signed ?? DateTimeOffset.UtcNow,
			Entry?.Deleted ?? default,
			Entry?.ReservationDate ?? Time.Today,
			FirstName.Value,
			LastName.Value,
			Weight.Value,
			Height.Value,
			Gender.Value,
			DateOfBirth.Value,
			StreetAddress.Value,
			City.Value,
			State.Value,
			ZipCode.Value,
			Country.Value,
			HomePhone.Value,
			WorkPhone.Value,
			EmailAddress.Value,
			EmergencyContactName.Value,
			EmergencyContactPhone.Value,
			Entry?.OutsideVideo ?? false,
			Entry?.OutsidePhoto ?? false,
			Entry?.HandcamVideo ?? false,
			Entry?.HandcamPhoto ?? false
		);
	}
	public ICommand GetCommand()
	{
		// Runs before HasErrors and GetInfo, which both read the form state it applies.
		ApplyForm();
		if (HasErrors)
			return null;
		var entry = GetInfo();
		// The command uses the entry's ID, which for a new waiver is the one just created in
		// GetInfo.
		return new CreateManualWaiver(entry.ID, entry);
	}
}
