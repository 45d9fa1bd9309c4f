/*
 * Edits one person record, either a new one or an existing one, and turns the edits into a single
 * batch of commands. When PersonID is default the form is in creation mode. It shows the
 * general-data editor next to two pickers: people whose names match the typed name, and waivers
 * that can prefill the fields. For an existing person it builds one sub-form or view per tab from
 * the person's ID, and these tabs cover logins, licenses, permits, jumps, tickets, balance,
 * orders, work and gear. Apply builds the batch from the field values, the waiver data captured
 * earlier and the registered sub-forms. Afterwards it calls the callback saved by Render to switch
 * the current form.
 */
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Components;
using static ACL.MUI.DOM;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.Sys;
using ACL.UI.React;
using MainApp.Manifest.Controller.Backend.HalfSheetView;
using MainApp.Manifest.Controller.Backend.ManifestView;
using BC;
using BC.Billing.Account;
using BC.License;
using BC.License.Command;
using BC.Manifest.Config;
using BC.Manifest.Person;
using static BC.Manifest.Person.PersonProjection;
using BC.Manifest.SchoolTandem;
using BC.Manifest.Ticket;
using BC.Permit;
using BC.Person;
using BC.Person.Command;
using DateFilter = MainApp.Manifest.Export.DateFilter;
using OrderView = MainApp.Manifest.Controller.SharedViews.Order.OrderView;
using PersonEntry = BC.Manifest.Person.PersonProjection.PersonEntry;

#pragma warning disable CS0618

namespace MainApp.Manifest.Controller.Backend.PersonView;

internal partial class PersonForm : Form<PersonEntry>
{
    /// <summary>
    /// Each field reads its start value from Entry.Info through its getter lambda. InternalApply
    /// rebuilds a whole PersonInfo from the current values of these fields.
    /// </summary>
    private readonly EditField<string> Title;
    private readonly EditField<string> FirstName;
    private readonly EditField<string> MiddleNames;
    private readonly EditField<string> LastName;
    private readonly EditField<string> Suffix;
    private readonly EditField<string> Nickname;
    private readonly EditField<Gender> Gender;
    private readonly DateEditField DateOfBirth;
    private readonly EditField<string> Organization;
    private readonly EditField<string> Remark;
    /// <summary>
    /// Set by a waiver click in RenderWaivers and read by InternalApply. They exist only between
    /// picking a waiver and applying the form.
    /// </summary>
    private bool CreatedFromWaiver;
    private string? EmailFromWaiver, HomePhoneFromWaiver, WorkPhoneFromWaiver;
    private AddressInfo? AddressFromWaiver;
    private EmergencyContactInfo? EmergencyContactFromWaiver;
    /// <summary>
    /// These lists stay null in creation mode because the constructor fills them only for an
    /// existing person. The controls that add or show their items are only rendered outside
    /// creation mode.
    /// </summary>
    private readonly List<AddressForm>? Addresses;
    private readonly List<PhoneNumberForm>? PhoneNumbers;
    private readonly List<EmailAddressForm>? EmailAddresses;
    private readonly List<EmergencyContactForm>? EmergencyContacts;
    private readonly WeightForm WeightForm;
    private readonly ManualLastJumpDateForm ManualLastJumpDateForm;
    private readonly ManualLastTandemInstructorForm ManualLastTandemInstructorForm;
    private readonly UserForm UserForm;
    private readonly FormList<FlagForm> FlagForm;
    private readonly LicenseForm? NewLicenseForm;
    private readonly PermitForm? NewPermitForm;
    private readonly JumpSearchController? JumpView;
    private readonly TicketView? TicketView;
    private readonly AccountBalanceController? AccountBalanceView;
    private readonly OrderView? OrderView;
    private readonly WorkCompensationView? WorkCompensationView;
    private readonly GearForm? Gear;
    private readonly AffProgressView? AffProgressView;

