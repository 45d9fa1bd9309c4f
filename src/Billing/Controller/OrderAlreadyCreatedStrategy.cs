/*
 * Supplies an existing order whose ID is fixed at construction, while the payable items are
 * fetched anew from the optional delegate on every read.
 */
using ACL.ES;
using System;
using System.Collections.Generic;
using System.Linq;
using BC.Billing.Order;

namespace MainApp.Billing.Controller
{
  public class OrderAlreadyCreatedStrategy : OrderCreationStrategy
  {
    public OrderAlreadyCreatedStrategy(AggregateID<Order> orderID, Func<IEnumerable<AggregateID<OrderItem>>> getPayableOrderItems = null)
    {
      _OrderID = orderID;
      GetPayableOrderItems = getPayableOrderItems;
    }

    private readonly Func<IEnumerable<AggregateID<OrderItem>>> GetPayableOrderItems;

    /// <summary>
    /// Null when no delegate was given.
    /// </summary>
    public override AggregateID<OrderItem>[] PayableOrderItems => GetPayableOrderItems?.Invoke().ToArray();
  }
}
