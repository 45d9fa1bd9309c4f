/*
 * Edits one altitude-and-price pair for a block ticket product. An altitude field and a nested
 * price form are rendered side by side in one row, and GetAltitudePrice reads them back together.
 */
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.UI.React;
using ACL.Units;
using BC.Billing.ProductCatalog;
using BC.Manifest.Config;
using BC.Products;
using static MainApp.Billing.Controller.BaseProductController;

namespace MainApp.Controller.ProductView.Manifest;

internal class AltitudeForm : Form<AltitudePrice>
{
    public AltitudeEditField Altitude { get; init; }

    public PriceForm Price { get; init; }

    /// <summary>
    /// A new row starts at altitude 0, in the manifest config's default altitude unit, with a zero
    /// price.
    /// </summary>
    public AltitudeForm() : this(new AltitudePrice(new Altitude(0, Projection<ConfigProjection>.Instance.ManifestConfig.DefaultAltitudeUnit), ProductPrice.Zero))
    {
    }

    public AltitudeForm(AltitudePrice item) : base(item, false, false)
    {
        // The field keeps the item's unit, and the check only sees the numeric part, so a fresh
        // row's 0 is what NoLower1Number receives.
        Altitude = new AltitudeEditField(() => item.Altitude, item.Altitude.Unit, alt =>
            ErroneousState.NoLower1Number(alt.Value));
        Price = new PriceForm(item.Price, PriceDefinitionOverride.NoOverride);
        RegisterForms(Price);
    }

    public VNode Render()
    {
        return DOM.Row(
            Altitude.Render(T.JumpAltitude, BasicStyles.W7C),
            Price.Render()
        );
    }

    public AltitudePrice GetAltitudePrice() => new(Altitude.Value, Price.GetNewPrice());
}
