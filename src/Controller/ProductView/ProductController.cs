/*
 * Lets a user choose which kind of product to create in a catalog and builds the matching edit
 * form, for new products and for editing or copying existing ones. MakeForm maps an existing
 * entry's product info type to its form. RenderNewProductButtons gathers factory wrappers from the
 * manifest, webshop and general lists, filtered by Application.Instance flags. It groups them by
 * ProductType into a dropdown and passes a newly built form to the caller's setNewProduct
 * callback. The last picked wrapper is kept in a field, so the dropdown label and the Ok button
 * that repeats the creation persist across re-renders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MainApp.Billing.Controller;
using ACL.ES;
using ACL.MUI.Components;
using static ACL.MUI.DOM;
using ACL.UI.Manager;
using ACL.UI.React;
using BC;
using BC.Billing.ProductCatalog;
using BC.Products;
using BC.Webshop;
using ProductStyles = MainApp.Billing.Style.ProductStyles;
using MainApp.Controller.ProductView.Manifest;
using TandemProductForm = MainApp.Controller.ProductView.Webshop.TandemProductForm;
using MultipleJumpsProductForm = MainApp.Controller.ProductView.Webshop.MultipleJumpsProductForm;
using TunnelProductForm = MainApp.Controller.ProductView.Webshop.TunnelProductForm;
using SimpleProductForm = MainApp.Controller.ProductView.Webshop.SimpleProductForm;
using SimpleCodeProductForm = MainApp.Controller.ProductView.Webshop.SimpleCodeProductForm;
using ACL.NUI;
using ACL.Sys;

namespace MainApp.Controller.ProductView {
    public class ProductController : BaseProductController {
        /// <summary>
        /// Holds the last wrapper picked in the dropdown, or null until the first pick. While it is
        /// null the dropdown shows the "select product type" prompt and no Ok button is rendered.
        /// </summary>
        private ProductFormWrapper CurrentProductType;

        /// <summary>
        /// Despite the name, the result is never empty: it holds exactly one element built from a
        /// zero price. For example, passing p =&gt; p.Amount would give a one-item array containing
        /// the zero price's amount.
        /// </summary>
        public static T[] EmptyPriceArray<T>(Func<ProductPrice, T> makeElementWithDefaultPrice) =>
            new[] { makeElementWithDefaultPrice(ProductPrice.Zero) };

        /// <summary>
        /// Arms are tested from top to bottom against the runtime type of product.Product, so a
        /// subtype must stay above any arm for its base type. When makeCopy is true the product ID
        /// is replaced by default, so the form starts as a new product that keeps the same catalog
        /// ID and product info. Any unlisted product type throws NotSupportedException.
        /// </summary>
        protected override IProductForm MakeForm(ProductEntry product, bool makeCopy) =>
            product.Product switch {
                TunnelProductInfo productInfo => new TunnelProductForm(makeCopy ? default : product.ProductID, product.ProductCatalogID, productInfo),
                MultipleJumpsProductInfo productInfo => new MultipleJumpsProductForm(makeCopy ? default : product.ProductID, product.ProductCatalogID, productInfo),
                JumpProductInfo productInfo => new TandemProductForm(makeCopy ? default : product.ProductID, product.ProductCatalogID, productInfo),
                SimpleProductInfo productInfo => new SimpleProductForm(makeCopy ? default : product.ProductID, product.ProductCatalogID, productInfo),
                SimpleCodeProductInfo productInfo => new SimpleCodeProductForm(makeCopy ? default : product.ProductID, product.ProductCatalogID, productInfo),
                UnlimitedSportJumpsProduct productInfo => new UnlimitedSportJumpsProductForm(makeCopy ? default : product.ProductID, product.ProductCatalogID, productInfo),
                UnlimitedJumpsProduct productInfo => new UnlimitedJumpsProductForm(makeCopy ? default : product.ProductID, product.ProductCatalogID, productInfo),
                SportJumpProduct productInfo => new SportJumpProductForm(makeCopy ? default : product.ProductID, product.ProductCatalogID, productInfo),
                ObserverProduct productInfo => new ObserverProductForm(makeCopy ? default : product.ProductID, product.ProductCatalogID, productInfo),
                SpecialtyJumpProduct productInfo => new SpecialtyJumpProductForm(makeCopy ? default : product.ProductID, product.ProductCatalogID, productInfo),
                AffJumpProduct productInfo => new AffJumpProductForm(makeCopy ? default : product.ProductID, product.ProductCatalogID, productInfo),
                TandemInstructorTrainingJumpProduct productInfo => new TandemInstructorTrainingJumpProductForm(makeCopy ? default : product.ProductID, product.ProductCatalogID, productInfo),
                PersonalTeamTicketProduct productInfo => new PersonalTeamJumpProductForm(makeCopy ? default : product.ProductID, product.ProductCatalogID, productInfo),
                TeamTicketProduct productInfo => new TeamJumpProductForm(makeCopy ? default : product.ProductID, product.ProductCatalogID, productInfo),
                PerJumpGearRentalProduct productInfo => new PerJumpGearRentalProductForm(makeCopy ? default : product.ProductID, product.ProductCatalogID, productInfo),
                DailyGearRentalProduct productInfo => new DailyGearRentalProductForm(makeCopy ? default : product.ProductID, product.ProductCatalogID, productInfo),
                DailyGearRentalPackingProduct productInfo => new DailyGearRentalPackingProductForm(makeCopy ? default : product.ProductID, product.ProductCatalogID, productInfo),
                _ => throw new NotSupportedException(),
            };

        protected override VNode RenderNewProductButtons(AggregateID<ProductCatalog> productCatalogID, Action<IProductForm> setNewProduct) {
            // If both flags are set, or neither is, the manifest and webshop lists are both
            // offered. If only one flag is set, only that list is offered.
            IEnumerable<ProductFormWrapper> productFormWrappers = Application.Instance switch {
                {IsManifestCustomer: true, IsWebshopCustomer: true} => GetManifestProductFormWrappers().Concat(GetWebshopProductFormWrappers()),
                {IsManifestCustomer: true} => GetManifestProductFormWrappers(),
                {IsWebshopCustomer: true} => GetWebshopProductFormWrappers(),
                _ => GetManifestProductFormWrappers().Concat(GetWebshopProductFormWrappers())
            };

            // The general wrappers are always appended. Groups are arranged by SortBy against the
            // values of ProductType, and the entries inside each group are ordered by title. For
            // example, the three Gear entries appear alphabetically by their translated titles
            // under the Gear heading.
            DropdownPickerGroup<ProductFormWrapper>[] groups = productFormWrappers.Concat(GetGeneralProductFormWrappers())
                .GroupBy(w => w.Type)
                .SortBy(Enum.GetValues<ProductType>(), g => g.Key)
                .Select(g => new DropdownPickerGroup<ProductFormWrapper>(Translate(g.Key), g.OrderBy(w => w.Title).ToArray()))
                .ToArray();

            return Row(Styles.ItemsBaseline & Styles.ML8,
                H3(Translation.Add2(Translation.Product), ProductStyles.Headline),
                DropdownPickerComponent<ProductFormWrapper>.Use(CurrentProductType == null ? Translation.SelectProductType : CurrentProductType.Title, new DropdownPickerGroupCollection<ProductFormWrapper>(groups),
                    pfw => Text(pfw.Title),
                    formWrapper => {
                        // The pick is stored before the new form is handed over, so the next
                        // render shows this title and the Ok button.
                        CurrentProductType = formWrapper;
                        // GetNewProduct builds a new form on every call, so each pick gives the
                        // caller a fresh, unsaved product.
                        setNewProduct(formWrapper.GetNewProduct(productCatalogID));
                    }
                ),
                CurrentProductType == null ? null : IconButton(IconButtonType.Ok, () => setNewProduct(CurrentProductType.GetNewProduct(productCatalogID)))
            );
        }

        /// <summary>
        /// Converts a group key to the heading shown in the dropdown. Any value without an arm gets
        /// whatever Log.MissingTranslation returns as its heading.
        /// </summary>
        private string Translate(ProductType productType) {
            return productType switch {
                ProductType.Tandem => Tr.Tandem,
                ProductType.Tunnel => Translation.Tunnel,
                ProductType.Manifest => Tr.Manifest,
                ProductType.Gear => Tr.Gear,
                ProductType.Miscellaneous => Tr.Miscellaneous,
                _ => Log.MissingTranslation()
            };
        }

        /// <summary>
        /// Yields zero to three entries, depending on the tunnel and tandem flags of the running
        /// application.
        /// </summary>
        private IEnumerable<ProductFormWrapper> GetWebshopProductFormWrappers() {
            if (Application.Instance.IsTunnelCustomer)
                yield return new(ProductType.Tunnel, Translation.TunnelProduct, productCatalogID => new TunnelProductForm(productCatalogID));

            if (Application.Instance.IsTandemCustomer)
                yield return new(ProductType.Tandem, Translation.TandemProduct, productCatalogID => new TandemProductForm(productCatalogID));

            // The multiple-jumps form is offered to tandem customers except one specific customer,
            // and it uses a fixed English title rather than a translation.
            if (Application.Instance.IsTandemCustomer && Application.Instance.Customer != Customers.AlvaTro)
                yield return new(ProductType.Tandem, "Two for one", productCatalogID => new MultipleJumpsProductForm(productCatalogID));
        }

        /// <summary>
        /// Always yields twelve entries: nine under Manifest and three under Gear, regardless of
        /// which flags are set.
        /// </summary>
        private IEnumerable<ProductFormWrapper> GetManifestProductFormWrappers() {
            yield return new(ProductType.Manifest, Tr.SportJump, productCatalogID => new SportJumpProductForm(productCatalogID));
            yield return new(ProductType.Manifest, Tr.Observer, productCatalogID => new ObserverProductForm(productCatalogID));
            yield return new(ProductType.Manifest, Tr.SpecialtyJump, productCatalogID => new SpecialtyJumpProductForm(productCatalogID));
            yield return new(ProductType.Manifest, Tr.UnlimitedJumps, productCatalogID => new UnlimitedJumpsProductForm(productCatalogID));
            yield return new(ProductType.Manifest, Tr.UnlimitedSportJumps, productCatalogID => new UnlimitedSportJumpsProductForm(productCatalogID));
            yield return new(ProductType.Manifest, Tr.AffJump, productCatalogID => new AffJumpProductForm(productCatalogID));
            yield return new(ProductType.Manifest, Tr.CourseJump, productCatalogID => new TandemInstructorTrainingJumpProductForm(productCatalogID));
            yield return new(ProductType.Manifest, Tr.PersonalTeamTicket, productCatalogID => new PersonalTeamJumpProductForm(productCatalogID));
            yield return new(ProductType.Manifest, Tr.TeamTicket, productCatalogID => new TeamJumpProductForm(productCatalogID));
            yield return new(ProductType.Gear, Tr.PerJumpGearRental, productCatalogID => new PerJumpGearRentalProductForm(productCatalogID));
            yield return new(ProductType.Gear, Tr.DailyGearRental, productCatalogID => new DailyGearRentalProductForm(productCatalogID));
            yield return new(ProductType.Gear, Tr.DailyGearRentalPacking, productCatalogID => new DailyGearRentalPackingProductForm(productCatalogID));
        }

        /// <summary>
        /// These two Miscellaneous entries are offered to every customer, whatever the manifest and
        /// webshop flags are.
        /// </summary>
        private IEnumerable<ProductFormWrapper> GetGeneralProductFormWrappers() {
            yield return new(ProductType.Miscellaneous, Translation.SimpleProduct, productCatalogID => new SimpleProductForm(productCatalogID));
            yield return new(ProductType.Miscellaneous, Translation.SimpleCodeProduct, productCatalogID => new SimpleCodeProductForm(productCatalogID));
        }

        /// <summary>
        /// Type chooses the dropdown group, Title is both the label and the sort key, and
        /// GetNewProduct builds a form for the given catalog.
        /// </summary>
        private record ProductFormWrapper(ProductType Type, string Title, Func<AggregateID<ProductCatalog>, IProductForm> GetNewProduct);

        /// <summary>
        /// The group headings in the new-product dropdown follow the order of these values, as
        /// passed to SortBy.
        /// </summary>
        private enum ProductType {
            Tandem,
            Tunnel,
            Manifest,
            Gear,
            Miscellaneous,
        }
    }
}
