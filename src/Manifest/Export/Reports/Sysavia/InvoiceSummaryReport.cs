/*
 * Builds an HTML summary of orders over a date range. For each date the filter yields, orders come
 * from the order projection, are grouped by item text, and each group becomes a row of summed
 * quantity, tax and gross. Layout uses only inline styles.
 */
using System.Linq;
using ACL.CSS;
using ACL.MUI;
using ACL.UI.React;
using BC;
using BC.Billing.Order;
using ACL.ES;

namespace MainApp.Manifest.Export.Reports.Sysavia;

internal class InvoiceSummaryReport(DateFilter dateRange) : HtmlPrinter
{
    private DateFilter df = dateRange;
    protected override string GetFileName() => "Invoice_Summary.html";
    
    private VNode Row(params VNode[] nodes) => DOM.Div(nodes).WithCustomStyle("display: flex; flex-direction: row;");

    /// <summary>
    /// Items that are not IQuantityOrderItem count as 1, and items that are not IValueOrderItem add
    /// 0 to tax and gross. Quantities 3 plus one plain item under the same text give "4x". The 6rem
    /// header quantity column matches the 5rem cell plus its 1rem right margin.
    /// </summary>
    protected override VNode Render() =>
        DOM.Div(
            DOM.Text($"{T.From} {df.FilterFrom.Value} {T.To_TIME} {df.FilterTo.Value}"),
            DOM.Div(
                DOM.Text("qty").WithCustomStyle("width: 6rem;"),
                DOM.Text("name").WithCustomStyle("width: 20rem;"),
                DOM.Text("tax").WithCustomStyle("width: 5rem;"),
                DOM.Text("gross").WithCustomStyle("width: 5rem;")
            ).WithCustomStyle("display: flex; flex-direction: row; font-weight: bold;"),
            DOM.Div(df.GetDatesInRange()
                .SelectMany(d => Projection<OrderProjection>.Instance[d])
                .GroupBy(o => o.OrderItem.Text.ToString())
                .Select(g => Row(
                    DOM.Text($"{g.Sum((OrderItemEntry o) => o.OrderItem is IQuantityOrderItem quantityOrderItem ? quantityOrderItem.QuantityInfo.Quantity : 1)}x")
                        .WithCustomStyle("width: 5rem; text-align: end; margin-right: 1rem;"),
                    DOM.Text(g.Key).WithCustomStyle("width: 20rem;"),
                    DOM.Text(g.Sum((OrderItemEntry o) => o.OrderItem is IValueOrderItem valueOrderItem ? valueOrderItem.ValueInfo.Amount.VatAmount : 0).ToCurrencyString()).WithCustomStyle("width: 5rem; text-align: end;"),
                    DOM.Text(g.Sum((OrderItemEntry o) => o.OrderItem is IValueOrderItem valueOrderItem ? valueOrderItem.ValueInfo.Amount.GrossAmount : 0).ToCurrencyString()).WithCustomStyle("width: 5rem; text-align: end;")
                ))
            )
        );

    /// <summary>
    /// No stylesheet rules are needed because every style is set inline.
    /// </summary>
    protected override Rule[] GetRules() =>
    [
    ];
}
