/*
 * Declares named style slots for the special-event webshop views and builds their CSS rules from
 * fixed values, shared BasicStyles and Styles entries, and the current theme's primary color. The
 * static constructor hands the class to DOM.RegisterStyles once, and the static Style fields are
 * never assigned in this code. An instance built with a Theme exposes Rules, which pairs each
 * field with its declarations. Because the fields are static, every instance shares the same Style
 * objects; only the rule contents can differ per theme.
 */
using ACL.CSS;
using ACL.MUI;
using ACL.NUI;
using static ACL.NUI.Styles;
using ACL.UI.React;
using ACL.Units;


namespace MainApp.Webshop.Controller
{
    class SpecialEventStyles
    {
        /// <summary>
        /// Set once in the constructor and read only by the ButtonBackground rule; it must be
        /// non-null when Rules is read, or reading PrimaryColor throws.
        /// </summary>
        readonly Theme CurrentTheme;

        public static Style FormListWrapper;
        public static Style FormListWrapperWhite;
        public static Style OuterContainer;
        public static Style Text;
        /// <summary>
        /// Dashed, full-width, with no margin of its own, unlike Divider, which is solid and gets
        /// 0.5rem vertical margin.
        /// </summary>
        public static Style DividerSmall;
        public static Style Divider;
        public static Style OuterContainerFrontend;
        public static Style PricingContainer;
        public static Style PriceRow;
        public static Style PriceRowTitle;
        public static Style OrderItemWrapper;
        public static Style ContactWrapper;
        public static Style EventInfoWrapper;
        public static Style EventInfoWrapperText;
        public static Style ProductsWrapper;
        /// <summary>
        /// Mixed into ProductsWrapper, EventInfoWrapper and OrderItemWrapper, so changing its 1rem
        /// vertical margin moves all three.
        /// </summary>
        public static Style WrapperMargin;
        public static Style Spacer;
        public static Style TextAlignLeft;
        public static Style PaddingLeft;
        /// <summary>
        /// Also mixed into TosLink, so link text keeps its spaces and line breaks as written.
        /// </summary>
        public static Style PreserveWhiteSpace;
        public static Style TosLink;
        public static Style SelectionContainer;
        public static Style TosText;
        public static Style TosContainer;
        public static Style MarginZero;
        public static Style TosRow;
        /// <summary>
        /// The fixed green background and border come first, followed by the theme color for the
        /// same properties. If they are emitted in that order, CSS lets the later theme value win
        /// and falls back to the green only when the theme value is not valid.
        /// </summary>
        public static Style ButtonBackground;
        /// <summary>
        /// Sets white text but no background, so the button color comes from whatever else is
        /// applied with it. The nested "&amp;:hover" rule drops opacity to 75% and shows a pointer
        /// cursor.
        /// </summary>
        public static Style CheckoutButton;
        public static Style EventContainer;
        public static Style EventDayRow;
        public static Style EventTimeCol;
        public static Style EventDay;
        public static Style AlignSelfCenter;

        /// <summary>
        /// Runs once, before the class is first used, so registration happens before any instance
        /// or Rules read.
        /// </summary>
        static SpecialEventStyles()
        {
            DOM.RegisterStyles<SpecialEventStyles>(null);
        }

        /// <summary>
        /// Internal, so only code in the same assembly can build the rule set for a given theme.
        /// </summary>
        internal SpecialEventStyles(Theme currentTheme)
        {
            this.CurrentTheme = currentTheme;
        }