    /// <summary>
    /// Stored on each Render call, so the row-click, delete and apply callbacks use the callback
    /// from the latest render.
    /// </summary>
    private Action<PersonForm?>? SetCurrentForm;
    public string Name => Entry.FirstNameLastName;
    /// <summary>
    /// A default PersonID means no person has been registered yet. This property switches both the
    /// layout and the command InternalApply chooses.
    /// </summary>
    private bool IsBeingCreated => Entry.PersonID == default;

    /// <summary>
    /// Builds an empty entry with a default PersonID and an all-null PersonInfo, so the form opens
    /// in creation mode.
    /// </summary>
    public PersonForm() : this(new PersonEntry(default, new PersonInfo(null, null, null, null,
        null, null, null, default, default, null, null), default)) { }

    /// <summary>
    /// One flag shared by the Licenses and Permits tabs, so toggling it on one tab also affects the
    /// other.
    /// </summary>
    private bool ShowExpired = false;

    /// <summary>
    /// The PersonEntry is passed to the base form, which exposes it as Entry. The plain fields are
    /// set up in every case, and the tab views only when the person already exists.
    /// </summary>
    public PersonForm(PersonEntry entry) : base(entry, false, false)
    {
        Title = new EditField<string>(() => Entry.Info.Title, s => s);
        FirstName = new EditField<string>(() => Entry.Info.FirstName, s => s);
        MiddleNames = new EditField<string>(() => Entry.Info.MiddleNames, s => s);
        LastName = new EditField<string>(() => Entry.Info.LastName, s => s);
        Suffix = new EditField<string>(() => Entry.Info.Suffix, s => s);
        Nickname = new EditField<string>(() => Entry.Info.Nickname, s => s);
        Gender = new EditField<Gender>(() => Entry.Info.Gender);
        DateOfBirth = new DateEditField(() => Entry.Info.DateOfBirth);
        Organization = new EditField<string>(() => Entry.Info.Organization, s => s);
        Remark = new EditField<string>(() => Entry.Info.Remark, s => s);

        // Every child form or view below needs a real PersonID, so none of them is created for a
        // new person. Their Render helpers use ?. to cope with the resulting nulls.
        if (!IsBeingCreated)
        {
            Addresses = Entry.Addresses.Select(a => new AddressForm(a, RemoveAddress, false)).ToList();
            PhoneNumbers = Entry.PhoneNumbers.Select(a => new PhoneNumberForm(a, RemovePhoneNumber, false)).ToList();
            EmailAddresses = Entry.EmailAddresses.Select(a => new EmailAddressForm(a, RemoveEmailAddress, false)).ToList();
            EmergencyContacts = Entry.EmergencyContacts.Select(a => new EmergencyContactForm(a, RemoveEmergencyContact, false)).ToList();
            // After a license change, the callback asks the permit form to refresh its arrays.
            // NewPermitForm is assigned on the next line, but the lambda reads the field only when
            // it runs, so by then the field is set.
            NewLicenseForm = new LicenseForm(Entry.PersonID, () =>
            {
                NewPermitForm?.InitArrays();
            });
            NewPermitForm = new PermitForm(Entry.PersonID);
            JumpView = new JumpSearchController(Entry.PersonID);
            TicketView = new TicketView(Entry.PersonID);
            UserForm = new UserForm(Entry);
            AccountBalanceView = new AccountBalanceController(new PersonAccountOwner(Entry.PersonID),
                new DateFilter(DateFilter.RangeMode.Year), RootController.CashRegisterSelection);
            OrderView = new OrderView(Entry.PersonID);
            WorkCompensationView = new WorkCompensationView(Entry.PersonID);
            Gear = new(Entry.PersonID);
            AffProgressView = new(Entry.PersonID);
        }

        // These three forms and the flag list exist in both modes. They are registered with the
        // base form, and InternalApply always issues commands from them.
        WeightForm = new WeightForm(Entry);
        ManualLastJumpDateForm = new ManualLastJumpDateForm(Entry);
        ManualLastTandemInstructorForm = new ManualLastTandemInstructorForm(Entry);
        // The factory yields null when Entry.FlagInfo is null, otherwise one FlagForm. The list
        // therefore holds at most one flag, as RenderFlag and InternalApply expect.
        FlagForm = new FormList<FlagForm>(() =>
            Entry.FlagInfo == null ? null :
            [
                new FlagForm(Entry.FlagInfo)
            ]);

        RegisterForms(WeightForm, ManualLastJumpDateForm, ManualLastTandemInstructorForm, FlagForm);
    }

