namespace MainApp.Manifest.Controller.Frontend;

using BC.Billing.Account;
using BC.Manifest.Ordering;
using BC.Manifest.Ticket;
using BC.Person;
using ACL.ES;
using static ACL.MUI.DOM;
using static BC.Tr;

/// <summary>
/// Adds no members of its own; all behavior comes from PersonTicketView.
/// </summary>
class TicketController : MainApp.Manifest.Controller.SharedViews.Ticket.PersonTicketView
{
    public TicketController(AggregateID<Person> personID) : base(personID)
    {
    }
}
