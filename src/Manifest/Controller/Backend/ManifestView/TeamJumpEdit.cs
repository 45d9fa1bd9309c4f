/*
 * Edits a team jump in the manifest. The window renders an altitude picker, then either a team
 * search or the chosen team's name, then one row per member, then buttons. Picking a team from the
 * search calls TeamJumpForm.SetTeam, which replaces every member row with that team's active
 * members and copies the team's payment method and default altitude. Each row is a
 * TeamJumpMemberSelectionForm with a dropdown of unassigned team members and a permit checker, and
 * the form builds a TeamJumpInfo from the current field values.
 */
namespace MainApp.Manifest.Controller.Backend.ManifestView;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Form;
using ACL.UI.React;
using DOM = ACL.MUI.DOM;
using ACL.Units;
using BC;
using BC.Manifest.Config;
using BC.Manifest.LoadSheet;
using BC.Permit;
using BC.Team;
using ACL.MQ;
using BC.Manifest.Person;
using BC.Manifest.Gear;
using BC.Person;

internal class TeamJumpEdit : JumpEditWindow
{
    private BC.Manifest.Config.ManifestConfigInfo Config => ACL.ES.Projection<BC.Manifest.Config.ConfigProjection>.Instance.ManifestConfig;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly TeamJumpForm jumpForm;
    public override TeamJumpForm Form => jumpForm;
    private readonly EditWindowWithPersons.IPermitChecker VideographerPermitChecker;

    public TeamJumpEdit(DateOnly date, JumperWrapper jumperWrapper) : base(date, jumperWrapper)
    {
        // The `as` cast yields null when there is no jumper or the jump is not a team jump;
        // TeamJumpForm accepts null and its fields then fall back to defaults.
        jumpForm = new TeamJumpForm((jumperWrapper.Jumper?.Jump as TeamJumpInfo)!, Date);
        VideographerPermitChecker = new SkydiverPermitCurrencyChecker(this);
    }
    protected override VNode RenderEditContent()
    {
        return DOM.Div(
            RenderAltitudeSelection(Form.@Altitude),
            RenderTeamSearch(),
            DOM.Fragment(Form.@Jumpers.Select(RenderPersonSelection)),
            RenderButtons()
        );
    }
    private VNode RenderPersonSelection(TeamJumpMemberSelectionForm currentPerson)
    {
        var team = Projection<TeamProjection>.Instance[Form.@TeamID.Value];
        // These are team members not already on any row, including this row, so the current person
        // never appears in their own dropdown; this is null when no team is resolved.
        var potentialJumpers = team?.Info.TeamMembers.ExceptBy(Form.@Jumpers.Select(f => f.@PersonID.Value), t => t.PersonID).ToArray();

        // If no team is resolved, or every member is already assigned, the name is shown as plain
        // text and cannot be changed from this row.
        var personNode = potentialJumpers is null or []
            ? DOM.Text(GetFullName(GetPersonEntry(currentPerson.@PersonID.Value)?.@Info), ManifestStyles.PersonText)
            : DOM.Div(BasicStyles.W15C, DropdownPickerComponent<TeamMemberInfo>.Use(
                GetFullName(GetPersonEntry(currentPerson.@PersonID.Value)?.@Info),
                potentialJumpers,
                t => DOM.Text(GetFullName(GetPersonEntry(t.PersonID)?.@Info)),
                currentPerson.@SetJumper,
                PopperComponent.@Placement.@BottomEnd,
                currentPerson));
        
        return DOM.Div(BasicStyles.@CardSubChild,
            DOM.@Row(BasicStyles.@AlignItemsBaseline,
                DOM.@H4(currentPerson.@IsInternalVideographer.@Value ? Tr.@Videographer : Tr.@Skydiver, ManifestStyles.PersonFieldLabel),
                personNode,
                PersonController.@RenderOnlyModalOpenButton(currentPerson.@PersonID.@Value),
                currentPerson.@FreeSlot.@Render(Tr.@FreeSlot)
            ),
            DOM.@Text(currentPerson.@PermitChecker.@ErrorText, BasicStyles.@DangerText)
        );
    }

    internal static BC.Manifest.Person.PersonProjection.PersonEntry? GetPersonEntry(AggregateID<BC.Person.Person> personID) => ACL.ES.Projection<BC.Manifest.Person.PersonProjection>.Instance[personID];

    /// <summary>
    /// String concatenation treats null as empty, so a missing person yields a single space rather
    /// than null.
    /// </summary>
    internal static string GetFullName(PersonInfo? info) => info?.@FirstName + " " + info?.@LastName;

