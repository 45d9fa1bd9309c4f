/*
 * Defines the CSS styles of the Solbeno frontend. The public static Style fields are the handles
 * that the cart and item views combine with &, and the static constructor passes the type to
 * DOM.RegisterStyles. Rules gives each handle its declarations, built from the instance's margin,
 * font size, color and card width values. Several rules reuse another by listing it first, such as
 * BoxWithShadow inside EditContainer and CardContainer and TabStyle inside CameraOption and
 * Quantity, and then add or override declarations.
 */
namespace MainApp.Webshop.Controller.CustomFrontends.Solbeno;

using ACL.CSS;
using DOM = ACL.CSS.DOM;
using ACL.NUI;
using ACL.UI.React;

public class SolbenoStyles
{
    /// <summary>
    /// Recolors background, text and border; on an option that also carries TabStyle, this turns
    /// the gray bottom border into TextColor.
    /// </summary>
    public static Style Selected;

    /// <summary>
    /// Its 0.5rem border radius comes after the included TabStyle, so it replaces TabStyle's 10%
    /// radius.
    /// </summary>
    public static Style CameraOption;

    public static Style CameraOptionText;

    public static Style Quantity;

    public static Style TabStyle;

    public static Style EditContainer;

    public static Style SingleAmount;

    public static Style CardContainer;

    public static Style CardHeading;

    public static Style CardDescription;

    public static Style CardIcon;

    /// <summary>
    /// The rule targets the div directly inside an element with this class, which is how the Cart's
    /// checkout and continue buttons get the blue background and border.
    /// </summary>
    public static Style ButtonBlueMarker;

    public static Style BlueIcon;

    public static Style BlueIconWrapper;

    /// <summary>
    /// Its nested '&amp; &gt; .name' selectors interpolate a child style's class, so the price's
    /// auto left margin pushes the price and delete button to the row's right edge.
    /// </summary>
    public static Style CartItemRow;

    public static Style CartItemPrice;

    public static Style CartItemText;

    public static Style CartItemDelete;

    public static Style MarginLeftAuto;

    public static Style ShopStartPage;

    public static Style BoxWithShadow;

    public static Style OptionalNameText;

    public static Style CamSelectionWrapper;

    public static Style QuantitySelectionWrapper;

    public static Style ButtonMargin;

    /// <summary>
    /// Shared half-rem margin used by the card box, name text, camera selection and single-amount
    /// rules.
    /// </summary>
    private readonly Unit BaseMargin = Unit.Rem(0.5m);
    private readonly Unit Fontsize = Unit.Rem(2);
    private readonly string BackgroundColor = "rgb(243 243 243)";
    private readonly string BackgroundColorSelected = "#dde1e6";
    /// <summary>
    /// The same 30rem width goes to BoxWithShadow and CartItemRow, so cart rows line up with the
    /// card boxes.
    /// </summary>
    private readonly Unit CardWidth = Unit.Rem(30);
    /// <summary>
    /// Unlike the other values it is public and static; it serves as the accent color for headings,
    /// icons, selected options and the blue button.
    /// </summary>
    public static readonly string TextColor = "#224680";

    static SolbenoStyles()
    {
        // Runs once, before the type is first used, registering the type with the CSS DOM helper.
        DOM.RegisterStyles<SolbenoStyles>();
    }

