/*
 * Renders a printable one-day schedule, either tandem jumps per time slot or courses per order,
 * chosen by viewType. RenderHeader changes the shared Date field and the type. Render reads
 * Date.Value and viewType on every call, so the next render shows the new choice. Tandem data
 * comes from TandemBookingView for the date and the selected location, and course data comes from
 * CourseProjection for the date. Both views look up orders in OrderProjection for contact name and
 * phone; tandem cards also list comments and item remarks.
 */
using System.Runtime.CompilerServices;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Components;
using static ACL.MUI.DOM;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.Manager;
using ACL.UI.React;
using BC.Billing.Order;
using BC.Location;
using BC.OrderItems;
using BC.Webshop;
using BC.Webshop.Course;

namespace MainApp.Webshop.Controller.Backend.Orchestrator;

public class PrintableDayView
{
    private readonly DateEditField Date;
    private readonly LocationSelectionModule Locations;
    private readonly LocationSelectionModule Tunnels;

    /// <summary>
    /// Not readonly because the type buttons in TypeSelection overwrite it.
    /// </summary>
    private Type viewType;

    public PrintableDayView(Type dayViewType, DateOnly? date = null)
    {
        viewType = dayViewType;

        // The lambda captures the optional constructor date; without one the field falls back to
        // Time.Today.
        Date = new DateEditField(() => date ?? Time.Today);
        Locations = new LocationSelectionModule(ScheduleType.Default);
        Tunnels = new LocationSelectionModule(ScheduleType.WaterTunnel);
    }

    public VNode? Render()
    {
        return viewType switch
        {
            Type.Tandem => RenderTandems(),
            Type.Course => RenderCourses(),
            _ => null
        };
    }

    #region Views

    /// <summary>
    /// Each arrow button shifts Date.Value by exactly one day in either direction.
    /// </summary>
    public VNode RenderHeader() =>
        Row(PrintStyles.DateRow,
            Button(Translation.PreviousDayWithSymbol, onClick: () => Date.Value = Date.Value.AddDays(-1)),
            Date.Render(Translation.Date, BasicStyles.W11C),
            Button(Translation.NextDayWithSymbol, onClick: () => Date.Value = Date.Value.AddDays(1)),
            TypeSelection());

    private VNode TypeSelection()
    {
        // Shows one clickable text per Type enum value; the current one gets the Selected marker,
        // and clicking sets viewType.
        return Row(OrderStyles.CheckBoxReplacementContainer, Enum.GetValues<Type>()
            .Select(type => Text(type.ToString(),
                OrderStyles.CheckBoxReplacement & (viewType == type ? MarkerStyles.Selected : null),
                () => viewType = type)));
    }


    #endregion

    #region Course

    private VNode? RenderCourses()
    {
        var courses = Projection<CourseProjection>.Instance[Date.Value];

        return Div(PrintStyles.TandemDayContainer,
            Row(PrintStyles.ContainerRow,
                courses?.Select(RenderCourse)));
    }

    private VNode? RenderCourse(CourseProjection.CourseEntry? entry)
    {
        // Groups the course's (order, item) pairs by order ID so each order gets one card; for
        // example, three items of one order become one card with three circles.
        return Div(entry?.Orders
                .GroupBy(g => g.OrderID)
                .Select(RenderOrder));
    }

    private VNode? RenderOrder(IGrouping<AggregateID<Order>, (AggregateID<Order> order, AggregateID<OrderItem> item)> group)
    {
        var orderEntry = Projection<OrderProjection>.Instance[group.Key];

        var contactInfo = orderEntry?.Order.Contact;
        // Only the number of items matters below: one altitude circle is drawn per item of the
        // order.
        var items = group.Select(s => Projection<OrderProjection>.Instance[s.item])
            .ToArray() ?? [];

        return
            Row(PrintStyles.OrderCard,
                Col(
                    Fragment(items.Select(_ => Div(PrintStyles.Circle & PrintStyles.Altitude)))),
                Col(
                    Text(contactInfo?.FirstName),
                    Text(contactInfo?.LastName),
                    Text(contactInfo?.Phone1)
                    ));
    }

    #endregion

    #region Tandems

    public VNode? RenderTandems()
    {
        // When SingleLocationOrDefault yields null, a new AggregateID is used as the lookup key.
        var locationID = Locations.SingleLocationOrDefault?.LocationID ?? new AggregateID<Location>();
        var viewData = TandemBookingView.Instance[Date.Value, locationID];

        return Div(PrintStyles.TandemDayContainer,
            Row(PrintStyles.ContainerRow,
                viewData?.Slots?.Select(RenderDaySlotCard)));
    }

    private static VNode? RenderDaySlotCard(TandemBookingView.UITimeSlot slot)
    {
        // Slots that are default or need no capacity produce no card at all.
        if (slot.IsDefault || slot.RequiredCapacity == 0) return null;

        return Col(PrintStyles.TimeSlotCard,
            Text(slot.Time.ToShortTimeString(), PrintStyles.TimeSlotTime),
            RenderDayTimeSlot(slot));
    }

