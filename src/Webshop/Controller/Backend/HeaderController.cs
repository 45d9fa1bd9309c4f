/*
 * Renders a date navigation header: a title, previous/next buttons and the start date field, plus
 * the end field for non-week ranges. Each button calls SetDate, which shifts the fields' Values in
 * place by a week or month, then runs the optional resetView callback.
 */
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.UI.React;
using BC;
using BC.Webshop;
using BC.Webshop.Config;
using MainApp.Webshop.Controller.Backend.Orchestrator;
using static ACL.MUI.DOM;

namespace MainApp.Webshop.Controller.Backend;

public class HeaderController
{
    public static VNode? Render(DateEditField start, HeaderRange headerRange, string? title = null,
        DateEditField? end = null, Action? resetView = null, Func<VNode?>? extraContent = null)
    {
        var previousTexts = headerRange == HeaderRange.Week
            ? Translation.PreviousWeekWithSymbol
            : Translation.PreviousMonthWithSymbol;
        var nextTexts = headerRange == HeaderRange.Week
            ? Translation.NextWeekWithSymbol
            : Translation.NextMonthWithSymbol;
        // Week mode needs an end field to compute the range, so without one no header is rendered.
        if (end == null && headerRange == HeaderRange.Week) return null;
        return Fragment(
            RenderTitle(title),
            Button(previousTexts, ButtonType.Secondary, () =>
            {
                SetDate(HeaderDirection.Removal, headerRange, start, end);
                resetView?.Invoke();
            }),
            Row(start.Render(T.Start),
                headerRange == HeaderRange.Week ? null : ACL.UI.React.DOM.Text(" - ", TandemStyles.HeaderDate),
                headerRange == HeaderRange.Week ? null : end?.Render(T.End)
            ), Button(nextTexts, ButtonType.Secondary, () =>
            {
                SetDate(HeaderDirection.Addition, headerRange, start, end);
                resetView?.Invoke();
            }),
            extraContent?.Invoke()
        );
    }

    public static VNode RenderTitle(string? title) => H3(title, Styles.MX4);

    private static void SetDate(HeaderDirection headerDirection, HeaderRange headerRange,
        DateEditField start, DateEditField? end)
    {
        var direction = headerDirection switch
        {
            HeaderDirection.Addition => 1,
            HeaderDirection.Removal => -1,
            _ => Log.Error<int>($"{headerDirection} not implemented")
        };
        if (headerRange == HeaderRange.Week && end != null)
        {
            // The earlier of the two dates is the anchor, so swapped fields still shift correctly.
            var day = start.Value < end.Value ? start.Value : end.Value;
            var (startOffset, daysInWeek) = Tools.GetDayIndexInWeek(day.DayOfWeek,
                Projection<ConfigProjection>.Instance.UiConfig.FirstDayInWeek);
            // Going back from mid-week snaps to the week start; otherwise a whole week is moved.
            // For example, with startOffset 2 and 7 days, back gives -2 and forward gives +5; with
            // startOffset 0, back gives -7.
            var offset = startOffset > 0 && direction < 0 ? -startOffset : (daysInWeek * direction) - startOffset;
            start.Value = day.AddDays(offset);
            // End is always the last day of the new week.
            end.Value = start.Value.AddDays(daysInWeek - 1);
        }
        else if (headerRange == HeaderRange.Month)
        {
            DateOnly date = new(start.Value.Year, start.Value.Month, 1);
            // From the first of a month a whole month is shifted; otherwise back snaps to the
            // current month's first and forward to the next month's first, so March 15 goes to
            // March 1 or April 1.
            if (start.Value.Day == 1) start.Value = start.Value.AddMonths(direction);
            else start.Value = direction < 0 ? date : date.AddMonths(direction);
            // End becomes the last day of start's month, so April 1 gives April 30.
            if (end != null) end.Value = start.Value.AddMonths(1).AddDays(-1);
        }
    }
}
