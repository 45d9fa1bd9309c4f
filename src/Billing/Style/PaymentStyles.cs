/*
 * Holds the one style for the payment total: bold and right-aligned at a fixed 58.3rem width.
 */
using ACL.CSS;
using ACL.UI.React;

namespace MainApp.Billing.Style
{
    using Style = ACL.UI.React.Style;

    class PaymentStyles
    {
        public static Style TotalAmount;
        
        static PaymentStyles()
        {
            DOM.RegisterStyles<PaymentStyles>();
        }

        Rule[] Rules => DOM.RuleSet(
            DOM.Def(TotalAmount, DOM.Width("58.3rem"), DOM.FontWeight("bold"), DOM.TextAlign("end"))
        );
    }
}
