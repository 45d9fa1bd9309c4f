using ACL.ES;
using BC.Billing.Order;
using BC.Billing.Order.Command;

namespace MainApp.Billing.Controller
{
  /// <summary>How a checkout gets the order it takes payment for: it submits a new one, or the order exists already.</summary>
  public abstract class OrderCreationStrategy
  {
    /// <summary>
    /// Subclasses set this; callers only read it through OrderID.
    /// </summary>
    protected AggregateID<Order> _OrderID;

    public AggregateID<Order> OrderID => _OrderID;

    /// <summary>The command that submits the order, none when the order exists already.</summary>
    public virtual SubmitOrder GetOrderCommand() => null;

    /// <summary>The items the payment is for.</summary>
    public abstract AggregateID<OrderItem>[] PayableOrderItems { get; }
  }
}
