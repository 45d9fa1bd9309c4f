/*
 * Base view for one team's tickets. The team's ticket entry is looked up once, in the constructor,
 * and kept as an array with zero or one element.
 */
using ACL.ES;
using BC.Manifest.Ticket;
using BC.Team;
using static BC.Manifest.Ticket.TicketProjection;

namespace MainApp.Manifest.Controller.SharedViews.Ticket;

abstract class TeamTicketView : BaseTicketView
{
    readonly TeamEntry[] Entry;

    protected TeamTicketView(AggregateID<Team> teamID) => Entry = Projection<TicketProjection>.Instance.GetJumpTicketEntry(teamID) is {} e ? [e] : Array.Empty<TeamEntry>();

    public override TeamEntry[] ServiceUserEntries => Entry;

    protected override object GetTicketGroupCharacteristics(TicketEntry ticket, TicketTransferRenderMode mode)
    {
        if (ticket is not TeamTicketEntry tt) return null;
        // Non-team tickets give null. Unlike person tickets, this tuple carries no transfer data.
        return (tt.Info, GetAdditionalInfoCharacteristics(tt.AdditionalInfo), tt.LastPriceChangeDate == default, tt.Comment, tt.VoidComment);
    }
}
