/*
 * Declares the style handles used by the mobile order views and defines their CSS rules. The
 * static constructor registers the class with DOM on first use of the type; the fields themselves
 * are not assigned in this code.
 */
using ACL.CSS;
using ACL.MUI;
using ACL.UI.React;
// ReSharper disable UnassignedReadonlyField

namespace MainApp.Webshop2.Controller.MobileView;

internal class MobileViewStyles
{
    public static Style OuterContainer;

    public static Style OrderEntry;

    public static Style OrderForm;

    public static Style OrderItemForm;

    public MobileViewStyles(Theme currentTheme)
    {
    }

    static MobileViewStyles()
    {
        DOM.RegisterStyles<MobileViewStyles>();
    }

    public Rule[]? Rules => DOM.RuleSet(DOM.Def(OuterContainer, DOM.Width("30rem"), DOM.Margin("1rem auto"), DOM.Display(DisplayType.Flex),DOM.FlexDirection(FlexDirectionType.Column), DOM.AlignItems(AlignItemsType.Center)),
        
            DOM.Def(OrderEntry, BasicStyles.SelectableCardChild, DOM.Padding("0.5rem 1rem"), DOM.Width("25rem")),
            DOM.Def(OrderForm, BasicStyles.CardChild, OuterContainer),
            DOM.Def(OrderItemForm, BasicStyles.CardSubChild, DOM.Padding("0.5rem"), DOM.Width("25rem")));
}
