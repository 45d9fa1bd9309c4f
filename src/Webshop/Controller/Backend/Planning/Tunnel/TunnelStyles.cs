/*
 * Declares the CSS rules for the tunnel planning page along with the static Style handles that
 * views use to reference them. The static constructor passes the class to CSS.DOM.RegisterStyles.
 * CalendarDayWidth is shared by the day cell, weekday and week-title rules.
 */
#nullable enable

namespace MainApp.Webshop.Controller.Backend.Planning.Tunnel;

using ACL.CSS;
using ACL.MUI;
using MUI.Components;
using UI.React;
using DOM = ACL.MUI.DOM;
using static ACL.MUI.DOM;

/// <summary>
/// Renders the styles for the tunnel admin window.
/// </summary>
public class TunnelStyles : IStyleRenderer
{
    /// <summary>
    /// CalendarDay has nested rules for hover and for the Selected marker. A HistoryRow that also
    /// carries Selected is shown in bold on a gold background.
    /// </summary>
    public Rule[] Rules => CSS.DOM.RuleSet(
        CSS.DOM.Def(CalendarMonth,      Width("15rem"), FontSize("1.5rem"), CSS.DOM.TextAlign("center"), PaddingTop("0.75rem")),
        CSS.DOM.Def(OnPeakContainer,    MarginTop("2rem")),
        CSS.DOM.Def(CalendarWeek,       Width("8rem")),
        CSS.DOM.Def(CalendarDay,        Width(CalendarDayWidth), Height("7rem"), CSS.DOM.TextAlign("center"), BackgroundColor("#d3d3d34a"), BorderRadius("0.4rem"), CSS.DOM.Margin("0.1rem"),
            CSS.DOM.Def("&:hover",                          BackgroundColor("#1953194d"), Cursor("pointer")),
            CSS.DOM.Def($"&.{MarkerStyles.Selected}",       BackgroundColor("#19531991"))
        ),
        CSS.DOM.Def(ActiveDayEdit, BackgroundColor("#d3d3d34a"), MarginTop("2.3rem"), CSS.DOM.BorderRadius("0.5rem")),
        CSS.DOM.Def(CalendarWeekDay,    Width(CalendarDayWidth), CSS.DOM.TextAlign("center")),
        CSS.DOM.Def(CalendarWeekTitle,  Width(CalendarDayWidth), CSS.DOM.TextAlign("center"), CSS.DOM.BorderRight("1px solid transparent")),
        CSS.DOM.Def(DateInput,          Width("8rem")),
        CSS.DOM.Def(TimeInput,          Width("8rem")),
        CSS.DOM.Def(History,            NUI.Styles.MT4, NUI.Styles.HFull, CSS.DOM.MaxHeight("8rem"), CSS.DOM.Overflow("auto")),
        CSS.DOM.Def($".{HistoryRow}.{MarkerStyles.Selected}", BackgroundColor("gold"), FontWeight("900"))
        );

    public static Style CalendarMonth = null!, CalendarWeek = null!, CalendarDay = null!;

    public static Style CalendarWeekDay = null!, CalendarWeekTitle = null!;

    public static Style DateInput = null!, TimeInput = null!;

    public static Style History = null!, HistoryRow = null!;

    public static Style OnPeakContainer = null!;
    
    public static Style ActiveDayEdit = null!;

    /// <summary>
    /// Static field initializers run before this body, including CalendarDayWidth even though it is
    /// declared further down, so the width is set before RegisterStyles runs.
    /// </summary>
    static TunnelStyles()
    {
        CSS.DOM.RegisterStyles<TunnelStyles>();
    }

    /// <summary>
    /// All three calendar column styles use this one width, so changing it resizes the day cells
    /// and their headers together.
    /// </summary>
    public static CSS.Unit CalendarDayWidth = CSS.Unit.Rem(8);
}
