/*
 * Declares the style handles for the product catalog and product editor and defines their CSS
 * rules. Registration runs once in the static constructor, and Rules nests selectors so some
 * styles only apply inside others. Several styles reuse shared basic styles or each other's
 * definitions.
 */
using ACL.NUI;
using ACL.MUI;
using ACL.UI.React;
using ACL.CSS;

namespace MainApp.Billing.Style
{
    using Style = ACL.UI.React.Style;
    using DOM = ACL.CSS.DOM;

    class ProductStyles
    {
        public static Style CatalogContainer;
        /// <summary>
        /// Only styled as a direct child of CatalogContainer, where it scrolls vertically beyond
        /// 11rem.
        /// </summary>
        public static Style CatalogList;
        /// <summary>
        /// Inside the catalog list, entries are aliceblue, with odd ones of each element type
        /// overridden to light gray.
        /// </summary>
        public static Style CatalogOverview;
        public static Style CatalogOverviewText;
        public static Style CatalogEdit;
        /// <summary>
        /// Shows a pointer and half opacity on hover; GreenProductIcon reuses this definition and
        /// adds green text.
        /// </summary>
        public static Style ProductIcon;
        public static Style GreenProductIcon;
        public static Style EditAreaContainer;
        public static Style Headline;
        public static Style CameraLabel;
        public static Style ProductContainer;
        public static Style ProductOverview;
        public static Style ProductEdit;
        public static Style AltitudesText;
        public static Style HeaderText;
        public static Style SubListContainer;
        /// <summary>
        /// Takes its whole definition from SubListContainer: 1rem margin above and below.
        /// </summary>
        public static Style AltitudeContainer;
        public static Style SubProductsContainer;
        /// <summary>
        /// Cuts long sub-product names at 7rem with an ellipsis instead of wrapping.
        /// </summary>
        public static Style SubProductText;
        public static Style DropdownMinWidth;
        public static Style CheckBoxStyle;
        public static Style QuickSelectEdit; 

        static ProductStyles()
        {
            DOM.RegisterStyles<ProductStyles>();
        }

        public Rule[] Rules => DOM.RuleSet(
            DOM.Def(CatalogContainer, DOM.Margin("1rem"), DOM.Width("25rem"),
                DOM.Def($"& > .{CatalogList}", DOM.MaxHeight("11rem"), DOM.OverflowY("auto"),
                    DOM.Def($"& .{CatalogOverview}", DOM.BackgroundColor("aliceblue"),
                        DOM.Def("&:nth-of-type(odd)", DOM.BackgroundColor("lightgray")),
                        DOM.Padding("0.5rem"))
                )),
            DOM.Def(SubProductsContainer, BasicStyles.CardSubChild, BasicStyles.W100, DOM.MarginTop("1rem"), DOM.MarginBottom("1rem")),
            DOM.Def(Headline, DOM.MarginLeft("0.5rem")),
            DOM.Def(CheckBoxStyle, DOM.MarginBottom("1rem")),
            DOM.Def(QuickSelectEdit, DOM.AlignItems("baseline")),

            DOM.Def(EditAreaContainer, DOM.Padding("0.5rem"),
                DOM.BackgroundColor("white"), DOM.BorderRadius("0.5rem"),
                DOM.Margin("1rem"), DOM.Height("fit-content")),
            DOM.Def(ProductIcon, DOM.Padding("0.5rem"), DOM.FontSize("1.2rem"),
                DOM.Def("&:hover", DOM.Cursor("pointer"), DOM.Opacity("50%"))),
            DOM.Def(GreenProductIcon, ProductIcon, DOM.Color("green")),
            DOM.Def(ProductContainer, Styles.MaxW4Xl, Styles.WFull, Styles.PR2),
            DOM.Def(ProductOverview, BasicStyles.CardChild, Styles.WFull, Styles.ItemsBaseline, Styles.P1),
            DOM.Def(CameraLabel, DOM.PaddingTop("1.5rem"), DOM.MarginLeft("1rem"), DOM.Width("7rem")),
            DOM.Def(ProductEdit, DOM.MarginLeft("1rem")),
            DOM.Def(SubListContainer, DOM.MarginTop("1rem"), DOM.MarginBottom("1rem")),
            DOM.Def(AltitudeContainer, SubListContainer),
            DOM.Def(HeaderText, DOM.FontSize("1.2rem"), DOM.Padding("0.5rem"), DOM.Margin("0.5rem 0")),
            DOM.Def(AltitudesText, DOM.Padding("0.5rem")),
            DOM.Def(SubProductText, DOM.PaddingTop("0.7rem"), DOM.PaddingRight("0.5rem"), DOM.Width("7rem"),
                DOM.FontSize("1.2rem"), DOM.Overflow("hidden"), DOM.TextOverflow("ellipsis")),
            DOM.Def(DropdownMinWidth, DOM.MinWidth("10rem")));
    }
}
