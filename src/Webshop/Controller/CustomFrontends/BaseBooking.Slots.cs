using ACL.ES;
using BC.Location;

namespace MainApp.Webshop.Controller.CustomFrontends
{
	public abstract partial class BaseBooking
	{
		/// <summary>
		/// The slots of the selected day at the location that still take the chosen quantity besides the cart's tickets in them;
		/// a slot offers as many more selections as its free places allow for the order items one selection brings.
		/// </summary>
		private IEnumerable<UITimeSlot> GetSlots()
		{
			var date = DateSelection.Value;
			if(date == default) return [];
			// Dividing by at least 1 avoids a zero divisor when a selection brings no counted
			// items; 7 free places at 2 items per selection offer 3 more selections.
			return GetEnabledTandemSlots(date, Quantity.Value, ts => Tickets.Count(t => t.Date == date && t.Time == ts.StartTime))
				.Select(slot => new UITimeSlot(date, slot.StartTime, Type, () => Tickets, itemsPerSelection => slot.FreeCapacity / Math.Max(itemsPerSelection, 1),
					GetSelection, null, slot));
		}
	}
}
