/*
 * Defines the discount and coupon classes and, unlike the static-only style classes, holds a
 * theme. An instance built with an ACL.MUI.Theme supplies the primary color used when an
 * EvtaroPackage element is also marked selected. The static constructor registers the type, while
 * Rules is an instance property and reads CurrentTheme, which the constructor sets.
 */
namespace MainApp.Billing.Style;

using ACL.CSS;
using ACL.MUI;
using ACL.UI.React;

public class DiscountStyles
{
    readonly ACL.MUI.Theme CurrentTheme;
    public static Style CouponFormContainer;
    public static Style ModificationText;
    public static Style BigCouponEntryText;
    public static Style CouponEntryDate;
    public static Style CouponEntryAmount;
    public static Style CheckboxRow;
    public static Style EvtaroPackage;
    public static Style DiscountableProductRow;
    public static Style RemoveIconWrapper;
    public static Style AutomaticDiscountHeadlineRow;
    /// <summary>
    /// Base width for coupon entries; BigCouponEntryText takes half of it, so 30rem gives 15rem.
    /// </summary>
    static Unit EntryWidth = Unit.Rem(30);

    static DiscountStyles()
    {
        ACL.CSS.DOM.RegisterStyles<DiscountStyles>();
    }

    /// <summary>
    /// Internal, so only code in this assembly can build the themed instance whose Rules read
    /// CurrentTheme.
    /// </summary>
    internal DiscountStyles(ACL.MUI.Theme currentTheme){
        this.CurrentTheme = currentTheme;
    }

	/// <summary>
	/// EvtaroPackage starts light gray with white text and switches its background and border to
	/// the theme's primary color when MarkerStyles.Selected is on the same element.
	/// BigCouponEntryText reuses ModificationText's padding and ellipsis overflow, then adds the
	/// half-entry width and the multi-line text style from BasicStyles. CouponEntryAmount's auto
	/// left margin pushes the amount to the row's end.
	/// </summary>
	public Rule[] Rules =>
		ACL.CSS.DOM.RuleSet(
		[
            AutomaticDiscountHeadlineRow.Def(
                ACL.CSS.DOM.MarginTop("1rem"),
                BasicStyles.AlignItemsBaseline,
                ACL.CSS.DOM.PaddingLeft("0.5rem")
            ),
            CouponFormContainer.Def(
                BasicStyles.CardChild,
                ACL.CSS.DOM.Width("fit-content"),
                ACL.CSS.DOM.Padding("1rem"),
                ACL.CSS.DOM.MarginLeft("2rem")
            ),
            RemoveIconWrapper.Def(
                ACL.CSS.DOM.MarginLeft("auto"),
                BasicStyles.WidthFitContent,
                ACL.CSS.DOM.Height("fit-content")
            ),
            CheckboxRow.Def(
                ACL.CSS.DOM.Margin("0.5rem 0")
            ),
            DiscountableProductRow.Def(
                BasicStyles.CardSubChild,
                ACL.CSS.DOM.MarginTop("0.5rem")
            ),
            EvtaroPackage.Def(
                ACL.CSS.DOM.BackgroundColor("lightgray"),
                ACL.CSS.DOM.BorderColor("lightgray"),
                ACL.CSS.DOM.Color("white"),
                ACL.CSS.DOM.BorderRadius("0.25rem"),
                ACL.CSS.DOM.Padding("0.5rem"),
                MarkerStyles.Selected.AndDef(
                    ACL.CSS.DOM.BackgroundColor(this.CurrentTheme.PrimaryColor),
                    ACL.CSS.DOM.BorderColor(this.CurrentTheme.PrimaryColor)
                )
            ),
            ModificationText.Def(
                ACL.CSS.DOM.Padding("0.5rem"),
                ACL.CSS.DOM.Overflow("hidden"),
                ACL.CSS.DOM.TextOverflow("ellipsis")
            ),
            BigCouponEntryText.Def(
                ModificationText,
                ACL.CSS.DOM.Width(EntryWidth / 2),
                BasicStyles.TextOverflowMultiLine
            ),
            CouponEntryDate.Def(
                ACL.CSS.DOM.Padding("0.5rem"),
                ACL.CSS.DOM.Width("7rem")
            ),
            CouponEntryAmount.Def(
                ACL.CSS.DOM.MarginLeft("auto"),
                ACL.CSS.DOM.Padding("0.5rem"),
                ACL.CSS.DOM.Width("5rem")
            )
        ]
    );
}
