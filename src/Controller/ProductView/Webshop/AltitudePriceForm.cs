/*
 * Edits one altitude-and-price pair. It combines an altitude field that rejects values below 1
 * with a nested price form registered as a child. GetCurrentEntry rebuilds the pair from both.
 */
using ACL.MUI;
using BC.Products;
using BC.Webshop;
using MainApp.Controller.ProductView.Webshop;

namespace MainApp.Controller.ProductView.Webshop
{
    internal class AltitudePriceForm : MUI.Form.Form<AltitudePrice>
    {
        public MUI.Form.AltitudeEditField Altitude { get; init; }

        public Billing.Controller.BaseProductController.PriceForm Price { get; init; }

        public AltitudePriceForm(AltitudePrice item) : base(item, false, true)
        {
            // The unit stays fixed to the item's original unit, and only the numeric value is
            // validated.
            Altitude = new(() => item.Altitude, item.Altitude.Unit, alt => MUI.Form.ErroneousState.NoLower1Number(alt.Value));
            Price = new(item.Price);
            RegisterForms(Price);
        }

        protected override AltitudePrice GetCurrentEntry()
        {
            return new AltitudePrice(Altitude.Value, Price.GetNewPrice());
        }

        public ACL.UI.React.VNode Render()
        {
            return MUI.DOM.Row(
                Altitude.Render(T.JumpAltitude, ProductStyles.AltitudesText & BasicStyles.W7C),
                Price.Render());
        }
    }
}
