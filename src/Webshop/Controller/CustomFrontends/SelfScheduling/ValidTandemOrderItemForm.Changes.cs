using ACL.ES;
using ACL.Sys;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.Location;

namespace MainApp.Webshop.Controller.CustomFrontends.SelfScheduling;

abstract partial class ValidTandemOrderItemForm
{
    /// <summary>The change of the booked item as the form now has it, on its own order (the contact of the item kept where
    /// <paramref name="contactInfo"/> is none); nothing when the form is unchanged.</summary>
    public IEnumerable<ICommand> GetCommands(ContactInfo? contactInfo = null)
    {
        // An unchanged form yields no command, so nothing is sent for items the customer left
        // alone.
        if (!HasChanged)
            yield break;

        yield return new RequestOrderItemChange(Entry.OrderID, GetNewOrderItem(contactInfo));
    }

    /// <summary>The new appointment of the booked item where its day, time or location changed; none otherwise.</summary>
    public ScheduledOrderItem? GetScheduledOrderItem()
        => HasChanged && NeedsScheduling
            ? new ScheduledOrderItem(Tandem.OrderItemID, Entry.OrderID, new LocalDateTime(Date.Value, Time.Value), SchedulingType.CurrentlyActive, LocationID.Value)
            : null;
}