    private static VNode? RenderDayTimeSlot(TandemBookingView.UITimeSlot slot)
    {
        // Negative availability is clamped to zero so the array length cannot be negative; for
        // example, Available -2 gives an empty array and Available 3 gives three null entries.
        var available = slot.Available < 0 ? 0 : slot.Available;

        var appointments = new OrderItemEntry[available];
        appointments.Initialize();

        if (slot.IsDefault) return null;
        // Booked cards come first; if seats remain, a filler card with blank names holds the null
        // entries, which RenderDayAppointment draws as empty circles.
        return Div(
            Fragment(slot.OrderCards.Select(s => RenderDayOrderCard(s))),
            slot.Available <= 0 ? null : RenderDayOrderCard(
                new TandemBookingView.OrderCard("", "", appointments))
        );
    }

    private static VNode? RenderDayOrderCard(TandemBookingView.OrderCard item)
    {
        // The order is taken from the first appointment; when that is null, as on the filler card,
        // a new AggregateID is used instead.
        var orderID = item.Appointments.FirstOrDefault()?.OrderID ?? new AggregateID<Order>();
        var orderProjectionEntry = Projection<OrderProjection>.Instance[orderID];
        var telephone = orderProjectionEntry?.Order.Contact.Phone1;
        var comments = GetRemarks(item);

        return
            Row(PrintStyles.OrderCard,
                Col(
                    Fragment(RenderAppointments(item?.Appointments))),
                Col(
                    Text(item?.FirstName),
                    Text(item?.LastName),
                    Text(telephone),
                    Fragment(comments.Select(s => ExpandableTextComponent.Use(s, PrintStyles.Remark)))
                    ));
    }

    /// <summary>
    /// Builds the remark list for the first appointment's order: its comments in the order
    /// GetOrderedCommentsByID returns them, then the item remarks.
    /// </summary>
    private static string[] GetRemarks(TandemBookingView.OrderCard? item)
    {
        var orderID = item?.Appointments.FirstOrDefault()?.OrderID ?? new AggregateID<Order>();
        var orderEntry = Projection<OrderProjection>.Instance[orderID];
        var comments = Projection<OrderProjection>.Instance.GetOrderedCommentsByID(orderID)
            .Select(s => s.Message);

        var itemRemarks = GetItemRemarks(item?.Appointments) ?? Enumerable.Empty<string>();
        return comments.Concat(itemRemarks).ToArray()!;
    }

    // Remarks werden zu letzt angezeigt
    internal static IEnumerable<string> GetItemRemarks(OrderItemEntry[]? items)
    {
        // A null array yields nothing; null entries and null remarks are skipped.
        foreach (var s in items?.Select(s => s?.OrderItem.Remarks).ToArray() ?? [])
        {
            if (s is not null) yield return s;
        }
    }

    private static IEnumerable<VNode> RenderAppointments(OrderItemEntry[]? appointments)
    {
        if (appointments is null) yield break;
        var firstEmptySlotIndex = Array.IndexOf(appointments, appointments.FirstOrDefault(f => f?.OrderItem is null));

        for (var index = 0; index < appointments.Length; index++)
            yield return RenderDayAppointment(appointments[index]);
    }

    private static VNode RenderDayAppointment(OrderItemEntry? orderItemEntry)
    {
        // A null entry and an entry without an order item both render as an empty circle.
        if (orderItemEntry?.OrderItem is null)
            return Div(PrintStyles.Circle & PrintStyles.Empty);
                    
        return Row(PrintStyles.TandemItemCard,
            CustomerContent(orderItemEntry));
    }

    private static VNode? CustomerContent(OrderItemEntry orderItemEntry)
    {
        // Standard altitude uses the Altitude style; any other jump uses LowAltitude.
        var jumpInfo = TandemBookingView.GetJumpInfo(orderItemEntry?.OrderItem as BaseTandemOrderItem);
        var style = jumpInfo.IsStandardAltitude
            ? PrintStyles.Altitude
            : PrintStyles.LowAltitude;

        // Customers other than TakeOff get one circle with the camera letter, or empty text when
        // it is null; TakeOff gets a second circle for the outside camera.
        if (Application<Application>.Instance.Customer != Customers.TakeOff)
            return Div(PrintStyles.Circle & style,
                Text(jumpInfo.UICameraDisplayLetter ?? "", PrintStyles.TextInCircle));

        var outsideCamCss = jumpInfo.HasOutsideCam ? PrintStyles.OutsideCam : null;

        // The second circle is rendered even without an outside cam, then without the OutsideCam
        // style and with empty text.
        return Fragment(
            Div(PrintStyles.Circle & style,
                Text(jumpInfo.TakeOffHandCamDisplayString, PrintStyles.TextInCircle)),
            Div(PrintStyles.Circle & outsideCamCss,
                Text(jumpInfo.HasOutsideCam ? jumpInfo.TakeOffOutsideCamDisplayString : "", PrintStyles.TextInCircle)));
    }

    #endregion
}
