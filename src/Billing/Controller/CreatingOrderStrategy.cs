/*
 * Supplies the order for a checkout that must still create it. Each call to GetOrderCommand builds
 * a fresh submit command from the given factory and records that command's order ID and item IDs.
 */
using ACL.ES;
using System;
using System.Linq;
using BC.Billing.Order;
using BC.Billing.Order.Command;

namespace MainApp.Billing.Controller
{
  public class CreatingOrderStrategy : OrderCreationStrategy
  {
    private readonly Func<SubmitOrder> _GetOrderCommand;
    private AggregateID<OrderItem>[] _PayableOrderItems;

    public CreatingOrderStrategy(Func<SubmitOrder> getOrderCommand)
    {
      _GetOrderCommand = getOrderCommand;
    }

    public override SubmitOrder GetOrderCommand()
    {
      var cmd = _GetOrderCommand();
      _OrderID = cmd.ID;
      _PayableOrderItems = cmd.OrderItems.Select(i => i.OrderItemID).ToArray();
      return cmd;
    }

    /// <summary>
    /// Null until GetOrderCommand has run.
    /// </summary>
    public override AggregateID<OrderItem>[] PayableOrderItems => _PayableOrderItems;
  }
}
