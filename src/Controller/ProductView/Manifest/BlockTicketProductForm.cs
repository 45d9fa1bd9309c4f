/*
 * Shared base for ticket product forms whose products carry altitude prices, premium prices and a
 * quantity. The constructor builds both editable lists from the current Entry.
 * RenderSpecificFields lays out the subclass's extra fields, then the quantity, then one
 * reorderable row per altitude and per premium, each with a remove button, and an add button under
 * each list. Subclasses read these protected fields in GetCurrentProduct to assemble the product.
 */
using System.Collections.Generic;
using System.Linq;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.UI.React;
using BC;
using BC.Billing.ProductCatalog;
using BC.Products;
using static MainApp.Billing.Controller.BaseProductController;
using static ACL.MUI.DOM;

namespace MainApp.Controller.ProductView.Manifest
{
    internal abstract class BlockTicketProductForm<TProduct> : BaseProductForm<TProduct> where TProduct : BlockTicketProduct
    {
        protected readonly FormList<AltitudeForm> AltitudePrices;
        protected readonly FormList<PremiumForm> PremiumPrices;
        protected readonly EditField<int> Quantity;

        protected BlockTicketProductForm(AggregateID<Product> productID, AggregateID<ProductCatalog> productCatalogID, TProduct product)
            : base(productID, productCatalogID, product)
        {
            // Each list is given a factory over Entry that wraps every stored price in its own
            // child form.
            AltitudePrices = new FormList<AltitudeForm>(() =>
                Entry.AltitudePrices.Select(a => new AltitudeForm(a)));
            PremiumPrices = new FormList<PremiumForm>(() =>
                Entry.PremiumPrices.Select(p => new PremiumForm(p)));
            Quantity = new EditField<int>(() => Entry.Quantity, int.Parse, ErroneousState.NoLower1Number);

            // Only the two lists are passed to RegisterForms here; Quantity is a plain edit field.
            RegisterForms(AltitudePrices, PremiumPrices);
        }

        protected override VNode RenderSpecificFields()
        {
            return Fragment(
                RenderExtraFields(),
                Quantity.Render(T.Quantity),
                Div(
                    Fragment(AltitudePrices.Select(a => Row(
                        AltitudePrices.RenderUpDownHorizontal(a),
                        a.Render(),
                        Button(T.Remove, ButtonType.Soft, () => AltitudePrices.Remove(a), true, Size.Small))
                    )),
                    Button(T.Add2(BC.Tr.Altitude), ButtonType.Primary, () => AltitudePrices.Add(new AltitudeForm())))
                ,

                Div(
                    Fragment(PremiumPrices.Select(p => Row(
                        PremiumPrices.RenderUpDownHorizontal(p),
                        p.Render(),
                        Button(T.Remove, ButtonType.Soft, () => PremiumPrices.Remove(p), true, Size.Small))
                    )),
                    Button(T.Add2(BC.Tr.Premium), ButtonType.Primary, () => PremiumPrices.Add(new PremiumForm()))
                )
            );
        }

        /// <summary>
        /// Hook for fields shown above Quantity. It returns null by default, so subclasses that do
        /// not override it add nothing there.
        /// </summary>
        protected virtual VNode RenderExtraFields() => null;
    }
}
