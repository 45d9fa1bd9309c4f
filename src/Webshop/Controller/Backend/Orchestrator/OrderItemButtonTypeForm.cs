/*
 * Defines a form with one editable order-item type field, whose EditField is given a lambda
 * returning Tandem.
 */
using ACL.MUI.Form;

namespace MainApp.Webshop.Controller.Backend.Orchestrator
{
    public class OrderItemButtonTypeForm : Form
    {
        public EditField<OrderForm.OrderItemType> OrderItemButtonType { get; } = new(() => OrderForm.OrderItemType.Tandem, null, null);

        public OrderItemButtonTypeForm()
            : base(false)
        { }
    }
}
