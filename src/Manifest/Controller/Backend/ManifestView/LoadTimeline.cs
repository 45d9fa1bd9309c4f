/*
 * Draws a day's load timeline: a row of hour labels, then one row per aircraft with its load
 * sheets as blocks on an hourly scale. Render picks the hour window from the selected locations'
 * projected start times and the current time, then passes startHour and numberOfHours to every
 * row. All positions are percentages of that window. A LoadSheetTimesHelper is shared across one
 * aircraft's entries, so a load with no planned start is placed after the previous block's end.
 */
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.Sys;
using ACL.UI.React;
using BC.Manifest.Aircraft;
using BC.Manifest.Config;
using BC.Manifest.LoadSheet;
using BC;
using SunTimes;
using System;
using System.Collections.Generic;
using System.Linq;
using static ACL.MUI.DOM;
using static ACL.MUI.DOM;
using System.Data;

namespace MainApp.Manifest.Controller.Backend.ManifestView;

internal static class LoadTimeline
{
    /// <summary>
    /// Compares by Ticks because TimeOnly has no Math.Max overload.
    /// </summary>
    private static TimeOnly Max(TimeOnly val1, TimeOnly val2)
    {
        return new TimeOnly(Math.Max(val1.Ticks, val2.Ticks));
    }

    public static VNode Render(ManifestControllerState state)
    {
        // The window always spans at least 10:00 to 17:00, even on a day with no loads.
        TimeOnly min = new TimeOnly(10, 0);
        TimeOnly max = new TimeOnly(17, 0);

        var loadSheets = Projection<LoadSheetProjection>.Instance.GetLoadSheetsForDay2(state.Date);

        var locations = state.LocationSelection.GetSelectedLocations().ToArray();

        // A null projection result gives an empty loop, so the default window stays in place.
        foreach (var entry in loadSheets?.SelectMany(s => s.Loadsheets) ?? [])
        {
            if (!locations.Contains(entry.Info.LocationID))
                continue;

            // Loads with no planned start are left out, so they never widen the window.
            if (entry.NoPlannedStart)
                continue;

            var curTime = entry.ProjectedStartTime;
            if (curTime < min)
                min = curTime;
            if (curTime > max)
                max = curTime;
        }

        // Only whole hours are kept, so a 09:45 start moves the window to 09:00.
        var startHour = min.Hour;
        // Three hours of margin are added after the later of now and the last start. For example,
        // with min 10:00, max 17:00 and now 18:30, the result is 18 + 3 - 10 = 11 columns (10 to
        // 20).
        var numberOfHours = Max(Time.NowTime, max).Hour + 3 - startHour;

        // The 128px spacer lines the labels up with the aircraft header column used in each row.
        // Label offsets use integer division, and h % 24 keeps labels valid past midnight.
        return Div(
            Div(ManifestStyles.AircraftRow, [
                Div().WithCustomStyle("width: 128px; height: 16px;"),
                Div(ManifestStyles.AircraftRowTimelineWrapper, [
                    ..Enumerable.Range(startHour, numberOfHours).Select(h => Text(new TimeOnly(h % 24, 0).ToShortTimeString(), ManifestStyles.AircraftRowTime).WithCustomStyle(FormattableString.Invariant($"left: {(h - startHour) * 100 / numberOfHours}%;")))
                ])
            ]),
            Fragment(loadSheets?.Select(t => RenderAircraftRow(startHour, numberOfHours, state, new AircraftIDLink(t.Aircraft), t.Loadsheets.Where(l => locations.Contains(l.Info.LocationID)).ToArray()))));
    }

