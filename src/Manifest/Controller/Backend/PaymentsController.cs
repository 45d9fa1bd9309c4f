/*
 * Supplies the manifest backend's own pieces to the shared payments controller: how amounts are
 * formatted, which customer name is shown for an order, and a date filter that works one day at a
 * time.
 */
using ACL.ES;
using BC.Billing.Order;
using BC.Manifest.Person;
using BC.OrderItems;
using MainApp.Billing.Controller;

namespace MainApp.Manifest.Controller.Backend;

class PaymentsController : BasePaymentsController
{
    protected override string RenderCurrency(decimal value) => value.ToCurrencyString();

    protected override string GetOrderPersonName(AggregateID<Order> orderID)
    {
        var order = Projection<OrderProjection>.Instance[orderID]!.Order;
        var roei = order.ExtraInfo as RegisteredPersonExtraOrderInfo;
        // The name comes from the order's registered customer; the result is null when that person
        // is no longer in the person projection.
        return Projection<PersonProjection>.Instance[roei!.Customer!.Value]?.NickLastNameOrganization;
    }

    protected override IDateFilter DateFilter { get; } = new Export.DateFilter(Export.DateFilter.RangeMode.Day);
}
