/*
 * Holds a from/to date pair for filtering backend views, either as a preset day, week, month or
 * year range or as an open range. The Set methods fill both date fields from the current day and
 * record the preset in CurrentRangeMode. Previous and Next use that mode to pick a shifting
 * method, and editing a date field drops the mode to AllTime, which hides the arrows. Callers read
 * the range through IDateFilter, IsInRange or GetDatesInRange.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.React;
using BC.Webshop;
using MainApp.Billing.Controller;

namespace MainApp.Webshop.Controller.Backend;

internal class DateFilter : Form, IDateFilter
{
	public enum RangeMode
	{
		AllTime,
		Day,
		Week,
		Month,
		Year
	}

	/// <summary>
	/// Picks which shift method Previous and Next use; AllTime means none, so no arrows are
	/// rendered.
	/// </summary>
	private RangeMode CurrentRangeMode;
	
	public DateEditField FilterFrom { get; private set; }
	public DateEditField FilterTo { get; private set; }

	private DayOfWeek FirstDayOfWeek => CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;

	DateOnly IDateFilter.From => FilterFrom.Value;
	DateOnly IDateFilter.To => FilterTo.Value;

	public DateFilter(RangeMode initialRange) : base(false)
	{
		FilterFrom = new DateEditField(() => default);
		// Any edit to either field drops the preset, since the range may no longer be a whole day,
		// week, month or year.
		FilterFrom.ValueChanged += (_, _) => CurrentRangeMode = RangeMode.AllTime;
		FilterTo = new DateEditField(() => default);
		FilterTo.ValueChanged += (_, _) => CurrentRangeMode = RangeMode.AllTime;

		CurrentRangeMode = initialRange;
		switch (initialRange)
		{
			case RangeMode.Day: SetToday(); break;
			case RangeMode.Week: SetThisWeek(); break;
			case RangeMode.Month: SetThisMonth(); break;
			case RangeMode.Year: SetThisYear(); break;
			case RangeMode.AllTime: SetNoFilter(); break;
			default: throw new SwitchExpressionException(initialRange);
		}
	}
	
	public void SetPreviousWeek() => SetOtherWeek(-1);
	public void SetNextWeek() => SetOtherWeek(+1);

	public void Previous()
	{
		GetOffsetAction()?.Invoke(-1);
	}
	
	public void Next()
	{
		GetOffsetAction()?.Invoke(+1);
	}

	private Action<int>? GetOffsetAction()
	{
		return CurrentRangeMode switch
		{
			RangeMode.Day => SetOtherDay,
			RangeMode.Week => SetOtherWeek,
			RangeMode.Month => SetOtherMonth,
			RangeMode.Year => SetOtherYear,
			_ => null
		};
	}

	private void SetOtherDay(int offset)
	{
		FilterFrom.Value = FilterFrom.Value.AddDays(offset);
		// To copies the shifted From, so the result is always a single day.
		FilterTo.Value = FilterFrom.Value;
		// The mode is set last: if assigning Value raises ValueChanged, the handlers have already
		// reset it to AllTime, and this restores the preset. The other Set methods keep the same
		// order.
		CurrentRangeMode = RangeMode.Day;
	}

	private void SetOtherWeek(int offset)
	{
		var daysInWeek = 7;
		// Both ends move by whole weeks, so the span length and its starting weekday are kept;
		// offset -1 moves each end back 7 days.
		FilterFrom.Value = FilterFrom.Value.AddDays(daysInWeek * offset);
		FilterTo.Value = FilterTo.Value.AddDays(daysInWeek * offset);
		CurrentRangeMode = RangeMode.Week;
	}

	private void SetOtherMonth(int offset)
	{
		// From is snapped to day 1 of its month before shifting: From on day 17 of month 3 with
		// offset +1 becomes day 1 of month 4, and To becomes that month's last day.
		FilterFrom.Value = new DateOnly(FilterFrom.Value.Year, FilterFrom.Value.Month, 1).AddMonths(offset);
		FilterTo.Value = FilterFrom.Value.AddMonths(1).AddDays(-1);
		CurrentRangeMode = RangeMode.Month;
	}

	private void SetOtherYear(int offset)
	{
		FilterFrom.Value = new DateOnly(FilterFrom.Value.Year, 1, 1).AddYears(offset);
		FilterTo.Value = FilterFrom.Value.AddYears(1).AddDays(-1);
		CurrentRangeMode = RangeMode.Year;
	}
	
	public void SetNoFilter()
	{
		// The default DateOnly marks an open bound, which IsInRange skips.
		FilterFrom.Value = default;
		FilterTo.Value = default;
	}

	public void SetToday()
	{
		var Today = Time.Today;
		FilterFrom.Value = Today;
		FilterTo.Value = Today;
		CurrentRangeMode = RangeMode.Day;
	}
    
    public void SetThisWeek()
    {
	    var Today = Time.Today;
	    // With daysBefore 2 and daysInWeek 7, From lands two days before today and To four days
	    // after, a seven-day span counted inclusively.
	    var (daysBefore, daysInWeek) = Tools.GetDayIndexInWeek(Today.DayOfWeek, FirstDayOfWeek);
	    FilterFrom.Value = Today.AddDays(-daysBefore);
	    FilterTo.Value = Today.AddDays(daysInWeek - 1 - daysBefore);
	    CurrentRangeMode = RangeMode.Week;
    }
    
    public void SetThisMonth()
    {
	    var Today = Time.Today;
	    FilterFrom.Value = new DateOnly(Today.Year, Today.Month, 1);
	    FilterTo.Value = new DateOnly(Today.Year, Today.Month, 1).AddMonths(1).AddDays(-1);
	    CurrentRangeMode = RangeMode.Month;
    }

    public void SetThisYear()
    {
	    var Today = Time.Today;
		FilterFrom.Value = new DateOnly(Today.Year, 1, 1);
	    FilterTo.Value = new DateOnly(Today.Year, 12, 31);
	    CurrentRangeMode = RangeMode.Year;
    }

	public bool IsInRange(DateOnly date)
	{
		if (FilterFrom.Value != default && date < FilterFrom.Value)
			return false;
		if (FilterTo.Value != default && date > FilterTo.Value)
			return false;

		return true;
	}
    
	public IEnumerable<DateOnly> GetDatesInRange()
	{
		var from = FilterFrom.Value;
		var to = FilterTo.Value;
        // An inverted range yields nothing; otherwise both ends are included, so From equal to To
        // yields one date.
        if (from > to)
	        yield break;
		do
		{
			yield return from;
			from = from.AddDays(1);
		} while (from <= to);
	}

    public int GetWeekInYear(CalendarWeekRule rule)
    {
        var cal = CultureInfo.CurrentCulture.Calendar;
        // The week number comes from From alone, using the current culture's calendar and first
        // weekday.
        return cal.GetWeekOfYear(FilterFrom.Value.ToDateTime(TimeOnly.MinValue), rule, FirstDayOfWeek);
    }

    public string GetRangeString()
    {
        return $"{FilterFrom.Value}-{FilterTo.Value}";
    }

    public VNode RenderInputs()
    {
	    var isRangeSelected = CurrentRangeMode != RangeMode.AllTime;
	    return DOM.Row(BasicStyles.AlignItemsBaseline,
		    isRangeSelected ? DOM.IconButton(DOM.IconButtonType.ChevronLeft, Previous) : null,
		    FilterFrom.Render($"{T.Filter} {T.From}"), 
		    FilterTo.Render($"{T.Filter} {T.To_TIME}"),
		    isRangeSelected ? DOM.IconButton(DOM.IconButtonType.ChevronRight, Next) : null
	    );
    }

    public VNode RenderSomeButtons()
    {
	    return DOM.Row(
		    DOM.Button(Translation.Today, DOM.ButtonType.Secondary, SetToday),
		    DOM.Button(Translation.ThisWeek, DOM.ButtonType.Secondary, SetThisWeek),
		    DOM.Button(Translation.ThisMonth, DOM.ButtonType.Secondary, SetThisMonth),
		    DOM.Button(Translation.ThisYear, DOM.ButtonType.Secondary, SetThisYear),
		    DOM.Button(Translation.AllTime, DOM.ButtonType.Secondary, SetNoFilter)
	    );
    }

    public VNode Render()
	{
		return DOM.Row(BasicStyles.AlignItemsBaseline,
			RenderInputs(),
			RenderSomeButtons()
		);
	}
}
