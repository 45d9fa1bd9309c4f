/*
 * Edits a tandem jump product, covering altitude prices, deposit, tandem level, locations, voucher
 * types, expiration dates, camera package group and restrictions. The constructor fills one field
 * or module per product value from Entry and preselects stored voucher types and locations.
 * RenderSpecificFields composes the sections in a fixed order, and GetCurrentProduct reads them
 * all back into a new JumpProductInfo. The new-product constructor seeds one row at the configured
 * default altitude with zero price, two voucher types and the Normal tandem level. Altitude rows
 * left at zero are dropped when the product is built.
 */
using static BC.Webshop.Translation;

using ACL;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Form;
using ACL.Units;
using BC.Location;
using MainApp.Billing.Controller;
using static MainApp.Billing.Controller.BaseProductController;
using MainApp.Webshop.Controller.Backend;
using ACL.UI.React;
using BC;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using BC.Package.PackageGroup;
using BC.Products;
using BC.Webshop;

using ConfigProjection = BC.Webshop.Config.ConfigProjection;
using ManifestConfigProjection = BC.Manifest.Config.ConfigProjection;
using System.Linq;

namespace MainApp.Controller.ProductView.Webshop;

class TandemProductForm : ConfiguredLanguagesProductForm<JumpProductInfo>
{
   /// <summary>
   /// One row per altitude and its jump price. GetCurrentProduct keeps only rows with a non-zero
   /// altitude.
   /// </summary>
   protected readonly FormList<AltitudePriceForm> Altitudes;
   protected readonly FormList<RestrictionBaseForm> Restrictions;
   protected readonly EditField<decimal> DepositAmount;
   protected readonly EditField<TandemLevel> TandemLevel;
   protected readonly LocationSelectionModule Locations;
   protected readonly VoucherTypeModule VoucherTypes;
   protected readonly ExpirationDatesForm ExpirationDatesForm;
   protected readonly EditField<AggregateID<PackageGroup>> PackageGroup;

   protected override string TypeTranslation => TandemProduct;


   /// <summary>
   /// The package group stays default, which the picker shows as None until one is chosen.
   /// </summary>
   public TandemProductForm(AggregateID<ProductCatalog> productCatalogID)
      : this(default, productCatalogID, new JumpProductInfo(new ProductInfo(),
         null,
         [new AltitudePrice(ConfigProjection.Instance.GeneralConfig.DefaultAltitudeWithUnit, ProductPrice.Zero)],
         default, /* Package group */
         decimal.Zero,
         [],
         [VoucherType.ValidVoucher, VoucherType.EntryOnLanding],
         new ExpirationDates(default, default),
         BC.TandemLevel.Normal,
         null))
   {
   }

   public TandemProductForm(AggregateID<Product> productID, AggregateID<ProductCatalog> productCatalogID, JumpProductInfo entry)
      : base(productID, productCatalogID, entry)
   {
      // When Entry has no altitudes, the list starts with one row at altitude zero in the default
      // unit. Unless that row is edited, it is discarded on save.
      Altitudes = new FormList<AltitudePriceForm>(() => Entry.Altitudes?.Select(s => new AltitudePriceForm(s))
                                                               ?? Tools.Yield(new AltitudePriceForm(new AltitudePrice(new Altitude(decimal.Zero, ConfigProjection.Instance.GeneralConfig.DefaultAltitudeUnit), ProductPrice.Zero))));

      DepositAmount = new EditField<decimal>(() => Entry.DepositAmount,
                                              decimal.Parse);

      // Restrictions the factory maps to null are dropped from the form.
      Restrictions = new FormList<RestrictionBaseForm>(() => Entry.Restrictions?.Select(RestrictionHelper.RestrictionFactory).WhereNotNull());
      RestrictionHelper.AddRestrictions(Restrictions);

      // The location picker is limited to ScheduleType.Jumps.
      Locations = new LocationSelectionModule(ScheduleType.Jumps, null, null);


      VoucherTypes = new VoucherTypeModule();

      this.PackageGroup = new EditField<AggregateID<PackageGroup>>(() => entry.PackageGroupID);

      ExpirationDatesForm = new ExpirationDatesForm(entry.ExpirationDates);

      this.TandemLevel = new EditField<TandemLevel>(() => Entry.TandemLevel);

      // Preselects the stored voucher types and locations so the modules reflect the product being
      // edited.
      foreach (var version in Entry.VoucherTypes)
         VoucherTypes.ToggleState(version);

      foreach (var location in Entry.Locations)
         Locations.ToggleLocation(location);

      // Only these three are registered as child forms; the other fields are read directly in
      // GetCurrentProduct.
      RegisterForms([Altitudes, ExpirationDatesForm, Restrictions]);
   }

