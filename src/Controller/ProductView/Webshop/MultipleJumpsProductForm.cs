/*
 * Editor for a multiple-jumps product. It gathers a price override, deposit, locations, voucher
 * type, expiration dates, altitude, restrictions and a list of sub-tandem products, then rebuilds
 * a MultipleJumpsProductInfo from them. The constructor seeds each field from the entry and
 * registers the sub-product list, restriction list and expiration form as child forms. Stored
 * locations are toggled on one by one after construction. GetCurrentProduct turns placeholder
 * values back into absence: the override price when its checkbox is off, a zero altitude, and
 * restrictions whose form yields null.
 */
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using MainApp.Webshop.Controller.Backend;
using ACL.MUI.Components;
using ACL.UI.React;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using BC.Location;
using BC.Products;
using BC.Webshop;
using BC.Webshop.Config;
using System;
using System.Linq;
using ACL.Units;
using static MainApp.Billing.Controller.BaseProductController;

namespace MainApp.Controller.ProductView.Webshop
{
    internal class MultipleJumpsProductForm : ConfiguredLanguagesProductForm<MultipleJumpsProductInfo>
    {
        protected override string TypeTranslation => "Two for one";

        private readonly BoolEditField OverridePrice;
        private readonly PriceForm TotalAmount;
        private readonly EditField<decimal> Deposit;
        private readonly LocationSelectionModule Locations;
        private readonly EditField<VoucherType> VoucherType;
        private readonly ExpirationDatesForm ExpirationDates;
        private readonly FormList<SubTandemProductForm> SubTandemProducts;
        private readonly AltitudeEditField Altitude;
        private readonly FormList<RestrictionBaseForm> Restrictions;

        /// <summary>
        /// Starts a new product with a fresh ID, empty identity, zero amounts, no locations or
        /// sub-products, empty expiration dates, zero altitude in the configured default unit and
        /// no restrictions.
        /// </summary>
        public MultipleJumpsProductForm(AggregateID<ProductCatalog> productCatalogID)
            : this(new(), productCatalogID, new(new(), string.Empty, ProductPrice.Zero, 0, Array.Empty<AggregateID<Location>>(), new(new(), new()), default, Array.Empty<SubTandemProduct>(), new Altitude(0, Projection<ConfigProjection>.Instance.GeneralConfig.DefaultAltitudeUnit), null))
        {
        }

        public MultipleJumpsProductForm(AggregateID<BC.Billing.ProductCatalog.Product> productID, AggregateID<ProductCatalog> productCatalogID, MultipleJumpsProductInfo entry) : base(productID, productCatalogID, entry)
        {
            // Seeded with the override or zero so the price form always exists; the OverridePrice
            // checkbox alone decides whether it is saved.
            TotalAmount = new Billing.Controller.BaseProductController.PriceForm(Entry.OverrideTotalAmount ?? ProductPrice.Zero);
            Deposit = new(() => Entry.DepositAmount, decimal.Parse);
            Locations = new(default(ScheduleType));
            VoucherType = new(() => Entry.OverrideVoucherType);
            ExpirationDates = new(Entry.ExpirationDates);
            SubTandemProducts = new(() => Entry.SubProducts.Select(sp => new SubTandemProductForm(sp)));
            // A missing altitude override shows as 0 in the configured default unit, and the unit
            // follows the override when one exists.
            Altitude = new(() => Entry.OverrideAltitude ?? new(0, Projection<ConfigProjection>.Instance.GeneralConfig.DefaultAltitudeUnit), Entry.OverrideAltitude?.Unit ?? Projection<ConfigProjection>.Instance.GeneralConfig.DefaultAltitudeUnit);
            // Each stored restriction goes through the factory, and those that produce no form are
            // dropped.
            Restrictions = new(() => Entry.Restrictions?.Select(RestrictionHelper.RestrictionFactory).WhereNotNull());
            OverridePrice = new(() => Entry.OverrideTotalAmount is not null);
            RestrictionHelper.AddRestrictions(Restrictions);
            foreach (var location in Entry.Locations) Locations.ToggleLocation(location);
            RegisterForms(SubTandemProducts, Restrictions, ExpirationDates);
        }

        protected override MultipleJumpsProductInfo GetCurrentProduct()
        {
            var overrideTotalAmount = OverridePrice.Value ? TotalAmount.GetNewPrice() : null;
            // Zero means "no override": a stored null shows as 0 and saves back as null, while
            // 1500 saves as 1500.
            Altitude? alt = Altitude.Value.Value == 0 ? null : Altitude.Value;
            // Disabled or empty restriction forms return null and are filtered out, so only active
            // restrictions are stored.
            return new(GetProductInfo(), ProductIdentity.Value, overrideTotalAmount, Deposit.Value, Locations.GetSelectedLocations().ToArray(), ExpirationDates.NewExpirations(), VoucherType.Value, SubTandemProducts.Select(stp => stp.GetNewSubProduct()).ToArray(), alt, Restrictions.Select(r => r.GetNewRestriction()).WhereNotNull().ToArray());
        }

        protected override VNode RenderSpecificFields()
        {
            return DOM.Div(
                DOM.Div(ProductStyles.TypeAndExpirationContainer, //= Type and Dates
                    ProductIdentity.Render(Translation.WebsiteProductIdentity),
                    DOM.Row(NUI.Styles.ItemsCenter,
                        OverridePrice.Render(Translation.OverrideAmount),
                        OverridePrice.Value ? TotalAmount.Render() : null),
                    Deposit.Render(Translation.Deposit),
                    Locations.RenderProductVersion(),
                    Altitude.Render(Translation.Altitude, ProductStyles.AltitudeWidth),
                    DOM.Row(BasicStyles.AlignItemsBaseline, //==================== TypeSelection
                        DOM.H4(Translation.OverrideType, ProductStyles.ExpirationDatesText & BasicStyles.W15C),
                        DropdownPickerComponent<VoucherType>.Use(VoucherType.Value == BC.Products.VoucherType.None ? Translation.NoSelection : VoucherType.Value.ToString(), Enum.GetValues<VoucherType>().Distinct(), vt => DOM.Text(vt.ToString()), vt => VoucherType.Value = vt)
                    ),//===================================================== TypeSelection
                    ExpirationDates.Render(Translation.OverrideVoucherExpiration, Translation.OverrideTicketExpiration, BasicStyles.W15C),
                    RestrictionHelper.RenderRestrictions(Restrictions)
                    ), //==================================================== Type and Dates
                DOM.Row(BasicStyles.AlignItemsBaseline,
                    DOM.H4(Translation.Products),
                    DOM.IconButton(DOM.IconButtonType.Add, () => SubTandemProducts.Add(new(new(default, 1, null, BC.Products.VoucherType.None, new Altitude(0, Projection<ConfigProjection>.Instance.GeneralConfig.DefaultAltitudeUnit), new(new(), new())))))),
                DOM.Fragment(SubTandemProducts.Select(stp => stp.Render(sp => SubTandemProducts.Remove(sp)))));
        }
    }
}
