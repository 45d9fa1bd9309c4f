/*
 * Voucher type filter whose clickable tabs toggle types in and out of a selection. When nothing is
 * selected, Selections returns every type except None, so an empty selection acts as no filter.
 */
using ACL.MUI;
using ACL.UI.React;
using BC.Webshop;
using MainApp.Controller.ProductView.Webshop;
using static ACL.MUI.DOM;


namespace MainApp.Webshop.Controller.Backend;

public class VoucherTypeModule
{
    public static BC.Products.VoucherType[] Values =>
        Enum.GetValues<BC.Products.VoucherType>().Distinct().Where(w => w != BC.Products.VoucherType.None).ToArray();

    private readonly List<BC.Products.VoucherType> Selection = new();

    public BC.Products.VoucherType[] Selections =>
        Selection.Any() ? Selection.ToArray() : Values;

    public void ToggleState(BC.Products.VoucherType type)
    {
        // A type that was already selected is removed; otherwise it is added.
        if (Selection.Remove(type)) return;

        Selection.Add(type);
    }

    private VNode RenderTypes() => Fragment(Values.Select(vt =>
        Text(GetTypeName(vt), (Selection.Contains(vt) ? MarkerStyles.Selected : null) & ProductStyles.TabItem
            , () => ToggleState(vt))));

    public VNode Render() => Row(Styles.LocationRow, RenderTypes());

    public VNode RenderProductVersion() => Row(BasicStyles.AlignItemsBaseline
        , H4(Translation.SelectType, ProductStyles.ExpirationDatesText), Row(RenderTypes()).WithStyle(ProductStyles.MarginLeft));

    /// <summary>
    /// Voucher gets a translated label and Ticket a fixed one. Any other type shows its enum name.
    /// </summary>
    internal static string GetTypeName(BC.Products.VoucherType type) => type switch
    {
        BC.Products.VoucherType.Voucher => Translation.Voucher,
        BC.Products.VoucherType.Ticket => "Ticket",
        _ => type.ToString()
    };
}
