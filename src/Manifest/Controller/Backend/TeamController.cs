/*
 * Builds the backend screen for managing teams: an edit list of teams read from TeamProjection,
 * plus a form per team that turns the edited values into a RegisterTeam or ChangeTeam command.
 * TeamController sets up the list arguments once, and Render hands them to EditListComponent on
 * every render. TeamFormWrapper adapts a list entry to the inner TeamForm. TeamForm holds edit
 * fields seeded from the team's TeamInfo and one sub-form per member, and it builds the command
 * from their current values. Saved teams also get tabs for jump log, tickets and orders, and a
 * ticket view subclass supplies void and bulk actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Form;
using ACL.UI.React;
using ACL.Units;
using BC;
using BC.Team;
using BC.Team.Command;
using BC.Manifest.Config;
using BC.Manifest.Person;
using BC.Manifest.Ticket;
using BC.Manifest.Ticket.Command;
using BC.Webshop;
using MainApp.Components;
using MainApp.Manifest.Controller.SharedViews.Order;
using MainApp.Manifest.Controller.SharedViews.Ticket;
using static ACL.MUI.DOM;
using NUIStyles = ACL.NUI.Styles;

namespace MainApp.Manifest.Controller.Backend;

internal class TeamController
{
    /// <summary>
    /// An expression-bodied property, so the configured unit is read from ConfigProjection on each
    /// access rather than cached. TeamForm reads it only once, at construction, for its altitude
    /// field.
    /// </summary>
    private static AltitudeUnit DefaultAltitudeUnit => Projection<ConfigProjection>.Instance.ManifestConfig.DefaultAltitudeUnit;

    /// <summary>
    /// Built once in the constructor and reused by every Render call, so its delegates must read
    /// live state rather than capture snapshots.
    /// </summary>
    private readonly EditListComponent<TeamProjection.TeamEntry, TeamFormWrapper, AggregateID<Team>>.Args EditListArgs;
    
    public VNode Render() => EditListComponent<TeamProjection.TeamEntry, TeamFormWrapper, AggregateID<Team>>.Use(EditListArgs);

    public TeamController()
    {
        // amount and entries read the projection each time they are invoked. Delete closes the
        // team with the reason given. New entries start from the blank wrapper, and existing ones
        // are wrapped with formInit. The default-altitude column shows the value followed by the
        // translated unit, or null when the team has no custom altitude.
        EditListArgs = new EditListComponent<TeamProjection.TeamEntry, TeamFormWrapper, AggregateID<Team>>.Args(
            amount: () => Projection<TeamProjection>.Instance.Count,
            entries: () => Projection<TeamProjection>.Instance,
            renderForm: args => args.Form?.Render(),
            renderListCard: e => [e.Info.Name],
            applyCommand: w => w.Apply(),
            disable: new EditListComponent<TeamProjection.TeamEntry, TeamFormWrapper, AggregateID<Team>>.DisableParams(
                canDisable: w => !w.Entry.IsEnabled,
                disable: w => new DisableTeam(w.Entry.TeamID),
                enable: w => new EnableTeam(w.Entry.TeamID)
            ),
            delete: new EditListComponent<TeamProjection.TeamEntry, TeamFormWrapper, AggregateID<Team>>.DeleteParams(
                closeOrder: (e, reason) => new CloseTeam(e.Entry.TeamID, reason)
            ),
            create: new EditListComponent<TeamProjection.TeamEntry, TeamFormWrapper, AggregateID<Team>>.CreateParams(
                initial: () => new TeamFormWrapper()
            ),
            formInit: e => new TeamFormWrapper(e),
            columns: [
                new TableComponent<TeamProjection.TeamEntry>.TextColumn(T.Name, e => e.Info.Name, 20),
                new TableComponent<TeamProjection.TeamEntry>.TextColumn(Tr.Size, e => e.Info.Size.ToString(), 10, sortValue: e => e.Info.Size),
                new TableComponent<TeamProjection.TeamEntry>.TextColumn(Tr.Members, e => e.Info.TeamMembers.Length.ToString(), 10, sortValue: e => e.Info.TeamMembers.Length),
                new TableComponent<TeamProjection.TeamEntry>.TextColumn(Tr.PaymentMethod, e => TranslationExtensions.TeamPaymentMethodTranslations.T(e.Info.TicketPaymentMethod), 15),
                new TableComponent<TeamProjection.TeamEntry>.TextColumn(Tr.DefaultAltitude, e => e.Info.DefaultAltitude.HasValue ? $"{e.Info.DefaultAltitude?.ToString(DefaultAltitudeUnit)} {UnitTranslations.I(DefaultAltitudeUnit)}" : null, 10),
            ]);
    }

    /// <summary>
    /// Adapts a TeamEntry to the Form base the edit list expects. Rendering and command creation
    /// are forwarded to the inner TeamForm.
    /// </summary>
    private class TeamFormWrapper: Form<TeamProjection.TeamEntry>
    {
        private TeamForm Form;
        
        /// <summary>
        /// Seeds a blank entry whose TeamID is default. TeamForm treats that ID as a new team: it
        /// shows only the general data and Apply issues RegisterTeam. The blank entry has size 0,
        /// no members and PayPerPerson.
        /// </summary>
        public TeamFormWrapper(): this(new TeamProjection.TeamEntry(
            teamID: default,
            info: new TeamInfo(name: null, size: 0, teamMembers: Array.Empty<TeamMemberInfo>(), ticketPaymentMethod: TicketPaymentMethod.PayPerPerson, null)
        ))
        {
        }
        
        public TeamFormWrapper(TeamProjection.TeamEntry entry): base(entry, false, false)
        {
            Form = new TeamForm(entry.TeamID, entry.Info);
            // Registers the inner form with this wrapper's Form base.
            RegisterForms(Form);
        }
        
        public VNode Render() => Form.Render();
        public ICommand Apply() => Form.Apply();
    }
    
    /// <summary>
    /// Holds the editable team data. The getters passed to each field close over the info from
    /// construction, so initial values come from that snapshot.
    /// </summary>
    private class TeamForm: Form<TeamInfo>
    {
        private readonly AggregateID<Team> TeamID;
        
        private readonly EditField<string> Name;
        private readonly EditField<int> Size;
        /// <summary>
        /// Changed in place: the add button appends a sub-form and each member card's delete
        /// callback removes its own. Both the rendering and GetCurrentEntry read from this list.
        /// </summary>
        private List<TeamMemberForm> Members;
        private readonly EditField<TicketPaymentMethod> PaymentMethod;
        private readonly BoolEditField EnableCustomDefaultAltitude;
        private readonly AltitudeEditField DefaultAltitude;
        private readonly JumpSearchController JumpView;
        private readonly TeamTicketView Tickets;
        private readonly OrderView Orders;
        
        public TeamForm(AggregateID<Team> teamID, TeamInfo info): base(info, false, true)
        {
            TeamID = teamID;
            Name = new EditField<string>(() => info.Name, s => s, ErroneousState.NoWhiteSpaceString);
            // Parses the text with int.Parse and validates it with NoLower1Number.
            Size = new EditField<int>(() => info.Size, int.Parse, ErroneousState.NoLower1Number);
            Members = info.TeamMembers.Select(m => new TeamMemberForm(m)).ToList();
            // There is no parser because the value is set only by the two checkboxes in
            // RenderGeneralData. The validator reports an error only while the value is still
            // Unknown.
            PaymentMethod = new EditField<TicketPaymentMethod>(
                getter: () => info.TicketPaymentMethod,
                parser: null,
                validator: p => p != TicketPaymentMethod.Unknown
                    ? ErroneousState.False
                    : new ErroneousState(true, Tr.SelectPaymentMethod));
            // Checked when the team already has a custom altitude. The checkbox decides whether
            // DefaultAltitude is shown and whether it is saved.
            EnableCustomDefaultAltitude = new BoolEditField(() => info.DefaultAltitude.HasValue);
            // Falls back to default when the team has no altitude, so the field always has a
            // value. The unit is fixed at construction.
            DefaultAltitude = new AltitudeEditField(() => info.DefaultAltitude ?? default, DefaultAltitudeUnit);
            // Runs the jump search in single-team mode for this team. No person is given.
            JumpView = new JumpSearchController(
                singlePersonModeID: default,
                singleTeamModeID: TeamID);
            Tickets = new TeamTicketView(TeamID);
            Orders = new OrderView(TeamID);
        }
        
        public VNode Render()
        {
            // A team that isn't registered yet (default ID) has no jump log, tickets or orders, so
            // only the data form is returned.
            if (TeamID == default)
                return RenderGeneralData();
            
            return TabComponent.Use(
                new TabComponent.TabItem(
                    Tr.Data,
                    RenderGeneralData
                ),
                new TabComponent.TabItem(
                    Tr.JumpLog,
                    () => ScrollContainer(
                        JumpView?.RenderHeader(),
                        JumpView?.Render()
                    )
                ),
                new TabComponent.TabItem(Tr.Tickets, Tickets.Render),
                new TabComponent.TabItem(Tr.Orders, Orders.Render)
            );
        }

        public VNode RenderGeneralData()
        {
            // Counts active members from the current sub-form state, not from saved data. For
            // example, with Size 3 and three active members, maxActiveReached is true, and
            // inactive cards then hide their Active checkbox.
            int activeTeamMembers = Members.Select(f => f.GetInfo()).Count(m => m.IsActive);
            bool maxActiveReached = activeTeamMembers >= Size.Value;

            // Each payment checkbox setter ignores the clicked state and assigns its own method.
            // The pair behaves like radio buttons, and clicking a box that is already checked
            // keeps it checked.
            return Row(NUIStyles.HFull,
                Col(
                    Name.Render(T.Name),
                    Size.Render(label: Tr.Size),
                    Row(
                        CheckBox(
                            Tr.PayPerPerson,
                            getter: () => PaymentMethod.Value == TicketPaymentMethod.PayPerPerson,
                            setter: b => PaymentMethod.Value = TicketPaymentMethod.PayPerPerson),
                        CheckBox(
                            Tr.PayAsTeam,
                            getter: () => PaymentMethod.Value == TicketPaymentMethod.PayAsTeam,
                            setter: b => PaymentMethod.Value = TicketPaymentMethod.PayAsTeam)
                    ),
                    EnableCustomDefaultAltitude.Render(
                        label: Tr.SetCustomDefaultAltitude),
                    EnableCustomDefaultAltitude.Value
                        ? DefaultAltitude.Render(
                            label: Tr.DefaultAltitude,
                            style: BasicStyles.W10C)
                        : null,
                    Button(T.Add2(Tr.TeamMember), add: () => Members.Add(new TeamMemberForm(new TeamMemberInfo(personID: default, isActive: false, isInternalVideo: false, alwaysHasFreeSlot: false))))),
                ScrollContainer(
                    null,
                    WrappingRow(NUIStyles.Gap2 & NUIStyles.MT2 & NUIStyles.ML2, 
                        Members
                            .Select(f => f.Render(maxActiveReached, () => Members.Remove(f)))
                            .Fragment()))
            );
        }

        /// <summary>
        /// Collects the current field values into a new TeamInfo. When the custom-altitude checkbox
        /// is off, the altitude is null and any value typed into the field is dropped.
        /// </summary>
        protected override TeamInfo GetCurrentEntry()
        {
            string name = Name.Value;
            int size = Size.Value;
            TeamMemberInfo[] teamMembers = Members.Select(f => f.GetInfo()).ToArray();
            TicketPaymentMethod paymentMethod = PaymentMethod.Value;
            Altitude? defaultAltitude = EnableCustomDefaultAltitude.Value ? DefaultAltitude.Value : null;

            return new TeamInfo(name, size, teamMembers, paymentMethod, defaultAltitude);
        }

        /// <summary>
        /// A new team gets a freshly created aggregate ID on each call. An existing team keeps its
        /// ID and is changed.
        /// </summary>
        public ICommand Apply()
        {
            if (TeamID == default) 
                return new RegisterTeam(AggregateID<Team>.Create(), GetCurrentEntry());

            return new ChangeTeam(TeamID, GetCurrentEntry());
        }
    }

    /// <summary>
    /// Edits one team member: the person plus the active, videographer and free-slot flags.
    /// </summary>
    private class TeamMemberForm: Form
    {
        private readonly EditField<AggregateID<BC.Person.Person>> PersonID;
        private readonly BoolEditField IsActive;
        private readonly BoolEditField IsInternalVideo;
        private readonly BoolEditField AlwaysHasFreeSlot;
        
        public TeamMemberForm(TeamMemberInfo info): base(false)
        {
            // Has no parser or validator. The value is set only through the person dropdown, where
            // clearing the selection stores default.
            PersonID = new EditField<AggregateID<BC.Person.Person>>(() => info.PersonID, null, null);
            IsActive = new BoolEditField(() => info.IsActive);
            IsInternalVideo = new BoolEditField(() => info.IsInternalVideo);
            AlwaysHasFreeSlot = new BoolEditField(() => info.AlwaysHasFreeSlot);
        }
        
        /// <summary>
        /// The remove callback comes from the parent, which deletes this form from its Members
        /// list. The Active checkbox is rendered only while the active limit is not reached or this
        /// member is already active, so an active member can still be switched off.
        /// </summary>
        public VNode Render(bool maxActiveReached, Action remove)
        {
            return Div(BackendStyles.TeamDataCard & NUIStyles.HFit,
                Row(
                    DropdownSearchComponent<PersonProjection.PersonEntry>.Use(Tr.SelectPerson,
                        Projection<PersonProjection>.Instance.GetEnabledPersonsUnordered(),
                        e => PersonID.Value = e?.PersonID ?? default,
                        () =>
                        {
                            // No person selected yet, so the dropdown shows no current value.
                            if (PersonID.Value == default)
                                return null;

                            // The person may no longer be in the projection. In that case the
                            // Removed placeholder is shown instead of a name.
                            PersonProjection.PersonEntry person = Projection<PersonProjection>.Instance[PersonID.Value];
                            return Text(person is not null ? person.NickLastNameOrganization : $"[{Translation.Removed}]");
                        },
                        RenderHelper.RenderPersonSearchCard,
                        PopperComponent.Placement.BottomStart,
                        NUIStyles.W56 & NUIStyles.MT2 & NUIStyles.ML2,
                        3,
                        null,
                        false),
                    IconButton(IconButtonType.Delete, remove, Styles.FloatRight)),
                Row(
                    !maxActiveReached || IsActive.Value ? IsActive.Render(Tr.Active) : null,
                    IsInternalVideo.Render(Tr.Videographer),
                    AlwaysHasFreeSlot.Render(Tr.FreeSlot))
            );
        }

        /// <summary>
        /// Takes a snapshot of the current field values. The parent calls it both to count active
        /// members and to build the saved TeamInfo.
        /// </summary>
        public TeamMemberInfo GetInfo() => new TeamMemberInfo(
            personID: PersonID.Value, 
            isActive: IsActive.Value, 
            isInternalVideo: IsInternalVideo.Value,
            alwaysHasFreeSlot: AlwaysHasFreeSlot.Value);
    }
    
    /// <summary>
    /// Adds backend-only ticket actions to the shared team ticket view.
    /// </summary>
    private class TeamTicketView: SharedViews.Ticket.TeamTicketView
    {
        public TeamTicketView(AggregateID<Team> teamID): base(teamID)
        {
        }
        
        /// <summary>
        /// Voids one ticket after the confirmation dialog collects a reason. The trash icon opens
        /// the dialog.
        /// </summary>
        protected override VNode DeleteSingleTicket(AggregateID<Ticket> id) => DeletionConfirmationComponent.Use(
            reason => new VoidTicket(id, reason),
            null,
            null,
            open => IconButton(IconButtonType.Trash, open));

        /// <summary>
        /// Each menu item sets BulkAction to a bulk dialog over the given tickets. The dialog
        /// receives a callback that resets BulkAction to null so it can close itself.
        /// </summary>
        protected override VNode AvailableTicketsGroupActions(TicketProjection.TicketEntry[] tickets) => Div(
            DropdownPickerComponent<VNode>.HamburgerMenu(
                new DropdownPickerComponent<VNode>.ActionWrapper(Tr.ChangePrice, () => this.BulkAction = new BulkPriceChange(() => this.BulkAction = null, tickets)),
                new DropdownPickerComponent<VNode>.ActionWrapper(T.Delete, () => this.BulkAction = new BulkDelete(() => this.BulkAction = null, tickets)),
                new DropdownPickerComponent<VNode>.ActionWrapper(Tr.TransferToSystem, () => this.BulkAction = new BulkTransferToSystem(() => this.BulkAction = null, tickets))
            )
        );
    }
}
