/*
 * Half-sheet controller whose booking list comes from webshop orders. RenderOrders shows today's
 * occupied time slots at the default location. While a search is active, it also shows unredeemed
 * vouchers, unscheduled tickets and, on request, tickets dated in the past or future. Order items
 * are grouped per order, and clicking a selectable item hands it to the entry form currently
 * waiting for a booking, then clears the search. Today is re-read on each RenderOrders call and
 * shared by all helpers during that render.
 */
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using static ACL.MUI.Components.PopperComponent;
using ACL.MUI.Components.Search;
using static ACL.MUI.DOM;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI;
using ACL.UI.React;
using BC;
using BC.Billing.Order;
using BC.Location;
using BC.Manifest;
using BC.Manifest.HalfSheet;
using BC.Manifest.HalfSheet.Command;
using BC.Manifest.Person;
using BC.Manifest.SchoolTandem;
using BC.OrderItems;
using BC.Person;
using BC.Webshop;
using MainApp.Controller;
using static MainApp.Manifest.Controller.Backend.ManifestView.TeamJumpEdit;
using MainApp.Manifest.Controller.Backend.PersonView;
using Newtonsoft.Json;
using System;
using System.Linq;
using ManifestConfig = BC.Manifest.Config;

namespace MainApp.Manifest.Controller.Backend.HalfSheetView;

class WebshopHalfSheetController : HalfSheetController<WebshopHalfSheetForm>
{
    protected override WebshopHalfSheetForm NewForm() => new();
    protected override WebshopHalfSheetForm NewForm(AggregateID<HalfSheet> halfSheetID,
        HalfsheetInfo halfSheetInfo) => new(halfSheetID, halfSheetInfo);

    protected override VNode? RenderGoToCheckoutIfUnpaidButton(HalfSheetEntry halfSheetEntry)
    {
        // Only half sheets linked to a webshop order can show the checkout button.
        if (halfSheetEntry.HalfSheet is not IOrderLinkedHalfSheetInfo orderLinked
            || orderLinked.OrderLink is not WebshopOrderLink orderLink) return null;
        // An order item missing from the projection counts as unpaid, so the button still appears.
        var isPaid = Projection<OrderProjection>.Instance[orderLink.OrderItemID]?.IsPaidFully == true;
        if (isPaid) return null;
        return DOM.IconButton("fas fa-cash-register",
            () => Session.Instance.BackendController.GoToTandemCheckout(orderLink.OrderID, orderLink.OrderItemID),
            BasicStyles.DangerText
        );
    }

    /// <summary>
    /// Cached so every helper in one render compares against the same date. It is refreshed at the
    /// start of RenderOrders.
    /// </summary>
    private DateOnly Today = Time.Today;

    protected override VNode? RenderOrders()
    {
        Today = Time.Today;
        return DOM.Col(HalfSheetStyles.ScrollableColContainer,
            DOM.H2(T.Bookings),
            DOM.SearchInput(T.Search, OrderSearch.Query, s => OrderSearch = s, BasicStyles.W15C),
            OrderSearch.IsEmpty ? null : DOM.Fragment(
                ShowPastOrders.Render(Translation.PastAppointments),
                ShowFutureOrders.Render(Translation.FutureAppointments)
            ),
            DOM.Col(HalfSheetStyles.ScrollableCol & BasicStyles.SectionWithoutMargin,
                RenderScheduledOrders(),
                RenderUnscheduledOrders()
            )
        );
    }

    VNode? RenderScheduledOrders()
    {
        // Yields nothing when the default location or today's schedule is missing. Only slots with
        // bookings are listed, ordered by start time.
        return DOM.Fragment(Projection<LocationProjection>.Instance[Location.DefaultLocation]?[Today]?.AllTimeSlots
            .Where(s => s.UsedCapacity > 0)
            .OrderBy(s => s.StartTime).Select(RenderSlot)
        );
    }

    VNode? RenderSlot(SlotEntry slot)
    {
        // Items missing from the projection are dropped. An item stays if the search matches
        // either its order or the item itself. RenderOrder then drops whole orders whose items are
        // all taken.
        var items = slot.OrderItems
            .Select(id => Projection<OrderProjection>.Instance[id])
            .WhereNotNull()
            .Where(i => OrderSearch.Matches(i.GetOrderEntry()) || OrderSearch.Matches(i))
            .GroupBy(i => i.OrderID)
            .Select(RenderOrder)
            .WhereNotNull()
            .ToArray();
        // A slot whose items were all filtered out gets no heading at all.
        if (items.Length == 0) return null;
        return DOM.Div(
            DOM.H3(slot.StartDateTime.ToShortDatePattern()),
            DOM.Fragment(items)
        );
    }

    bool IsSelectable(OrderItemEntry item)
    {
        // The booking that the current assignee form started with stays selectable, so the form
        // can pick it again. Any other item is selectable only if no half sheet already references
        // its order link.
        var bookedElsewhere = CurrentEdit?.CurrentBookingAssignee is WebshopHalfSheetEntryForm whsef
            && whsef.InitialBooking?.OrderItem.OrderItemID == item.OrderItem.OrderItemID;
        if (bookedElsewhere) return true;

        return Projection<HalfSheetProjection>.Instance[new WebshopOrderLink(item.OrderID, item.OrderItem.OrderItemID)]
            == null;
    }