    /// <summary>
    /// Returns null when no entries remain after the location filter, so aircraft with nothing at
    /// the selected locations get no row.
    /// </summary>
    private static VNode? RenderAircraftRow(int startHour, int numberOfHours, ManifestControllerState state, IAircraftLink aircraftLink, LoadSheetEntry[] entries)
    {
        if (entries.Length == 0) return null;

        DateTime sunrise = default;
        DateTime sunset = default;

        var latitude = Projection<ConfigProjection>.Instance.ManifestConfig.Latitude;
        var longitude = Projection<ConfigProjection>.Instance.ManifestConfig.Longitude;
        // Sun times are computed only when both coordinates are nonzero. Otherwise sunrise and
        // sunset stay default, and the sun bars below are skipped.
        if (latitude != 0 && longitude != 0)
        {
            SunTimes.ResultType resultType;
            (resultType, sunrise, sunset) = SunTimes.SunTimes.CalculateSunRiseSetTimes((double)latitude, (double)longitude, state.Date.ToDateTime(new TimeOnly()), Time.TimeZone);
        }

        var now = (Time.NowTime).ToTimeSpan();

        var hoursOfCurrentTime = now.TotalHours;

        IEnumerable<CustomTimeBar>? customBars = Projection<ConfigProjection>.Instance.ManifestConfig.CustomBars;
        // For any other day, the current time is pinned to 24, so the passed-time shadow fills the
        // row. Custom bars tied to the current time are also dropped.
        if (state.Date != Time.Today)
        {
            hoursOfCurrentTime = 24;
            customBars = customBars?.Where(b => b.Type is not (CustomTimeBarType.BeforeCurrentTime or CustomTimeBarType.AfterCurrentTime));
        }

        // One helper per row carries LastLoadEnd from entry to entry. Entries are therefore placed
        // in array order.
        LoadSheetTimesHelper helper = new LoadSheetTimesHelper();

        // An unknown link type is logged and renders no header.
        return Div(ManifestStyles.AircraftRow, [
            // Header
            aircraftLink switch {
                AircraftIDLink aircraft => RenderAircraft(aircraft),
                _ => BC.Log.Error(aircraftLink.GetType().FullName + " not implemented", (VNode?)null),
            },

            // row items
            Div(ManifestStyles.AircraftRowTimelineWrapper, [
                RenderHourGrid(startHour, startHour + numberOfHours),
                Fragment(entries.Select(e => RenderMiniLoadSheet(state, e, helper, startHour, numberOfHours))),

                // Current time
                Div(ManifestStyles.ShadowOfPassedTime).WithCustomStyle(FormattableString.Invariant($"width: {Math.Max(0, (hoursOfCurrentTime - startHour) * 100 / numberOfHours)}%;")),

                // Custom time bars
                Fragment(customBars?.Select(b => RenderTimeBar(ManifestStyles.SunTimeBar, GetHoursForTimeBar(b), "background-color: " + b.Color + ";"))),

                // Sun bars
                sunrise == default ? null : RenderTimeBar(ManifestStyles.SunTimeBar, sunrise.TimeOfDay.TotalHours),
                sunset == default ? null : RenderTimeBar(ManifestStyles.SunTimeBar, sunset.TimeOfDay.TotalHours),
                RenderTimeBar(ManifestStyles.CurrentTimeBar, hoursOfCurrentTime)
            ])
            ]);


        // Converts an hour of the day to a left offset. For example, 13.5 h with startHour 10 over
        // 10 hours gives 35%.
        VNode RenderTimeBar(Style style, double hours, string? colorOverride = null)
            => Div(style).WithCustomStyle(FormattableString.Invariant($"left: {(hours - startHour) * 100 / numberOfHours}%; {colorOverride}"));

        // Applies the bar's offset to sunrise, sunset or now. Unlisted types map to midnight.
        double GetHoursForTimeBar(CustomTimeBar bar)
        {
            var time = bar.Type switch {
                CustomTimeBarType.BeforeSunrise => sunrise.TimeOfDay - bar.Offset,
                CustomTimeBarType.AfterSunrise => sunrise.TimeOfDay + bar.Offset,
                CustomTimeBarType.BeforeCurrentTime => now - bar.Offset,
                CustomTimeBarType.AfterCurrentTime => now + bar.Offset,
                CustomTimeBarType.BeforeSunset => sunset.TimeOfDay - bar.Offset,
                CustomTimeBarType.AfterSunset => sunset.TimeOfDay + bar.Offset,
                _ => TimeSpan.Zero,
            };

            return time.TotalHours;
        }
    }

