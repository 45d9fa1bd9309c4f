/*
 * Builds a summary of webshop sales for a date range. It collects the order item entries of each
 * day, keeping only money vouchers, tandems and AffJump items, and groups them under a display
 * title. It then renders one row per title with counts by point of sale. StartDate defaults to the
 * first day of the current week by the configured first weekday, and EndDate defaults to six days
 * after StartDate. RenderHeader hands both fields to the header so the range can be changed, and
 * Render reads their current values on every call.
 */
using System.Linq;
using MainApp.Webshop.Controller.Backend.Orchestrator;
using ACL.ES;
using ACL.MUI.Form;
using ACL.MUI;
using ACL.Sys;
using ACL.UI.React;
using static ACL.MUI.DOM;
using BC.Billing.Order;
using BC.Location;
using BC.OrderItems;
using BC.Webshop.Config;

namespace MainApp.Webshop.Controller.Backend;

public class StatisticController
{
    private readonly DateEditField StartDate;
    private readonly DateEditField EndDate;

    public StatisticController()
    {
        var today = Time.Today;
        // The first tuple element is the number of days to step back from today, so an index of 2
        // puts StartDate two days before today.
        var (indexInWeek, _) = Tools.GetDayIndexInWeek(today.DayOfWeek, Projection<ConfigProjection>.Instance.UiConfig.FirstDayInWeek); 
        StartDate     = new DateEditField(() => today.AddDays(-indexInWeek));
        EndDate       = new DateEditField(() => StartDate.Value.AddDays(6));
    }

    public VNode Render()
    {
        var entries = GetTickets();
        // Entries whose titles are equal are merged into one row, and the rows are ordered by
        // their title string.
        var groupedEntries = entries
                            .GroupBy(GetStatisticTitle)
                            .OrderBy(o => o.Key);
        return Div(Fragment(groupedEntries.Select(RenderGroup)));
    }

    /// <summary>
    /// Voucher titles use the gross amount with no decimals, so every voucher worth 50 is counted
    /// under "Wertgutschein 50". AffJump items and any other items fall back to their own text.
    /// </summary>
    private string GetStatisticTitle(OrderItemEntry entry)
    {
        return entry.OrderItem switch {
            MoneyVoucherOrderItem mvOrderItem => $"Wertgutschein {mvOrderItem.ValueInfo.Amount.GrossAmount:N0}",
            BaseTandemOrderItem   tandem      => GetTandemTitle(tandem),
            _                                 => entry.OrderItem.Text,
        };
    }

    private static string GetTandemTitle(BaseTandemOrderItem tandem)
    {
        // For this customer, matching texts are handled before the voucher and altitude rule:
        // "black" items keep their own title, and any "valentin" item is pooled as
        // "Valentinsspecial".
        if (Application.Instance.Customer == Customers.TakeOff)
        {
            if (tandem.Text.ToString().Contains("black", StringComparison.OrdinalIgnoreCase)) return tandem.Text;
            if (tandem.Text.ToString().Contains("valentin", StringComparison.OrdinalIgnoreCase)) return "Valentinsspecial";
        }
        // A missing location entry counts as a voucher, the same as HasAppointment being false.
        var isVoucher = Projection<LocationProjection>.Instance[tandem.OrderItemID]?.HasAppointment != true;
        var type      = isVoucher ? BC.Webshop.Translation.TandemVoucher : BC.Webshop.Translation.Tandem;
        return $"{type} {tandem.TandemInfo.Altitude.Value:N0}";
    }

    internal VNode RenderHeader() => HeaderController.Render(StartDate, HeaderRange.Week, end: EndDate);

    private IEnumerable<OrderItemEntry> GetTickets()
    {
        // A reversed range yields no entries, so Render shows nothing rather than looping.
        if (StartDate.Value > EndDate.Value) yield break;

        // Both ends are inclusive, so the default range covers seven days.
        for (var date = StartDate.Value; date <= EndDate.Value; date = date.AddDays(1))
        {
            var entries = Projection <OrderProjection>.Instance[date]
                                                        .Where(w => w.OrderItem switch {
                                                                        MoneyVoucherOrderItem => true,
                                                                        BaseTandemOrderItem   => true,
                                                                        AffJumpOrderItem => true,
                                                                        _                     => false,
                                                                    });

            foreach (var entry in entries)
                yield return entry;
        }

    }

    private static VNode? RenderGroup(IGrouping<string, OrderItemEntry> @group)
    {

        var viaUi = @group.Count(o => o.InitialPointOfSale == PointOfSale.SelfServicePortal);
        var viaBackoffice = @group.Count(o => o.InitialPointOfSale == PointOfSale.Backoffice);
        // Entries sold through any other point of sale end up in this remainder.
        var unassigned = @group.Count() - viaUi - viaBackoffice;
        // Groups with an empty title produce no row.
        if (string.IsNullOrEmpty(@group.Key)) return null;


        return Row(Orchestrator.OrderStyles.StatisticWrapper,
                    Text($"{@group.Key}:", Orchestrator.OrderStyles.StatisticTitle),
                    Text($"Backend: {viaBackoffice}", Orchestrator.OrderStyles.StatisticQuantity),
                    Text($"Frontend: {viaUi}", Orchestrator.OrderStyles.StatisticQuantity),
                    unassigned <= 0 ? null
                                    : Text($"Unassigned: {unassigned}", Orchestrator.OrderStyles.StatisticQuantity),
                    Text($"Gesamt: {@group.Count()}", Orchestrator.OrderStyles.StatisticQuantity));
    }
}
