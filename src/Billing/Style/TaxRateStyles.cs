/*
 * Defines one style that gives tax percent values a fixed 4.5rem width and right alignment.
 */
using ACL.CSS;
using ACL.UI.React;

namespace MainApp.Billing.Style
{
    using Style = ACL.UI.React.Style;

    class TaxRateStyles
    {
        public static Style TaxPercent;
        
        static TaxRateStyles()
        {
            DOM.RegisterStyles<TaxRateStyles>();
        }

        public Rule[] Rules => DOM.RuleSet(
            DOM.Def(TaxPercent, DOM.Width("4.5rem"), DOM.TextAlign("right"))
        );
    }
}
