/*
 * Builds a two-pane editor for product catalogs and their products: the left pane picks a catalog
 * and lists its products, and the right pane shows either a catalog form or a product form. Three
 * controller fields hold the shared selection state, and each action that opens one editor clears
 * the other so that only one is active. The forms turn edited values into catalog and product
 * commands, which are wrapped in a CommandAction or sent on the bus. PriceForm keeps net and gross
 * amounts consistent through the chosen tax rate. Subclasses supply the new-product buttons and
 * build the form for each product type.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.Sys;
using ACL.UI.Manager;
using ACL.UI.React;
using BC;
using BC.Billing.Invoice;
using BC.Billing.ProductCatalog;
using BC.Billing.ProductCatalog.Command;
using BC.Billing.TaxRate;
using BC.Webshop.Config;
using Microsoft.VisualBasic;
using static MainApp.Billing.Style.ProductStyles;
using static ACL.MUI.DOM;

namespace MainApp.Billing.Controller
{
    /// <summary>
    /// Holds the selection and editing state for one editor instance; the nested form classes are
    /// rebuilt from that state on each render.
    /// </summary>
    public abstract class BaseProductController
    {
        /// <summary>
        /// The catalog whose products are listed; it stays null when the projection has no enabled
        /// catalog, and then the product list and new-product buttons are hidden.
        /// </summary>
        protected ProductCatalogEntry? SelectedProductCatalog;
        /// <summary>
        /// When set, this catalog form takes the right pane in preference to CurrentProduct.
        /// </summary>
        protected ProductCatalogForm? CurrentlyEditedCatalog;
        /// <summary>
        /// The open product editor; its close callback sets this back to null.
        /// </summary>
        protected IProductForm? CurrentProduct;
        /// <summary>
        /// Controls whether disabled catalogs and products appear in the dropdown and the product
        /// list.
        /// </summary>
        protected bool ShowDisabled;
        protected SearchQuery Query;

        /// <summary>
        /// Subclasses return the buttons that create products in the given catalog; each button
        /// hands its new form to setNewProduct, which makes it the open editor.
        /// </summary>
        protected abstract VNode RenderNewProductButtons(AggregateID<ProductCatalog> productCatalogID,
            Action<IProductForm> setNewProduct);
        /// <summary>
        /// makeCopy is true for the copy icon and false for the edit pencil in RenderProductRow.
        /// </summary>
        protected abstract IProductForm MakeForm(ProductEntry product, bool makeCopy);

        public BaseProductController()
        {
            // Starts on the first enabled catalog in projection order, not the first by name,
            // because the dropdown's name sort is applied only while rendering.
            SelectedProductCatalog = Projection<ProductCatalogProjection>.Instance.FirstOrDefault(entry => !entry.IsDisabled);
            ShowDisabled = false;
            Query = SearchQuery.Empty;
        }

        /// <summary>
        /// The right container falls back through the catalog form, then the product form, then
        /// nothing.
        /// </summary>
        public VNode Render()
            => DOM.Row(Styles.H5 & Styles.Grow,
                DOM.ScrollContainer(RenderCatalog(), RenderProductSelection()).AndStyle(Styles.P4),
                DOM.ScrollContainer(null, CurrentlyEditedCatalog?.Render() ?? CurrentProduct?.Render(() => CurrentProduct = null)).AndStyle(Styles.P4)
            );

        public VNode RenderHeader() => DOM.Row(Styles.ItemsCenter,
            DOM.SearchInput(BC.Webshop.Translation.Search, Query.Query, s => Query = (SearchQuery)s),
            DOM.CheckBox(Tr.ShowDisabled, () => ShowDisabled, b => ShowDisabled = b),
            DOM.Button(T.Add2(Tr.ProductCatalog), ButtonType.Primary, () =>
                {
                    // Opening a blank catalog form closes any open product editor.
                    CurrentlyEditedCatalog = new ProductCatalogForm(ResetCatalog);
                    CurrentProduct = null;
                }),
            SelectedProductCatalog == null ? null : RenderNewProductButtons(SelectedProductCatalog.ProductCatalogID, f => CurrentProduct = f)
        );

        private VNode RenderCatalog()
        {
            // Filtering on ShowDisabled happens on each render, so toggling the checkbox takes
            // effect at once without resetting the selection.
            var catalogs = Projection<ProductCatalogProjection>.Instance.Where(pc => ShowDisabled || !pc.IsDisabled)
                .OrderBy(c => c.Info.Name);

            return DOM.Row(Styles.ItemsCenter,
                DOM.H3(Tr.ProductCatalog, Headline),

                DropdownPickerComponent<ProductCatalogEntry>.Use(SelectedProductCatalog?.Info.Name ?? InternationalString.T("Select catalog", "Produktkatalog auswählen"),
                    catalogs,
                    entry => DOM.Text(entry.Info.Name),
                    entry =>
                    {
                        // Switching catalogs closes an open catalog form but leaves any open
                        // product editor in place.
                        SelectedProductCatalog = entry;
                        CurrentlyEditedCatalog = null;
                    }),

                SelectedProductCatalog == null ? null : DOM.Fragment(
                    SelectedProductCatalog.IsDisabled
                        ? DOM.Button(T.Enable, ButtonType.Primary, () => new CommandAction(new EnableProductCatalog(SelectedProductCatalog.ProductCatalogID)))
                        : DOM.Button(T.Disable, ButtonType.Delete, () => new CommandAction(new DisableProductCatalog(SelectedProductCatalog.ProductCatalogID))),

                    DOM.IconButton(IconButtonType.Edit, () => CurrentlyEditedCatalog = new ProductCatalogForm(SelectedProductCatalog.ProductCatalogID, SelectedProductCatalog.Info, ResetCatalog))
                )
            );
        }
        

        /// <summary>
        /// Callback passed to every ProductCatalogForm: it always closes the form, and it changes
        /// the selection only when given a real ID.
        /// </summary>
        private void ResetCatalog(AggregateID<ProductCatalog> id)
        {
            CurrentlyEditedCatalog = null;
            // Close and Change pass default, which keeps the current selection; Add passes the
            // newly created ID, which selects the new catalog.
            if (id != default)
                SelectedProductCatalog = Projection<ProductCatalogProjection>.Instance[id];
        }

        private VNode? RenderProductSelection()
        {
            if (SelectedProductCatalog == null)
                return null;
            
            // A product is shown when it passes the disabled filter and the search query matches
            // its title text; a product with no title offers a null value to Matches.
            var products = SelectedProductCatalog.Products.Values.Where(p => 
                    (ShowDisabled || !p.IsDisabled) &&
                    Query.Matches(p, a => new[]
                    {
                        a.Product.ProductInfo?.Title?.ToString(),
                    }))
                .OrderBy(p => p.Product.ProductInfo?.Title?.ToString()).Select(RenderProductRow);
            return DOM.Col(ProductContainer, products);
        }

        /// <summary>
        /// Each row shows the title, the date range and, only while the catalog is enabled, a
        /// single Enable or Disable toggle, followed by the edit and copy icons.
        /// </summary>
        private VNode? RenderProductRow(ProductEntry product)
        {
            var productInfo = product.Product.ProductInfo;
            return DOM.Row(ProductOverview,
                DOM.Text(productInfo.Title, Styles.MR4 & Styles.MaxWMd),
                RenderHelper.RenderTimeScope(productInfo.Begin, productInfo.End, Styles.MR4 & Styles.MLAuto),
                product.ProductCatalog.IsDisabled ? null : (product.IsDisabled
                    ? DOM.Button(T.Enable, ButtonType.Primary, () => new CommandAction(new EnableProduct(product.ProductCatalogID, product.ProductID)))
                    : DOM.Button(T.Disable, ButtonType.Delete, () => new CommandAction(new DisableProduct(product.ProductCatalogID, product.ProductID)))
                ),
                DOM.Icon("fas fa-pencil-alt", null, ProductIcon).WithOnClick(() =>
                {
                    // Opening a product editor closes any catalog form so the right pane shows the
                    // product.
                    CurrentProduct = MakeForm(product, false);
                    CurrentlyEditedCatalog = null;
                }),
                DOM.Icon("far fa-copy", null, ProductIcon).WithOnClick(() =>
                {
                    CurrentProduct = MakeForm(product, true);
                    CurrentlyEditedCatalog = null;
                })
            );
        }

        /// <summary>
        /// Both fields read their initial value lazily through the getters; a missing date or the
        /// default DateOnly is replaced with a fallback.
        /// </summary>
        private static (DateEditField Start, DateEditField End) InitBeginAndEnd(Func<DateOnly?> getBegin, Func<DateOnly?> getEnd)
        {
            var now = Time.Today;

            // A missing start date opens as today.
            var start = new DateEditField(() => getBegin() is not { } d || d == default ? now : d);
            // A missing end date opens as today plus one hundred years, which leaves the range
            // open for practical purposes.
            var end = new DateEditField(() => getEnd() is not { } d || d == default ? now.AddYears(100) : d);
            return (start, end);
        }


        /// <summary>
        /// Edits a catalog's name and validity dates, and reports back to the controller through
        /// the reset callback.
        /// </summary>
        public class ProductCatalogForm : Form<ProductCatalogInfo>
        {
            /// <summary>
            /// Equal to default for a catalog that does not exist yet; Apply uses this to choose
            /// between adding and changing.
            /// </summary>
            private readonly AggregateID<ProductCatalog> ID;

            private readonly Action<AggregateID<ProductCatalog>> ResetAction;

            private readonly EditField<string> Name;
            private readonly DateEditField Start;
            private readonly DateEditField End;

            /// <summary>
            /// Creates a form for a new catalog from empty info with a default ID.
            /// </summary>
            public ProductCatalogForm(Action<AggregateID<ProductCatalog>> reset)
                : this(default, new ProductCatalogInfo(null, default, default), reset)
            {
            }
            public ProductCatalogForm(AggregateID<ProductCatalog> id, ProductCatalogInfo info, Action<AggregateID<ProductCatalog>> reset)
                : base(info)
            {
                ID = id;
                ResetAction = reset;

                // The name passes through unchanged and is validated with NoWhiteSpaceString.
                Name = new EditField<string>(() => info.Name, s => s, ErroneousState.NoWhiteSpaceString);

                (Start, End) = InitBeginAndEnd(() => info.Begin, () => info.End);
            }

            /// <summary>
            /// When nothing has changed, only Close is offered, and it resets with default so the
            /// selection stays; once something has changed, Cancel and Apply appear instead.
            /// </summary>
            public VNode Render() => DOM.Div(EditAreaContainer & Styles.MY0,
                Name.Render(T.Name),
                DOM.Row(Start.Render(T.Start), End.Render(T.End)),

                HasChanged

                ? DOM.Row(DOM.Button(T.Cancel, ButtonType.Danger, Reset), DOM.Button(T.Apply, ButtonType.Primary, Apply))
                : DOM.Button(T.Close, ButtonType.Danger, () => ResetAction(default))
            );

            /// <summary>
            /// Returns null while any field has errors, so no command is produced.
            /// </summary>
            private CommandAction? Apply()
            {
                if (HasErrors)
                    return null;

                var newInfo = new ProductCatalogInfo(Name.Value, Start.Value, End.Value);
                if (ID == default)
                {
                    var id = AggregateID<ProductCatalog>.Create();
                    // The ID is generated before the command is sent, so that the completion
                    // callback can select the catalog it just created.
                    return new CommandAction(new AddProductCatalog(id, newInfo), null, () => ResetAction(id));
                }

                // An edit completes with default, which closes the form and keeps the current
                // selection.
                return new CommandAction(new ChangeProductCatalog(ID, newInfo), null, () => ResetAction(default));
            }
        }

        /// <summary>
        /// Shared base for the type-specific product editors; subclasses add their own fields and
        /// supply the type-specific product record that GetCurrentEntry completes.
        /// </summary>
        public abstract class BaseProductForm<TProduct> : Form<TProduct>, IProductForm
            where TProduct : Product
        {
            protected readonly AggregateID<Product> ProductID;
            protected readonly AggregateID<ProductCatalog> ProductCatalogID;

            /// <summary>
            /// Off by default; while it stays false, RenderSubProducts returns null.
            /// </summary>
            protected virtual bool ShowSubproducts => false;

            protected readonly LanguagePicker Language;
            protected readonly LocalizableStringEditField Title;
            protected readonly LocalizableStringEditField Description;
            protected readonly DateEditField Begin;
            protected readonly DateEditField End;
            protected readonly FormList<SubProductForm> SubProducts;
            protected readonly BoolEditField UnDiscountable;

            protected abstract string TypeTranslation { get; }

            protected abstract TProduct GetCurrentProduct();
            protected abstract VNode? RenderSpecificFields();

            private string? ErrorText;

            /// <summary>
            /// A default productID marks a new product: Apply then adds instead of changing, and
            /// the move dropdown is hidden.
            /// </summary>
            public BaseProductForm(AggregateID<Product> productID, AggregateID<ProductCatalog> productCatalogID, TProduct entry) : base(entry, false, true)
            {
                ProductID = productID;
                ProductCatalogID = productCatalogID;

                Language = new LanguagePicker(Projection<ConfigProjection>.Instance.GeneralConfig.LanguagePickerLanguages);
                Title = new LocalizableStringEditField(() => Entry.ProductInfo?.Title, Language, ErroneousState.NoWhiteSpaceString);
                Description = new LocalizableStringEditField(() => Entry.ProductInfo?.Description, Language);
                (Begin, End) = InitBeginAndEnd(() => Entry.ProductInfo?.Begin, () => Entry.ProductInfo?.End);
                // Equal sub-product IDs are grouped into one row with a count; for example, the
                // IDs A, A, B become the rows (A, 2) and (B, 1), and GetSubProducts expands them
                // back.
                SubProducts = new FormList<SubProductForm>(() => Entry.ProductInfo?.SubProducts
                    .GroupBy(sp => sp)
                    .Select(group => new SubProductForm(group.Key, group.Count())));

                // A missing ProductInfo starts the checkbox unchecked.
                UnDiscountable = new BoolEditField(() => Entry.ProductInfo?.UnDiscountable ?? false);
                RegisterForms(SubProducts);
            }

            /// <summary>
            /// Cancel and Close both call close and leave no command; Apply wraps the command from
            /// Apply and stores any failure message in ErrorText, which is shown in red at the
            /// bottom.
            /// </summary>
            public VNode Render(Action close)
            {
                var today = Time.Today;
                return DOM.Div(EditAreaContainer & Styles.ML1 & Styles.MY0,
                    DOM.H3(TypeTranslation),
                    Language.Render(),
                    DOM.Row(Title.Render(T.Title), Description.Render(T.Description)),
                    DOM.Row(BasicStyles.AlignItemsBaseline, Begin.Render(T.Start), End.Render(T.End), UnDiscountable.Render(Tr.DoNotAllowDiscounts)),
                    RenderSpecificFields(),

                    DOM.Row(BasicStyles.AlignItemsBaseline,
                        !HasChanged
                        ? DOM.Button(T.Close, ButtonType.Danger, close)
                        : DOM.Fragment(DOM.Button(T.Cancel, ButtonType.Danger, close, HasChanged), DOM.Button(T.Apply, ButtonType.Primary, () => new CommandAction(Apply(), (e) => ErrorText = e.Message, close))),
                    // dropdown to move into catalog (not if we create a new product, not if this change doesn't work for some reason)
                    ProductID == default || HasErrors ? null :
                    DropdownPickerComponent<ProductCatalogEntry>.Use(Tr.Move,
                        Projection<ProductCatalogProjection>.Instance.OrderBy(e => e.Info.Name),
                        e => DOM.Row(Styles.GapX2 & Styles.ItemsBaseline,
                            DOM.Text(e.Info.Name),
                            e.IsDisabled ? DOM.Text(BC.Webshop.Translation.Disabled, Styles.TextSm & Styles.TextGray400) : null,
                            today > e.Info.End ? DOM.Text(Tr.Expired, Styles.TextSm & Styles.TextGray400) : null
                        ),
                        e =>
                        {
                            // The move uses the form's current values rather than the stored
                            // product, so unsaved edits move along with it; the disabled flag
                            // falls back to false when the lookup returns null.
                            var cmd = new MoveProductToOtherCatalog(e.ProductCatalogID, ProductCatalogID, ProductID, GetCurrentEntry(), Projection<ProductCatalogProjection>.Instance[ProductID]?.IsDisabled ?? false);
                            Application.Bus.Send(cmd);
                            close();
                        }
                    ),
                    DOM.Text(ErrorText).WithCustomStyle("color: red;"))
                );
            }

            /// <summary>
            /// The add button appends a row with no product chosen and a quantity of 1; each delete
            /// icon removes only its own row.
            /// </summary>
            protected VNode? RenderSubProducts()
            {
                if (!ShowSubproducts) return null;
                return DOM.Div(SubProductsContainer,
                    DOM.Row(BasicStyles.AlignItemsBaseline,
                        DOM.Text($"{Tr.Subproducts}: ", HeaderText),
                        DOM.IconButton(IconButtonType.Add, () => SubProducts.Add(new SubProductForm(default, 1)), BasicStyles.FloatRight)
                    ),
                    DOM.Div(BasicStyles.WidthFitContent,
                        DOM.Fragment(SubProducts.Select(spf => DOM.Row(BasicStyles.AlignItemsBaseline,
                            spf.Render(),
                            DOM.IconButton(IconButtonType.Delete, () => SubProducts.Remove(spf))))
                        )
                    )
                );
            }

            /// <summary>
            /// ApplyForm runs first so that HasErrors is checked against the latest input; a null
            /// result produces no command.
            /// </summary>
            private ICommand? Apply()
            {
                ApplyForm();

                if (HasErrors)
                    return null;

                var newProduct = GetCurrentEntry();
                // A new product gets a freshly created ID inside the same catalog.
                if (ProductID == default)
                    return new AddProduct(ProductCatalogID, AggregateID<Product>.Create(), newProduct);

                return new ChangeProduct(ProductCatalogID, ProductID, newProduct);
            }

            /// <summary>
            /// Sealed so that every subclass returns its type-specific record with the ProductInfo
            /// rebuilt from the shared fields.
            /// </summary>
            protected sealed override TProduct GetCurrentEntry()
            {
                // The with-expression clones the record returned by GetCurrentProduct, so
                // assigning ProductInfo below does not change that object.
                var newProd = (TProduct)((Product)GetCurrentProduct() with { });
                newProd.ProductInfo = GetProductInfo();
                return newProd;
            }

            /// <summary>
            /// Flattens every row back into a list with one entry per unit; a row with quantity 3
            /// contributes its ID three times.
            /// </summary>
            protected AggregateID<Product>[] GetSubProducts() => SubProducts.SelectMany(spf => spf.GetSubProducts()).ToArray();
            protected ProductInfo GetProductInfo() => new ProductInfo(Title.Value, Description.Value, GetSubProducts(), Begin.Value, End.Value, UnDiscountable.Value);
        }
        


        /// <summary>
        /// One sub-product row: a product reference plus how many times it appears.
        /// </summary>
        public class SubProductForm : Form
        {
            public EditField<AggregateID<Product>> ProductID { get; }
            public EditField<int> Quantity { get; }

            /// <summary>
            /// Both values are captured in closures, so they act only as the initial values of the
            /// edit fields.
            /// </summary>
            public SubProductForm(AggregateID<Product> productID, int quantity) : base(false)
            {
                ProductID = new EditField<AggregateID<Product>>(() => productID);
                // Text input is parsed as an integer and validated with NoLower1Number.
                Quantity = new EditField<int>(() => quantity, s => int.Parse(s), ErroneousState.NoLower1Number);
            }

            /// <summary>
            /// The choices include enabled products from every catalog, not just the selected one;
            /// the label shows None for the default ID and otherwise looks up the product's title.
            /// </summary>
            public VNode Render()
                => DOM.Row(BasicStyles.W100,
                    DropdownPickerComponent<ProductEntry>.Use(ProductID.Value == default ? Tr.None : Projection<ProductCatalogProjection>.Instance[ProductID.Value]?.Product.ProductInfo?.Title,
                        Projection<ProductCatalogProjection>.Instance.SelectMany(pc => pc.Products.Values).Where(p => !p.IsDisabled),
                        entry => DOM.Text(entry.Product.ProductInfo?.Title),
                        entry => ProductID.Value = entry.ProductID),
                    Quantity.Render(T.Quantity, BasicStyles.W5C).WithStyle(BasicStyles.FloatRight)
                );			

			/// <summary>
			/// Yields nothing when Quantity is 0 or negative.
			/// </summary>
			public IEnumerable<AggregateID<Product>> GetSubProducts()
			{
				for (int i = 0; i < Quantity.Value; ++i)
					yield return ProductID.Value;
			}
        }



        /// <summary>
        /// Edits a price as tax rate, net and gross, keeping the side that was not typed in
        /// recalculated from the other.
        /// </summary>
        public class PriceForm : Form<ProductPrice>
        {
            private readonly EditField<ProductPriceDefinition> PriceDefinition;
            private readonly EditField<decimal> NetAmount;
            private readonly EditField<decimal> GrossAmount;

            public EditField<AggregateID<TaxRate>> TaxRateID { get; }
            /// <summary>
            /// Falls back to 0 when the tax rate ID is unknown, and then gross equals net.
            /// </summary>
            public decimal TaxRateValue => GetTaxRate(TaxRateID.Value);

            /// <summary>
            /// When nothing has changed, the original entry is returned as-is rather than rebuilt
            /// from the fields.
            /// </summary>
            public ProductPrice GetNewPrice() =>
                !HasChanged
                    ? Entry
                    : new ProductPrice(PriceDefinition.Value, TaxRateID.Value, NetAmount.Value, GrossAmount.Value);

            /// <summary>
            /// The initial net and gross come from GetCurrentPrice with the given override mode,
            /// while the price definition and tax rate come straight from the entry.
            /// </summary>
            public PriceForm(ProductPrice entry, PriceDefinitionOverride priceDefinitionMode = PriceDefinitionOverride.NoOverride) : base(entry)
            {
                var oldPrice = Entry.GetCurrentPrice(priceDefinitionMode);

                PriceDefinition = new EditField<ProductPriceDefinition>(() => Entry.ProductPriceDefinition);
                // This local parser hides the static MoneyRounding(decimal) inside the
                // constructor; it parses the typed text and then applies the money rounding.
                static decimal MoneyRounding(string s) => PriceInfo.MoneyRounding(decimal.Parse(s));

                NetAmount = new EditField<decimal>(() => oldPrice.NetAmount, MoneyRounding, ErroneousState.NoNegativeNumber);
                // Typing a net amount marks net as the defining side and recomputes gross; the
                // gross handler below does the reverse.
                NetAmount.ValueChanged += (_, e) => ApplyOtherPrice(ProductPriceDefinition.Net, e.NewValue);

                GrossAmount = new EditField<decimal>(() => oldPrice.GrossAmount, MoneyRounding, ErroneousState.NoNegativeNumber);
                GrossAmount.ValueChanged += (_, e) => ApplyOtherPrice(ProductPriceDefinition.Gross, e.NewValue);

                TaxRateID = new EditField<AggregateID<TaxRate>>(() => Entry.TaxRateID);
                // A new tax rate recomputes the dependent amount from whichever side defines the
                // price.
                TaxRateID.ValueChanged += (_, e) => OnTaxRateChange();
            }

            /// <summary>
            /// Re-entrancy guard: while one amount is being recalculated, the ValueChanged handlers
            /// ignore any change, so the derived value does not feed back into the field the user
            /// edited.
            /// </summary>
            bool AlreadyChangingPrice = false;
            private void ApplyOtherPrice(ProductPriceDefinition callingPriceType, decimal value)
            {
                // Ignoring the nested call keeps PriceDefinition on the side the user actually
                // typed.
                if (AlreadyChangingPrice)
                    return;

                AlreadyChangingPrice = true;
                PriceDefinition.Value = callingPriceType;
                switch (callingPriceType)
                {
                    case ProductPriceDefinition.Net:
                        ApplyNetToGross(value);
                        break;
                    case ProductPriceDefinition.Gross:
                        ApplyGrossToNet(value);
                        break;
                    // Only Net and Gross are passed in by the handlers above, so this branch only
                    // logs.
                    default:
                        Log.Error("should never be hit", (decimal _) => { });
                        break;
                }

                AlreadyChangingPrice = false;
            }

            /// <summary>
            /// Maps each RenderMode to a row layout; only NoTax leaves out the tax rate picker, and
            /// an unknown mode logs an error and renders an empty div.
            /// </summary>
            private VNode Render(RenderMode renderMode)
            {
                var style = BasicStyles.W6C;
                return renderMode switch
                {
                    RenderMode.Default => DOM.Row(GetTaxRateRow(),
                        NetAmount.Render(T.Net, style),
                        GrossAmount.Render(T.Gross, style)
                    ),
                    RenderMode.NetOnly => DOM.Row(GetTaxRateRow(),
                        NetAmount.Render(T.Net, style)),
                    RenderMode.GrossOnly => DOM.Row(GetTaxRateRow(),
                        GrossAmount.Render(T.Gross, style)),
                    RenderMode.NoTax => DOM.Row(NetAmount.Render(T.Net, style),
                        GrossAmount.Render(T.Gross, style)),
                    _ => Log.Error($"{renderMode} is not implemented", DOM.Div())
                };
            }

            private VNode GetTaxRateRow()
            {
                return DOM.Div(DropdownMinWidth, RenderHelper.RenderTaxRatePicker(TaxRateID));

            }

            public VNode Render() => Render(RenderMode.Default);
            public VNode RenderNetOnly() => Render(RenderMode.NetOnly);
            public VNode RenderGrossOnly() => Render(RenderMode.GrossOnly);
            public VNode RenderWithoutTax() => Render(RenderMode.NoTax);
        
            /// <summary>
            /// Public so that other code can force a recalculation; it sets the guard itself, so
            /// recalculating one side does not rerun the other.
            /// </summary>
            public void OnTaxRateChange()
            {
                AlreadyChangingPrice = true;

                // When the definition is neither Net nor Gross, neither amount is recalculated.
                switch (PriceDefinition.Value)
                {
                    case ProductPriceDefinition.Net:
                        ApplyNetToGross(NetAmount.Value);
                        break;
                    case ProductPriceDefinition.Gross:
                        ApplyGrossToNet(GrossAmount.Value);
                        break;
                }
                AlreadyChangingPrice = false;
            }

            /// <summary>
            /// For example, a net of 100 at a rate of 0.19 sets gross to the rounded value of 100 ×
            /// 1.19, which is 119.
            /// </summary>
            private void ApplyNetToGross(decimal net) => GrossAmount.Value = MoneyRounding(net * (1 + GetTaxRate(TaxRateID.Value)));
            /// <summary>
            /// The reverse of the line above: a gross of 119 at a rate of 0.19 becomes 119 / 1.19,
            /// which is 100 after rounding.
            /// </summary>
            private void ApplyGrossToNet(decimal gross) => NetAmount.Value = MoneyRounding(gross / (1 + GetTaxRate(TaxRateID.Value)));

            /// <summary>
            /// Unknown IDs, including default, count as a rate of 0.
            /// </summary>
            private static decimal GetTaxRate(AggregateID<TaxRate> id) => Projection<TaxRateProjection>.Instance[id]?.TaxRateInfo.TaxRate ?? 0;

            public static decimal MoneyRounding(decimal val) => PriceInfo.MoneyRounding(val);
        }
        




        /// <summary>
        /// Edits a list of characteristics; each characteristic has a localized title and an
        /// ordered list of surcharge manifestations, and all of them share one language picker.
        /// </summary>
        public class ProductCharacteristicsInfoForm : Form<ProductCharacteristicsInfo>
        {
            private readonly LanguagePicker Language;
            private readonly FormList<ProductCharacteristicForm> Characteristics;

            public ProductCharacteristicsInfoForm(ProductCharacteristicsInfo entry, LanguagePicker language) : base(entry)
            {
                Language = language;
                Characteristics = new FormList<ProductCharacteristicForm>(
                    () => Entry.Characteristics?.Select(c => new ProductCharacteristicForm(c, Language)));
                RegisterForms(Characteristics);
            }

            public VNode Render() => DOM.Div(
                DOM.Fragment(Characteristics.Select(c => c.Render(() => Characteristics.Remove(c)))),
                DOM.Button(T.Add2(Tr.Characteristic), ButtonType.Secondary,
                    () => Characteristics.Add(new ProductCharacteristicForm(new ProductCharacteristic(Guid.NewGuid(), null,
                        new[] { ProductCharacteristicForm.DefaultSurcharge(), ProductCharacteristicForm.DefaultSurcharge() }), Language))));

            /// <summary>
            /// An empty list is stored as null characteristics rather than an empty array.
            /// </summary>
            public ProductCharacteristicsInfo GetInfo()
            {
                var characteristics = Characteristics.Select(c => c.GetInfo()).ToArray();
                // Removing the last characteristic therefore turns into a null value, not an empty
                // array.
                if (characteristics.Length == 0)
                    return new ProductCharacteristicsInfo(null);
                return new ProductCharacteristicsInfo(characteristics);
            }

            private class ProductCharacteristicForm : Form<ProductCharacteristic>
            {
                private readonly LanguagePicker Language;
                private readonly LocalizableStringEditField Title;
                private readonly FormList<SurchargeForm> Surcharges;

                public ProductCharacteristicForm(ProductCharacteristic entry, LanguagePicker language) : base(entry)
                {
                    Language = language;
                    Title = new LocalizableStringEditField(() => Entry.Title, Language);
                    Surcharges = new FormList<SurchargeForm>(() => Entry.Surcharges.Select(c => new SurchargeForm(c, Language)));
                    RegisterForms(Surcharges);
                }
                /// <summary>
                /// A manifestation with no title and a zero price; each new characteristic starts
                /// with two of these.
                /// </summary>
                internal static ProductCharacteristicSurcharge DefaultSurcharge() => new ProductCharacteristicSurcharge(null, ProductPrice.Zero);

                public VNode Render(Action deleteSelf) => DOM.Div(BasicStyles.Section,
                    DOM.Row(Title.Render(Tr.Characteristic), DOM.Button(T.Remove, ButtonType.Danger, deleteSelf)),
                    DOM.Fragment(Surcharges.Select(c => DOM.Row(BasicStyles.AlignItemsBaseline, Surcharges.RenderUpDownHorizontal(c), c.Render(), DOM.IconButton(IconButtonType.Delete, () => Surcharges.Remove(c)))
                    )),
                    DOM.Button(T.Add2(Tr.Manifestation), ButtonType.Secondary, () => Surcharges.Add(new SurchargeForm(DefaultSurcharge(), Language)))
                ).WithStyle(BasicStyles.CardSubChild);

                /// <summary>
                /// Keeps the original ID, so edits update the characteristic rather than replace
                /// it; surcharges keep the order set with the up and down buttons.
                /// </summary>
                public ProductCharacteristic GetInfo() => new ProductCharacteristic(Entry.ID, Title.Value, Surcharges.Select(f => f.GetInfo()).ToArray());

                private class SurchargeForm : Form<ProductCharacteristicSurcharge>
                {
                    private readonly LanguagePicker Language;
                    private readonly LocalizableStringEditField Title;
                    private readonly PriceForm Surcharge;

                    public SurchargeForm(ProductCharacteristicSurcharge entry, LanguagePicker language) : base(entry)
                    {
                        Language = language;
                        Title = new LocalizableStringEditField(() => Entry.Title, Language);
                        // The surcharge uses its own PriceForm, so net and gross stay linked to
                        // each other there as well.
                        Surcharge = new PriceForm(Entry.Surcharge, PriceDefinitionOverride.NoOverride);
                        RegisterForms(Surcharge);
                    }

                    public VNode Render() => DOM.Row(Title.Render(Tr.Manifestation), Surcharge.Render());

                    public ProductCharacteristicSurcharge GetInfo() => new ProductCharacteristicSurcharge(Title.Value, Surcharge.GetNewPrice());
                }
            }
        }

        /// <summary>
        /// The only member the controller needs from a product editor, so that any subclass form
        /// can sit in CurrentProduct.
        /// </summary>
        public interface IProductForm
        {
            VNode Render(Action close);
        }

        /// <summary>
        /// Chooses which PriceForm inputs are rendered: Default shows the tax picker with both
        /// amounts, NetOnly and GrossOnly show the picker with one amount, and NoTax shows both
        /// amounts without the picker.
        /// </summary>
        public enum RenderMode
        {
            Default,
            NetOnly,
            GrossOnly,
            NoTax
        }
    }
}