        /// <summary>
        /// Rebuilt on every read because the property is expression-bodied. Each Def mixes other
        /// styles (such as WFull, PR1 or BasicStyles.CardChild) into a slot along with its own
        /// declarations, and the definitions are not in field order. EventDay and EventTimeCol form
        /// a row: the day is a bold 10rem column pushed right by an auto left margin with
        /// end-aligned text, and the time is a 14rem centered column with an auto right margin.
        /// OuterContainerFrontend is 32rem wide and centered by equal auto side margins.
        /// TosContainer is 23rem wide with 1rem of left padding.
        /// </summary>
        public Rule[] Rules => DOM.RuleSet
        (
            DOM.Def(FormListWrapper, BasicStyles.CardSubChild, DOM.Width("100%"), DOM.MarginBottom("0.5rem")),
            DOM.Def(AlignSelfCenter, DOM.AlignSelf("center")),

            DOM.Def(EventContainer,
                BasicStyles.CardSubChild,
                DOM.Width("100%"),
                DOM.Margin("0.5rem auto")
            ),

            DOM.Def(EventDayRow,
                BasicStyles.CardChild,
                WFull,
                DOM.Margin("0.5rem auto")
            ),

            DOM.Def(EventTimeCol,
                DOM.Width("14rem"),
                DOM.TextAlign("center"),
                DOM.MarginRight("auto")
            ),

            DOM.Def(EventDay,
                DOM.FontWeight("bold"),
                DOM.Width("10rem"),
                PR1,
                MLAuto,
                TextEnd
            ),
            DOM.Def(PreserveWhiteSpace,DOM.WhiteSpace("pre")), 

            DOM.Def(TosLink,
                BasicStyles.Underline,
                PreserveWhiteSpace,
                DOM.Cursor("pointer")
            ),

            DOM.Def(TosRow,
                DOM.MarginLeft("2.2rem"),
                DOM.FontSize("0.8rem"),
                DOM.Color("gray")
            ),



            DOM.Def(ButtonBackground,
               DOM.BackgroundColor("hsl(120, 54%, 21%)"),
               DOM.BorderColor("hsl(120, 54%, 21%)"),
               DOM.BackgroundColor(CurrentTheme.PrimaryColor),
               DOM.BorderColor(CurrentTheme.PrimaryColor)),


            DOM.Def(CheckoutButton,
                DOM.BorderRadius("0.3rem"),
                DOM.FontSize("1.3rem"),
                DOM.FontWeight("bold"),
                DOM.Color("white"),
                DOM.Width("100%"),
                DOM.Margin("0.5rem 0"),
                DOM.TextAlign("center"),
                DOM.LineHeight("3rem"),

                DOM.Def("&:hover",
                    DOM.Opacity("75%"),
                    DOM.Cursor("pointer"))),

            DOM.Def(SelectionContainer,
                DOM.Width("100%"),
                DOM.Margin("1rem 0"),
                BasicStyles.AlignItemsBaseline
            ),

            DOM.Def(TosText,
                DOM.Width("7rem")
            ),

            DOM.Def(TosContainer,
                DOM.PaddingLeft("1rem"),
                DOM.Width("23rem")
            ),

            DOM.Def(MarginZero,
                DOM.Margin("0")
                ),

            DOM.Def(PaddingLeft,DOM.PaddingLeft("0.5rem")),

            DOM.Def(TextAlignLeft,DOM.TextAlign("left")),

            DOM.Def(Spacer,DOM.Width("2.6rem")),


            DOM.Def(WrapperMargin,DOM.Margin("1rem 0")),
            DOM.Def(ProductsWrapper,
                BasicStyles.CardSubChild,
                DOM.Width("100%"),
                WrapperMargin,
                DOM.PaddingRight("0.5rem")
            ),

            DOM.Def(EventInfoWrapperText,
                BasicStyles.CardChild,
                DOM.Width("98%"),
                BasicStyles.TextOverflowMultiLine,
                DOM.Margin("0.5rem auto")
            ),

            DOM.Def(EventInfoWrapper,
                BasicStyles.CardSubChild,
                DOM.Width("100%"),
                DOM.Overflow("auto"),
                WrapperMargin
            ),

            DOM.Def(FormListWrapperWhite,
                BasicStyles.CardChild,
                DOM.Width("35rem"),
                DOM.MarginBottom("0.5rem"),
                DOM.MarginRight("0.5rem")
            ),

            DOM.Def(Text,
                DOM.PaddingRight("0.5rem"),
                DOM.Width("fit-content")
            ),

            DOM.Def(OuterContainer,
                BasicStyles.CardChild,
                BasicStyles.W35C,
                DOM.Overflow("auto")
            ),

            DOM.Def(DividerSmall,
                DOM.Width("100%"),
                DOM.BorderTop("1px dashed black")
            ),

            DOM.Def(Divider,
                DOM.Width("100%"),
                DOM.BorderTop("1px solid black"),
                DOM.Margin("0.5rem auto")
            ),

            DOM.Def(OuterContainerFrontend,
                DOM.MarginLeft("auto"),
                DOM.MarginRight("auto"),
                DOM.Width("32rem"),
                DOM.Overflow("auto"),
                DOM.Padding("0.5rem"),
                DOM.TextAlign("center")
            ),

            DOM.Def(PricingContainer,
                BasicStyles.CardChild,
                DOM.Padding("0.5rem"),
                DOM.Margin("0.5rem auto"),
                DOM.Width("98%")
            ),

            DOM.Def(PriceRow,
                DOM.Width("100%")
            ),

            DOM.Def(PriceRowTitle, DOM.MarginRight("auto")),

            DOM.Def(ContactWrapper, DOM.AlignItems("center")),

            DOM.Def(OrderItemWrapper,
                BasicStyles.CardChild,
                WrapperMargin,
                DOM.Width("100%"),
                DOM.Padding("0.5rem"),
                DOM.TextAlign("left")
            )
        );

    }
}