    /// <summary>
    /// Built on each read as a new array, using the instance values above; rules that list another
    /// Style first take over that style's declarations before adding their own.
    /// </summary>
    public Rule[] Rules => [
        DOM.Def(BoxWithShadow,
        [
            DOM.MarginLeft(BaseMargin),
            DOM.MarginBottom(BaseMargin),
            DOM.BoxShadow("0 4px 8px 0 rgba(0, 0, 0, 0.2), 0 6px 20px 0 rgba(0, 0, 0, 0.19)"),
            DOM.Width(this.CardWidth),
            DOM.Padding("1rem"),
            Styles.Rounded
        ]),
        DOM.Def(OptionalNameText,
        [
            DOM.MarginLeft(this.BaseMargin),
            DOM.MarginBottom(this.BaseMargin),
        ]),
        DOM.Def(CamSelectionWrapper,
        [
            DOM.MarginLeft(this.BaseMargin),
        ]),
        DOM.Def(QuantitySelectionWrapper,
        [
            DOM.MarginLeft(Unit.Rem(1)),
            DOM.MarginBottom(Unit.Rem(1)),
        ]),
        DOM.Def(ButtonMargin,
        [
            DOM.MarginLeft(Unit.Rem(0.75m)),
        ]),
        DOM.Def(TabStyle,
        [
            DOM.FontSize(Fontsize),
            DOM.MarginRight(Unit.Rem(0.25m)),
            DOM.Padding("0.25rem 1rem 0 1rem"),
            DOM.BackgroundColor(this.BackgroundColor),
            DOM.BorderBottom("0.75rem solid gray"),
            DOM.BorderRadius("10%")
        ]),
        DOM.Def(MarginLeftAuto,
        [
            DOM.MarginLeft("auto")
        ]),
        DOM.Def(ShopStartPage,
        [
            DOM.Width("fit-content")
        ]),
        DOM.Def(CartItemRow,
        [
            DOM.FontSize("1.2rem"),
            DOM.FontWeight("bolder"),
            DOM.Width(this.CardWidth),
            DOM.MarginBottom(Unit.Rem(0.5m)),
            DOM.Def($"& > .{CartItemPrice}",
            [
                DOM.MarginLeft("auto")
            ]),
            DOM.Def($"& > .{CartItemText}",
            [
            ]),
            DOM.Def($"& > .{CartItemDelete}",
            [
                DOM.MarginLeft(Unit.Rem(1)),
                DOM.Padding(Unit.Rem(0.5m)),
                DOM.FontWeight("bolder"),
                DOM.FontSize("1rem"),
                DOM.Display("flex"),
                DOM.AlignItems("center"),
            ])
        ]),
        DOM.Def($".{ButtonBlueMarker}>div",
        [
            DOM.BackgroundColor(TextColor),
            DOM.BorderColor(TextColor)
        ]),
        DOM.Def(BlueIcon,
        [
            DOM.Color(TextColor),
            DOM.FontSize("2rem"),
        ]),
        DOM.Def(BlueIconWrapper,
        [
            DOM.MarginBottom(Unit.Rem(1)),
            DOM.MarginLeft(Unit.Rem(1)),
        ]),
        DOM.Def(EditContainer,
        [
            BoxWithShadow,
            DOM.FontSize("1.2rem"),
            DOM.Width("fit-content"),
        ]),
        DOM.Def(CardContainer,
        [
            BoxWithShadow,
            DOM.Border("1px solid rgb(0,0,0,0.15)"),
            Styles.CursorPointer,
            DOM.Def("&:hover",
            [
                DOM.BackgroundColor("#d9e5eb")
            ]),
        ]),
        DOM.Def(CardHeading,
        [
            DOM.Color(TextColor)
        ]),
        DOM.Def(CardDescription,
        [
            DOM.FontSize("1.2rem"),
            DOM.MaxWidth("30rem"),
        ]),
        DOM.Def(CardIcon,
        [
            DOM.FontSize("2.5rem"),
            DOM.Color(TextColor),
            DOM.PaddingRight(Unit.Rem(1))
        ]),
        DOM.Def(SingleAmount,
        [
            DOM.FontSize("1.5rem"),
            DOM.FontWeight("bolder"),
            DOM.PaddingBottom(Unit.Rem(1)),
            DOM.MarginLeft(this.BaseMargin),
        ]),
        // another TabStyle because TabStyle will make it rounded on all sides
        DOM.Def(CameraOption,
        [
            TabStyle,
            DOM.BorderRadius(Unit.Rem(0.5m)),
            DOM.Def($"& > .{CameraOptionText}",
            [
            ])
        ]),
        DOM.Def(Quantity,
        [
            TabStyle
        ]),
        DOM.Def(Selected,
        [
            DOM.BackgroundColor(this.BackgroundColorSelected),
            DOM.Color(TextColor),
            DOM.BorderColor(TextColor)
        ])
    ];
}
