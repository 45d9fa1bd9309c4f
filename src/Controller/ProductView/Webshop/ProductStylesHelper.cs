/*
 * Declares the style handles for the webshop product views and builds their CSS rules. The static
 * constructor passes this type to DOM.RegisterStyles before any member is used. Each instance is
 * created with a Theme and exposes Rules, which pairs the handles with fixed sizes and colors;
 * only the selected tab takes its color from the theme. Nested definitions scope overview rows
 * inside their list or container and stripe their backgrounds.
 */
using ACL.CSS;
using ACL.MUI;
using ACL.UI.React;
using static ACL.MUI.DOM;

namespace MainApp.Controller.ProductView.Webshop;

/// <summary>
/// The Style fields are static and shared by every instance; only the theme differs between
/// instances.
/// </summary>
public class ProductStyles
{
    /// <summary>
    /// Kept only so that Rules can read the theme's primary color for the selected tab.
    /// </summary>
    private readonly Theme CurrentTheme;
    public static Style CatalogContainer;
    public static Style CatalogList;
    public static Style CatalogOverview;
    public static Style CatalogOverviewText;
    public static Style CatalogEdit;
    public static Style CameraLabel;

    public static Style ProductContainer;
    public static Style ProductOverview;
    public static Style ProductOverviewText;
    public static Style ProductEdit;

    public static Style AltitudesText;
    public static Style HeaderText;
    public static Style Text;
    public static Style TypeAndExpirationContainer;
    public static Style SubListContainer;
    public static Style AltitudeContainer;

    public static Style DeleteButton;
    public static Style SubProductText;

    public static Style TunnelMinuteTypeTitle;
    public static Style TunnelMinuteTypePriceForm;

    /// <summary>
    /// A gray clickable tab; when it also carries MarkerStyles.Selected, its background switches to
    /// CurrentTheme.PrimaryColor.
    /// </summary>
    public static Style TabItem;
    public static Style RestrictionContainer;

    public static Style ExpirationDatesText;

    public static Style MarginLeft;

    public static Style AltitudeWidth;
    public static Style LocationFormRow;

    /// <summary>
    /// A static constructor runs once, before the first access to any static member, so
    /// registration happens before Rules or a view reads these Style fields.
    /// </summary>
    static ProductStyles() => DOM.RegisterStyles<ProductStyles>();

    /// <summary>
    /// Internal, so only code in this assembly supplies the theme.
    /// </summary>
    internal ProductStyles(Theme currentTheme) => CurrentTheme = currentTheme;

    /// <summary>
    /// Built anew on every read, so a changed theme takes effect on the next read. Rows matching
    /// CatalogOverview inside CatalogList get aliceblue, and odd-numbered ones are overridden to
    /// lightgray, which stripes the list. ProductOverview rows inside ProductContainer get the same
    /// striping. TypeAndExpirationContainer and AltitudeContainer also include SubListContainer's
    /// margins.
    /// </summary>
    public Rule[] Rules => DOM.RuleSet(
        DOM.Def(CatalogContainer, Margin("1rem"), Width("25rem"),
                Def($"& .{CatalogList}",
                    Def($"& .{CatalogOverview}",
                        BackgroundColor("aliceblue"),
                        Def("&:nth-of-type(odd)",
                            BackgroundColor("lightgray")),
                        Padding("0.5rem")))),
        DOM.Def(AltitudeWidth, Width("15.5rem")),
        DOM.Def(TypeAndExpirationContainer, BasicStyles.CardSubChild, BasicStyles.W100,
                Padding("0 0.5rem"), SubListContainer),
        DOM.Def(ExpirationDatesText, MinWidth("10rem"), MarginLeft("0.5rem")),
        DOM.Def(MarginLeft, MarginLeft("0.3rem")),
        DOM.Def(LocationFormRow, MarginLeft("0.5rem"), MarginBottom("1.5rem")),
        DOM.Def(ProductContainer, Margin("1rem"), Width("36rem"),
                Def($"& .{ProductOverview}",
                    Padding("0.5rem"), BackgroundColor("aliceblue"),
                    Def("&:nth-of-type(odd)",
                        BackgroundColor("lightgray")),
                    Def($"& .{ProductOverviewText}"))),
        DOM.Def(RestrictionContainer, Width("fit-content"), AlignItems("end")),
        DOM.Def(CameraLabel, PaddingTop("1.5rem"), MarginLeft("1rem"), Width("8rem")),
        DOM.Def(ProductEdit, MarginLeft("1rem")),
        DOM.Def(SubListContainer, MarginTop("1rem"), MarginBottom("1rem")),
        DOM.Def(TabItem,
            Padding("0.5rem"),
            BorderRadius("0.2rem"), MarginRight("0.1rem"),
            Cursor("pointer"), Color("white"), BackgroundColor("#808080"),
            AndDef(MarkerStyles.Selected, BackgroundColor(CurrentTheme.PrimaryColor))),
        DOM.Def(AltitudeContainer, SubListContainer, BasicStyles.CardSubChild, BasicStyles.W100,
        Padding("0 0.5rem 0.5rem 0.5rem")),
        DOM.Def(HeaderText, FontSize("1.2rem"), Padding("0.5rem"), Margin("0.5rem 0")),
        DOM.Def(Text, MarginLeft("0.5rem")),
        DOM.Def(AltitudesText, Padding("0.5rem")),
        DOM.Def(DeleteButton, Color("red"), Width("1rem"), PaddingTop("0.7rem"),
                FontSize("1.2rem"), FontWeight("800")),
        DOM.Def(SubProductText, PaddingTop("0.7rem"), PaddingRight("0.5rem"), Width("7rem"),
                FontSize("1.2rem"), Overflow("hidden"), TextOverflow("ellipsis")),
        DOM.Def(TunnelMinuteTypePriceForm, MarginTop("1rem")),
        DOM.Def(TunnelMinuteTypeTitle, Width("5rem"), MarginTop("1.4rem"))
    );


}
