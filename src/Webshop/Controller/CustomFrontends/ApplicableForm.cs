/*
 * Turns a filled-in webshop checkout form into one batch of order, scheduling, invoice and payment
 * commands. Concrete forms derive from ApplicableForm and supply the person, contact, cart items
 * and total. The base class adds the payment-method selection and the shipping choice.
 * CommandFactory.Apply first writes the form's input into its fields and validates it, then builds
 * the order items, sums their amounts and collects the commands. It returns a CommandAction whose
 * success callback starts the payment and clears the cart.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ACL.MQ;
using ACL.MUI;
using ACL.Sys;
using ACL.UI.React;
using ACL.MUI.Form;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.Billing.Payment;
using BC.Billing.Payment.Command;
using ACL.ES;
using BC.Location;
using BC.Webshop.Course;
using BC.Webshop.Course.Command;
using BC.Location.Command;
using BC.Person;
using BC.Webshop.Config;

namespace MainApp.Webshop.Controller.CustomFrontends
{
    public abstract class ApplicableForm : Form, IApplicable
    {
        public abstract AggregateID<Person> PersonID { get; }        
        public abstract EditField<string> Remark { get; }
        public abstract IContactForm Contact { get; }
        public abstract bool UseDeposit { get; }
        public BaseBooking.ShopType Type { get; }
        /// <summary>
        /// When a subclass sets this to false, the success callback skips starting the payment, but
        /// RequestPayment is still part of the batch.
        /// </summary>
        public virtual bool StartEnginePayment { get; protected set; } = true;
        public abstract IEnumerable<CartItemBase> GetCartItems();
        public abstract decimal GetTotalAmount();        

        public FrontendForms.PaymentSelectionForm PaymentSelectionForm { get; } = new();
        public EnginePaymentHandlingType PaymentHandlingType => PaymentSelectionForm.PaymentHandling.Value;
        /// <summary>
        /// Defaults to Dispatch, so no shipping fee is added unless the user picks Shipping.
        /// </summary>
        public EditField<ShippingMethod> ShippingMethodField { get; } = new(() => ShippingMethod.Dispatch);
        public ShippingMethod ShippingMethodType => ShippingMethodField.Value;
        public abstract FrontendForms.PriceAdjustingItemsForm PriceAdjustingItemsForm { get; }

        protected ApplicableForm(BaseBooking.ShopType type) : base(hideErrors: false) => Type = type;

        public abstract void Refresh();
        /// <summary>
        /// Called from the success callback in CommandFactory.Apply, after any payment has been
        /// started.
        /// </summary>
        public virtual void ClearCart()
        {
            Reset();
        }

        /// <summary>
        /// Yields at most one item. It yields a shipping line priced gross at the configured fee
        /// only when Shipping is selected, and nothing for Dispatch.
        /// </summary>
        public IEnumerable<OrderItem> GetAdditionalItems()
        {
            if (ShippingMethodType == ShippingMethod.Shipping)
            {
                var fee = Projection<ConfigProjection>.Instance.UiFrontendConfig.MiscellaneousSettings.ShippingFee;
                yield return new ShippingOrderItem(AggregateID<OrderItem>.Create(),
                    BC.Webshop.Translation.Shipping.ToLocalizableString(), default,
                    BC.Billing.Invoice.PriceInfo.FromGross(fee), ShippingMethod.Shipping);
            }
        }

        public virtual CommandAction? Apply() => CommandFactory.Apply(this);
        /// <summary>
        /// Explicit implementation so CommandFactory can run Form.ApplyForm through the interface
        /// before it checks HasErrors.
        /// </summary>
        void IApplicable.ApplyForm() => base.ApplyForm();
    }

    public static class CommandFactory
    {
        /// <summary>
        /// Returns null when validation fails, after refreshing the form so it shows the errors;
        /// additionalOnSuccess receives the contact's e-mail address.
        /// </summary>
        public static CommandAction? Apply(IApplicable applicable, Action<string?>? additionalOnSuccess = null) 
        {
            applicable.ApplyForm();
            if (applicable.HasErrors)
            {
                applicable.Refresh();
                return null;
            }

            HashSet<ICommand> commands = new();
            var contact = applicable.Contact.GetContact();
            var orderID = AggregateID<Order>.Create();
            var carts = applicable.GetCartItems().ToArray();
            // Each cart contributes its own order items, followed by the form's additional items
            // such as shipping, with null entries removed.
            var orderItems = carts.SelectMany(s => s.GetOrderItems()).Concat(applicable.GetAdditionalItems()).WhereNotNull().ToArray();

            if (Application.Instance.Customer == Customers.Telmerio)
            {
                // The service fee's quantity comes from ApplyQuantity, applied with the number of
                // order items collected so far.
                var feeItem = new BC.OrderItems.ServiceFeeItem(AggregateID<OrderItem>.Create(), 
                    LocalizableString.T(BC.Webshop.Translation.ServiceFee), default,
                    new ValueInfo(BC.OrderItems.ServiceFeeItem.FixedSinglePrice, false).ApplyQuantity(orderItems.Length, out var feeQuantity), feeQuantity);
                orderItems = orderItems.Append(feeItem).ToArray();
            }
            
            
            // Only IValueOrderItem items count. The deposit is read from the catalog product when
            // it is a JumpProductInfo and is 0 otherwise. With deposits enabled, a tandem ticket
            // with gross 200 and deposit 50 adds 50 to both totals, while another jump item with
            // gross 100 and deposit 30 adds 100 and 30.
            var totalAmount = 0m;
            var totalDepositAmount = 0m;
            foreach (var orderItem in orderItems.Where(w => w is IValueOrderItem))
            {
                var product = Projection<BC.Billing.ProductCatalog.ProductCatalogProjection>.Instance[orderItem.ProductID]?.Product;
                var depositAmount = (product as BC.Products.JumpProductInfo)?.DepositAmount ?? 0;
                totalDepositAmount += applicable.UseDeposit ? depositAmount : 0;

                if (applicable.UseDeposit && orderItem is BC.OrderItems.TandemTicketOrderItem)
                    totalAmount += depositAmount;
                else 
                    totalAmount += (orderItem as IValueOrderItem)?.ValueInfo.Amount.GrossAmount ?? 0;
            }

            int voucherRedemptionDeposit = 10;
            var orderInfo = new OrderInfo(contact,
                BC.OrderItems.RegisteredPersonExtraOrderInfo.FromPersonID(applicable.PersonID))
            {
                PointOfSale = PointOfSale.WebShop,
                Remarks = applicable.Remark.Value
            };

            commands.Add(new SubmitOrder(orderID, orderInfo, orderItems, voucherRedemptionDeposit, Projection<VoucherCodeProvider>.Instance));
            // Multi-tandem cart items are swapped for their individual tandems, so that each
            // tandem is scheduled and gets its voucher message separately.
            var tandemMulti = carts.OfType<MultipleTandemCartItem>();
            if (tandemMulti.Any())
            {
                var singleTandems = tandemMulti.SelectMany(c => c.Tandems);
                carts = carts.Except(tandemMulti).Concat(singleTandems).ToArray();
            }

            var scheduledOrderItems = carts.OfType<ISchedulableCartItem>().Select(ci => ci.GetScheduledOrderItem(orderID, applicable.Type))
                .WhereNotNull().ToArray();
            // Produces one ScheduleOrderItems command per location, holding all scheduled items
            // for that location.
            var scheduleCommands = scheduledOrderItems.OfType<ScheduledOrderItem>().GroupBy(s => s.LocationID)
                .Select(locationGroup => new ScheduleOrderItems(locationGroup.Key, locationGroup.ToArray()));
            foreach (var item in scheduleCommands) commands.Add(item);

            // Each course item is scheduled under a newly created course ID.
            var courseCommands = scheduledOrderItems.OfType<ScheduledCourseItem>().Select(c =>
                new ScheduleCourseOrderItem(AggregateID<Course>.Create(), c));
            foreach (var item in courseCommands) commands.Add(item);

            // Voucher payments are derived from the loop's totalAmount, which counts tandem
            // deposits rather than their full price when deposits are used.
            var additional = applicable.PriceAdjustingItemsForm.GetMoneyVoucherPaymentCommands(totalAmount, orderID);
            foreach (var item in additional) commands.Add(item);

            commands.Add(new RequestInvoice(orderID));

            var remainingAmount = applicable.GetTotalAmount() + orderItems.OfType<BC.OrderItems.ServiceFeeItem>().Sum(fee => fee.ValueInfo.Amount.GrossAmount); // the fee is added to the order here, not to the cart
            var paymentID = AggregateID<BC.Billing.Payment.Payment>.Create();
            var paymentInfo = new EnginePaymentInfo(orderID, remainingAmount, applicable.PaymentHandlingType, totalDepositAmount, default, default);
            // Orders whose remaining amount is zero or negative get no payment request.
            if (remainingAmount > 0) commands.Add(new RequestPayment(paymentID, paymentInfo));

            var tandemCommands = carts.OfType<CartItemBase>().Select(tandem => tandem.GetVoucherMessageCommand(orderID));
            foreach (var c in tandemCommands.WhereNotNull()) commands.Add(c);

            // On failure the error is only written to debug output. On success the payment is
            // started with the order's latest invoice number, which is null if the invoice
            // projection has no entry yet.
            return new CommandAction(new BatchCommand(true, commands.ToArray()),
            e =>
            {
                Debug.WriteLine(e);
            },
            () =>
            {
                additionalOnSuccess?.Invoke(contact.EMail);
                if (applicable.StartEnginePayment && remainingAmount > 0)
                    StartPaymentHelper.StartPayment(paymentID, remainingAmount, contact, applicable.PaymentHandlingType,
                        Projection<BC.Billing.Invoice.InvoiceProjection>.Instance[orderID]?.LatestEntry.Info.Number);
                applicable.ClearCart();
            });
        }
    }
}