    /// <summary>
    /// In creation mode the layout has three columns: the editor, similar people (with a heading
    /// only when there are matches), and waivers. Otherwise the layout is a tab bar.
    /// </summary>
    public VNode Render(Action<PersonForm?>? setCurrentForm)
    {
        SetCurrentForm = setCurrentForm;

        if (IsBeingCreated)
        {
            VNode? similar = RenderSimilarPeople();

            return Row(Styles.H100 & Styles.MultiTextRow,
                RenderGeneralData(),
                ScrollContainer(similar != null ? H2(Tr.ExistingPeople) : null, similar),
                ScrollContainer(
                    H2(Tr.CreateFromWaiver),
                    RenderWaivers()));
        }
        else
        {
            return TabComponent.Use(GetTabs().ToArray());
        }
    }

    /// <summary>
    /// The tabs are produced lazily in display order. The Tickets tab also passes
    /// GetAvailableTicketCount, so the component can show the current ticket count.
    /// </summary>
    private IEnumerable<TabComponent.TabItem> GetTabs()
    {
        yield return new TabComponent.TabItem(Tr.Data, RenderGeneralData);

        yield return new TabComponent.TabItem(ACL.MUI.T.LoginNoun, RenderUser);
        yield return new TabComponent.TabItem(Tr.Licenses, RenderLicenses);
        yield return new TabComponent.TabItem(Tr.Permits, RenderPermits);


        yield return new TabComponent.TabItem(Tr.JumpLog, RenderJumpLog);
        yield return new TabComponent.TabItem(Tr.Tickets, RenderTickets, null, GetAvailableTicketCount, false);

        yield return new TabComponent.TabItem(Tr.AccountBalance, RenderAccountBalance);
        yield return new TabComponent.TabItem(Tr.Orders, RenderOrders);
        yield return new TabComponent.TabItem(Tr.Work, RenderWork);
        yield return new TabComponent.TabItem(Tr.Gear, RenderGear);

        // The extra tab appears only for one configured customer and only when the permit
        // projection reports that permit for this person. If there is no projection entry, the ?.
        // chain gives null, which is not == true, so the tab is left out.
        if (Application.Instance.Customer == Customers.Sysavia &&
            Projection<PermitProjection>.Instance[Entry.PersonID]?
            .HasPermit(PermitType.SpacelandMember, true) == true)
        {
            yield return new TabComponent.TabItem(Tr.Aff, RenderAff);
        }
    }

    /// <summary>
    /// The ShowExpired checkbox is rendered above the license list, and its current value is passed
    /// in so the list can hide or show expired items.
    /// </summary>
    private VNode? RenderLicenses()
    {
        return Div(
            RenderShowExpired(),
            this.NewLicenseForm?.Render(ShowExpired));
    }

    private VNode? RenderPermits()
    {
        return Div(
            RenderShowExpired(),
            this.NewPermitForm?.Render(ShowExpired));
    }

    /// <summary>
    /// The checkbox writes straight into ShowExpired, and the next render of either tab picks up
    /// the new value.
    /// </summary>
    private VNode RenderShowExpired() => CheckBox(Tr.ShowExpired, () => ShowExpired, b => ShowExpired = b);

    /// <summary>
    /// Passed to each AddressForm as its remove callback. It drops every form whose entry ID
    /// matches, and does nothing when the list is null.
    /// </summary>
    private void RemoveAddress(AggregateID<AddressInfo> id)
    {
        Addresses?.RemoveAll(f => f.Entry.ID == id);
    }

    private void RemovePhoneNumber(AggregateID<PhoneNumberInfo> id)
    {
        PhoneNumbers?.RemoveAll(f => f.Entry.ID == id);
    }

