/*
 * Edits an observer product made of an observer type picked from the configured observer
 * definitions, a quantity, and an ordered list of premium prices. The constructor binds each field
 * to Entry. RenderSpecificFields shows the picker, the quantity and the premium rows, and
 * GetCurrentProduct turns the current field values back into an ObserverProduct.
 */
using System.Linq;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Form;
using ACL.UI.React;
using BC;
using BC.Billing.ProductCatalog;
using BC.Manifest.Config;
using BC.Products;
using static MainApp.Billing.Controller.BaseProductController;
using static ACL.MUI.DOM;

namespace MainApp.Controller.ProductView.Manifest
{
    class ObserverProductForm : BaseProductForm<ObserverProduct>
    {
        private readonly EditField<string> ObserverType;
        private readonly FormList<PremiumForm> PremiumPrices;
        private readonly EditField<int> Quantity;

        public ObserverProductForm(AggregateID<Product> productID, AggregateID<ProductCatalog> productCatalogID, ObserverProduct product) : base(productID, productCatalogID, product)
        {
            ObserverType = new EditField<string>(() => Entry.ObserverType);
            // Each stored premium price becomes its own PremiumForm, and only this list is passed
            // to RegisterForms below.
            PremiumPrices =
 new FormList<PremiumForm>(() =>
                Entry.PremiumPrices.Select(p => new PremiumForm(p)));
            Quantity = new EditField<int>(() => Entry.Quantity, int.Parse, ErroneousState.NoLower1Number);

            RegisterForms(PremiumPrices);
        }

        public ObserverProductForm(AggregateID<ProductCatalog> productCatalogID) : this(default,
            productCatalogID, new ObserverProduct(null, [], 1) { ProductInfo = new ProductInfo() })
        {
        }

        protected override string TypeTranslation => Tr.Observer;

        protected override VNode RenderSpecificFields()
        {
            return Fragment(
                DropdownPickerComponent<ObserverDefinition>.Use((ObserverType.Value ?? Tr.Level),
                    Projection<ConfigProjection>.Instance.CustomJumpTypesConfig.ObserverDefinitions.EmptyIfNull(),
                    a => DOM.Text(a.FullName),
                    a => ObserverType.Value = a.FullName),

                Quantity.Render(T.Quantity),

                Div(
                    Fragment(PremiumPrices.Select(p => DOM.Row(
                        PremiumPrices.RenderUpDownHorizontal(p),
                        p.Render(),
                        DOM.Button(T.Remove, ButtonType.Soft, () => PremiumPrices.Remove(p), true,
                            Size.Small)))),
                    DOM.Button(T.Add2(BC.Tr.Premium), ButtonType.Primary, () => PremiumPrices.Add(new PremiumForm()))
                )
            );
        }

        /// <summary>
        /// Premium prices are copied into an array in the list's current order.
        /// </summary>
        protected override ObserverProduct GetCurrentProduct() => new(ObserverType.Value, PremiumPrices.Select(p => p.GetPremiumPrice()).ToArray(), Quantity.Value);
    }
}
