/*
 * Shows one person's rental-gear tickets. Its service-user list holds that person's gear entry
 * from the ticket projection, or is empty when there is none.
 */
using ACL.ES;
using BC.Manifest.Ticket;
using BC.Person;
using static BC.Manifest.Ticket.TicketProjection;
using static BC.Tr;

namespace MainApp.Manifest.Controller.SharedViews.Ticket;

class GearRentalTicketView(AggregateID<Person> personID) : BaseTicketView
{
    public override IEnumerable<PersonGearEntry> ServiceUserEntries => Projection<TicketProjection>.Instance.GetGearEntry(personID) is {} e
        ? [e]
        : Array.Empty<PersonGearEntry>();

    /// <summary>
    /// The render mode is ignored here. The value tuple compares element by element.
    /// </summary>
    protected override object GetTicketGroupCharacteristics(TicketEntry ticket, TicketTransferRenderMode mode) => (ticket.Info, GetAdditionalInfoCharacteristics(ticket.AdditionalInfo));
}