    private void RemoveEmailAddress(AggregateID<EmailAddressInfo> id)
    {
        EmailAddresses?.RemoveAll(f => f.Entry.ID == id);
    }

    private void RemoveEmergencyContact(AggregateID<EmergencyContactInfo> id)
    {
        EmergencyContacts?.RemoveAll(f => f.Entry.ID == id);
    }

    /// <summary>
    /// In edit mode the top line shows the attention text from the currency check for today. The
    /// second column, with contact lists and add buttons, is left out entirely during creation.
    /// </summary>
    private VNode RenderGeneralData()
    {
        return Row(
            Styles.HFull,
            Div(
                IsBeingCreated ? null :
                    Div(
                        BasicStyles.Section,
                        Text(UspaCurrencyChecker.Check(Entry, Time.Today).AttentionText, BasicStyles.DangerText)),
                Row(
                    FirstName.Render(T.FirstName, Styles.W60).WithNotify(),
                    MiddleNames.Render(Tr.MiddleNames, Styles.W60).WithNotify(),
                    LastName.Render(T.LastName, Styles.W60).WithNotify()),
                Row(
                    Title.Render(T.Title, Styles.W36),
                    Suffix.Render(Tr.Suffix, Styles.W36),
                    Nickname.Render(Tr.NickName, Styles.W52),
                    WeightForm.Render()),

                Row(
                    EnumPicker(Gender),
                    DateOfBirth.Render(Tr.DateOfBirth),
                    ManualLastJumpDateForm.Render(),
                    ManualLastTandemInstructorForm.Render()),

                Organization.Render(Tr.Organization),
                Remark.RenderTextArea(Tr.Remark),
                RenderFlag(),
                Button(IsBeingCreated ? T.Add : T.Apply, ButtonType.Action, Apply),
                IsBeingCreated ? null :
                    Fragment(
                        Entry.IsEnabled ?
                            Button(T.Disable,
                                ButtonType.Delete, () => new CommandAction(new DisablePerson(Entry.PersonID))) :
                            Button(T.Enable,
                                ButtonType.Delete, () => new CommandAction(new EnablePerson(Entry.PersonID))),
                        !CanDelete() ?
                            Button(T.Delete, ButtonType.DisabledDelete) :
                            DeletionConfirmationComponent.Use(
                            id => new DeletePerson(Entry.PersonID),
                            null,
                            () => { SetCurrentForm?.Invoke(default); }))),
            IsBeingCreated ? null :
                ScrollContainer(
                    Row(Styles.PX4,
                        Button(T.Add2(T.Address), ButtonType.Add2,
                            () =>
                                Addresses.Add(new AddressForm(new AddressEntry(Entry.PersonID, AggregateID<AddressInfo>.Create()),
                                    RemoveAddress, true,
                                    id =>
                                    {
                                        // Called when a newly added address form reports its ID.
                                        // The form is swapped, at the same position, for a non-new
                                        // form built from the stored address with that ID in
                                        // Entry.Addresses.
                                        int index = Addresses.FindIndex(f => f.Entry.ID == id);

                                        Addresses[index] =
                                            new AddressForm(
                                                Entry.Addresses.FirstOrDefault(a => a.ID == id), RemoveAddress, false);
                                    }))),
                        Button(T.Add2(T.PhoneNumber), ButtonType.Add2, AddPhoneNumberForm),
                        Button(T.Add2(T.EmailAddress), ButtonType.Add2, AddEmailAddressForm),
                        Button(T.Add2(T.EmergencyContact), ButtonType.Add2, AddEmergencyContactForm)),
                        Div(
                            Styles.PX4,
                            Fragment(Addresses?.Select(a => a.Render())),
                            Div(
                                BasicStyles.Section & BasicStyles.CardChild & Styles.WFull,
                                Row(H2(T.PhoneNumbers), IconButton(IconButtonType.Add, AddPhoneNumberForm)),
                                Div(PhoneNumbers?.Select(p => p.Render()))),
                            Div(
                                BasicStyles.Section & BasicStyles.CardChild & Styles.WFull,
                                Row(H2(T.EmailAddresses), IconButton(IconButtonType.Add, AddEmailAddressForm)),
                                Div(EmailAddresses?.Select(e => e.Render()))),
                            Div(
                                BasicStyles.Section & BasicStyles.CardChild & Styles.WFull,
                                Row(H2(T.EmergencyContacts), IconButton(IconButtonType.Add, AddEmergencyContactForm)),
                                Div(EmergencyContacts?.Select(e => e.Render()))))));
    }

