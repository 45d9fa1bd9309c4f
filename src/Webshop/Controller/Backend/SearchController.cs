/*
 * Defines the styles for the backend search view as a class nested in SearchController. The static
 * constructor registers SearchStyles with DOM, and Rules builds each style's declarations, with
 * some styles reusing others.
 */
using ACL.CSS;
using ACL.MUI;
using ACL.NUI;
using ACL.UI.React;
using MainApp.Webshop.Controller.Backend;   

namespace MainApp.Webshop.Controller.Backend
{
    class SearchController
    {
        public class SearchStyles
        {
            static SearchStyles() { DOM.RegisterStyles<SearchStyles>(); }

            public static Style OrderCard;
            public static Style OrderCardSingleColumn;
            public static Style ContactCard;
            public static Style OrderFormWrapper;
            public static Style OrderCardsWrapper;
            public static Style SearchResultTitle;
            public static Style SearchResultWrapper;
            public static Style EvtaroSearchResultWrapper;

            /// <summary>
            /// OrderCardSingleColumn extends OrderCard with BasicStyles.W45C and a medium shadow.
            /// OrderCardsWrapper is as wide as the tandem day and week views side by side, scrolls
            /// vertically, and takes their outer container's height. OrderFormWrapper gets no
            /// declarations.
            /// </summary>
            public Rule[] Rules => DOM.RuleSet(
                DOM.Def(OrderCard, BasicStyles.SelectableCardChild, Styles.CardBaseWithoutBackground, DOM.Height("fit-content")),
                DOM.Def(OrderCardSingleColumn, OrderCard, BasicStyles.W45C, ACL.NUI.Styles.ShadowMd),
                DOM.Def(OrderCardsWrapper, DOM.Width(Orchestrator.TandemStyles.DayViewWidth + Orchestrator.TandemStyles.WeekViewWidth), DOM.OverflowY("auto"), DOM.Height(Orchestrator.TandemStyles.OuterContainerHeight)),
                DOM.Def(ContactCard, Styles.CardBase),
                DOM.Def(OrderFormWrapper),
                DOM.Def(SearchResultWrapper, DOM.FlexWrap("wrap")),
                DOM.Def(EvtaroSearchResultWrapper, DOM.MarginBottom("1.1rem")),
                DOM.Def(SearchResultTitle, DOM.Padding("0.5rem"), DOM.FontSize("1.2rem"))
            );
        }
    }
}
