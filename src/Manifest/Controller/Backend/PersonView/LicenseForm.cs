/*
 * Shows one person's licenses in the backend and edits them. Licenses come from LicenseProjection
 * and can be issued, edited or voided. The same screen assigns a tandem waiver, which issues a
 * Waiver license and can copy the waiver's personal data, and creates the permits that the
 * configured AutoPermits allow. LicenseForm keeps three nullable sub-form fields: a non-null field
 * means its editor or modal is open, and the callbacks handed to each sub-form set it back to null
 * and reload data. Every change is built as a command (GiveLicense, VoidLicense, GivePermit,
 * person commands) and handed to CommandAction. InitArrays then re-reads the projection so the
 * list reflects the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.React;
using ACL.Units;
using BC.License;
using BC.License.Command;
using BC.Manifest.Config;
using BC.Manifest.Person;
using BC.Manifest.SchoolTandem;
using BC.Person;
using BC.Person.Command;
using BC.Permit;
using BC.Permit.Command;
using MainApp.Manifest.Controller.Backend.HalfSheetView;
using MainApp.Manifest.TranslationExtensions;


namespace MainApp.Manifest.Controller.Backend.PersonView;

/// <summary>
/// Keeps state between renders: the cached license arrays and whichever sub-form is currently open.
/// </summary>
internal class LicenseForm : ACL.MUI.Form.Form
{
    private readonly ACL.ES.AggregateID<Person> PersonID;
    /// <summary>
    /// Called after a waiver is assigned or permits are created, so the caller can refresh its own
    /// permit view.
    /// </summary>
    private readonly Action ReloadPermits;
    
    /// <summary>
    /// Every license of the person, sorted by expiration date and then by issuance date. It stays
    /// null until the projection has an entry for the person, and Render then shows no license
    /// cards.
    /// </summary>
    private LicenseProjection.LicenseEntry[] WithExpired;
    /// <summary>
    /// The IsValid subset of WithExpired. Where keeps the order of the source, so this array is
    /// sorted the same way.
    /// </summary>
    private LicenseProjection.LicenseEntry[] WithoutExpired;

    /// <summary>
    /// Null when no license editor is open. It is set by the per-type add buttons and by a license
    /// card's Edit button.
    /// </summary>
    private LicenseInfoForm CurrentlyEditedLicense;
    private WaiverAssigningForm WaiverAssigning;
    private PermitCreationForm PermitCreation;
    

    public LicenseForm(AggregateID<Person> personID, Action reloadPermits) : base(false)
    {
        PersonID = personID;
        ReloadPermits = reloadPermits;
        // Filled in the constructor so the first Render already has the lists.
        InitArrays();
    }


    private void InitArrays()
    {
        var licenses = Projection<LicenseProjection>.Instance[PersonID];
        // When the person has no projection entry, both arrays keep what they held before; on the
        // first call that is null.
        if (licenses == null) return;

        // Ties on expiration are broken by issuance: two licenses expiring on the same day are
        // listed with the earlier-issued one first.
        WithExpired =  licenses.Licenses
            .OrderBy(l => l.LicenseInfo.ExpirationDate)
            .ThenBy(l => l.LicenseInfo.IssuanceDate)
            .ToArray();
        WithoutExpired = WithExpired.Where(l => l.IsValid).ToArray();
    }


    /// <summary>
    /// The showExpired flag only chooses which cached array is listed; it does not re-read the
    /// projection.
    /// </summary>
    public VNode Render(bool showExpired)
    {
        // Layout: the two action buttons, then two modals opened by non-null sub-forms, then the
        // license cards, then one add button per enabled license type, then the open editor. Add
        // buttons come from the configured EnabledLicenseTypes minus Invalid, and a button is
        // disabled while an editor for that same type is open. The waiver modal's button array may
        // hold a null assign button while the modal is closed.
        return DOM.Fragment
        (
            DOM.Button(BC.Tr.AssignWaiver, DOM.ButtonType.Primary, () => WaiverAssigning = new WaiverAssigningForm(PersonID, () =>
                {
                    // A waiver may issue a new Waiver license, so both the permits and the license
                    // arrays are reloaded before the modal is closed.
                    ReloadPermits();
                    InitArrays();
                    WaiverAssigning = null;
                })),
            DOM.Button(BC.Tr.AutoGenPermits, DOM.ButtonType.Primary, () => PermitCreation = new PermitCreationForm(PersonID, () =>
                {
                    // Creating permits adds no license, so only the permits are reloaded here.
                    ReloadPermits();
                    PermitCreation = null;
                })),
            DOM.Modal(
                WaiverAssigning != null,
                BC.Tr.AssignWaiver,
                () => WaiverAssigning?.Render(),
                new[] { DOM.Button(ACL.MUI.T.Cancel, DOM.ButtonType.Secondary, () => WaiverAssigning = null), WaiverAssigning?.AssignButton() },
                onClose: () => WaiverAssigning = null),
            DOM.Modal(
                PermitCreation != null,
                BC.Tr.AutoGenPermits,
                () => PermitCreation?.Render(),
                PermitCreation == null ? [] : [PermitCreation.IssueButton()],
                onClose: () => PermitCreation = null
                ),
            DOM.Div
            (
                DOM.Fragment((showExpired?WithExpired:WithoutExpired)?.Select(RenderLicense)),
                DOM.WrappingRow(Enum.GetValues<LicenseType>().Where(l => l != LicenseType.Invalid && Projection<ConfigProjection>.Instance.LicensesAndPermitsConfig.EnabledLicenseTypes?.Contains(l) == true).Select(l => DOM.Button(LicenseTypeTranslation.T(l), DOM.ButtonType.Success, () => CurrentlyEditedLicense = new LicenseInfoForm(PersonID, l), enabled: CurrentlyEditedLicense?.Entry.Type != l))),
                DOM.Div(BasicStyles.CardChild, CurrentlyEditedLicense?.Render(() => CurrentlyEditedLicense = null  , InitArrays))
            )
        );
    }


    /// <summary>
    /// Builds one card: type, extra info, number and the validity span. "Take number" appears only
    /// while an editor is open and copies this card's number into it. Voided and expired licenses
    /// show a status label instead of Edit and Void, so only current licenses can be changed. Void
    /// goes through DeletionConfirmationComponent, which builds a VoidLicense with the entered
    /// reason and calls InitArrays afterwards.
    /// </summary>
    private VNode RenderLicense(LicenseProjection.LicenseEntry license)
    {
        var info = license.LicenseInfo;
        return DOM.Row(PvStyles.PvCard,
            DOM.Col(PvStyles.PvCardColumn,
                DOM.Text(info.Type.T(info.CustomType), BackendStyles.Text),
                RenderLicenseInfoRow(info),
                DOM.Text($"{info.IssuanceDate} - {(info.NoExpiration ? BC.Tr.NoExpiration : (object)info.ExpirationDate)}", BackendStyles.Text)),

            CurrentlyEditedLicense == null ? null : DOM.Button(BC.Tr.TakeNumber, DOM.ButtonType.Success, () => CurrentlyEditedLicense.InsertNumber(info.LicenseNumber)),

            license.IsVoided ? DOM.Text(BC.Tr.Voided, BackendStyles.Text) :
                license.IsExpired ? DOM.Text(BC.Tr.Expired, BackendStyles.Text) :
                DOM.Row
                (
                    DOM.Button(ACL.MUI.T.Edit, DOM.ButtonType.Success, () => CurrentlyEditedLicense = new LicenseInfoForm(license.LicenseID, PersonID, info)),
                    DeletionConfirmationComponent.Use(reason => new VoidLicense(license.LicenseID, reason), BC.Tr.Void, InitArrays)
                )
        );
    }


    /// <summary>
    /// The first cell depends on the runtime type of AdditionalInfo: the USPA level, the ground
    /// school location plus instructor, or the packing instructor. Instructor names are looked up
    /// in PersonProjection and are null when the ID is not found. Any other type gives an empty
    /// first cell.
    /// </summary>
    private VNode RenderLicenseInfoRow(LicenseInfo info) =>
        DOM.Row(Styles.MultiTextRow & BackendStyles.Text,
            info.AdditionalInfo switch
            {
                UspaLicenseInfo uspa => OptionalText(uspa.Level.ToString()),
                GroundSchoolLicenseInfo gs => DOM.Fragment(
                    DOM.Text(gs.Location.T()),
                    OptionalText(Projection<PersonProjection>.Instance[gs.Instructor]?.NickLastName)),
                PackingClassLicenseInfo packingClass => DOM.Text(Projection<PersonProjection>.Instance[packingClass.Instructor]?.NickLastName),
                _ => null
            },
            OptionalText(info.LicenseNumber)
        );


    /// <summary>
    /// Returns no node for null, so absent values leave no empty text element; an empty string
    /// still renders.
    /// </summary>
    internal static VNode OptionalText(string text) => text == null ? null : DOM.Text(text);
    


    /// <summary>
    /// Editor for a single LicenseInfo. Each field reads its initial value from Entry, and Apply
    /// turns the edited values into commands.
    /// </summary>
    private class LicenseInfoForm : ACL.MUI.Form.Form<LicenseInfo>
    {
        /// <summary>
        /// Set by Apply to the joined validation errors and shown beside the buttons.
        /// </summary>
        private string ErrorMessage;
        /// <summary>
        /// Left default for a new license. A non-default ID makes Apply void that license and issue
        /// a replacement.
        /// </summary>
        private readonly ACL.ES.AggregateID<License> LicenseID;
        private readonly AggregateID<Person> PersonID;
        
        private readonly EditField<string> CustomTypeText;
        private readonly EditField<string> LicenseNumber;
        private readonly DateEditField IssuanceDate;
        private readonly BoolEditField NoExpiration;
        private readonly DateEditField ExpirationDate;
        private readonly AdditionalInfoForm AdditionalInfo;


        /// <summary>
        /// Add constructor. It chains to the edit constructor with a default ID and an empty
        /// LicenseInfo, so all fields exist before this body overwrites the dates. The config
        /// returns (date, expires): NoExpiration is the inverse of the second item, and the
        /// issuance date starts as today.
        /// </summary>
        public LicenseInfoForm(AggregateID<Person> personID, LicenseType type) : this(default,personID, new(type, null, null, default, false, default, GetDefaultAdditionalInfo(type)))
        {
            var expiration = Projection<ConfigProjection>.Instance.LicensesAndPermitsConfig.GetDefaultExpirationDate(type);
            ExpirationDate.Value = expiration.Item1;
            NoExpiration.Value = !expiration.Item2;
            IssuanceDate.Value = Time.Today;
        }
        
        
        public LicenseInfoForm(AggregateID<License> licenseID, AggregateID<Person> personID, LicenseInfo info) : base(info, false, false,null)
        {
            LicenseID = licenseID;
            PersonID = personID;
            // A custom name is only checked when the type is Custom, where it must hold
            // non-whitespace text; for every other type the check never reports an error.
            CustomTypeText = new EditField<string>(() => Entry.CustomType, s => s, s => Entry.Type != LicenseType.Custom ? ErroneousState.False : ErroneousState.NoWhiteSpaceString(s));
            LicenseNumber = new(() => Entry.LicenseNumber, s => s);
            IssuanceDate = new(() => Entry.IssuanceDate);
            NoExpiration = new(() => Entry.NoExpiration);
            // The future-date check reads NoExpiration at validation time, so ticking "does not
            // expire" clears an error on a past date.
            ExpirationDate = new (() => Entry.ExpirationDate,  d => NoExpiration.Value ? ErroneousState.False : ErroneousState.DateInFuture(d));


            // The sub-form is chosen by the runtime type of the stored additional info; types
            // without one get null, and GetInfo then passes null on.
            AdditionalInfo = Entry.AdditionalInfo switch
            {
                UspaLicenseInfo uspa => new UspaLicenseInfoForm(uspa),
                GroundSchoolLicenseInfo gs => new GroundSchoolLicenseInfoForm(gs),
                PackingClassLicenseInfo pc => new PackingClassLicenseInfoForm(pc),
                _ => null
            };
            RegisterForms(AdditionalInfo);
        }


        /// <summary>
        /// Defaults for a new license. USPA starts at level A. Ground school starts at Dzi with no
        /// instructor and packing starts with no instructor, so the instructor checks report an
        /// error until one is picked.
        /// </summary>
        private static IAdditionalLicenseInfo GetDefaultAdditionalInfo(LicenseType licenseType) =>
            licenseType switch
            {
                LicenseType.Uspa => new UspaLicenseInfo(UspaLicenseLevel.A),
                LicenseType.GroundSchool => new GroundSchoolLicenseInfo(GroundSchoolLocation.Dzi, default),
                LicenseType.PackingCert => new PackingClassLicenseInfo(default),
                _ => null
            };


        /// <summary>
        /// Appends the translated word for license unless the type name already ends with it,
        /// ignoring case. If that word is "License", then "Tandem" becomes "Tandem License" and
        /// "USPA License" stays as it is. The number field is hidden for types listed in
        /// LicensesWithoutLicenseNumber, and the expiration field is hidden while NoExpiration is
        /// set. The submit button appears only after a change.
        /// </summary>
        public VNode Render(Action cleanup, Action onSuccess)
        {
            string typeName = Entry.Type.T().ToString();
            if (!typeName.EndsWith(BC.Tr.License.ToString(), StringComparison.OrdinalIgnoreCase)) typeName = $"{typeName} {BC.Tr.License}";

            return DOM.Div
            (
                BasicStyles.CardChild,
                DOM.H2(LicenseID == default ? ACL.MUI.T.Add2(typeName) : ACL.MUI.T.Edit2(typeName), Styles.HeaderStyle),
                Entry.Type != LicenseType.Custom ? null : CustomTypeText.Render(BC.Tr.CustomType),
                DOM.Row
                (
                    Projection<ConfigProjection>.Instance.LicensesAndPermitsConfig.LicensesWithoutLicenseNumber?.Contains(Entry.Type) == true ? null : LicenseNumber.Render(BC.Tr.LicenseNumber),
                    IssuanceDate.Render(BC.Tr.IssuanceDate),
                    NoExpiration.Value ? null : ExpirationDate.Render(BC.Tr.ExpirationDate),
                    NoExpiration.Render(BC.Tr.DoesNotExpire)
                ),
                AdditionalInfo?.Render(),
                DOM.Row(ACL.NUI.Styles.ItemsCenter,
                DOM.Button(ACL.MUI.T.Cancel, DOM.ButtonType.Grey, cleanup),
                HasChanged ? DOM.Button(
                    LicenseID == default ? BC.Tr.Issue : BC.Tr.Change,
                    DOM.ButtonType.Primary,
                    () => new CommandAction(Apply(), null, () =>
                    {
                        // The editor is closed first; onSuccess (InitArrays in LicenseForm) then
                        // re-reads the projection so the card list shows the result.
                        cleanup();
                        onSuccess();
                    }) ) : null,
                DOM.Text(ErrorMessage, ACL.NUI.Styles.ML2 & BasicStyles.DangerText)));
        }
        
        
        /// <summary>
        /// Target of the "Take number" button on license cards: copies an existing license's number
        /// into this editor.
        /// </summary>
        public void InsertNumber(string number) => LicenseNumber.Value = number;
        
        /// <summary>
        /// The custom type text is sent only for Custom licenses. The expiration date is sent even
        /// when NoExpiration is set.
        /// </summary>
        private LicenseInfo GetInfo() => new
        (
            Entry.Type,
            Entry.Type == LicenseType.Custom ? CustomTypeText.Value : null,
            LicenseNumber.Value,
            IssuanceDate.Value,
            NoExpiration.Value,
            ExpirationDate.Value,
            AdditionalInfo?.GetInfo()
        );


        /// <summary>
        /// Returns null and fills ErrorMessage with the comma-joined errors when validation fails.
        /// A new license ID is always created, so an edit never changes a license in place. It
        /// becomes a batch that voids the old license, with a reason naming the new command's ID,
        /// and gives the new one.
        /// </summary>
        public ICommand Apply()
        {
            ErrorMessage = null;
            if (HasErrors)
            {
                ErrorMessage = string.Join(", ", Errors);
                return null;
            }
            var command = new GiveLicense(AggregateID<License>.Create(), PersonID, GetInfo());
            return LicenseID == default ? command : new BatchCommand(new VoidLicense(LicenseID, $"edited and moved to {command.ID}"), command);
        }
    }


    /// <summary>
    /// Base for the type-specific parts of a license; LicenseInfoForm renders it and asks it for
    /// the matching IAdditionalLicenseInfo.
    /// </summary>
    public abstract class AdditionalInfoForm : Form
    {
        public abstract VNode Render();
        public abstract IAdditionalLicenseInfo GetInfo();

        protected AdditionalInfoForm() : base(false)
        {
        }
    }


    public class UspaLicenseInfoForm : AdditionalInfoForm
    {
        private readonly EditField<UspaLicenseLevel> Level;
        public UspaLicenseInfoForm(UspaLicenseInfo info) => Level = new(() => info.Level);
        
        /// <summary>
        /// The checkboxes act like radio buttons: each is checked only for the current level, and
        /// clicking sets that level. Clicking the checked box sets the same level again, so one box
        /// always stays checked.
        /// </summary>
        public override VNode Render() => DOM.Row(Enum.GetValues<UspaLicenseLevel>().Select(l => DOM.CheckBox(l.ToString(), () => Level.Value == l, _ => Level.Value = l)));

        public override IAdditionalLicenseInfo GetInfo() => new UspaLicenseInfo(Level.Value);
    }


    public class GroundSchoolLicenseInfoForm : AdditionalInfoForm
    {
        private readonly EditField<GroundSchoolLocation> Location;
        private readonly EditField<AggregateID<Person>> Instructor;

        public GroundSchoolLicenseInfoForm(GroundSchoolLicenseInfo info)
        {
            Location = new(() => info.Location);
            Instructor = new(() => info.Instructor, checker: InstructorChecker);
        }


        /// <summary>
        /// An instructor is required only at the Dzi location. At any other location a default
        /// (unset) ID passes.
        /// </summary>
        private ErroneousState InstructorChecker(AggregateID<Person> id)
        {
            if (Location.Value != GroundSchoolLocation.Dzi) return ErroneousState.False;
            return id != default ? ErroneousState.False : new ErroneousState(true, BC.Tr.InstructorMissing);
        }
        
        
        /// <summary>
        /// The instructor picker is given PermitType.AffInstructor, whereas the packing form passes
        /// Rigger.
        /// </summary>
        public override VNode Render() =>
            DOM.Div
            (
                DOM.Row(GroundSchoolController.RenderInstructorSelection(BC.Tr.Instructor, Instructor, PermitType.AffInstructor, ACL.NUI.Styles.MY2)),
                DOM.Row(BasicStyles.AlignItemsBaseline,
                    DOM.Text(BC.Webshop.Translation.Location, BackendStyles.IdSelectionCaption),
                    DOM.EnumPicker(Location, l => l.T())
                )
            );


        public override IAdditionalLicenseInfo GetInfo() => new GroundSchoolLicenseInfo(Location.Value, Instructor.Value);
    }
    
    
    public class PackingClassLicenseInfoForm : AdditionalInfoForm
    {
        private readonly EditField<AggregateID<Person>> Instructor;

        /// <summary>
        /// Unlike ground school, a packing class always needs an instructor: a default ID is always
        /// reported as missing.
        /// </summary>
        public PackingClassLicenseInfoForm(PackingClassLicenseInfo info) => Instructor = new(() => info.Instructor, checker: id => id != default ? ErroneousState.False : new ErroneousState(true, BC.Tr.InstructorMissing));

        public override VNode Render() => DOM.Div(DOM.Row(GroundSchoolController.RenderInstructorSelection(BC.Tr.Instructor, Instructor, PermitType.Rigger, ACL.NUI.Styles.MY2)));

        public override IAdditionalLicenseInfo GetInfo() => new PackingClassLicenseInfo(Instructor.Value);
    }


    /// <summary>
    /// Lists one PermitForm per configured AutoPermit and issues every permit that can be created
    /// in one batch.
    /// </summary>
    private class PermitCreationForm
    {
        private readonly Action CleanUp;
        private readonly PermitForm[] PermitForms;

        public PermitCreationForm(AggregateID<Person> personID, Action cleanUp)
        {
            CleanUp = cleanUp;
            PermitConfigInfo permitConfig = Projection<ConfigProjection>.Instance.PermitConfig;
            // Stays null when the config has no AutoPermits. Render then shows a notice, and the
            // issue handler returns null.
            PermitForms = permitConfig.AutoPermits?.Select(a => new PermitForm(a, personID)).ToArray();
        }

        public VNode IssueButton() =>
            DOM.Button(BC.Tr.IssuePermits, DOM.ButtonType.Primary, () =>
            {
                if (PermitForms == null) return null;
                // Forms that cannot create their permit return null and are dropped, so the batch
                // only holds the permits the person qualifies for. CleanUp runs on success to
                // reload permits and close the modal.
                var command = new BatchCommand(true, PermitForms.Select(f => f.GetPermitCommand()).WhereNotNull().ToArray());
                return new CommandAction(command, null, CleanUp);
            });

        public VNode Render()
        {
            if (PermitForms == null) return DOM.Text(BC.Tr.NoAutoPermitConfigMade);
            return DOM.Div(PermitForms.Select(f => f.Render()));
        }

        /// <summary>
        /// One AutoPermit checked against the person's licenses and permits, read once from the
        /// projections when the form is built.
        /// </summary>
        private class PermitForm
        {
            private readonly AutoPermit AutoPermit;
            private readonly AggregateID<Person> PersonID;
            private readonly LicenseProjection.LicensePersonEntry LicensePersonEntry;
            private readonly PermitProjection.PermitPersonEntry PermitPersonEntry;
            private readonly DateEditField ExpirationDate;
            private readonly PersonView.PermitForm.AdditionalInfoForm AdditionalInfo;

            public PermitForm(AutoPermit autoPermit, AggregateID<Person> personID)
            {
                AutoPermit = autoPermit;
                PersonID = personID;
                LicensePersonEntry = Projection<LicenseProjection>.Instance[personID];
                PermitPersonEntry = Projection<PermitProjection>.Instance[personID];

                // Earliest effective expiration among the required licenses the person holds;
                // licenses not held are skipped. When none is found this is default(DateOnly).
                var lowestLicenseExpirationDate = AutoPermit.RequiredLicenses
                    .Select(l => LicensePersonEntry?.GetLicense(l)?.LicenseInfo.GetEffectiveExpiration())
                    .WhereNotNull()
                    .OrderBy(l => l)
                    .FirstOrDefault();
                var today = Time.Today;
                var endOfYear = new DateOnly(today.Year, 12, 31);
                // EndOfCurrentYear caps the license date at 31 December of this year. A license
                // expiring in March of next year gives this year's 31 December, while one expiring
                // in June of this year keeps the June date. With no license found, both rules give
                // the default date. Any other definition also gives the default date.
                DateOnly expirationDate = autoPermit.ExpirationDefinition switch
                {
                    AutoPermitExpirationDefinition.LowestLicenseExpirationDate => lowestLicenseExpirationDate,
                    AutoPermitExpirationDefinition.EndOfCurrentYear => DateOnly.FromDayNumber(Math.Min(lowestLicenseExpirationDate.DayNumber, endOfYear.DayNumber)),
                    _ => default
                };
                // Starts with the computed date; the operator can still edit it before issuing.
                ExpirationDate = new DateEditField(() => expirationDate);

                // Only AFF instructor and tandem permits carry extra info; they start with
                // default-constructed weights (and false for tandem). Any other type gets null.
                AdditionalInfo = AutoPermit.Type switch
                {
                    PermitType.AffInstructor => new PersonView.PermitForm.AffInstructorInfoForm(new AffInstructorInfo(new Weight(), new Weight())),
                    PermitType.Tandem => new PersonView.PermitForm.TandemInstructorInfoForm(new TandemInstructorInfo(false, new Weight(), new Weight())),
                    _ => null
                };
            }

            /// <summary>
            /// Shows the permit type in success style when it can be created and in danger style
            /// otherwise; the date and extra info fields appear only when it can. Each required
            /// license is listed with a check or a cross.
            /// </summary>
            public VNode Render()
            {
                bool canCreate = CanCreatePermit;
                return DOM.Div(PvStyles.LicenseFormContainer,
                    DOM.Row(PvStyles.LicenseFormRow,
                        DOM.H4(BC.Tr.Permit, PvStyles.LicenseHeadline),
                        canCreate ? DOM.SuccessText(PermitTypeTranslation.T(AutoPermit.Type)) : DOM.DangerText(PermitTypeTranslation.T(AutoPermit.Type)),
                        canCreate ? ExpirationDate.Render(BC.Tr.ExpirationDate, BasicStyles.W11C) : null),
                    canCreate ? AdditionalInfo?.Render() : null,
                    DOM.Row(AlreadyHasPermit ? DOM.DangerText(BC.Tr.AlreadyHasThisPermit) : null),
                    DOM.Row(PvStyles.LicenseFormRow,
                        DOM.H4($"{BC.Tr.ReqLicenses}:", PvStyles.LicenseHeadline),
                        DOM.Col(AutoPermit.RequiredLicenses.Select(l => DOM.Row(PvStyles.RequiredLicenseRow,
                            DOM.Text(l.T(), PvStyles.LicenseText),
                            LicensePersonEntry?.HasLicense(l) ?? false
                                ? DOM.Icon("fas fa-check", BasicStyles.SuccessText, PvStyles.LicenseIconWrapper)
                                : DOM.Icon("fas fa-times", BasicStyles.DangerText, PvStyles.LicenseIconWrapper))))));
            }

            public bool CanCreatePermit => HasRequiredLicenses && !AlreadyHasPermit;

            /// <summary>
            /// All is true for an empty list, so an AutoPermit without required licenses depends
            /// only on AlreadyHasPermit. With no license entry for the person, every required
            /// license counts as missing.
            /// </summary>
            private bool HasRequiredLicenses => AutoPermit.RequiredLicenses.All(l => LicensePersonEntry?.HasLicense(l) ?? false);

            private bool AlreadyHasPermit => PermitPersonEntry?.HasPermit(AutoPermit.Type) ?? false;

            /// <summary>
            /// Null when the permit cannot be created; PermitCreationForm drops these nulls.
            /// </summary>
            public ICommand GetPermitCommand() => !CanCreatePermit ? null : new GivePermit(AggregateID<Permit>.Create(), PersonID, new PermitInfo(AutoPermit.Type, ExpirationDate.Value, AdditionalInfo?.GetInfo()));

        }
        
        
    }


    /// <summary>
    /// Works in two stages: first it searches AFF tandem waivers, then it compares the chosen one
    /// with the person, one checkbox per field. Apply turns the ticked fields plus a Waiver license
    /// into one batch.
    /// </summary>
    private class WaiverAssigningForm
    {
        /// <summary>
        /// Snapshot from the projection taken when the modal opens; later changes to the person are
        /// not seen.
        /// </summary>
        private readonly PersonProjection.PersonEntry Person;
        private readonly Action CleanUp;
        private SchoolTandemEntry SelectedWaiver;
        private string Error;

        /// <summary>
        /// These stay null until a waiver is selected.
        /// </summary>
        private FieldUpdate UpdateName;
        private FieldUpdate UpdateGender;
        private FieldUpdate UpdateDateOfBirth;
        private FieldUpdate UpdateWeight;
        private FieldUpdate UpdateEmail;
        private FieldUpdate UpdateHomePhone;
        private FieldUpdate UpdateWorkPhone;
        private FieldUpdate UpdateAddress;
        private FieldUpdate UpdateEmergencyContact;
        
        private SearchQuery Search = SearchQuery.Empty;


        public WaiverAssigningForm(AggregateID<Person> personID, Action cleanUp)
        {
            Person = ACL.ES.Projection<PersonProjection>.Instance[personID];
            CleanUp = cleanUp;
        }


        /// <summary>
        /// Each flag is true when the waiver has a usable value that the person lacks. Such fields
        /// start ticked and can be toggled; the others are locked off. Gender has no blank check,
        /// so Unknown on the waiver against Male on the person is still offered. Email is matched
        /// against every stored address, but each phone is only matched against numbers of the same
        /// kind. The address is compared by whole-record equality with each stored address. An
        /// emergency contact needs both name and phone to match.
        /// </summary>
        private void SelectWaiver(SchoolTandemEntry waiver)
        {
            SelectedWaiver = waiver;
            var we = waiver.WaiverEntry;
            UpdateName = new((!string.IsNullOrWhiteSpace(we.FirstName) || !string.IsNullOrWhiteSpace(we.LastName)) && (we.FirstName != Person.Info.FirstName || we.LastName != Person.Info.LastName));
            UpdateGender = new(MapGender(we.Gender) != Person.Info.Gender);
            UpdateDateOfBirth = new(we.DateOfBirth != default && we.DateOfBirth != Person.Info.DateOfBirth);
            UpdateWeight = new(we.Weight != default && we.Weight != Person.CurrentWeight?.Weight);
            UpdateEmail = new(!string.IsNullOrWhiteSpace(we.EMail) && !Person.EmailAddresses.Any(e => e.Info.Address == we.EMail));
            UpdateHomePhone = new(!string.IsNullOrWhiteSpace(we.HomePhoneNumber) && !Person.PhoneNumbers.Where(p => p.Info.Kind == PhonenumberKind.Private).Any(p => p.Info.Number == we.HomePhoneNumber));
            UpdateWorkPhone = new(!string.IsNullOrWhiteSpace(we.WorkPhoneNumber) && !Person.PhoneNumbers.Where(p => p.Info.Kind == PhonenumberKind.Business).Any(p => p.Info.Number == we.WorkPhoneNumber));
            var addressInfo = new AddressInfo(default, AddressKind.Primary, we.StreetAddress, null, we.ZipCode, we.City, we.State, we.Country, null, 0, 0);
            UpdateAddress = new(addressInfo != null && !Person.Addresses.Any(a => a.Info == addressInfo));
            UpdateEmergencyContact = new((!string.IsNullOrWhiteSpace(we.EmergencyContactName) || !string.IsNullOrWhiteSpace(we.EmergencyContactPhoneNumber)) && !Person.EmergencyContacts.Any(c => c.Info.Name == we.EmergencyContactName && c.Info.PhoneNumber == we.EmergencyContactPhoneNumber));
        }


        /// <summary>
        /// Unknown and any unlisted waiver value map to Gender.Unknown.
        /// </summary>
        private Gender MapGender(GarreMex.Waiver.Api.Gender gender)
        {
            return gender switch
            {
                GarreMex.Waiver.Api.Gender.Unknown => Gender.Unknown,
                GarreMex.Waiver.Api.Gender.Male => Gender.Male,
                GarreMex.Waiver.Api.Gender.Female => Gender.Female,
                GarreMex.Waiver.Api.Gender.NonBinary => Gender.NonBinary,
                _ => Gender.Unknown,
            };
        }
        

        /// <summary>
        /// Without a selection it lists the AffTandem waivers that match the search text through
        /// HalfSheetController.GetWaiverStrings, and clicking a card selects it. After selection,
        /// each field shows its checkbox, the person's value on the left and the waiver's on the
        /// right. For email, phones, address and contact, a locked field shows the waiver value on
        /// both sides. An offered field shows the person's first entry of that kind, which is the
        /// one Apply overwrites.
        /// </summary>
        public VNode Render()
        {
            if (SelectedWaiver == null) return DOM.Div
                (
                    DOM.SearchInput(ACL.MUI.T.Search, Search.Query, s => Search = (SearchQuery)s),
                    DOM.Div(Projection<SchoolTandemProjection>.Instance.Where(w => w.WaiverEntry.WaiverType == GarreMex.Waiver.Api.WaiverType.AffTandem && Search.Matches(w.WaiverEntry, HalfSheetController.GetWaiverStrings)).Select(w => 
                        DOM.Div(BasicStyles.SelectableCardChild & ACL.NUI.Styles.W96, () => SelectWaiver(w),
                            DOM.Row(ACL.NUI.Styles.GapX2, DOM.Text(w.WaiverEntry.FirstName), DOM.Text(w.WaiverEntry.LastName)),
                            DOM.Text(w.WaiverEntry.EMail))))
                );
            
            var we = SelectedWaiver.WaiverEntry;

            var personAddress = DOM.Div(BasicStyles.W20C,
                DOM.Text(Person.Addresses.FirstOrDefault()?.Info.StreetAddress),
                DOM.Row(ACL.NUI.Styles.GapX2,
                    DOM.Text(Person.Addresses.FirstOrDefault()?.Info.ZipCode),
                    DOM.Text(Person.Addresses.FirstOrDefault()?.Info.City)));
            
            var waiverAddress = DOM.Div(BasicStyles.W20C,
                DOM.Text(we.StreetAddress),
                DOM.Row(ACL.NUI.Styles.GapX2,
                    DOM.Text(we.ZipCode),
                    DOM.Text(we.City)));

            var emergencyContact = DOM.Div(BasicStyles.W20C,
                DOM.Text(we.EmergencyContactName),
                DOM.Text(we.EmergencyContactPhoneNumber));
            
            
            return DOM.Div
            (
                UpdateName?.Render(ACL.MUI.T.Name),
                DOM.Row(DOM.Text(Person.FirstNameLastName, BasicStyles.W20C), DOM.Text($"{we.FirstName} {we.LastName}", BasicStyles.W20C)),
                UpdateGender?.Render(BC.Tr.Gender),
                DOM.Row(DOM.Text(Person.Info.Gender.ToString(), BasicStyles.W20C), DOM.Text(we.Gender.ToString(), BasicStyles.W20C)),
                UpdateDateOfBirth?.Render(BC.Tr.DateOfBirth),
                DOM.Row(DOM.Text(Person.Info.DateOfBirth.ToShortDateString(), BasicStyles.W20C), DOM.Text(we.DateOfBirth.ToShortDateString(), BasicStyles.W20C)),
                UpdateWeight?.Render(BC.Tr.Weight),
                DOM.Row(DOM.Text(Person.CurrentWeight?.Weight.ToString(), BasicStyles.W20C), DOM.Text(we.Weight.ToString(), BasicStyles.W20C)),
                UpdateEmail?.Render(ACL.MUI.T.EmailAddress),
                DOM.Row(DOM.Text(UpdateEmail?.CanEnable != true ? we.EMail : Person.EmailAddress, BasicStyles.W20C), DOM.Text(we.EMail, BasicStyles.W20C)),
                UpdateHomePhone?.Render($"{ACL.MUI.T.PhoneNumber} ({PhonenumberKind.Private})"),
                DOM.Row(DOM.Text(UpdateHomePhone?.CanEnable != true ? we.HomePhoneNumber : Person.PhoneNumbers.FirstOrDefault(p => p.Info.Kind == PhonenumberKind.Private)?.Info.Number, BasicStyles.W20C), DOM.Text(we.HomePhoneNumber, BasicStyles.W20C)),
                UpdateWorkPhone?.Render($"{ACL.MUI.T.PhoneNumber} ({PhonenumberKind.Business})"),
                DOM.Row(DOM.Text(UpdateWorkPhone?.CanEnable != true ? we.WorkPhoneNumber : Person.PhoneNumbers.FirstOrDefault(p => p.Info.Kind == PhonenumberKind.Business)?.Info.Number, BasicStyles.W20C), DOM.Text(we.WorkPhoneNumber, BasicStyles.W20C)),
                UpdateAddress?.Render(ACL.MUI.T.Address),
                DOM.Row(UpdateAddress?.CanEnable != true ? waiverAddress : personAddress, waiverAddress),
                UpdateEmergencyContact?.Render(ACL.MUI.T.EmergencyContact),
                DOM.Row(UpdateEmergencyContact?.CanEnable != true ? emergencyContact : DOM.Div(BasicStyles.W20C, DOM.Text(Person.EmergencyContacts.FirstOrDefault()?.Info.Name), DOM.Text(Person.EmergencyContacts.FirstOrDefault()?.Info.PhoneNumber)), emergencyContact)
                    
            );
        }


        public VNode AssignButton()
        {
            return DOM.Button(BC.Tr.AssignWaiver, DOM.ButtonType.Primary, Apply);
        }


        /// <summary>
        /// Returns null while no waiver is chosen. The commands are gathered in a fixed order and
        /// sent as one batch; a failure stores the message in Error, and success runs CleanUp.
        /// </summary>
        public CommandAction Apply()
        {
            if (SelectedWaiver == null) return null;

            var commands = new List<ICommand>();
            
            var (defaultDate, expires) = Projection<ConfigProjection>.Instance.LicensesAndPermitsConfig.GetDefaultExpirationDate(LicenseType.Waiver);
            // The Waiver license is issued today. It is skipped only when the config says it
            // expires but gives no default date. NoExpiration is the inverse of the config flag.
            if (!expires || defaultDate != default) commands.Add(new GiveLicense(AggregateID<License>.Create(), Person.PersonID, new LicenseInfo(LicenseType.Waiver, null, null, Time.Today, !expires, defaultDate, null)));

            var we = SelectedWaiver.WaiverEntry;
            var personInfo = Person.Info;

            // Name, gender and birth date are merged into one record, and ChangePerson is sent
            // only if the result differs from the stored info.
            if (UpdateName?.Enabled == true) personInfo = personInfo with { FirstName = we.FirstName, LastName = we.LastName };
            if (UpdateGender?.Enabled == true) personInfo = personInfo with { Gender = MapGender(we.Gender) };
            if (UpdateDateOfBirth?.Enabled == true) personInfo = personInfo with { DateOfBirth = we.DateOfBirth};
            if (personInfo != Person.Info) commands.Add(new ChangePerson(Person.PersonID, personInfo));
            
            if (UpdateWeight?.Enabled == true) commands.Add(new WeighPerson(Person.PersonID, we.Weight));
            
            if (UpdateEmail?.Enabled == true)
            {
                // The first stored email address is overwritten; with none stored, a new
                // Business-kind address is added.
                var emailEntry = Person.EmailAddresses.FirstOrDefault();
                if (emailEntry != null) commands.Add(new ChangeEmailAddress(Person.PersonID, emailEntry.Info with { Address = we.EMail }));
                else commands.Add(new AddEmailAddress(Person.PersonID, new EmailAddressInfo(AggregateID<EmailAddressInfo>.Create(), EmailAddressKind.Business, we.EMail)));
            }
            
            if (UpdateHomePhone?.Enabled == true)
            {
                // Only the first private number is replaced, so other private numbers are left
                // alone.
                var phoneEntry = Person.PhoneNumbers.FirstOrDefault(p => p.Info.Kind == PhonenumberKind.Private);
                if (phoneEntry != null) commands.Add(new ChangePhoneNumber(Person.PersonID, phoneEntry.Info with { Number = we.HomePhoneNumber }));
                else commands.Add(new AddPhoneNumber(Person.PersonID, new PhoneNumberInfo(AggregateID<PhoneNumberInfo>.Create(), PhonenumberKind.Private, we.HomePhoneNumber)));
            }
            
            if (UpdateWorkPhone?.Enabled == true)
            {
                var phoneEntry = Person.PhoneNumbers.FirstOrDefault(p => p.Info.Kind == PhonenumberKind.Business);
                if (phoneEntry != null) commands.Add(new ChangePhoneNumber(Person.PersonID, phoneEntry.Info with { Number = we.WorkPhoneNumber }));
                else commands.Add(new AddPhoneNumber(Person.PersonID, new PhoneNumberInfo(AggregateID<PhoneNumberInfo>.Create(), PhonenumberKind.Business, we.WorkPhoneNumber)));
            }

            if (UpdateAddress?.Enabled == true)
            {
                // The waiver address is saved as Business kind. A change keeps the first stored
                // address's ID, so that entry is replaced; otherwise a new address is added.
                var addressInfo = new AddressInfo(AggregateID<AddressInfo>.Create(), AddressKind.Business, we.StreetAddress, null, we.ZipCode, we.City, we.State, we.Country, null, 0, 0);
                var entry = Person.Addresses.FirstOrDefault();
                if (entry != null) commands.Add(new ChangeAddress(Person.PersonID, addressInfo with { AddressID = entry.ID }));
                else commands.Add(new AddAddress(Person.PersonID, addressInfo with { AddressID = AggregateID<AddressInfo>.Create()}));
            }
            
            if (UpdateEmergencyContact?.Enabled == true)
            {
                // The first emergency contact gets both fields from the waiver; with none stored,
                // a new contact is added.
                var contact = Person.EmergencyContacts.FirstOrDefault();
                if (contact != null) commands.Add(new ChangeEmergencyContact(Person.PersonID, contact.Info with { Name = we.EmergencyContactName, PhoneNumber = we.EmergencyContactPhoneNumber }));
                else commands.Add(new AddEmergencyContact(Person.PersonID, new EmergencyContactInfo(AggregateID<EmergencyContactInfo>.Create(), we.EmergencyContactName, we.EmergencyContactPhoneNumber)));
            }
            
            
            return new CommandAction(new BatchCommand(commands.ToArray()), e => Error = e.Message, CleanUp);
        }


        /// <summary>
        /// Offers a field for update only when the waiver value is new to the person, and keeps
        /// unusable fields from being ticked.
        /// </summary>
        private class FieldUpdate
        {
            public readonly bool CanEnable;
            private bool _Enabled;

            public bool Enabled
            {
                get => _Enabled;
                // When CanEnable is false the setter keeps the old value, so a locked field stays
                // false whatever the checkbox reports.
                set => _Enabled = CanEnable ? value : _Enabled;
            }

            public FieldUpdate(bool enabled)
            {
                CanEnable = enabled;
                _Enabled = enabled;
            }
            
            
            /// <summary>
            /// Locked fields are drawn in grey with the default cursor.
            /// </summary>
            public VNode Render(string label) =>
                DOM.CheckBox(label, () => Enabled, b => Enabled = b, null, CanEnable ? null : ACL.NUI.Styles.TextGray300 & ACL.NUI.Styles.CursorDefault);
        }
    }
}