    /// <summary>
    /// Each threshold switch in the configuration can block deletion on its own. For example, with
    /// HasAccountBalance on and a balance of 12.50, the method returns false and the Delete button
    /// is drawn disabled.
    /// </summary>
    private bool CanDelete()
    {
        // The ticket entries are fetched once and reused by both ticket checks below.
        var thresholds = Projection<ConfigProjection>.Instance.ProgramConfig.PersonController.DeletionPreventers;
        var personEntries = Projection<TicketProjection>.Instance.GetPersonEntries(Entry.PersonID);

        if (thresholds.HasAvailableTickets &&
            personEntries.Any(e => e.AvailableTicketCount > 0))
            return false;

        if (thresholds.HasUnpaidTickets &&
            personEntries.Any(e => e.UnpaidServiceUsages.Any()))
            return false;

        // When no account exists, the balance check is skipped, so a person without an account can
        // be deleted as far as the balance goes.
        var account = Projection<AccountProjection>.Instance[new PersonAccountOwner(Entry.PersonID)];

        if (account != null)
        {
            if (thresholds.HasAccountBalance && account.Balance != 0m)
                return false;
        }

        return true;
    }

    /// <summary>
    /// The result always contains the separating space. For example, "Jo" and "Li" give "Jo Li",
    /// which is five characters long.
    /// </summary>
    private string GetSearchQuery() => $"{FirstName.Value} {LastName.Value}";

    private VNode? RenderSimilarPeople()
    {
        string? search = GetSearchQuery();

        // The search runs only for at least five characters, space included. For example, first
        // name "Jo" with an empty last name gives "Jo ", only three characters, so no list is
        // rendered, and Render also leaves out the heading.
        if (string.IsNullOrWhiteSpace(search) || search.Length < 5) return null;

        IEnumerable<PersonEntry> similar = Projection<PersonProjection>.Instance.Search(search);

        // Clicking a match replaces the current form with an edit form for that existing person,
        // so no duplicate person is created.
        return Div(similar.Select(p =>
            Div(
                    BasicStyles.SelectableCardChild,
                    () => SetCurrentForm?.Invoke(new PersonForm(p)),
                Text(p.FirstNameLastNameOrganization),
                Text(p.Info.Nickname),
                Row(Styles.MultiTextRow,
                    Text(p.Info.DateOfBirth.ToShortDateString()),
                    Text(p.EmailAddresses.FirstOrDefault()?.Info.Address)))));
    }

