/*
 * Declares the CSS classes for showing balance changes. The value column gets BasicStyles.W10C and
 * end-aligned text, debits are colored green and credits red. The static constructor runs the
 * registration once, before any static Style field is first read.
 */
namespace MainApp.Billing.Style;

using ACL.CSS;
using ACL.MUI;
using ACL.UI.React;

class AbStyles
{
    public static Style ChangeType;
    public static Style BalanceChangeValue;
    public static Style Credit;
    public static Style Debit;

    static AbStyles() => ACL.CSS.DOM.RegisterStyles<AbStyles>();

    Rule[] Rules =>
        ACL.CSS.DOM.RuleSet(
        [
            BalanceChangeValue.Def(
                BasicStyles.W10C,
                ACL.CSS.DOM.TextAlign("end")
            ),
            Debit.Def(
                ACL.CSS.DOM.Color("green")
            ),
            Credit.Def(
                ACL.CSS.DOM.Color("red")
            )
        ]
    );
}
