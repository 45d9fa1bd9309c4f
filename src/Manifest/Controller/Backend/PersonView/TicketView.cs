/*
 * Specializes the shared person ticket view for the backend by supplying a confirmed delete action
 * for a single ticket and a menu of bulk actions for a group of tickets.
 */
using ACL.MUI;
using ACL.UI.React;
using BC;
using BC.Manifest.Ticket;
using BC.Manifest.Ticket.Command;
using static BC.Manifest.Ticket.TicketProjection;
using MainApp.Manifest.Controller.SharedViews.Ticket;
using static ACL.MUI.Components.DeletionConfirmationComponent;
using static ACL.MUI.Components.DropdownPickerComponent<ACL.UI.React.VNode>;
using static ACL.MUI.DOM;

namespace MainApp.Manifest.Controller.Backend.PersonView;

class TicketView(BC.Person.Person.Ref personID) : PersonTicketView(personID)
{

	protected override VNode DeleteSingleTicket(ACL.ES.AggregateID<BC.Manifest.Ticket.Ticket> id)
		=> Use(_ => new VoidTicket(id, _), openButton: open => IconButton(IconButtonType.Delete, open));

	/// <summary>
	/// Each menu entry replaces BulkAction with a new bulk component over the same tickets array,
	/// so only one bulk operation is open at a time. The callback handed to each component sets
	/// BulkAction back to null to close it.
	/// </summary>
	protected override VNode AvailableTicketsGroupActions(TicketEntry[] tickets)
		=> Div( HamburgerMenu(new ActionWrapper(BC.Tr.ChangePrice, () => BulkAction = new BulkPriceChange(() => BulkAction = null, tickets)),
			       new ActionWrapper(BC.Tr.Transfer_VERB, () => BulkAction = new BulkTransfer(() => BulkAction = null, tickets)),
			       new ActionWrapper(BC.Tr.TransferToSystem, () => BulkAction = new BulkTransferToSystem(() => BulkAction = null, tickets)),
			       new ActionWrapper(T.Delete, () => BulkAction = new BulkDelete(() => BulkAction = null, tickets)),
			       new ActionWrapper(BC.Tr.Convert, () => BulkAction = new BulkConvert(() => BulkAction = null, tickets))));

}