    /// <summary>
    /// With an empty query it lists today's waivers. Otherwise it searches all waivers with the
    /// same matching as the half-sheet view, and caps the result at 25.
    /// </summary>
    private VNode? RenderWaivers()
    {
        var search = SearchQuery.FromString(GetSearchQuery());
        var schoolTandems = Projection<SchoolTandemProjection>.Instance;

        return Div(search.IsEmpty
            ? schoolTandems[Time.Today].Select(RenderWaiver)
            : schoolTandems.Where(w => search.Matches(w.WaiverEntry, HalfSheetController.GetWaiverStrings)).Take(25).Select(RenderWaiver));

        // A local function. Its click handler copies the waiver into the form fields and the
        // waiver-capture fields, and only InternalApply turns them into commands.
        VNode? RenderWaiver(SchoolTandemEntry waiver) =>
            Div(
                BasicStyles.SelectableCardChild,
                () =>
                {
                    // This flag makes RegisterPerson record the waiver origin, and it makes
                    // InternalApply emit the extra contact and license commands.
                    CreatedFromWaiver = true;
                    FirstName.Value = waiver.WaiverEntry.FirstName;
                    LastName.Value = waiver.WaiverEntry.LastName;
                    // Maps the waiver's gender enum value by value. Any value not listed becomes
                    // default(Gender).
                    Gender.Value = waiver.WaiverEntry.Gender switch
                    {
                        VTurnIt.Waiver.Api.Gender.NonBinary => BC.Person.Gender.NonBinary,
                        VTurnIt.Waiver.Api.Gender.Male => BC.Person.Gender.Male,
                        VTurnIt.Waiver.Api.Gender.Female => BC.Person.Gender.Female,
                        VTurnIt.Waiver.Api.Gender.NoAnswer => BC.Person.Gender.NoAnswer,
                        _ => default
                    };
                    DateOfBirth.Value = waiver.WaiverEntry.DateOfBirth;
                    // A zero weight is treated as absent, so an earlier weight already in the
                    // WeightForm is not overwritten.
                    if (waiver.WaiverEntry.Weight.Value != 0m)
                        WeightForm.SetWeight(waiver.WaiverEntry.Weight);

                    // Cleared first, so that picking a second waiver does not keep contact data
                    // left over from the first one.
                    EmailFromWaiver = HomePhoneFromWaiver = WorkPhoneFromWaiver = null;
                    AddressFromWaiver = null;
                    EmergencyContactFromWaiver = null;

                    if (!string.IsNullOrWhiteSpace(waiver.WaiverEntry.EMail))
                        EmailFromWaiver = waiver.WaiverEntry.EMail;

                    if (!string.IsNullOrWhiteSpace(waiver.WaiverEntry.HomePhoneNumber))
                        HomePhoneFromWaiver = waiver.WaiverEntry.HomePhoneNumber;

                    if (!string.IsNullOrWhiteSpace(waiver.WaiverEntry.WorkPhoneNumber))
                        WorkPhoneFromWaiver = waiver.WaiverEntry.WorkPhoneNumber;

                    // Builds a home address with a default ID. The real ID is assigned in
                    // InternalApply through a with-expression.
                    var addressInfo = new AddressInfo(default, BC.Person.AddressKind.Home,
                        waiver.WaiverEntry.StreetAddress, null, waiver.WaiverEntry.ZipCode, waiver.WaiverEntry.City,
                        waiver.WaiverEntry.State, waiver.WaiverEntry.Country, null, 0, 0);

                    // Record equality compares every field. The address is kept only when it
                    // differs from a default-constructed AddressInfo.
                    if (addressInfo != new AddressInfo())
                        AddressFromWaiver = addressInfo;

                    // Handled the same way as the address: it is stored only when it is not equal
                    // to a default instance.
                    var emergencyContactInfo = new EmergencyContactInfo(default, waiver.WaiverEntry.EmergencyContactName, waiver.WaiverEntry.EmergencyContactPhoneNumber);

                    if (emergencyContactInfo != new EmergencyContactInfo())
                        EmergencyContactFromWaiver = emergencyContactInfo;
                },
                Text(waiver.WaiverEntry.FirstName + " " + waiver.WaiverEntry.LastName),
                Text($"{waiver.WaiverEntry.DateOfBirth} {waiver.WaiverEntry.EMail}"));
    }

    /// <summary>
    /// Shown only for an existing person. With no flag it shows an add button that inserts an
    /// unflagged PersonFlagInfo. With a flag it shows that flag's form and a delete icon, and the
    /// delete icon empties the list.
    /// </summary>
    private VNode? RenderFlag()
    {
        return
            Entry.PersonID == default ?
                null :
                FlagForm.Count == 0 ?
                    Button(Tr.Flag, ButtonType.AddDanger, () => FlagForm.Add(new FlagForm(new PersonFlagInfo(false)))) :
                    Row(
                        BasicStyles.CardSubChild & Styles.ItemsBaseline,
                        FlagForm.First().Render(),
                        IconButton(IconButtonType.Delete, () => FlagForm.Remove(FlagForm.First())));
    }

