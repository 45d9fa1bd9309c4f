/*
 * Declares what a shop page must expose for its cart to become an order: who orders (person,
 * contact form, remark), whether a deposit is used and how engine payment is handled, the cart
 * items with any additional items and the total, and hooks to apply the form, refresh and empty
 * the cart.
 */
using System.Collections.Generic;
using ACL.ES;
using ACL.MUI.Form;
using BC.Billing.Order;
using BC.Billing.Payment;
using BC.Person;

namespace MainApp.Webshop.Controller.CustomFrontends
{
    /// <summary>A shop page whose cart can be ordered (and paid) by <see cref="CommandFactory.Apply"/>.</summary>
    public interface IApplicable
    {
        AggregateID<Person> PersonID { get; }
        EditField<string> Remark { get; }
        IContactForm Contact { get; }
        bool UseDeposit { get; }
        BaseBooking.ShopType Type { get; }
        bool StartEnginePayment { get; }
        bool HasErrors { get; }
        EnginePaymentHandlingType PaymentHandlingType { get; }
        FrontendForms.PriceAdjustingItemsForm PriceAdjustingItemsForm { get; }
        IEnumerable<CartItemBase> GetCartItems();
        IEnumerable<OrderItem> GetAdditionalItems();
        decimal GetTotalAmount();
        void ApplyForm();
        void Refresh();
        void ClearCart();
    }
}