    /// <summary>
    /// Mutable state shared by RenderMiniLoadSheet calls within one row.
    /// </summary>
    private class LoadSheetTimesHelper
    {
        public TimeOnly LastLoadEnd;
    }

    private static VNode RenderAircraft(AircraftIDLink link)
    {
        var aircraft = Projection<AircraftProjection>.Instance[link.AircraftID];
        if (aircraft == null) return Div(ManifestStyles.AircraftRowAircraft);

        return Div(ManifestStyles.AircraftRowAircraft, aircraft.Info.Registration).WithCustomStyle(link.GetColorStyle());
    }

    /// <summary>
    /// Draws one empty block per hour; styling is left to ManifestStyles.
    /// </summary>
    private static VNode RenderHourGrid(int startHour, int endHour)
    {
        int hourCount = endHour - startHour;

        return Div(ManifestStyles.AircraftRowHourWrapper,
            Enumerable.Range(startHour, hourCount).Select(h =>
                Div(ManifestStyles.AircraftRowHourBlock)));
    }

    private static VNode RenderMiniLoadSheet(ManifestControllerState state, LoadSheetEntry loadSheet, LoadSheetTimesHelper helper, int startHour, int numberOfHours)
    {
        var color = loadSheet.DelayType switch {
            DelayType.None => "black",
            DelayType.Positive => "blue",
            DelayType.Weather => "blue",
            DelayType.Negative => "red",
        };

        // Percent of row width per hour.
        var factor = 100.0 / numberOfHours;

        // Rendering a delay bar to the left of the current block if there is an arranged start time that is later than the scheduled start

        TimeOnly visibleEnd = loadSheet.NoPlannedStart ? Max(helper.LastLoadEnd, Time.NowTime.Add(TimeSpan.FromHours(2))) : loadSheet.NonDelayedStartTime;
        // visibleEnd is the block's undelayed start. Without a planned start, it is the later of
        // the previous block's end and now plus two hours.
        TimeSpan visibleEndTS = visibleEnd.ToTimeSpan();
        double actualStart = (visibleEndTS.TotalHours - startHour) * factor;

        // The delay is the projected start minus the undelayed start, so a negative delay gives no
        // delay bar.
        TimeSpan delayTime = loadSheet.NoPlannedStart ? TimeSpan.Zero : loadSheet.ProjectedStartTime.ToTimeSpan() - loadSheet.NonDelayedStartTime.ToTimeSpan();

        // Records this block's end (start + delay + cycle time) for the next unplanned entry in
        // the row. This must run before the next entry is rendered.
        helper.LastLoadEnd = visibleEnd.Add(delayTime).Add(loadSheet.Info.CycleTime);

        var cycleTime = loadSheet.Info.CycleTime.TotalHours * factor;

        // For example, with an undelayed start of 12:00, projected 12:30, startHour 10 and 10
        // hours, factor is 10. That gives actualStart 20% and a delay width of 5%, so the block
        // starts at 25%.
        var left = delayTime.TotalHours * factor;

        // The delay bar fills the gap from the undelayed start to the block. Clicking the block
        // calls ToggleLoadSheet, and the jumper circles are split by Batchify with size 5.
        return Fragment(
            // Child that renders the delay bar to the left of the load sheet
            left <= 0 ? null :
            Div()
                .WithCustomStyle(FormattableString.Invariant(
                    $"position: absolute; top: 40%; height: 8px; left: {actualStart}%; width: {left}%; background-color: {color};")),

            // Child that renders the current load sheet block
            Div(ManifestStyles.AircraftRowLoadSheet & state.GetLoadSheetStyles(loadSheet), () => state.ToggleLoadSheet(loadSheet),
                [
                    Text($"{loadSheet.EffectiveCodeParts.Item2} | {loadSheet.RemainingSlots}"),
                    Row(loadSheet.GetSortedJumpers().Select(j =>
                        Div(ManifestStyles.LoadPreviewCircle).WithCustomStyle(ManifestController.CircleBackgroundColor(j.Jumper?.JumperType))).Batchify(size: 5), Div)
                ]).WithCustomStyle(FormattableString.Invariant($"left: {(actualStart + left)}%; width: {cycleTime}%;")));
    }
}