    /// <summary>
    /// The new ID is created before the batch is built. The completion callback can then look up
    /// the registered person and open an edit form for them.
    /// </summary>
    public CommandAction Apply()
    {
        var newPersonID = AggregateID<BC.Person.Person>.Create();

        return new CommandAction(InternalApply(newPersonID), null,
            () =>
            {
                // After creation, the form switches to the new person once the projection contains
                // them. If the projection does not yet contain them, or when editing, the callback
                // is given null.
                if (IsBeingCreated && Projection<PersonProjection>.Instance[newPersonID] is { } newPerson)
                    SetCurrentForm?.Invoke(new PersonForm(newPerson));
                else
                    SetCurrentForm?.Invoke(default);
            });
    }

    /// <summary>
    /// Builds one batch in this order: the register or change command, then the waiver-derived
    /// commands, then the three sub-form commands, then the flag command.
    /// </summary>
    private ICommand? InternalApply(AggregateID<BC.Person.Person> newPersonID)
    {
        // When the form has validation errors or nothing has changed, the method returns null
        // instead of a batch.
        if (HasErrors || !HasChanged)
            return null;

        var commands = new List<ICommand>();

        // ExternalReference comes from the existing entry because the form has no field for it.
        // Every other value is taken from the edit fields.
        var info = new PersonInfo(Entry.Info.ExternalReference, Title.Value, FirstName.Value,
            MiddleNames.Value, LastName.Value, Suffix.Value,
            Nickname.Value, Gender.Value, DateOfBirth.Value,
            Organization.Value, Remark.Value);

        AggregateID<BC.Person.Person> personID;

        // Assigns personID and tests it in one step. In creation mode personID becomes
        // newPersonID, so every later command in the batch targets the new person.
        if ((personID = Entry.PersonID) == default)
        {
            commands.Add(new RegisterPerson(personID = newPersonID, info, CreatedFromWaiver));
        }
        else
        {
            commands.Add(new ChangePerson(personID, info));
        }

        // Each contact piece captured from the waiver is added only if it was non-blank or
        // non-default. Each gets a fresh ID, since the captured records carry default IDs.
        if (CreatedFromWaiver)
        {
            if (EmailFromWaiver != null)
                commands.Add(new AddEmailAddress(personID, new EmailAddressInfo(AggregateID<EmailAddressInfo>.Create(), EmailAddressKind.Home, EmailFromWaiver)));

            if (HomePhoneFromWaiver != null)
                commands.Add(new AddPhoneNumber(personID, new PhoneNumberInfo(AggregateID<PhoneNumberInfo>.Create(), PhonenumberKind.Home, HomePhoneFromWaiver)));

            if (WorkPhoneFromWaiver != null)
                commands.Add(new AddPhoneNumber(personID, new PhoneNumberInfo(AggregateID<PhoneNumberInfo>.Create(), PhonenumberKind.Work, WorkPhoneFromWaiver)));

            if (AddressFromWaiver != null)
                commands.Add(new AddAddress(personID, AddressFromWaiver with { AddressID = AggregateID<AddressInfo>.Create() }));

            if (EmergencyContactFromWaiver != null)
                commands.Add(new AddEmergencyContact(personID, EmergencyContactFromWaiver with { EmergencyContactID = AggregateID<EmergencyContactInfo>.Create() }));

            var skydiverExpirationConfig = Projection<ConfigProjection>.Instance.LicensesAndPermitsConfig
                .GetDefaultExpirationDate(LicenseType.Skydiver);

            // Gives the license unless UseBSRData is on and no default date is set. For example,
            // if UseBSRData is false, the license is always given, with the flag set to true and
            // DefaultDate as configured.
            if (!skydiverExpirationConfig.UseBSRData || skydiverExpirationConfig.DefaultDate != default)
                commands.Add(new GiveLicense(
                    AggregateID<BC.License.License>.Create(), personID, new LicenseInfo(
                        LicenseType.Skydiver, null, null, Time.Today,
                        !skydiverExpirationConfig.UseBSRData, skydiverExpirationConfig.DefaultDate, null)));
        }

        // These three commands are added in every Apply, whether or not their sub-forms changed.
        commands.Add(WeightForm.Apply(personID));
        commands.Add(ManualLastJumpDateForm.Apply(personID));
        commands.Add(ManualLastTandemInstructorForm.Apply(personID));

        // The flag is acted on only when the flag list changed. An emptied list sends
        // RemovePersonFlag, and a remaining form sends FlagPerson with its info.
        if (FlagForm.HasChanged)
        {
            if (FlagForm.Count == 0)
            {
                commands.Add(new RemovePersonFlag(personID));
            }
            else
            {
                commands.Add(new FlagPerson(personID, FlagForm.First().GetInfo()));
            }
        }

        // Everything is wrapped in one BatchCommand, so a single CommandAction carries the whole
        // edit.
        return new BatchCommand(commands.ToArray());
    }

