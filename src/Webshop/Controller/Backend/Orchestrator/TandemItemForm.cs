/*
 * Edits a tandem order item whose camera package can be chosen, on top of the shared tandem form
 * in TandemItemFormBase. The constructor seeds a package selection from the item's stored camera
 * package or from the product's webshop default package group, and every later change to that
 * selection recalculates the price. The overrides add the package to the built TandemInfo, to the
 * card and edit views, to the title, and to the checks that decide whether a price can be found.
 */
using System.Linq;
using ACL.ES;
using ACL.MUI;
using ACL.NUI;
using static ACL.MUI.DOM;
using ACL.MUI.Form;
using ACL.UI.React;
using BC.Products;
using ACL.MUI.Form.Base;
using ACL.Sys;
using ACL.Units;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using BC.Location;
using BC.Location.Command;
using BC.OrderItems;
using BC.Webshop;
using Application = MainApp.Application;

namespace MainApp.Webshop.Controller.Backend.Orchestrator
{
    public class TandemItemForm : TandemItemFormBase
    {
        private readonly CustomFrontends.PackageSelection PackageSelection;

        public TandemItemForm(OrderItemEntry entry, OrderForm orderForm, LocalDateTime currentDateTime, OrchestratorState state, AggregateID<Location> locationID, bool isNew)
            : base(entry, orderForm, currentDateTime, state, locationID, isNew)
        {
            var cameraPackage = TandemOrderItem.TandemInfo?.CameraPackage;
            // A stored package counts only when its PackageID is set; otherwise the selection
            // starts from the product's default package group, or from default when the product
            // has none.
            PackageSelection = cameraPackage != null && cameraPackage.PackageID != default
                ? new(cameraPackage)
                : new(Projection<BC.Package.PackageGroup.PackageGroupProjection>.Instance.WebshopDefault(ValueInfoForm.ProductID.Value)?.PackageGroupID ?? default);
            PackageSelection.Changed += OnPackageSelectionChanged;
            RegisterForms(PackageSelection);
            // New items re-check their product at once, except items produced by redeeming a
            // voucher, which keep the product they came with.
            if (IsNewItem && !State.IsVoucherRedemptionResult(entry.OrderItem.OrderItemID))
                RevalidateProduct();
        }

        protected override BC.Billing.Order.OrderItem GetNewOrderItemWithoutMetadata() => this.GetNewTandemItem(this.GetTandemInfo());

        public override bool OptionsChanged => this.PackageSelection.HasChanged;

        protected override void OnProductSet()
        {
            // The handler is detached while the group is swapped, so any Changed raised during
            // SetPackageGroup does not trigger CalculatePrice; it is attached again right after.
            this.PackageSelection.Changed -= OnPackageSelectionChanged;
            this.PackageSelection.SetPackageGroup(Projection<BC.Package.PackageGroup.PackageGroupProjection>.Instance.WebshopDefault(ValueInfoForm.ProductID.Value)?.PackageGroupID ?? default);
            this.PackageSelection.Changed += OnPackageSelectionChanged;

            // Only new items get a fresh default expiry, because an existing item keeps the expiry
            // it already has.
            if (IsNewItem) Expiry.UpdateDefaultExpiration();
        }

        private void OnPackageSelectionChanged(object sender, System.EventArgs e) => CalculatePrice();

        /// <summary>
        /// Combines the chosen package (built from the stored camera package), the altitude, the
        /// catalog's tandem level for the current product and the weight.
        /// </summary>
        protected override TandemInfo GetTandemInfo() => new(PackageSelection.GetNewInfo(TandemOrderItem.TandemInfo.CameraPackage), Altitude.Value, Projection<ProductCatalogProjection>.Instance[ValueInfoForm.ProductID.Value].GetTandemLevel(), WeightEditField.Value);

        protected override VNode AdditionalOptionsCardRender()
        {
            var reference = TandemOrderItem.ExtKey is null
                ? null
                : $"{Translation.Reference}: {TandemOrderItem.ExtKey}";
            // Outside edit mode the card shows the package selection beside the reference. In edit
            // mode only the reference appears, because AdditionalOptionsEditRender already renders
            // the selection.
            if (!ShowEdit) return Row(Styles.ItemsBaseline, PackageSelection.RenderSelection(true), Text(reference, OrderStyles.OrderItemCardText));
            return Text(reference, OrderStyles.OrderItemCardText);
        }

        protected override ProductEntry[] GetProducts()
        {
            // Vouchers are checked against the current time and tickets against their scheduled
            // date and time.
            var dateTimeToCheck = IsVoucher ? Sys.Time.NowLocal : DateAndTime;
            var filteredProducts = Projection<ProductCatalogProjection>.Instance.GetAllProducts().Where(entry =>
            {
                if (entry.Product is not JumpProductInfo jumpProduct) return false; // Filter all non-specialized jumps
                if (!jumpProduct.VoucherTypes.Contains(VoucherType)) return false; // All Products of wrong VoucherType
                var location = Projection<LocationProjection>.Instance[LocationID.Value];
                var holidayCalendarID = location?.Info.HolidayCalendarID ?? default;
                if (!entry.IsNotRestrictedAndValid(dateTimeToCheck, holidayCalendarID)) return false; // All Products not time/date suitable
                if (!jumpProduct.Altitudes.Any(a => a.Altitude.Value == Altitude.Value.Value)) return false; // All Products with invalid altitudes
                // An unset location admits every product that passed the earlier checks.
                return LocationID.Value == default || jumpProduct.Locations.Any(a => a == LocationID.Value); // If LocationID is set, filter all unavailable
            });
            return filteredProducts.ToArray();
        }

        protected override VNode AdditionalOptionsEditRender() => Div(Styles.ItemsCenter, PackageSelection.RenderSelection(false));

        /// <summary>
        /// A product is invalid if it is not a jump, offers no matching altitude, or does not list
        /// the current location.
        /// </summary>
        protected override bool InvalidProduct(ProductEntry product)
        {
            return product.Product is not JumpProductInfo prod ||
                   !prod.Altitudes.Any(a => a.Altitude.Value == Altitude.Value.Value) ||
                   !prod.Locations.Any(a => a == LocationID.Value);
        }

        /// <summary>
        /// A true result makes CalculatePrice reset the price instead of computing it.
        /// </summary>
        protected override bool PriceCalculationFailed()
        {
            var product = Projection<ProductCatalogProjection>.Instance[ValueInfoForm.ProductID.Value];
            // no product or no package
            if (product == null || PackageSelection == null) return true;

            // not a jump, no price
            if (product.Product is not JumpProductInfo jump) return true;

            // location not offered by the jump, check if allowed locations contain it otherwise no price
            if (!jump.Locations.Contains(LocationID.Value) && !Projection<LocationProjection>.Instance.GetAllowedLocations(Entry.OrderItemID).Contains(LocationID.Value)) return true;

            // price cannot be calculated -> unavailable
            return !PriceHelperBC.TryGetPrices(jump, Altitude.Value, PackageSelection.GetNewInfo(TandemOrderItem.TandemInfo.CameraPackage), OrderItemID, ValueInfoForm.ProductID.Value, out _);
        }

        protected override LocalizableString AlternateTitleString()
        {
            // One configured customer sees the package name as the title; every other customer
            // sees the tandem voucher or tandem text.
            if (ACL.UI.Manager.Application<Application>.Instance.Customer == Customers.AlvaTro)
                return PackageSelection.GetNewInfo(TandemOrderItem.TandemInfo.CameraPackage).PackageName;
            return (IsVoucher ? Translation.TandemVoucher : Translation.Tandem).ToLocalizableString();
        }
    }
}
