/*
 * Builds ticket views for one person, plus two modals that act on many tickets at once.
 * Service-user entries come from the ticket projection for the given person. A ticket's group
 * characteristics are a value tuple made of its info, additional info, price-change state,
 * transfer counterpart and date, and its comments. BulkTransfer searches for a recipient and sends
 * one TransferTicket per ticket in a BatchCommand. BulkConvert picks a target type, plus an AFF
 * level when needed, and sends ConvertTicket commands. Each modal acts only on the first
 * Count.Value tickets and passes Close to its CommandAction.
 */
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Components.Search;
using ACL.Sys;
using ACL.UI.React;
using BC.Manifest.Config;
using BC.Manifest.Person;
using BC.Manifest.Ticket;
using BC.Manifest.Ticket.Command;
using BC.Person;
using MainApp.Manifest.Controller.Backend;
using static ACL.MUI.DOM;
using static ACL.MUI.Components.PopperComponent;
using static BC.Manifest.Ticket.TicketProjection;
using static BC.Tr;
using static ACL.MUI.T;
using ACL.MQ;

namespace MainApp.Manifest.Controller.SharedViews.Ticket;

abstract class PersonTicketView(AggregateID<Person> personID) : BaseTicketView
{
    public override IEnumerable<IServiceUserEntry> ServiceUserEntries => Projection<TicketProjection>.Instance.GetPersonEntries(personID);

    protected override object GetTicketGroupCharacteristics(TicketEntry ticket, TicketTransferRenderMode mode)
    {
        // Tickets that are not person tickets get null characteristics.
        if (ticket is not PersonTicketEntry pt) return null;

        // NewOwner takes the latest relation. PreviousOwner takes the latest relation in which
        // this person handed the ticket on. For relations A→B then B→C, viewed for B, that is B→C.
        // Any other mode leaves tr null, so the transfer person and date stay default and null.
        PersonTicketTransferRelation tr = mode switch
        {
            TicketTransferRenderMode.NewOwner => pt.TransferRelations.LastOrDefault(),
            TicketTransferRenderMode.PreviousOwner => pt.TransferRelations.LastOrDefault(tr => tr.PreviousOwner == personID),
            _ => null
        };

        // The third element is true when no price-change date has been set.
        return (pt.Info, GetAdditionalInfoCharacteristics(pt.AdditionalInfo),
            pt.LastPriceChangeDate == default,
            tr != null ? GetInvertedTransferModePerson(tr, mode) : default,
            tr?.Date,
            pt.Comment, pt.VoidComment);
    }
    
    protected class BulkTransfer(Action close, TicketEntry[] tickets) : BulkTicketAction(close, tickets)
    {

        /// <summary>
        /// Stays null until a search result is picked. Clicking "[x]" sets it back to null and
        /// brings the search back.
        /// </summary>
        private PersonProjection.PersonEntry Recipient;

        /// <summary>
        /// The Transfer button is given Recipient != null, so its state follows whether a recipient
        /// is chosen.
        /// </summary>
        public override VNode Render() => Modal(true, Transfer_VERB, () => Row(
            Count.Render(BC.Tr.Count),
            Recipient != null
                ? Row(
                    Backend.ManifestView.ManifestController.RenderPerson(Recipient),
                    Text("[x]", () => Recipient = null))
                : DropdownSearchComponent<PersonProjection.PersonEntry>.Use(T.Recipient,
                    q => Projection<PersonProjection>.Instance.Search(q),
                    Backend.ManifestView.ManifestController.RenderPerson,
                    e => Recipient = e,
                    Placement.RightStart)
        ),
            [
                Button(T.Cancel,
                    style: DOM.Size.Small,
                    onClick: Close),

                Button(Transfer_VERB,
                    ButtonType.Success,
                    () => new CommandAction(
                        new BatchCommand(true,
                            Tickets.Take(Count.Value).Select(t => new TransferTicket(t.TicketID, Recipient?.PersonID ?? default)).ToArray()),
                        e => Close(),
                        Close),
                    Recipient != null,
                    DOM.Size.Small)
            ]);
    }
    
    /// <summary>
    /// Converts sport tickets into personal team tickets or AFF tickets.
    /// </summary>
    protected class BulkConvert(Action close, TicketEntry[] tickets) : BulkTicketAction(close, tickets)
    {

        /// <summary>
        /// None is the starting value and is left out of the checkboxes, so the user can only pick
        /// Aff or Team.
        /// </summary>
        private enum TargetTicketType
        {
            None,
            Aff,
            Team,
        }

        private TargetTicketType TargetTicketTypeSelection;
        /// <summary>
        /// Holds the chosen AFF level. While it is null, the picker shows the SelectAnAffLevel
        /// prompt.
        /// </summary>
        private string AffJumpFullName = null;

        /// <summary>
        /// The AFF picker lists only definitions whose CanBeConvertedTo is set. The Convert
        /// button's condition tests CreateNewTicketInfo on the first ticket only.
        /// </summary>
        public override VNode Render() => Modal(true, BC.Tr.Convert, () => Div(
            Count.Render(BC.Tr.Count),
            Div(BasicStyles.Section,
                Row(Enum.GetValues<TargetTicketType>().Where(t => t != TargetTicketType.None).Select(t =>
                    CheckBox(t.ToString(), () => TargetTicketTypeSelection == t, _ => TargetTicketTypeSelection = t)))),
            TargetTicketTypeSelection != TargetTicketType.Aff
                ? null
                : DropdownPickerComponent<AffDefinition>.Use(
                    AffJumpFullName ?? SelectAnAffLevel,
                    Projection<ConfigProjection>.Instance.CustomJumpTypesConfig.AffDefinitions.Where(a => a.CanBeConvertedTo),
                    a => Text(a.FullName),
                    a => AffJumpFullName = a.FullName,
                    Placement.RightStart)
        ),
            [
                Button(T.Cancel,
                    style: DOM.Size.Small,
                    onClick: Close),

                Button(BC.Tr.Convert,
                    ButtonType.Success,
                    () => new CommandAction(
                        new BatchCommand(true,
                            Tickets.Take(Count.Value).Select(t => new ConvertTicket(t.TicketID, CreateNewTicketInfo(t))).ToArray()),
                        e => Close(),
                        Close),
                    CreateNewTicketInfo(Tickets.FirstOrDefault()) != null,
                    DOM.Size.Small)
            ]);

        /// <summary>
        /// Returns null unless the ticket info is a SportTicket and a usable target is chosen. Team
        /// copies the person, altitude and premium. If Aff is selected but no level has been picked
        /// yet, the result is null.
        /// </summary>
        PersonTicketInfo CreateNewTicketInfo(TicketEntry t) => t?.Info is not (SportTicket st) ? null : TargetTicketTypeSelection switch
        {
            TargetTicketType.Team => new PersonalTeamTicket(st.PersonID, st.Altitude, st.Premium),
            TargetTicketType.Aff when AffJumpFullName is not null => new AffTicket(st.PersonID, AffJumpFullName),
            _ => null
        };
    }

}