    VNode? RenderUnscheduledOrders()
    {
        // Unscheduled and off-day items are listed only while a search is entered.
        if (OrderSearch.IsEmpty) return null;
        var items = Projection<OrderProjection>.Instance
            .Where(o => !o.IsCanceled)
            .SelectMany(o => o.OrderItems).Where(entry =>
            {
                // Vouchers count as open until they are redeemed. Other item types except tandem
                // tickets are excluded.
                if (entry.OrderItem is TandemVoucherOrderItem voucher)
                    return voucher.VoucherInfo.Redemption == default; //is not scheduled

                if (entry.OrderItem is not TandemTicketOrderItem booking) return false; //is not booking
                // A ticket without location info or without an appointment is treated as
                // unscheduled.
                var info = Projection<LocationProjection>.Instance[booking.OrderItemID]?.Info;
                if (info == null || info.Appointment == default) return true; //not scheduled 
                if (ShowPastOrders.Value && info.Appointment.Date < Today) return true; //past appointment
                if (ShowFutureOrders.Value && info.Appointment.Date > Today) return true; //future appointment
                return false; //upcoming appointment, should me scheduled before today
            }).Where(i => OrderSearch.Matches(i.GetOrderEntry()) || OrderSearch.Matches(i))
            .GroupBy(i => i.OrderID)
            .Select(RenderOrder).WhereNotNull()
            .ToArray(SearchResultsCount, out var tooManyResults);
        if (items.Length == 0) return null;
        return DOM.Div(
            DOM.H3($"{Translation.SearchResults} ({items.Length})"),
            DOM.Fragment(items),
            !tooManyResults ? null : DOM.Button(Tr.ShowMore, ButtonType.Contained,
                () => SearchResultsCount += 25,
                size: Size.Small)
        );
    }

    VNode? RenderOrder(IGrouping<AggregateID<BC.Billing.Order.Order>, OrderItemEntry> items)
    {
        // Orders where every item is already used are hidden completely.
        if (items.All(i => !IsSelectable(i))) return null;
        var order = Projection<OrderProjection>.Instance[items.Key];
        return DOM.Div(BasicStyles.CardChild & Styles.W100,
            RenderContact(order?.Order.Contact, order?.Submitted.ToTimeZoneDate().ToShortDateString()),
            DOM.Fragment(items.Select(RenderOrderItem))
        );
    }

    VNode? RenderOrderItem(OrderItemEntry item)
    {
        var tjoi = item.OrderItem as BaseTandemOrderItem;
        var ti = tjoi?.TandemInfo;
        // Items without an appointment get the default date, so no date label is shown. A label
        // appears only for appointments on a day other than today.
        var date = Projection<LocationProjection>.Instance[item.OrderItem.OrderItemID]?.Info.Appointment ?? default(LocalDateTime);
        // Taken items get the used-booking style. Items already selected in the current edit also
        // get the selected marker.
        return DOM.Row((IsSelectable(item) ? BasicStyles.SelectableCardSubChild : BasicStyles.CardSubChild & HalfSheetStyles.UsedBooking)
            & (CurrentEdit.SelectedOrderItemIDs
                .Select(l => (l as WebshopOrderLink)?.OrderItemID ?? default)
                .Contains(item.OrderItem.OrderItemID) ? MarkerStyles.Selected : null),
            () =>
            {
                // Clicks on an item that is already selected, or on one that is not selectable, do
                // nothing.
                if (CurrentEdit.SelectedOrderItemIDs.Select(l => (l as WebshopOrderLink)?.OrderItemID ?? default)
                        .Contains(item.OrderItem.OrderItemID)) return;
                if (IsSelectable(item)) SelectOrderItem(item);
            },
            DOM.Col(
                (date != default && date.Date != Today) ? DOM.Text(date.ToShortDatePattern(), BasicStyles.FontBold) : null,
                RenderContact((tjoi)?.Contact),
                DOM.Text(tjoi?.Text, BasicStyles.W60),
                DOM.Text(tjoi?.TandemInfo.CameraPackage.PackageName, BasicStyles.W60)),
            DOM.Icon("fas fa-dollar-sign",
                Projection<OrderProjection>.Instance[item.OrderItem.OrderItemID]?.IsPaidFully == true
                    ? BasicStyles.SuccessText
                    : BasicStyles.DangerText)
        );
    }

    void SelectOrderItem(OrderItemEntry item)
    {
        var assignee = CurrentEdit.CurrentBookingAssignee;
        // Only webshop entry forms receive the booking. The assignee is cleared and the search is
        // reset either way, which also hides the unscheduled list.
        if (assignee is WebshopHalfSheetEntryForm whsef) whsef.Booking = item;
        CurrentEdit.CurrentBookingAssignee = null;
        OrderSearch = SearchQuery.Empty;
    }

    VNode? RenderContact(ContactInfo? contact, string? date = null)
    {
        // A missing contact renders nothing. The date is shown right-aligned only when it is
        // passed in.
        if (contact == null) return null;
        return DOM.Fragment(
            DOM.Row(Styles.WFull & Styles.GapX1,
                DOM.Text(contact.FirstName), DOM.Text(contact.LastName),
                date == null ? null : DOM.Text(date, Styles.TextSm & Styles.TextGray400 & Styles.MLAuto & Styles.Shrink0)
            ),
            DOM.Text(contact.EMail)
        );
    }

    VNode? RenderAltitude(ACL.Units.Altitude altitude)
    {
        // The altitude is formatted in the configured default unit, followed by that unit's label.
        var unit = Projection<ManifestConfig.ConfigProjection>.Instance.ManifestConfig.DefaultAltitudeUnit;
        return DOM.Text($"{altitude.ToString(unit)} {unit.I()}");
    }

    private SearchQuery OrderSearch = SearchQuery.Empty;
    /// <summary>
    /// Starting cap for search results, raised in steps of 25 by Show more.
    /// </summary>
    private int SearchResultsCount = 50;
    /// <summary>
    /// Both toggles start off and are only rendered while a search is active.
    /// </summary>
    private readonly BoolEditField ShowPastOrders = new(() => false);
    private readonly BoolEditField ShowFutureOrders = new(() => false);
}
