/*
 * Extends the half-sheet form for webshop entries, which can be assigned an existing booking or
 * gathered into order groups. ApplyToWebshop walks the entries. Entries with a booking yield an
 * order-item change command and may add a scheduled item. Entries without one are grouped by
 * GroupID, and each group becomes a walk-in batch. The collected scheduled items are emitted last,
 * one command per location. CreatingOrderGroup switches the form into a selection mode, where the
 * chosen entries get a shared GroupID.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.React;
using BC.Billing.Order;
using BC.Location;
using BC.Manifest;
using BC.Manifest.HalfSheet;
using BC.Manifest.SchoolTandem;
using BC.OrderItems;
using static ACL.MUI.DOM;

namespace MainApp.Manifest.Controller.Backend.HalfSheetView;

class WebshopHalfSheetForm : HalfSheetForm
{
	/// <summary>
	/// While true, selection checkboxes are shown and the extra buttons become Create and Cancel.
	/// </summary>
	bool CreatingOrderGroup;

	protected override bool ShowSelectionCheckboxes => base.ShowSelectionCheckboxes || CreatingOrderGroup;

	/// <summary>
	/// Opens an existing half sheet for editing as a single entry, copying its GroupID so grouping
	/// is preserved.
	/// </summary>
	public WebshopHalfSheetForm(AggregateID<HalfSheet> halfSheetID, HalfsheetInfo halfSheet)
	{
		IsEditMode = true;
		GroupID = halfSheet.GroupID;
		Entries.Add(new WebshopHalfSheetEntryForm(halfSheetID, halfSheet));
	}

	public WebshopHalfSheetForm() { }

	protected override WebshopHalfSheetEntryForm NewEntryForm(SchoolTandemEntry waiver) => new(waiver);

	/// <summary>
	/// Webshop entries are grouped by GroupID and ordered by that timestamp. All other entries
	/// follow, each wrapped separately via Yield.
	/// </summary>
	protected override IEnumerable<IEnumerable<BaseHalfSheetEntryForm>> GetGroupedEntries() =>
		Entries
		.OfType<WebshopHalfSheetEntryForm>()
		.GroupBy(f => f.GroupID)
		.OrderBy(g => g.Key)
		.Concat(Entries
				.Where(f => f is not WebshopHalfSheetEntryForm)
				.Select(f => f.Yield()));

	/// <summary>
	/// Has three states. An entry with a booking gets an icon that clears it. The entry currently
	/// being assigned gets a cancel button. Any other entry gets an assign button.
	/// </summary>
	protected override VNode RenderBookingButton(BaseHalfSheetEntryForm entryForm)
	{
		if (entryForm is not WebshopHalfSheetEntryForm e)
			return null;

		if (e.Booking != null)
			return Icon("fas fa-times", BasicStyles.DangerText).WithOnClick(() => e.Booking = null);

		if (entryForm == CurrentBookingAssignee)
			return DOM.Button(BC.Tr.CancelAssigning, ButtonType.Secondary, () => CurrentBookingAssignee = null);

		return DOM.Button(BC.Tr.AssignBooking, ButtonType.Primary, () => CurrentBookingAssignee = entryForm);
	}

	protected override IEnumerable<ICommand> ApplyToWebshop()
	{
		// One timestamp is shared by every command this run produces.
		var appointment = Time.NowLocal;

		var toBook = new List<WebshopHalfSheetEntryForm>();
		var scheduledOrderItems = new List<ScheduledOrderItem>();

		// ToArray snapshots the entries, so changes to Entries while the lazy iterator is paused
		// at a yield do not disturb the loop.
		foreach (var entryForm in Entries.OfType<WebshopHalfSheetEntryForm>().ToArray())
		{
			if (entryForm.Booking == null)
			{
				toBook.Add(entryForm);
				continue;
			}

			// Booking with existing tickets
			yield return entryForm.GetOrderItemChangeCommand(
				out var orderID,
				out var orderItemID
			);

			// The link is overridden only when at least one returned ID is non-default.
			if (orderID != default || orderItemID != default)
				entryForm.SetOverrideLink(new WebshopOrderLink(orderID, orderItemID));

			var scheduledOrderItem = GetScheduledOrderItem(
				entryForm.Booking,
				appointment,
				orderID,
				orderItemID);

			if (scheduledOrderItem != null)
				scheduledOrderItems.Add(scheduledOrderItem);
		}

		if (toBook.Count > 0)
		{
			IEnumerable<IGrouping<DateTimeOffset, WebshopHalfSheetEntryForm>>
				groupedEntries = toBook.GroupBy(f => f.GroupID);

			// Walk-ins from Manifest grouped by GroupID (not Booking Page OrderGroup)
			foreach (var tandems in groupedEntries)
			{
				// The first entry of a group supplies the order ID and contact for the whole
				// group. If it has no WebshopOrderLink, the group is skipped and yields nothing.
				var representative = tandems.First();
				var walkInOrderID = (representative.GetOrderLink() as WebshopOrderLink)?.OrderID;

				if (walkInOrderID is null)
				{
					continue;
				}

				yield return GetWalkInCommand(
					walkInOrderID.Value,
					appointment,
					representative.GetContact(),
					tandems);
			}
		}

		// For example, three collected items at the same location produce a single
		// ScheduleOrderItems command.
		var scheduledItems =
			scheduledOrderItems
				.GroupBy(s => s.LocationID)
				.Select(locationGroup => new BC.Location.Command.ScheduleOrderItems(
					locationGroup.Key,
					locationGroup.ToArray()));

		foreach (var command in scheduledItems)
		{
			yield return command;
		}
	}

	public override VNode RenderExtraButtons() =>
		DOM.Fragment(
				base.RenderExtraButtons(),
				CreatingOrderGroup
					? DOM.Fragment(
						DOM.Button(InternationalString.T("Create order group", "Bestellgruppierung erstellen"), ButtonType.Success, () =>
						{
							CreatingOrderGroup = false;
							// The current UTC time becomes the new group ID for every selected
							// webshop entry. The selection is then cleared on all entries.
							var groupID = DateTimeOffset.UtcNow;
							foreach (var entryForm in Entries.OfType<WebshopHalfSheetEntryForm>().Where(f => f.IsSelected))
							{
								entryForm.GroupID = groupID;
							}

							foreach (var entryForm in Entries)
							{
								entryForm.IsSelected = false;
							}
						}, Entries.Any(f => f.IsSelected)),
						DOM.Button(BC.Webshop.Translation.Cancel, ButtonType.Light, () => CreatingOrderGroup = false))
					: DOM.Button(InternationalString.T("Mark order group", "Gemeinsame Bestellung markieren"), ButtonType.Primary, () => CreatingOrderGroup = true)
			);

	/// <summary>
	/// A tandem voucher is scheduled under the new order and item IDs. A tandem ticket is scheduled
	/// under its old IDs, but only when it needs it. Otherwise null is returned.
	/// </summary>
	static ScheduledOrderItem GetScheduledOrderItem(
		OrderItemEntry oldEntry,
		LocalDateTime appointment,
		AggregateID<Order> newOrderID,
		AggregateID<OrderItem> newOrderItemID)
	{
		var location = BC.Location.Location.DefaultLocation;

		if (oldEntry.OrderItem is TandemVoucherOrderItem)
			return new ScheduledOrderItem(newOrderItemID, newOrderID, appointment, SchedulingType.Other, location);

		if (ShouldArrivalBeScheduled())
			return new ScheduledOrderItem(
				oldEntry.OrderItem.OrderItemID,
				oldEntry.OrderID,
				appointment,
				SchedulingType.Other,
				location);

		return null;

		bool ShouldArrivalBeScheduled()
		{
			if (oldEntry.OrderItem is not TandemTicketOrderItem ticket)
				return false;

			// For example, a ticket scheduled for yesterday or not scheduled at all gets
			// scheduled. A ticket already set for today returns false.
			var scheduledAppointment = Projection<LocationProjection>.Instance[ticket.OrderItemID]?.Info.Appointment;
			return !scheduledAppointment.HasValue || scheduledAppointment.Value.Date != Time.Today;
		}
	}

	/// <summary>
	/// Bundles three steps into one batch: submitting a kiosk order with the walk-in items,
	/// scheduling each item at the default location, and requesting the invoice.
	/// </summary>
	static ICommand GetWalkInCommand(
		AggregateID<Order> orderID,
		LocalDateTime appointment,
		ContactInfo contact,
		IEnumerable<WebshopHalfSheetEntryForm> tandems)
	{
		// The items are materialised once, so the same item IDs feed both the order and the
		// schedule.
		var tandemOrderItems = tandems.Select(f => f.GetTandemWalkIn()).ToArray();

		return new BatchCommand(
			new BC.Billing.Order.Command.SubmitOrder(
				orderID,
				new OrderInfo(contact.ToOrderContact(Projection<BC.Webshop.Config.ConfigProjection>.Instance.EmailConfig.OptOutOfSms()))
				{
					PointOfSale = PointOfSale.Kiosk,
					OrderType = OrderType.Regular,
				},
				tandemOrderItems,
				10,
				Projection<VoucherCodeProvider>.Instance),

			new BC.Location.Command.ScheduleOrderItems(
				BC.Location.Location.DefaultLocation,
				tandemOrderItems.Select(item => new ScheduledOrderItem(
					item.OrderItemID,
					orderID,
					appointment,
					SchedulingType.Other,
					BC.Location.Location.DefaultLocation)).ToArray()),

			new BC.Billing.Order.Command.RequestInvoice(orderID)
		);
	}
}
