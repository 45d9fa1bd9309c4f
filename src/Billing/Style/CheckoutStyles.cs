/*
 * Defines the checkout page layout: a full-size container split into a cart half and a picker
 * half, plus classes for order items, single prices, the total amount and error text. Registration
 * happens once in the static constructor. Rules nests the child selectors under CheckoutContainer,
 * so the split only applies inside that container.
 */
namespace MainApp.Billing.Style;

using ACL.CSS;
using ACL.MUI;
using ACL.UI.React;

class CheckoutStyles
{
    public static Style CheckoutContainer;
    public static Style CartPartContainer;
    public static Style CartPart;
    public static Style PickerPart;
    /// <summary>
    /// Rendered as a relatively positioned card with 0.25rem by 1rem margins. Its width is reset to
    /// unset after BasicStyles.CardChild, so any width that class sets is dropped.
    /// </summary>
    public static Style OrderItem;
    public static Style DeleteBtnPriceRow;
    public static Style ErrorMessage;
    public static Style SinglePrice;
    public static Style AmountAndButtonRow;
    public static Style TotalAmount;

    static CheckoutStyles()
    {
        ACL.CSS.DOM.RegisterStyles<CheckoutStyles>();
    }

	/// <summary>
	/// The "&amp; &gt; ." selectors only match direct children of CheckoutContainer, so
	/// CartPartContainer and PickerPart get 50% width and full height only when placed right inside
	/// it. CartPartContainer is a column flexbox whose CartPart child scrolls vertically.
	/// PickerPart is made relative so absolutely placed content inside it is positioned against it.
	/// </summary>
	public Rule[] Rules =>
		ACL.CSS.DOM.RuleSet(
		[
            CheckoutContainer.Def(
                ACL.CSS.DOM.Height("100%"),
                ACL.CSS.DOM.Width("100%"),
                $"& > .{CartPartContainer}, & > .{PickerPart}"
                    .Def(
                        ACL.CSS.DOM.Width("50%"),
                        ACL.CSS.DOM.Height("100%")
                    ),
                $"& > .{CartPartContainer}".Def(
                    ACL.CSS.DOM.Display("flex"),
                    ACL.CSS.DOM.FlexFlow("column"),
                    $"& > .{CartPart}".Def(
                        ACL.CSS.DOM.OverflowY("auto")
                    )
                ),
                $"& > .{PickerPart}".Def(
                    ACL.CSS.DOM.Position("relative")
                )
            ),
            TotalAmount.Def(
                ACL.CSS.DOM.FontSize("1.2rem"),
                ACL.CSS.DOM.FontWeight("bold"),
                ACL.CSS.DOM.MarginLeft("1rem")
            ),
            AmountAndButtonRow.Def(
                ACL.CSS.DOM.AlignItems("baseline")
            ),
            OrderItem.Def(
                BasicStyles.CardChild,
                ACL.CSS.DOM.Margin("0.25rem 1rem"),
                ACL.CSS.DOM.Position("relative"),
                ACL.CSS.DOM.Width("unset")
            ),
            DeleteBtnPriceRow.Def(
                ACL.CSS.DOM.MarginLeft("auto"),
                ACL.CSS.DOM.MarginRight("0.5rem"),
                ACL.CSS.DOM.MarginTop("0.5rem")
            ),
            ErrorMessage.Def(
                ACL.CSS.DOM.Color("red")
            ),
            SinglePrice.Def(
                ACL.CSS.DOM.Width("5rem"),
                ACL.CSS.DOM.TextAlign("right"),
                ACL.CSS.DOM.PaddingRight("0.2rem"),
                ACL.CSS.DOM.PaddingTop("0.2rem")
            )
        ]
    );
}
