/*
 * Fills a form's deposit amount when its deposit toggle changes: zero when off, otherwise the
 * catalog deposit, or the previous amount once a deposit has been paid and config asks to keep it.
 */
using ACL.ES;
using ACL.MUI.Form;
using BC.Billing.Order;
using BC.Webshop.Config;
using BC.Billing.ProductCatalog;
using BC.Products;

namespace MainApp.Webshop.Controller.Backend.Orchestrator
{
    public interface INeedDepositOrderItemForm
    {
        BoolEditField INeedDeposit { get; }
        EditField<decimal> DepositAmount { get; }
        bool SelectableForDeposit { get; }

        public void SetNewDepositValue(bool useDeposit, decimal oldDepositValue, AggregateID<BC.Billing.ProductCatalog.Product> productID, OrderEntry entry)
        {
            if (!useDeposit)
            {
                DepositAmount.Value = 0;
            }
            else
            {
                var useOldDepositValue = Projection<ConfigProjection>.Instance.GeneralConfig.UseOldDepositValueIfPaymentReceived;
                // Falls back to oldDepositValue when the product is missing or is not an
                // IDepositProduct.
                var newDepositValueFromDl = (Projection<ProductCatalogProjection>.Instance[productID]?.Product as IDepositProduct)?.DepositAmount ?? oldDepositValue;
                // A null entry makes the lifted comparison false, so the catalog value wins.
                var useOldValue = entry?.PaidDepositAmount > 0 && useOldDepositValue && oldDepositValue > 0;

                // Example: paid 50, flag on, old 30, catalog 40 gives 30; with nothing paid it
                // gives 40.
                DepositAmount.Value = useOldValue ? oldDepositValue : newDepositValueFromDl;
            }
        }

        public void OnINeedDepositChange(bool newValue, decimal oldDepositValue, AggregateID<BC.Billing.ProductCatalog.Product> productID, OrderEntry entry) => SetNewDepositValue(newValue, oldDepositValue, productID, entry);
    }
}
