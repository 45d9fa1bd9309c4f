/*
 * Holds a from/to date pair in two edit fields, plus a range mode that decides how Previous and
 * Next step the pair. The Set methods jump to the period containing Time.Today and mark the mode
 * as original, which fills the matching button. Editing either field by hand drops the mode to
 * AllTime and hides the arrows. A default date on either end leaves that end open.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MainApp.Billing.Controller;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.React;
using BC;
using BC.Billing.Order;
using BC.Manifest.LoadSheet;

namespace MainApp.Manifest.Export;

internal class DateFilter : IDateFilter
{
#region Additional membet methods

    public enum RangeMode
    {
        AllTime,
        Day,
        Week,
        Month,
        Year,
    }
    
    private RangeMode _CurrentRangeMode;
    
    private RangeMode CurrentRangeMode
    {
        get => _CurrentRangeMode;
        set
        {
            _CurrentRangeMode = value;
            IsOriginalRangeMode = false;
        }
    }
    
    public DateEditField FilterFrom { get; private set; }
    public DateEditField FilterTo { get; private set; }

    private DayOfWeek FirstDayOfWeek => CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;

    DateOnly IDateFilter.From => FilterFrom.Value;

    DateOnly IDateFilter.To => FilterTo.Value;

    public DateFilter(RangeMode initialRange)
    {
        FilterFrom = new DateEditField(() => default);

        // A hand edit of either end switches to AllTime, which hides the step arrows and makes
        // Previous and Next do nothing.
        FilterFrom.ValueChanged += (_, _) => CurrentRangeMode = RangeMode.AllTime;

        FilterTo = new DateEditField(() => default);

        FilterTo.ValueChanged += (_, _) => CurrentRangeMode = RangeMode.AllTime;
        
        // Needed for AllTime, since SetNoFilter does not assign the mode; for the other modes the
        // chosen Set method assigns it again.
        CurrentRangeMode = initialRange;

        // A value outside the five named modes has no arm and throws SwitchExpressionException.
        Action setInitialRange = initialRange switch
        {
            RangeMode.Day => SetToday,
            RangeMode.Week => SetThisWeek,
            RangeMode.Month => SetThisMonth,
            RangeMode.Year => SetThisYear,
            RangeMode.AllTime => SetNoFilter,
        };

        setInitialRange();
    }

    public void SetPreviousWeek()
    {
        SetOtherWeek(-1);
    }

    public void SetNextWeek()
    {
        SetOtherWeek(1);
    }

    public void Previous()
    {
        GetOffsetAction()?.Invoke(-1);
    }

    public void Next()
    {
        GetOffsetAction()?.Invoke(1);
    }

    private Action<int>? GetOffsetAction() =>
        CurrentRangeMode switch
        {
            RangeMode.Day => SetOtherDay,
            RangeMode.Week => SetOtherWeek,
            RangeMode.Month => SetOtherMonth,
            RangeMode.Year => SetOtherYear,
            _ => null
        };
    
    
    /// <summary>
    /// Steps From by offset days and collapses To onto it, e.g. From 10 Mar, To 15 Mar, offset 1
    /// gives 11 Mar for both.
    /// </summary>
    private void SetOtherDay(int offset)
    {
        FilterFrom.Value = FilterFrom.Value.AddDays(offset);
        FilterTo.Value = FilterFrom.Value;
        // Setting the mode after the values keeps it even if the assignments raise ValueChanged,
        // whose handlers set AllTime.
        CurrentRangeMode = RangeMode.Day;
    }

    private void SetOtherWeek(int offset)
    {
        const int DAYS_IN_WEEK = 7;

        // Both ends shift by whole weeks, so the span's length and weekday alignment are kept
        // rather than recomputed from FirstDayOfWeek.
        FilterFrom.Value = FilterFrom.Value.AddDays(DAYS_IN_WEEK * offset);
        FilterTo.Value = FilterTo.Value.AddDays(DAYS_IN_WEEK * offset);
        CurrentRangeMode = RangeMode.Week;
    }

    private void SetOtherMonth(int offset)
    {
        // From snaps to the first of its month before stepping, and To becomes that month's last
        // day, e.g. From 15 Jan 2024 with offset 1 gives 1 Feb to 29 Feb 2024.
        FilterFrom.Value = new DateOnly(FilterFrom.Value.Year, FilterFrom.Value.Month, 1).AddMonths(offset);
        FilterTo.Value = FilterFrom.Value.AddMonths(1).AddDays(-1);
        CurrentRangeMode = RangeMode.Month;
    }

    private void SetOtherYear(int offset)
    {
        // Same as the month step at year scale: 1 Jan to 31 Dec of From's year plus offset.
        FilterFrom.Value = new DateOnly(FilterFrom.Value.Year, 1, 1).AddYears(offset);
        FilterTo.Value = FilterFrom.Value.AddYears(1).AddDays(-1);
        CurrentRangeMode = RangeMode.Year;
    }

    public void SetNoFilter()
    {
        // Unlike the other Set methods, this one does not assign CurrentRangeMode.
        FilterFrom.Value = default;
        FilterTo.Value = default;
        
        IsOriginalRangeMode = true;
    }

    public void SetToday()
    {
        var today = Time.Today;
        FilterFrom.Value = today;
        FilterTo.Value = today;
        CurrentRangeMode = RangeMode.Day;
        // Must follow the mode assignment, because the CurrentRangeMode setter resets this flag to
        // false.
        IsOriginalRangeMode = true;
    }

    public void SetThisWeek()
    {
        var day = Time.Today;
        var (subtract, add) = Tools.GetDayIndexInWeek(day.DayOfWeek, FirstDayOfWeek);

        FilterFrom.Value = day.AddDays(-subtract);
        // To lies add - 1 days after From, so the range covers add days starting subtract days
        // before today.
        FilterTo.Value = day.AddDays(add - 1 - subtract);
        
        CurrentRangeMode = RangeMode.Week;
        IsOriginalRangeMode = true;
    }

    public void SetThisMonth()
    {
        var day = Time.Today;
        FilterFrom.Value = new DateOnly(day.Year, day.Month, 1);
        FilterTo.Value = new DateOnly(day.Year, day.Month, 1).AddMonths(1).AddDays(-1);
        CurrentRangeMode = RangeMode.Month;
        IsOriginalRangeMode = true;
    }

    public void SetThisYear()
    {
        var day = Time.Today;
        FilterFrom.Value = new DateOnly(day.Year, 1, 1);
        FilterTo.Value = new DateOnly(day.Year, 12, 31);
        CurrentRangeMode = RangeMode.Year;
        IsOriginalRangeMode = true;
    }

    public bool IsInRange(DateOnly date)
    {
        // Both bounds are inclusive and a default bound is open, e.g. From 1 Mar with To default
        // accepts 5 Jun and rejects 28 Feb.
        if (FilterFrom.Value != default && date < FilterFrom.Value)
            return false;
        if (FilterTo.Value != default && date > FilterTo.Value)
            return false;

        return true;
    }

    /// <summary>
    /// As an iterator, it reads the projections and produces dates only when the result is
    /// enumerated, and again on each enumeration; 1 Mar to 3 Mar yields three dates.
    /// </summary>
    public IEnumerable<DateOnly> GetDatesInRange()
    {
        var from = FilterFrom.Value;
        var to = FilterTo.Value;

        // an open end (a default date, as IsInRange takes it) reaches to the first or last day of the load sheets and orders
        if (from == default || to == default)
        {
            // DefaultIfEmpty makes Min and Max return the default date instead of throwing when
            // there are no load sheets or order items.
            var days = Projection<LoadSheetProjection>.Instance.Select(l => l.Info.Date)
                .Concat(Projection<OrderProjection>.Instance.SelectMany(o => o.AllOrderItems).Select(i => i.Submitted.ToTimeZoneDate())).DefaultIfEmpty().ToArray();
            from = from == default ? days.Min() : from;
            to = to == default ? days.Max() : to;
        }
        
        if (from > to)
            yield break;

        while (from <= to)
        {
            yield return from;
            from = from.AddDays(1);
        }
    }

    public int GetWeekInYear(CalendarWeekRule rule)
    {
        var calendar = CultureInfo.CurrentCulture.Calendar;

        var dateFilterFrom = FilterFrom.Value;
        // Only the From date decides the week, using the current culture's calendar and first day
        // of week.
        return calendar.GetWeekOfYear(dateFilterFrom.ToDateTime(default(TimeOnly)), rule, FirstDayOfWeek);
    }

    public string GetRangeString() => $"{FilterFrom.Value}-{FilterTo.Value}";

    public VNode RenderInputs()
    {
        var isRange = CurrentRangeMode != RangeMode.AllTime;

        return DOM.Row(
            BasicStyles.AlignItemsBaseline,
            isRange ? DOM.IconButton(DOM.IconButtonType.IconGoLeft, Previous) : null,
            FilterFrom.Render($"{T.Filter} {T.From}"),
            FilterTo.Render($"{T.Filter} {T.To_TIME}"),
            isRange ? DOM.IconButton(DOM.IconButtonType.IconGoRight, Next) : null
        );
    }

    public VNode RenderSomeButtons()
    {
        // A button is filled only while its mode is current and was set by a Set method; stepping
        // with the arrows or editing a date makes every button outlined.
        DOM.ButtonType GetButtonType(RangeMode mode) =>
            IsOriginalRangeMode && CurrentRangeMode == mode ? DOM.ButtonType.Default : DOM.ButtonType.Outlined;


        return DOM.Row(DOM.Button(
                        BC.Tr.Today, 
                        GetButtonType(RangeMode.Day),
                        SetToday),
                DOM.Button(
                        BC.Tr.ThisWeek, 
                        GetButtonType(RangeMode.Week),
                        SetThisWeek),
                DOM.Button(
                        BC.Tr.ThisMonth, 
                        GetButtonType(RangeMode.Month),
                        SetThisMonth),
                DOM.Button(
                        BC.Tr.ThisYear, 
                        GetButtonType(RangeMode.Year),
                        SetThisYear),
                DOM.Button(
                        BC.Tr.AllTime, 
                        GetButtonType(RangeMode.AllTime),
                        SetNoFilter));
    }

    public VNode Render() =>
            DOM.Row(RenderInputs(), RenderSomeButtons());

    /// <summary>
    /// Used to save is the range mode original from initialization, in environment This aspect is important becouse range mode can be change by user change <see cref="FilterFrom"/> and <see cref="FilterTo"/>
    /// </summary>
    private bool IsOriginalRangeMode { get; set; }
    
#endregion
}
