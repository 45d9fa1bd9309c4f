using ACL.ES;

namespace BC.Manifest.Ticket
{
	/// <summary>
	/// A jump, gear or course ticket of a person. Shell only, so that a ticket transfer can name its ticket
	/// (<see cref="BC.Manifest.Transfer.TicketTransferInfo"/>); the tickets (area 9) write it out.
	/// </summary>
	public class Ticket : Aggregate
	{
	}
}
