/*
 * Defines the CSS classes for cash register cards and the register list. The static constructor
 * registers the type once, before any of its static Style fields is first read. Rules then lists
 * the declarations for each class, building on BasicStyles card classes where a class looks like a
 * card.
 */
namespace MainApp.Billing.Style;

using ACL.CSS;
using ACL.MUI;
using ACL.Sys;
using ACL.UI.React;

class CashRegisterStyles
{
    public static Style RenderCashRegisterCard;
    public static Style EditIconWrapper;
    public static Style RegisterContainer;
    public static Style SingleRegisterColumn;
    public static Style SingleRegisterRow;
    public static Style RegisterTrashIconWrapper;
    public static Style CardReaderText;
    public static Style TitleText;

    static CashRegisterStyles()
    {
        ACL.CSS.DOM.RegisterStyles<CashRegisterStyles>();
    }

	/// <summary>
	/// CardReaderText is capped at 14.5rem, 0.5rem under the 15rem card width. Both icon wrappers
	/// use an auto left margin, which in a flex row takes the free space on their left and pushes
	/// the icon to the far end. SingleRegisterRow aligns its items on their text baseline.
	/// </summary>
	public Rule[] Rules =>
		ACL.CSS.DOM.RuleSet(
		[
            RenderCashRegisterCard.Def(
                BasicStyles.CardChild,
                ACL.CSS.DOM.MarginLeft("0.5rem"),
                ACL.CSS.DOM.Width("15rem")
            ),
            TitleText.Def(
                ACL.CSS.DOM.Padding("0.5rem")
            ),
            CardReaderText.Def(
                BasicStyles.CardSubChild,
                ACL.CSS.DOM.Padding("0.5rem"),
                ACL.CSS.DOM.MaxWidth("14.5rem")
            ),
            EditIconWrapper.Def(
                ACL.CSS.DOM.MarginLeft("auto")
            ),
            RegisterContainer.Def(
                ACL.CSS.DOM.Width("fit-content")
            ),
            SingleRegisterColumn.Def(
                ACL.CSS.DOM.Width("100%")
            ),
            SingleRegisterRow.Def(
                ACL.CSS.DOM.Width("100%"),
                BasicStyles.AlignItemsBaseline
            ),
            RegisterTrashIconWrapper.Def(
                ACL.CSS.DOM.MarginLeft("auto")
            )
        ]
    );
}
