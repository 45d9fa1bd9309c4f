/*
 * Edits an AFF jump product: the constructor builds one sub-form per product field from Entry,
 * RenderSpecificFields lays them out, and GetCurrentProduct reads every field back into a new
 * AffJumpProduct. The shorter constructor seeds a blank product with AffKnowledgeTicket prices,
 * the EntryOnLanding voucher type, zero deposit and default expiration dates. Only AffPrices,
 * ReducedPrice and Restrictions are passed to RegisterForms as child forms.
 */
using static BC.Webshop.Translation;
using System.Collections.Generic;
using System.Linq;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using BC;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using BC.Manifest.Config;
using BC.OrderItems;
using BC.Products;
using BC.Webshop;
using static MainApp.Billing.Controller.BaseProductController;
using MainApp.Controller.ProductView.Webshop;
using MainApp.Webshop.Controller.Backend;
using ACL.UI.React;

namespace MainApp.Controller.ProductView.Manifest;

class AffJumpProductForm : BaseProductForm<AffJumpProduct>
{
   /// <summary>
   /// Always built, even when the product has no reduced price; HasReducedPrice decides whether its
   /// value is kept.
   /// </summary>
   readonly PriceForm ReducedPrice;
   readonly BoolEditField HasReducedPrice;
   readonly FormList<TrainingLevelForm> AffPrices;
   readonly EditField<string> ProductIdentity;
   readonly FormList<RestrictionBaseForm> Restrictions;
   readonly EditField<decimal> DepositAmount;
   protected readonly VoucherTypeModule VoucherTypes;
   protected readonly MainApp.Controller.ProductView.Webshop.ExpirationDatesForm ExpirationDatesForm;

   protected override string TypeTranslation => Tr.AffJump;

   /// <summary>
   /// Starts a new product: the product ID is default, and the price array comes from
   /// EmptyPriceArray with each price created as a single AffKnowledgeTicket entry.
   /// </summary>
   public AffJumpProductForm(AggregateID<ProductCatalog> productCatalogID)
      : this(default,
         productCatalogID,
         new AffJumpProduct(ProductController.EmptyPriceArray<TrainingJumpPrice>(p => new TrainingJumpPrice(1, null, TrainingLevelType.AffKnowledgeTicket, p)),
                            null,
                            null,
                            decimal.Zero,
                            [VoucherType.EntryOnLanding],
                            new ExpirationDates(default, default),
                            null)
         {
            ProductInfo = new ProductInfo()
         })
   {
   }


   public AffJumpProductForm(AggregateID<Product> productID, AggregateID<ProductCatalog> productCatalogID, AffJumpProduct product)
      : base(productID, productCatalogID, product)
   {
      // A missing reduced price starts the editor at ProductPrice.Zero, so the field always has a
      // value to edit while the checkbox is off.
      ReducedPrice = new PriceForm(Entry.ReducedPrice ?? ProductPrice.Zero);
      HasReducedPrice = new BoolEditField(() => Entry.ReducedPrice != null);

      // Each stored jump price gets its own TrainingLevelForm, and every one shares GetNames as
      // its source of ticket names.
      AffPrices = new FormList<TrainingLevelForm>(() => Entry.JumpPrices.Select(a => new TrainingLevelForm(GetNames, a)));

      // The uniqueness check is given productID so the product being edited is excluded; for a new
      // product that ID is default.
      ProductIdentity = new EditField<string>(() => Entry?.ProductIdentity,
         s => s,
         s => ProductIdentityHelper.IsUnique(s, productID));

      // Restrictions the factory maps to null are dropped, so they do not appear in the form.
      Restrictions = new FormList<RestrictionBaseForm>(() => Entry.Restrictions?.Select(RestrictionHelper.RestrictionFactory).WhereNotNull());
      RestrictionHelper.AddRestrictions(Restrictions);

      DepositAmount = new EditField<decimal>(() => Entry.DepositAmount, decimal.Parse);

      VoucherTypes = new VoucherTypeModule();
      // Preselects every voucher type the product already has.
      foreach (VoucherType version in product.VoucherTypes)
         VoucherTypes.ToggleState(version);

      ExpirationDatesForm = new MainApp.Controller.ProductView.Webshop.ExpirationDatesForm(product.ExpirationDates);

      RegisterForms([AffPrices, ReducedPrice, Restrictions,]);
   }

   /// <summary>
   /// Uses a definition's TicketGroup when it is set and its FullName otherwise, then removes
   /// duplicates, so definitions sharing a group appear as one name.
   /// </summary>
   IEnumerable<string> GetNames()
      => ConfigProjection.Instance.CustomJumpTypesConfig.AffDefinitions.Select(a => a.TicketGroup ?? a.FullName).Distinct();

   /// <summary>
   /// The reduced-price editor stays rendered but is made invisible while the checkbox is off, so
   /// an entered value is kept until the product is built. The exam button is shown only when
   /// ShowAddButton accepts the current prices.
   /// </summary>
   protected override VNode RenderSpecificFields()
   {
      return DOM.Fragment(
         DOM.Row(BasicStyles.AlignItemsBaseline & NUI.Styles.MB2,
            ProductIdentity.Render(WebsiteProductIdentity),
            DepositAmount.Render(Deposit)),
         VoucherTypes.RenderProductVersion(),
         ExpirationDatesForm.RenderOnlyVoucher(),
         RestrictionHelper.RenderRestrictions(Restrictions),
         DOM.Row(NUI.Styles.ItemsBaseline,
            HasReducedPrice.Render(Tr.SetOverridePrice),
            DOM.Div(HasReducedPrice.Value ? null : NUI.Styles.Invisible,
                    ReducedPrice.Render())),
         DOM.Fragment(AffPrices.Select(
            a => DOM.Row(
               AffPrices.RenderUpDownHorizontal(a),
               a.Render(),
               DOM.Button(T.Remove,
                  DOM.ButtonType.Delete,
                  () => AffPrices.Remove(a))
            ))),
         RenderAddButton(T.Add2(Tr.AffTicket), TrainingLevelType.AffKnowledgeTicket),
         RenderAddButton(T.Add2(Tr.Text), TrainingLevelType.AffTeaching),
         !TrainingLevelForm.ShowAddButton(AffPrices.Select(a => a.GetTrainingJumpPrice())) ? null :
         RenderAddButton(T.Add2(Translation.Course), TrainingLevelType.AffExam)
      );
   }

   /// <summary>
   /// Appends a new, empty price row of the given training level type to the end of AffPrices.
   /// </summary>
   VNode RenderAddButton(string label, TrainingLevelType trainingLevelType)
   {
      return DOM.Button(label, DOM.ButtonType.Normal, () => AffPrices.Add(new TrainingLevelForm(GetNames, trainingLevelType)));
   }

   /// <summary>
   /// The reduced price is saved only while the checkbox is set, and otherwise becomes null.
   /// Restrictions whose GetNewRestriction returns null are left out.
   /// </summary>
   protected override AffJumpProduct GetCurrentProduct()
   {
      return new AffJumpProduct(AffPrices.Select(a => a.GetTrainingJumpPrice()).ToArray(),
                                HasReducedPrice.Value ? ReducedPrice.GetNewPrice() : null,
                                ProductIdentity.Value,
                                DepositAmount.Value,
                                VoucherTypes.Selections,
                                ExpirationDatesForm.NewExpirations(),
                                Restrictions.Select(r => r.GetNewRestriction()).WhereNotNull().ToArray());
   }
}
