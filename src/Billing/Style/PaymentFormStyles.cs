/*
 * Defines the style handles for the payment form and their CSS rules. The static constructor calls
 * DOM.RegisterStyles for the type before any field is first read, and Rules gives widths, margins,
 * a dashed divider and right-aligned price inputs.
 */
using System.Net.Http.Headers;
using ACL.CSS;
using ACL.Sys;
using ACL.NUI;
using ACL.MUI;
using ACL.UI.React;

namespace MainApp.Billing.Style
{
    using Style = ACL.UI.React.Style;
    using DOM = ACL.CSS.DOM;

    public class PaymentFormStyles
    {
        public static Style PaymentFormContainer;
        public static Style Amount;
        public static Style RowStyle;
        public static Style PaymentFormRow;
        public static Style PaymentFormDivider;
        public static Style PaymentFormPriceText;
        public static Style PaymentFormPrice;
        /// <summary>
        /// Sets a 10rem width on the third nested div inside the element that carries this style.
        /// </summary>
        public static Style InputHack;

        static PaymentFormStyles()
        {
            DOM.RegisterStyles<PaymentFormStyles>();
        }

        /// <summary>
        /// PaymentFormDivider includes PaymentFormRow's definition and adds a dashed bottom border;
        /// PaymentFormPrice right-aligns an input two div levels down.
        /// </summary>
        public Rule[] Rules => DOM.RuleSet(
            DOM.Def(PaymentFormContainer, DOM.Width("20rem")),
            DOM.Def(RowStyle,DOM.MarginLeft("0.5rem")),
            DOM.Def(Amount, DOM.MarginLeft("auto")),
            DOM.Def(PaymentFormPriceText, DOM.Width("8rem")),
            DOM.Def(PaymentFormPrice, DOM.FontWeight("bolder"), DOM.MarginLeft("auto"),
                DOM.DirectChildDef("div",
                    DOM.DirectChildDef("div",
                        DOM.DirectChildDef("input", 
                            DOM.TextAlign("end"))))),
            DOM.Def(InputHack, 
                DOM.DirectChildDef("div",
                    DOM.DirectChildDef("div",
                        DOM.DirectChildDef("div", 
                            DOM.Width("10rem"))))),
            DOM.Def(PaymentFormDivider, PaymentFormRow, 
                DOM.BorderBottom("1px dashed black"), DOM.Margin("0.5rem 0")),
            DOM.Def(PaymentFormRow, BasicStyles.W17C, BasicStyles.AlignItemsBaseline)
        );

    }
}
