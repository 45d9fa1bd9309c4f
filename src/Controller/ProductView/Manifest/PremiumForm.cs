/*
 * Edits one premium-and-price pair shown as a row. A premium picker sits in a fixed-width column
 * next to a nested price form, and GetPremiumPrice reads both back together.
 */
using ACL.MUI;
using ACL.MUI.Form;
using ACL.UI.React;
using BC;
using BC.Billing.ProductCatalog;
using BC.Products;
using static MainApp.Billing.Controller.BaseProductController;
using MainApp.Manifest;
using static ACL.MUI.DOM;

namespace MainApp.Controller.ProductView.Manifest
{
    internal class PremiumForm : Form<PremiumPrice>
    {
        public EditField<string> Premium { get; init; }

        public PriceForm Price { get; init; }

        /// <summary>
        /// A new row has no premium chosen and a zero price.
        /// </summary>
        public PremiumForm() : this(new PremiumPrice(null, ProductPrice.Zero))
        {
        }

        public PremiumForm(PremiumPrice item) : base(item, false, false)
        {
            // The text is kept as entered, with no parsing step and no check passed.
            Premium = new EditField<string>(() => item.Premium, s => s);
            Price = new PriceForm(item.Price, PriceDefinitionOverride.NoOverride);
            RegisterForms(Price);
        }

        public VNode Render()
        {
            return Row(
                DOM.Div(BasicStyles.W20C,
                    Premium.RenderPremiumPicker()),
                Price.Render());
        }

        public PremiumPrice GetPremiumPrice() => new(Premium.Value, Price.GetNewPrice());
    }
}
