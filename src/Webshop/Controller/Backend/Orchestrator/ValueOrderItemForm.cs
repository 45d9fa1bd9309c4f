/*
 * Base for order-item forms whose price comes either from a product or from manual entry. It owns
 * a ValueInfoForm and answers its callbacks. Subclasses supply the candidate products, the
 * invalid-product test and the price calculation. SetPriceOrShowFlyout chooses by the number of
 * candidates. RevalidateProduct looks the chosen product up again in the catalog and then either
 * recalculates the price or chooses again.
 */
using ACL.ES;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.UI.React;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using BC.Webshop;
using System;
using System.Linq;
using static ACL.MUI.DOM;

namespace MainApp.Webshop.Controller.Backend.Orchestrator
    {
    public abstract class ValueOrderItemForm : OrderItemForm
        {
        public ValueInfoForm ValueInfoForm { get; }

        protected ValueOrderItemForm(OrderItemEntry entry, OrderForm orderForm, bool isProductBasedPrice) : base(entry, orderForm)
            {
            // Passes this into the new form, whose constructor reads Entry and IsNewItem. The base
            // constructor has already run, so those are available.
            this.ValueInfoForm = new ValueInfoForm(this, isProductBasedPrice);
            this.RegisterForms(this.ValueInfoForm);

            }

        /// <summary>
        /// Hook run after a product ID is set and before CalculatePrice.
        /// </summary>
        protected virtual void OnProductSet() { }

        protected abstract ProductEntry[] GetProducts();

        /// <summary>
        /// Zero candidates reset the price to manual entry. One candidate is chosen and priced at
        /// once. For example, three candidates open the selection flyout instead.
        /// </summary>
        public void SetPriceOrShowFlyout()
            {
            var productEntries = this.GetProducts();
            switch (productEntries.Length)
                {
                case 0:
                    this.ValueInfoForm.ResetPrice();
                    break;

                case 1:
                    this.ValueInfoForm.ProductID.Value = productEntries.First().ProductID;
                    this.OnProductSet();
                    this.CalculatePrice();
                    break;

                default:
                    this.OpenProductSelection(productEntries);
                    break;
                }
            }

        /// <summary>
        /// Only sets flags. The flyout gets its own list from GetProducts when it renders.
        /// </summary>
        private void OpenProductSelection(ProductEntry[] productEntries)
            {
            this.ShowEdit = true;
            this.ShowProductFlyout = true;
            }

        /// <summary>
        /// Returns null unless the flyout flag is set and at least one product exists. A click sets
        /// the product ID, closes the flyout, runs the extra callback, then OnProductSet, then
        /// CalculatePrice.
        /// </summary>
        protected VNode RenderProductFlyout(Action<AggregateID<Product>> additionalOnclick = null)
            {
            var products = this.GetProducts();
            return !this.ShowProductFlyout || products.Any() == false ? null : Div(OrderStyles.FlyoutContainer, Div(OrderStyles.Flyout,

                Fragment(products.Select(product =>
                            Text(product.Product.ProductInfo?.Title, OrderStyles.FlyoutProduct, () =>
                                {
                                this.ValueInfoForm.ProductID.Value = product.ProductID;
                                this.ShowProductFlyout = false;
                                additionalOnclick?.Invoke(product.ProductID);
                                this.OnProductSet();
                                this.CalculatePrice();
                                }))),
                    Button(Translation.Cancel, onclick: () => this.ShowProductFlyout = false)
                    )
                );
            }

        public void RevalidateLocationProduct()
            {
            // When the order keeps its prices, edits do not trigger product revalidation.
            if (this.OrderForm.KeepPrices.Value) return;
            this.RevalidateProduct();
            }

        public void RevalidateProduct()
            {
            // Any flyout is closed before the product is checked.
            var product = Projection<ProductCatalogProjection>.Instance[this.ValueInfoForm.ProductID.Value];
            this.ShowProductFlyout = false;

            // A product missing from the catalog, or one the subclass rejects, is cleared.
            if (product is null || this.InvalidProduct(product))
                {
                this.ValueInfoForm.ProductID.Value = default;
                // An existing, manually priced item keeps its price after its product is cleared.
                // Otherwise a new product is chosen through SetPriceOrShowFlyout.
                if (this.ValueInfoForm.IsManualPrice.Value && !this.IsNewItem) return;
                this.SetPriceOrShowFlyout();
                }
            else
                {
                this.CalculatePrice();
                }
            }

        protected abstract bool InvalidProduct(ProductEntry product);

        public abstract void CalculatePrice();

        /// <summary>
        /// Default used by ValueInfoForm for manual prices. Subclasses may override it.
        /// </summary>
        public virtual IValueInfo GetManualValueInfo(PriceInfo manualPrice, AlterationItem[] modifications) 
            => BaseValueInfo.CreateInfo(manualPrice, modifications, true);
        }

    }