   protected override JumpProductInfo GetCurrentProduct()
   {
      // Rows whose altitude value is zero are skipped. For example, rows at 0 and 4000 produce a
      // single 4000 entry, and if every row is zero the array is empty.
      var altitudes = Altitudes
                     .Where(w => w.Altitude.Value.Value != decimal.Zero)
                     .Select(s => new AltitudePrice(s.Altitude.Value, s.Price.GetNewPrice())).ToArray();
      return new JumpProductInfo(GetProductInfo(),
         ProductIdentity.Value,
         altitudes,
         PackageGroup.Value,
         DepositAmount.Value,
         Locations.GetSelectedLocations().ToArray(),
         VoucherTypes.Selections,
         ExpirationDatesForm.NewExpirations(),
         TandemLevel.Value,
         Restrictions.Select(r => r.GetNewRestriction()).WhereNotNull().ToArray()
         );
   }

   /// <summary>
   /// The label is None when no group is set; otherwise the group's name comes from the projection,
   /// and a group that is missing there gives a null label. Choosing an entry stores its group ID.
   /// </summary>
   protected VNode AdditionalContentRender()
   {
      return
         DOM.Row(NUI.Styles.ItemsBaseline,
            DOM.H4(CameraPackageGroup),
            DropdownPickerComponent<PackageGroupEntry>.Use(PackageGroup.Value == default ? None : Projection<PackageGroupProjection>.Instance[PackageGroup.Value]?.PackageGroupInfo.Name,
               Projection<PackageGroupProjection>.Instance,
               entry => DOM.Text(entry.PackageGroupInfo.Name),
               entry => PackageGroup.Value = entry.PackageGroupID));
   }

   protected override VNode RenderSpecificFields()
   {
      return DOM.Fragment(
         ProductIdentity.Render(WebsiteProductIdentity),
         RenderTypeAndExpirations(),
         Locations.RenderProductVersion(),
         RenderSubProducts(),
         RenderAltitudes(),
         AdditionalContentRender()
      );
   }

   /// <summary>
   /// The tandem level picker appears only when the manifest config enables tandem levels.
   /// TandemLevel.Value is saved either way.
   /// </summary>
   VNode RenderTypeAndExpirations()
   {
      return DOM.Div(ProductStyles.TypeAndExpirationContainer,
         DOM.Text($"{Options}:", ProductStyles.HeaderText),
         !Projection<ManifestConfigProjection>.Instance.ManifestConfig.EnableTandemLevels ? null :
            DOM.Row(BasicStyles.AlignItemsBaseline,
               DOM.H4("Tandem Level", ProductStyles.ExpirationDatesText),
               DOM.EnumPicker(TandemLevel)),
         VoucherTypes.RenderProductVersion(),
         ExpirationDatesForm.Render(),
         RestrictionHelper.RenderRestrictions(Restrictions));
   }

   /// <summary>
   /// The add button appends a row at altitude zero in the default unit. The delete button is
   /// hidden while only one row exists, so the rows cannot be removed down to none here.
   /// </summary>
   VNode RenderAltitudes()
   {
      return DOM.Div(ProductStyles.AltitudeContainer,
         DOM.Row(BasicStyles.AlignItemsBaseline,
            ACL.UI.React.DOM.Text($"{AltitudesAndJumpPrices}:", ProductStyles.HeaderText),
            DOM.IconButton(DOM.IconButtonType.Add,
               () => Altitudes.Add(new AltitudePriceForm(new AltitudePrice(new Altitude(decimal.Zero, ConfigProjection.Instance.GeneralConfig.DefaultAltitudeUnit), ProductPrice.Zero)))
            )
         ),
         DOM.Div(
            DOM.Fragment(Altitudes.Select(s =>
               DOM.Row(BasicStyles.CardChild & BasicStyles.AlignItemsBaseline & BasicStyles.W100,
                  s.Render(),
                  Altitudes.Count <= 1 ? null :
                     DOM.IconButton(DOM.IconButtonType.Delete,
                        () => Altitudes.Remove(s))
                )
             ))),
         DepositAmount.Render(Deposit)
      );
   }
}