    private VNode RenderTeamSearch()
    {
        var teamID = Form.@TeamID.Value;
        var team = Projection<TeamProjection>.Instance[Form.@TeamID.Value];
        // With a team set, the name is shown next to a remove button that calls SetTeam(default)
        // and clears all rows. Otherwise the input creates a TeamSearchRenderer on focus and drops
        // it on focus out. The setter writes the query only while the current renderer is a
        // TeamSearchRenderer.
        return teamID != default 
            ? DOM.@Row(
                DOM.@H2(team?.@Info.@Name ?? ""),
                DOM.@IconButton(DOM.@IconButtonType.@RemoveXmark, () => Form.@SetTeam(default), null, null, true)
            )
            : DOM.@InputField(
                    Tr.@Team,
                    SearchResultsRenderer?.@SearchQuery,
                    (string s) => { if (SearchResultsRenderer is TeamSearchRenderer i) i.@SearchQuery = s; }
                ).WithNotify()
                 .WithOnFocusIn(() => { SearchResultsRenderer = new TeamSearchRenderer(team => Form.@SetTeam(team.@TeamID)); return true; })
                 .WithOnFocusOut(() => { SearchResultsRenderer = null; return true; });
    }

    /// <summary>
    /// Lists teams matching SearchQuery, and clicking a result card passes that team to the select
    /// callback.
    /// </summary>
    private class TeamSearchRenderer(Action<TeamProjection.TeamEntry> select) : SearchResultsRenderer
    {
        public override VNode Render()
        {
            return DOM.@Div(ManifestStyles.@PersonSearchResultWindow,
                Projection<TeamProjection>.Instance.@Search(SearchQuery).@Select(RenderTeamSearchResult)
            );
        }
        private VNode RenderTeamSearchResult(TeamProjection.TeamEntry team)
        {
            return DOM.@Div(ManifestStyles.@PersonSearchResultCard, () => select(team),
                DOM.@Text(team.@Info.@Name)
            );
        }
    }

    public class TeamJumpForm : JumpForm<TeamJumpInfo>
    {
        private BC.Manifest.Config.ManifestConfigInfo Config => ACL.ES.Projection<BC.Manifest.Config.ConfigProjection>.Instance.ManifestConfig;
        private readonly DateOnly Date;
        public AltitudeEditField Altitude { get; }
        public EditField<AggregateID<Team>> TeamID { get; }
        public FormList<TeamJumpMemberSelectionForm> Jumpers { get; private set; }
        public EditField<TicketPaymentMethod> PaymentMethod { get; }

        public TeamJumpForm(TeamJumpInfo? info, DateOnly date) : base(info)
        {
            Date = date;
            // For a new jump, with no Entry, the altitude starts at the configured default
            // altitude and unit.
            Altitude = new AltitudeEditField(() => Entry?.@JumpAltitude ?? Config.@DefaultAltitude, Config.@DefaultAltitudeUnit);
            TeamID = new(() => Entry?.@TeamID ?? default);
            Jumpers = new(() => Entry?.@TeamMembers.Select(m => new TeamJumpMemberSelectionForm(m, Date)));
            PaymentMethod = new(() => Entry?.@PaymentMethod ?? default);
            RegisterForms(Jumpers);
        }

        /// <summary>
        /// Reuses the existing jump's ID, or default for a new jump, and takes every other value
        /// from the current fields.
        /// </summary>
        protected override TeamJumpInfo? GetCurrentEntry() => GetInfo(Entry?.@JumpID ?? default);
        /// <summary>
        /// The member array is rebuilt from each row's GetInfo, and the last constructor argument
        /// is always default here.
        /// </summary>
        public override TeamJumpInfo GetInfo(AggregateID<IJump> jumpID) => new (jumpID, TeamID.@Value, Jumpers.@Select(j => j.@GetInfo()).@ToArray(), Altitude.@Value, PaymentMethod.@Value, default);

