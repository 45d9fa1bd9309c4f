/*
 * Declares named style handles for a history view and binds each to CSS declarations in Rules. The
 * static constructor passes this class to RegisterStyles, and the language runs it before any of
 * the static handles is first read. Filter chips, date labels, entry cards, scrolling containers
 * and invoice button rows each get their own style.
 */
using ACL.CSS;
using static ACL.MUI.Tools;
using static ACL.MUI.DOM;
using ACL.MUI;
using ACL.UI.React;
using MainApp.Webshop;
using static ACL.MUI.BasicStyles;
using static MainApp.Webshop.Controller.Backend.Orchestrator.TandemStyles;

namespace MainApp.Webshop.Controller.Backend.Orchestrator {
    public class HistoryStyles {
        static HistoryStyles() => RegisterStyles<HistoryStyles>();

        public static Style FilterText;
        public static Style Date;
        public static Style HistoryEntry;

        public static Style HistoryEntryContainer;

        public static Style HistoryOuterContainer;
        public static Style MarginLeftSmall, InvoiceButtons;

        /// <summary>
        /// Shared by the hover state and the selected state of FilterText, so both states show the
        /// same background.
        /// </summary>
        private static string FilterSelectionColor = "#619c62";
        
        /// <summary>
        /// InvoiceButtons builds on MarginLeftSmall, so changing that margin also moves the invoice
        /// buttons. HistoryOuterContainer caps its height at OuterContainerHeight and scrolls past
        /// it. HistoryEntry builds on Card, so entry cards inherit Card's look before their own
        /// width and padding are applied.
        /// </summary>
        public Rule[] Rules => RuleSet(
            Def(FilterText,
                Padding("0.5rem"),
                Margin("0.1rem"),
                BorderRadius("0.25rem"),
                BackgroundColor("lightgray"),
                Cursor("pointer"),
                AndDef(":hover", Opacity("90%"), BackgroundColor(FilterSelectionColor)),
                AndDef(MarkerStyles.Selected, BackgroundColor(FilterSelectionColor))
            ),
            Def(MarginLeftSmall, MarginLeft("0.2rem")),
            Def(InvoiceButtons, MarginLeftSmall, FlexWrap),
            Def(Date, FontWeight("bolder"), FlexShrink("0"), MarginRight("0.5rem")),
            Def(HistoryOuterContainer,
                MaxHeight(OuterContainerHeight),
                Overflow("auto"),
                Display("flex"),
                FlexDirection("column")
            ),
            Def(HistoryEntryContainer, Height("100%"), Margin("0.5rem"), Overflow("auto"), Padding("1rem")),
            Def(HistoryEntry, Card, MinWidth("30rem"), Padding("0.5rem"), MarginBottom("0.2rem"))
        );
    }
}
