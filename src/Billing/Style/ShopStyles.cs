using System.Linq;
using ACL.CSS;
using ACL.MUI;
using ACL.Sys;
using ACL.UI.React;
using ACL.NUI;

namespace MainApp.Billing.Style
{
    using DOM = ACL.CSS.DOM;

    /// <summary>
    /// Collects the CSS rules of every billing style class into one array for the shop.
    /// </summary>
    public static class ShopStyles
    {
        /// <summary>
        /// Builds fresh instances on each call and passes the theme only to the grid and discount
        /// styles; rules come out in the listed order, ending with payment styles.
        /// </summary>
        public static Rule[] GetRules(Theme theme) =>
            (DOM.GetRulesOfType(new CheckoutStyles()))
            .Concat(DOM.GetRulesOfType(new GridStyles(theme)))
            .Concat(DOM.GetRulesOfType(new ProductStyles()))
            .Concat(DOM.GetRulesOfType(new TaxRateStyles()))
            .Concat(DOM.GetRulesOfType(new DiscountStyles(theme)))
            .Concat(DOM.GetRulesOfType(new PaymentFeeStyles()))
            .Concat(DOM.GetRulesOfType(new CashRegisterStyles()))
            .Concat(DOM.GetRulesOfType(new PaymentFormStyles()))
            .Concat(DOM.GetRulesOfType(new AbStyles()))
            .Concat(DOM.GetRulesOfType(new PaymentStyles()))
            .ToArray();
    }
}