        public void SetTeam(AggregateID<Team> teamID)
        {
            // This is read before TeamID changes, so the previous team's default altitude can
            // still be compared below.
            var currentTeamDefaultAltitude = Projection<TeamProjection>.Instance[TeamID.@Value]?.@Info.@DefaultAltitude;

            TeamID.@Value = teamID;
            // ToArray copies the items first, so removing rows does not alter the collection being
            // enumerated.
            foreach (var f in Jumpers.@Items.@ToArray())
                Jumpers.@Remove(f);

            if (Projection<TeamProjection>.Instance[teamID] is { } team)
            {
                // Only active members are added. Each gets its current rental gear and a default
                // ride-down type, and copies the team's videographer and free-slot flags.
                IEnumerable<TeamJumpMemberInfo> newMembers =
                    from t in team.@Info.@TeamMembers 
                    where t.@IsActive 
                    let rentals = Projection<GearProjection>.Instance.@GetRental(t.@PersonID) 
                    select new TeamJumpMemberInfo(t.@PersonID, rentals, default, t.@IsInternalVideo, t.@AlwaysHasFreeSlot);
                foreach (var m in newMembers) Jumpers.@Add(new(m, Date));
                PaymentMethod.Value = team.@Info.@TicketPaymentMethod;
                // Altitude is overwritten only when the new team defines a default; otherwise the
                // current value stays.
                if (team.@Info.@DefaultAltitude is { } a)
                    Altitude.@Value = a;
            }
            else
            {
                // Clearing the team resets the altitude only if it still equals the old team's
                // default. For example, with an old default of 13000 and the altitude still at
                // 13000, it returns to the config default; if the user changed it to 10000, that
                // value is kept.
                if (currentTeamDefaultAltitude is { } a && Altitude.@Value == a)
                    Altitude.@Value = Config.@DefaultAltitude;
            }
        }

        protected override IEnumerable<ICommand> GetAttendanceCommands()
        {
            // Yields one check-in command per member row, using that row's current person.
            return Jumpers.@Select(f => GetCheckInCommand(f.@PersonID.Value));
        }
    }

    protected override IEnumerable<AggregateID<BC.Person.Person>> GetPersons() => Form.@Jumpers.Select(j => j.PersonID.Value);

    public class TeamJumpMemberSelectionForm : EditWindowWithPersons.PersonSelectionForm
    {
        private readonly DateOnly Date;
        private readonly CustomerGearInfo GearInfo;
        public BoolEditField IsInternalVideographer { get; }
        public BoolEditField FreeSlot { get; }
        public EditField<JumpRideDownType> RideDownType { get; }
        public FormStateChecker PermitChecker { get; }

        /// <summary>
        /// Initial field values come from the member info. GearInfo is kept as-is, is not editable,
        /// and is passed back unchanged by GetInfo.
        /// </summary>
        public TeamJumpMemberSelectionForm(TeamJumpMemberInfo teamJumpMemberInfo, DateOnly date) : base(teamJumpMemberInfo.PersonID)
        {
            Date = date;
            IsInternalVideographer = new(() => teamJumpMemberInfo.@IsInternalVideographer);
            FreeSlot = new(() => teamJumpMemberInfo.@FreeSlot);
            RideDownType = new EditField<JumpRideDownType>(() => teamJumpMemberInfo.@RideDownType);
            GearInfo = teamJumpMemberInfo.@GearInfo;
            PermitChecker = new FormStateChecker(CheckPermits);
        }
        public TeamJumpMemberInfo GetInfo() => new(PersonID.@Value, GearInfo, RideDownType.@Value, IsInternalVideographer.@Value, FreeSlot.@Value);
        /// <summary>
        /// Selecting another team member copies that member's videographer and free-slot flags;
        /// gear info and ride-down type are not changed.
        /// </summary>
        public void SetJumper(TeamMemberInfo t)
        {
            PersonID.@Value = t.@PersonID;
            IsInternalVideographer.@Value = t.@IsInternalVideo;
            FreeSlot.@Value = t.@AlwaysHasFreeSlot;
        }

        private ErroneousState CheckPermits() => CheckPermits(PersonID.@Value, Date);
        
        /// <summary>
        /// The checks run in order and the first failure returns. A manifesting block returns the
        /// flag's reason, and a missing USPA currency permit, including no permit record at all
        /// because of `!= true`, returns the generic text. Otherwise the result comes from the
        /// currency check.
        /// </summary>
        public static ErroneousState CheckPermits(AggregateID<BC.Person.Person> personID, DateOnly date)
        {
            var person = Projection<BC.Manifest.Person.PersonProjection>.Instance[personID];
            if (person?.@FlagInfo?.@BlockManifesting == true)
                return new ErroneousState(true, person.@FlagInfo.@Reason);

            var permit = Projection<PermitProjection>.Instance[personID];
            if (permit?.@HasPermit(PermitType.@UspaCurrency) != true) 
                return new ErroneousState(true, Tr.DoesNotHavePermit);
            
            var check = UspaCurrencyChecker.@Check(personID, date);
            // A state is returned even when the checks pass. It is marked as an error when there
            // is a currency warning or the person is not manifestable, and it always carries the
            // attention text.
            return new ErroneousState(check.@HasCurrencyWarning || !check.@IsManifestable, check.@AttentionText);
        }
    }
}
