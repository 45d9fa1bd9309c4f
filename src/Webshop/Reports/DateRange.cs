/*
 * Holds a start and end date, by default one month ago to today. It tells whether a date falls in
 * that inclusive range, and a bound left at its default value does not limit the range.
 */
using ACL.MUI;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.React;
using static ACL.MUI.T;
using static ACL.NUI.Styles;
using VNode = ACL.UI.React.VNode;

namespace MainApp.Webshop.Reports;

internal class DateRange {
    /// <summary>
    /// The default supplier gives default(DateOnly). The constructor then sets real values.
    /// </summary>
    public DateEditField Start { get; } = new(() => default);
    public DateEditField End { get; } = new(() => default);

    public DateRange() {
        DateOnly today = Time.Today;
        Start.Value = today.AddMonths(-1);
        End.Value = today;
    }

    public VNode Render() {
        return ACL.MUI.DOM.Row(
            Start.Render(T.Start),
            End.Render(T.End)
        );
    }

    public bool IsInRange(DateOnly date) {
        // A date equal to Start or End counts as in range.
        if (Start.Value != default && date < Start.Value) return false;
        if (End.Value != default && date > End.Value) return false;
        return true;
    }

    public bool IsInRange(DateTimeOffset date) {
        // The check uses the date as seen in the offset's own time, not converted to UTC.
        return IsInRange(DateOnly.FromDateTime(date.Date));
    }

    public string GetRangeString() {
        return $"{Start.Value}-{End.Value}";
    }
}
