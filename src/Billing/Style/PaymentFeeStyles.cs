/*
 * Defines two classes for payment fee test rows, registered from the static constructor: a card
 * sub-row with baseline-aligned items, and a delete icon wrapper centered on the cross axis.
 */
namespace MainApp.Billing.Style;

using ACL.CSS;
using ACL.MUI;
using ACL.UI.React;

class PaymentFeeStyles
{
    public static Style TestFeeRow;
    public static Style DeleteIconWrapper;

    static PaymentFeeStyles()
    {
	    ACL.CSS.DOM.RegisterStyles<PaymentFeeStyles>();
    }
		
	public Rule[] Rules =>
		ACL.CSS.DOM.RuleSet(
		[
            TestFeeRow.Def(
                BasicStyles.CardSubChild,
                BasicStyles.AlignItemsBaseline
            ),
            DeleteIconWrapper.Def(
                ACL.CSS.DOM.AlignSelf("center")
            )
        ]
    );
}
