/*
 * Base form for editing one location's planned day: its start and end times, the default slot
 * duration and content supplied by the subclass. Apply sends a ScheduleDay command built from the
 * current entry. A failure message is stored in Error and shown next to the buttons. The copy
 * button switches between copy, cancel and paste by comparing the shared copy source, which the
 * caller holds through setCopySource, with this day. History snapshots of the day, read from the
 * location projection, can be loaded back into the fields through the subclass's LoadInfo.
 */
using ACL.ContextComponents.UserManagement.BC.User;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.UI.React;
using ACL.Sys;
using static ACL.Sys.Local;
using BC.Location;
using BC.Location.Command;
using BC.Webshop;
using MainApp.Webshop.Controller.Backend.Planning.Tunnel;
using static ACL.MUI.DOM;
using static ACL.MUI.DOM.ButtonType;
using static ACL.MUI.DOM.Size;
using static ACL.MUI.Form.ErroneousState;
using static ACL.NUI.Styles;
using static BC.Webshop.Translation;
using static MainApp.Webshop.Controller.Backend.Planning.Tunnel.TunnelStyles;

namespace MainApp.Webshop.Controller.Backend.Planning;

public abstract class ScheduleBaseDayForm : Form<DayPlanInfo>, IDayForm
{
    /// <summary>
    /// Set when an apply command fails and rendered on the next render.
    /// </summary>
    protected string Error;

    protected readonly TimeEditField DayStart;

    protected readonly TimeEditField DayEnd;

    protected readonly TimeSpanEditField DefaultSlotDuration;

    protected readonly AggregateID<Location> LocationID;

    public LocalDateTime OriginalStart => Entry.Start;

    public ScheduleBaseDayForm(AggregateID<Location> locationID, DayPlanInfo entry) : base(entry, false, false)
    {
        LocationID = locationID;
        DayStart = new(() => Entry.Start.Time);
        // The end time is derived from the start and the duration. For example, a start of 08:00
        // with a duration of 9:30 gives 17:30.
        DayEnd = new(() => Entry.Start.Time.Add(Entry.Duration));
        // The validator rejects a zero or negative slot duration.
        DefaultSlotDuration = new(() => Entry.DefaultSlotDuration, NotZeroOrNegativeTimeSpan);
    }


    public virtual VNode Render(Action close, BaseDayCopySouce dayCopySource, Action<ICopySource> setCopySource)
    {
        return Col(TunnelStyles.ActiveDayEdit
            , H3(GetTitle())
            , Row(DayStart.Render(Translation.DayStart, TunnelStyles.TimeInput), DayEnd.Render(Translation.DayEnd, TunnelStyles.TimeInput)
                , DefaultSlotDuration.Render($"{SlotDuration} (hh:mm)", TunnelStyles.TimeInput, null, null, TimeDisplayModes.MinutesFirst))
            , RenderCustomContent(), Row(RenderApplyButton(close), RenderCancelButton(close)
                , RenderCopyButton(dayCopySource, setCopySource)
                , Button(ClearDay, Danger, OnDayCleared), Text(Error, BasicStyles.DangerText)), RenderHistory());
    }

    protected abstract void LoadInfo(DayEntry dayEntry);

    protected VNode? RenderApplyButton(Action onSuccess)
    {
        // The command is built at render time from the form's current values. The button is
        // enabled only when something has changed and no field has errors.
        var command = new ScheduleDay(LocationID, GetCurrentEntry());

        return Button(T.Apply, Primary
            , () => new CommandAction(command, e => Error = e.Message, onSuccess), HasChanged && !HasErrors);
    }

    protected VNode RenderCancelButton(Action close) => Button(T.Cancel, Discarding, close);


    protected abstract VNode RenderCustomContent();

    protected VNode RenderCopyButton(BaseDayCopySouce copySource, Action<ICopySource> setCopySource)
    {
        // No source has been chosen yet, so this offers to mark this day as the copy source.
        if (copySource is null)
        {
            return Button(Copy, Standby,
                () => setCopySource(new DayCopySource(Entry)));
        }

        // This day is itself the source, so the button clears the selection instead.
        if (copySource.StartDate == OriginalStart.Date)
        {
            return Button(Translation.Cancel, Danger, () => setCopySource(null!));
        }

        // Another day is the source, so paste loads that day's stored entry into this form through
        // LoadInfo. A source that is not a DayCopySource does not reach LoadInfo.
        return Button(Paste, Primary, () =>
        {
            if (copySource is DayCopySource dayCopySource)
            {
                var dayEntry = Projection<LocationProjection>.Instance[LocationID]?[dayCopySource.StartDate];
                LoadInfo(dayEntry);
            }
        });
    }
    /// <summary>
    /// Timestamp of the history entry last loaded, used to highlight its row.
    /// </summary>
    private DateTimeOffset CurrentlySelectedHistoryEntry;

    protected VNode? RenderHistory()
    {
        // Entries with a default timestamp are dropped and the rest are ordered newest first. A
        // missing location or day gives an empty list, so no history block is shown.
        var historyEntries = Projection<LocationProjection>.Instance[LocationID]?[OriginalStart.Date]?
            .HistoryEntries.OrderByDescending(h => h.Timestamp).Where(w => w.Timestamp != default) ?? [];
        if (!historyEntries.Any()) return null;
        return Div(TunnelStyles.History, H4($"{BC.Webshop.Translation.History}:", ML2),
            Div(BasicStyles.Section, historyEntries.Select(h
                => Row(GapX2 & TunnelStyles.HistoryRow & (h.Timestamp == CurrentlySelectedHistoryEntry
                    ? MarkerStyles.Selected
                    : null), () => LoadScheduleForm(h)
                , Text(h.Timestamp.ToString("g")), Text(Projection<UserProjection>.Instance[h.UserID]?.Name)))));
    }

    private string GetTitle()
    {
        var locationEntry = Projection<LocationProjection>.Instance[LocationID];

        // The title is shown only when the location's schedule type does not return exactly one
        // entry. For example, with two entries it shows the title, and with one it returns null.
        return locationEntry != null && Projection<LocationProjection>.Instance[locationEntry.ScheduleType].Count() != 1
            ? Projection<LocationProjection>.Instance[LocationID]?.Info.Title
            : null;
    }


    private void LoadScheduleForm(HistoryDayEntry historyDayEntry)
    {
        // Snapshots without day info are ignored.
        if (historyDayEntry.Info == null) return;
        // The snapshot is wrapped in a TandemDayEntry dated by its own start, and after loading it
        // is marked as selected.
        var tandemDayEntry = new TandemDayEntry(historyDayEntry.Info.Start.Date, historyDayEntry.Info,
            historyDayEntry.Timestamp, historyDayEntry.UserID, LocationID);
        LoadInfo(tandemDayEntry);
        CurrentlySelectedHistoryEntry = historyDayEntry.Timestamp;
    }

    protected abstract void OnDayCleared();
}
