/*
 * Edits the price of a single order item: whether it is priced manually, the manual gross price,
 * the tax rate and price modifications. The resulting IValueInfo is kept in ValueInfoField. The
 * form is owned by a ValueOrderItemForm and calls back into it. An edit to the manual flag, price,
 * tax rate or modifications runs OnManualPriceChanged. That handler either builds a manual value
 * info through the owner's GetManualValueInfo or asks the owner to revalidate its product. The
 * owner pushes calculated prices in through SetValueInfo and clears them through ResetPrice.
 */
using ACL.ES;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.UI.React;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using BC.Billing.TaxRate;
using BC.Webshop;
using System;
using System.Linq;
using static ACL.MUI.DOM;
using ACL.MUI;

namespace MainApp.Webshop.Controller.Backend.Orchestrator
    {
    public class ValueInfoForm : Form
        {
        private readonly EditField<IValueInfo> ValueInfoField;
        private readonly PriceEditField ManualPrice;
        private readonly EditField<decimal> TaxRate;
        private readonly ModificationForm Modifications;
        private readonly IValueOrderItem OrderItem;
        /// <summary>
        /// When false, the item has no product-based price, and the price is always treated as
        /// manual.
        /// </summary>
        private readonly bool IsProductBasedPrice;
        private readonly ValueOrderItemForm ValueOrderItemForm;
        internal readonly EditField<AggregateID<Product>> ProductID;
        internal BoolEditField IsManualPrice { get; }
        /// <summary>
        /// Gives PriceInfo.Zero while no value info is set.
        /// </summary>
        internal PriceInfo Amount => ValueInfoField.Value?.Amount ?? PriceInfo.Zero;

        public ValueInfoForm(ValueOrderItemForm valueOrderItemForm, bool isProductBasedPrice) : base (false)
            {
            this.OrderItem = valueOrderItemForm.Entry as IValueOrderItem;
            // ProductID is only read when the entry is also an OrderItem; otherwise the field
            // starts at default.
            this.ProductID = new EditField<AggregateID<Product>>(() => (this.OrderItem as OrderItem)?.ProductID ?? default);
            this.ValueOrderItemForm = valueOrderItemForm;
            this.IsProductBasedPrice = isProductBasedPrice;
            this.IsManualPrice = new BoolEditField(() => this.IsManualPriceInitially(this.OrderItem, this.ValueOrderItemForm.IsNewItem));
            this.ValueInfoField = new EditField<IValueInfo>(() => this.GetInitialValueInfo());
            // Starts at the current gross amount only when the price is manual. It starts at 0
            // when the price is not manual or no value info is set.
            this.ManualPrice = new PriceEditField(
                () => this.IsManualPrice.Value ? this.ValueInfoField.Value?.Amount.GrossAmount ?? 0 : 0,
                decimal.Parse);

            // The rate is taken from the item's existing amount and captured by the field's
            // lambda, so it is fixed at construction.
            var taxRate = OrderItem.ValueInfo.Amount.VatPercent;
            if (taxRate == 0 && Projection<TaxRateProjection>.Instance.Count == 1)
                // Ein Produkt hat standardmäßig einen Steuersatz, wenn es nach Eintrag des Produktes nur einen
                // aktiven Steuersatz gibt
                taxRate = Projection<TaxRateProjection>.Instance.First().TaxRateInfo.TaxRate;

            this.TaxRate = new EditField<decimal>(() => taxRate , decimal.Parse);
            // Modifiers are only preloaded for a ModifyableValueInfo. Any other value info starts
            // with an empty list.
            this.Modifications = new ModificationForm((this.OrderItem.ValueInfo as ModifyableValueInfo)?.Modifiers ?? Array.Empty<AlterationItem>());

            // All four inputs feed one handler, so any edit recomputes the value info or
            // revalidates the product.
            this.IsManualPrice.ValueChanged += this.OnManualPriceChanged;
            this.ManualPrice.ValueChanged += this.OnManualPriceChanged;
            this.TaxRate.ValueChanged += this.OnManualPriceChanged;
            this.Modifications.Changed += this.OnManualPriceChanged;

            this.RegisterForms(this.Modifications);

            }

        /// <summary>
        /// For an integer-quantity item with quantity info, the per-item amount replaces the price.
        /// A plain ValueInfo gets it as Amount. A ModifyableValueInfo gets it as OriginalAmount and
        /// keeps its modifiers. Other value info types, and items without quantity info, are
        /// returned unchanged.
        /// </summary>
        private IValueInfo GetInitialValueInfo()
            {
            if (this.OrderItem is IIntegerQuantityOrderItem integerQuantityOrderItem && integerQuantityOrderItem.QuantityInfo is not null)
                {
                var itemPrice = integerQuantityOrderItem.QuantityInfo.SingleItemAmount;

                return OrderItem.ValueInfo switch
                    {
                    ValueInfo info => info with { Amount = itemPrice },
                    ModifyableValueInfo info => info with { OriginalAmount = itemPrice },
                    _ => OrderItem.ValueInfo,
                    };

                }

            return OrderItem.ValueInfo;
            }

        /// <summary>
        /// Without product-based pricing the price is always manual. With it, a new item starts
        /// non-manual, and an existing item keeps its stored IsManuallyPriced flag.
        /// </summary>
        private bool IsManualPriceInitially(IValueOrderItem valueOrderItem, bool isNewitem)
            {
            if (!this.IsProductBasedPrice)
                return true;
            return !isNewitem && valueOrderItem.ValueInfo.IsManuallyPriced;
            }

        /// <summary>
        /// The modification list, the manual switch and the computed gross amount appear only with
        /// product-based pricing. The amount is shown only while the price is not manual. The
        /// manual inputs follow.
        /// </summary>
        public VNode RenderPrice(EditField<int> quantity = null, bool hideModifications = false)
            {
            return Div(
                this.IsProductBasedPrice ? Div(
                    hideModifications ? null : this.Modifications.Render(),
                            Row(Styles.ItemsBaseline,
                            Row(Styles.ItemsCenter,
                                this.IsManualPrice.Render(Translation.ManualPrice),
                                this.IsManualPrice.Value ? null : Text(this.Amount.GrossAmount.ToCurrencyString()))
                                , quantity?.Render(Translation.Quantity, Styles.W14))

                        ) : null,
                this.RenderManualPrice(quantity));
            }

        public VNode RenderManualPrice(EditField<int> quantity = null)
            {
            // Returns null while the price is not manual, so no price, quantity or tax inputs
            // appear.
            return !this.IsManualPrice.Value ? null : Row
                (
                this.ManualPrice.Render(Translation.Price, BasicStyles.W10C, "N2"),
                quantity?.Render(Translation.Quantity, Styles.W14),
                this.TaxRate.Render(Translation.TaxRate, BasicStyles.W10C)
                );
            }

        /// <summary>
        /// An existing item with a manual price ignores pushed values, so recalculating the product
        /// does not overwrite a price a user typed.
        /// </summary>
        public void SetValueInfo(IValueInfo valueInfo)
            {
            if (this.IsManualPrice.Value && !this.ValueOrderItemForm.IsNewItem) return;
            this.ValueInfoField.Value = valueInfo;

            // The handler is detached around this change. Otherwise switching manual off would run
            // OnManualPriceChanged, which would call back into the owner's revalidation.
            this.IsManualPrice.ValueChanged -= this.OnManualPriceChanged;
            this.IsManualPrice.Value = false;
            this.IsManualPrice.ValueChanged += this.OnManualPriceChanged;

            if (valueInfo is ModifyableValueInfo modifyableValueInfo)
                {
                // The modifications are replaced the same way, without firing the change handler.
                this.Modifications.Changed -= this.OnManualPriceChanged;
                this.Modifications.SetNewValueInfo(modifyableValueInfo.Modifiers);
                this.Modifications.Changed += this.OnManualPriceChanged;
                }
            }

        /// <summary>
        /// Gives ValueInfo.Default while no value info is set.
        /// </summary>
        public IValueInfo GetNewValueInfo() => this.ValueInfoField.Value ?? ValueInfo.Default;

        private void OnManualPriceChanged(object sender, System.EventArgs e)
            {
            // Manual prices are rebuilt from the entered gross amount and tax rate plus the
            // current alterations. With product-based pricing and manual off, the owner
            // revalidates the product instead.
            if (this.IsManualPrice.Value || !this.IsProductBasedPrice)
                this.ValueInfoField.Value = this.ValueOrderItemForm.GetManualValueInfo(PriceInfo.FromGross(this.ManualPrice.Value, this.TaxRate.Value), this.Modifications.GetAlterations());
            else this.ValueOrderItemForm.RevalidateLocationProduct();
            }

        /// <summary>
        /// Clears the product and price and switches to manual entry. The handlers stay attached
        /// here, so a change of IsManualPrice can run OnManualPriceChanged with the reset fields.
        /// </summary>
        public void ResetPrice()
            {
            this.ProductID.Value = default;
            this.ValueInfoField.Value = ValueInfo.Default;
            this.ManualPrice.Reset();
            this.IsManualPrice.Value = true;
            }

        public AlterationItem[] GetAlterationItems() => this.Modifications.GetAlterations();
        }
    }
