/*
 * Turns webshop tandem order items into ScheduleJump load sheet commands, and later bundles those
 * commands back by order. ScheduleJumpFromOrderItem tags each jump with a WebshopOrderLink.
 * GroupWebshopOrderTandems reads that link back to group jumps that share an order and command ID
 * into GroupJumps.
 */
using ACL.ES;
using BC.Billing.Order;
using BC.Manifest;
using BC.Manifest.Config;
using BC.Manifest.LoadSheet;
using BC.Manifest.LoadSheet.Command;
using BC.OrderItems;
using System.Linq;

namespace MainApp.Manifest.Helpers
{
    class CommandHelpers
    {
        /// <summary>
        /// Convert an order item into a LoadSheetCommand, used to assign the jump
        /// </summary>
        public static ScheduleJump? ScheduleJumpFromOrderItem(OrderItemEntry item, AggregateID<LoadSheet> loadSheetID, int slotNumber, out int usedSlots)
        {
            // This is set before the type check, so callers get 2 even when null is returned for a
            // non-tandem item.
            usedSlots = 2;
            if (item is null || item.OrderItem is not TandemTicketOrderItem ticket)
                return null;
            var tandemInfo = ticket.TandemInfo;

            var contact = ticket.Contact;
            // Falls back to the order's contact when the ticket has none or both names are blank.
            // If that is null too, the student fields below become null.
            if (contact == null || (string.IsNullOrWhiteSpace(contact.FirstName) && string.IsNullOrWhiteSpace(contact.LastName)))
                contact = item.OrderInfo?.Contact;

            var tandemStudentInfo = new TandemStudentInfo(ticket.TandemInfo.Weight
                , contact?.FirstName
                , contact?.LastName
                , contact?.EMail
                , contact?.Phone1
                , contact?.Birthday ?? new System.DateOnly()
                , null);
            return new ScheduleJump(loadSheetID, slotNumber
                    , new TandemJumpInfo(AggregateID<IJump>.Create()
                    , tandemStudentInfo
                    , default
                    , default
                    , new WebshopOrderLink(item.OrderID, ticket.OrderItemID)
                    , ticket.TandemInfo.Altitude, tandemInfo.TandemLevel, tandemInfo.CameraPackage, false
                    , default),

                    ConfigProjection.Instance.ManifestConfig.GetLoadSheetSettings());
        }
        public static System.Collections.Generic.IEnumerable<GroupJumps> GroupWebshopOrderTandems(ScheduleJump[] jumps)
        {
            // Jumps without a webshop link get a default order ID, so the Where drops them.
            // Example: two tandems from one order under the same ID form one group of two jump
            // IDs. A lone tandem forms no group.
            return jumps.GroupBy(c => (((c.Jump as TandemJumpInfo)?.TandemJumpLink as WebshopOrderLink)?.OrderID ?? new AggregateID<BC.Billing.Order.Order>(), c.ID))
                .Where(g => g.Key.Item1 != default && g.Count() > 1)
                .Select(g => new GroupJumps(g.Key.Item2, g.Select(c => c.Jump.JumpID).ToArray(), false));
        }
    }
}