    private VNode? RenderUser() => UserForm?.Render();
    private VNode? RenderJumpLog() => ScrollContainer(JumpView?.RenderHeader(), JumpView?.Render());
    private VNode? RenderTickets() => TicketView?.Render();
    /// <summary>
    /// Returns null when there is no TicketView, which is the case in creation mode.
    /// </summary>
    private int? GetAvailableTicketCount() => TicketView?.AvailableTicketCount;
    private VNode? RenderAccountBalance() => Div(AccountBalanceView?.RenderBackHeader(), AccountBalanceView?.RenderBody());
    private VNode? RenderOrders() => this.OrderView?.Render();
    private VNode? RenderWork() => this.WorkCompensationView?.Render();
    private VNode? RenderGear() => this.Gear?.Render();
    private VNode? RenderAff() => ScrollContainer(null, AffProgressView?.Render());

    /// <summary>
    /// Adds a blank, new phone form for this person. Its callback, given the saved ID, swaps that
    /// form in place for a non-new one built from the matching entry in Entry.PhoneNumbers.
    /// </summary>
    private void AddPhoneNumberForm()
        => PhoneNumbers.Add(new PhoneNumberForm(new PhoneNumberEntry(Entry.PersonID, AggregateID<PhoneNumberInfo>.Create()), RemovePhoneNumber, true,
                                          id =>
                                          {
                                              int index = PhoneNumbers.FindIndex(f => f.Entry.ID == id);
                                              PhoneNumbers[index] = new PhoneNumberForm(Entry.PhoneNumbers.FirstOrDefault(p => p.ID == id), RemovePhoneNumber, false);
                                          }));
    /// <summary>
    /// Works the same way as the phone form, but for email addresses: a new blank form is later
    /// replaced by one built from Entry.EmailAddresses.
    /// </summary>
    private void AddEmailAddressForm()
        => EmailAddresses.Add(new EmailAddressForm(new EmailAddressEntry(Entry.PersonID, AggregateID<EmailAddressInfo>.Create()), RemoveEmailAddress, true,
                                              id =>
                                              {
                                                  int index = EmailAddresses.FindIndex(f => f.Entry.ID == id);
                                                  EmailAddresses[index] = new EmailAddressForm(Entry.EmailAddresses.FirstOrDefault(a => a.ID == id), RemoveEmailAddress, false);
                                              }));
    /// <summary>
    /// Works the same way for emergency contacts. After the new contact reports its ID, it is
    /// rebuilt from Entry.EmergencyContacts.
    /// </summary>
    private void AddEmergencyContactForm()
        => EmergencyContacts.Add(new EmergencyContactForm(new EmergencyContactEntry(Entry.PersonID, AggregateID<EmergencyContactInfo>.Create()), RemoveEmergencyContact, true,
                                                     id =>
                                                     {
                                                         int index = EmergencyContacts.FindIndex(f => f.Entry.ID == id);

                                                         EmergencyContacts[index] = new EmergencyContactForm(
                                                             Entry.EmergencyContacts.FirstOrDefault(e => e.ID == id),
                                                             RemoveEmergencyContact, false);
                                                     }));
}
