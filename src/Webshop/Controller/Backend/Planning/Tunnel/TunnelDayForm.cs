/*
 * Extends the base day form with a first-timer time window, a list of proflyer slot forms and a
 * list of on-peak slot forms. They are filled from Entry in the constructor, replaced in LoadInfo,
 * and reassembled into a DayPlanInfo by GetCurrentEntry. Rendering, Remove and OnDayCleared change
 * the slot lists directly.
 */
using System.Collections.Generic;

namespace MainApp.Webshop.Controller.Backend.Planning.Tunnel;

using System.Linq;
using BC.Location;
using global::BC.Webshop;
using ACL.MUI;
using ACL.UI.React;
using ACL.MUI.Form;
using DOM = ACL.MUI.DOM;

#nullable enable

/// <summary>
/// This class represents the primary form for managing schedule days in a tunnel context. It builds
/// upon  <see cref="ScheduleBaseDayForm"/> to also provide functionality for managing first timer slots and related time entries.
/// </summary>
public class TunnelDayForm : ScheduleBaseDayForm
{
    private readonly TimeEditField FirstTimerStart;

    private readonly TimeEditField FirstTimerEnd;

    private List<ProflyerSlotForm> ProflyerSlots;
    private List<OnPeakSlotForm> OnPeakSlots;

    /// <summary>
    /// Blank form shown under the proflyer list. Once it has been edited, it moves into the list on
    /// the next render and a fresh blank form takes its place.
    /// </summary>
    private ProflyerSlotForm NewProSlot = new();
    public TunnelDayForm(ACL.ES.AggregateID<Location> locationID, DayPlanInfo? info) : base(locationID, info)
    {
        FirstTimerStart = new TimeEditField(() => GetFTSlot(this.Entry)?.StartTime ?? default);
        FirstTimerEnd = new TimeEditField(() => GetFTSlot(this.Entry)?.GetEndTime() ?? default, GetEndTimeErroneousState);
        ProflyerSlots = GetPSlotForms(this.Entry);
        OnPeakSlots = GetOnPeakSlotForms(this.Entry);
    }

    /// <summary>
    /// Both times at midnight means there is no first-timer slot, so it is not an error. Otherwise
    /// the end must be strictly later than the start. Example: start 10:00 and end 10:00 gives
    /// True.
    /// </summary>
    private ErroneousState GetEndTimeErroneousState(System.TimeOnly end) =>
        this.FirstTimerStart.Value == default(System.TimeOnly) && end == default(System.TimeOnly) ? ErroneousState.False
        : end > this.FirstTimerStart.Value ? ErroneousState.False
        : ErroneousState.True;

    /// <summary>
    /// Only the first FirstTimerSlot is read, and GetCurrentEntry writes back at most one.
    /// </summary>
    private static FirstTimerSlot? GetFTSlot(DayPlanInfo day) => day.Slots?.OfType<FirstTimerSlot>().FirstOrDefault();

    private static List<ProflyerSlotForm> GetPSlotForms(DayPlanInfo day) => day.GetSlots<ProflyerSlot>().Select(c => new ProflyerSlotForm(c)).ToList();
    
    private static List<OnPeakSlotForm> GetOnPeakSlotForms(DayPlanInfo day) => day.GetSlots<OnPeakSlot>().Select(s => new OnPeakSlotForm(s)).ToList();

    protected override VNode RenderCustomContent()
    {
        // This check runs during rendering, so the edited form is moved into the list before the
        // rows are built.
        if (NewProSlot.HasChanged)
        {
            ProflyerSlots.Add(NewProSlot);
            NewProSlot = new ProflyerSlotForm() ;
        }
        
        return DOM.Fragment(
            DOM.Row(
                FirstTimerStart.Render(Translation.FirstTimerStart, TunnelStyles.TimeInput),
                FirstTimerEnd.Render(Translation.FirstTimerEnd, TunnelStyles.TimeInput)
            ),
            DOM.Fragment(ProflyerSlots.Select(c => DOM.Row(c.Render(), DOM.Text("[X]", () => Remove(c))))),
            DOM.Row(
                NewProSlot.Render(),
                DOM.Text("")
            ),
            // OnPeak slots are rendered in a container with a top margin for better visual separation.
            DOM.Div(TunnelStyles.OnPeakContainer, (VNode[])[
                DOM.Fragment(OnPeakSlots.Select(c => DOM.Row(c.Render(), DOM.Text("[X]", () => Remove(c)))))
            ]));
    }

    /// <summary>
    /// A null day or null info leaves every field unchanged. The slot lists are replaced with new
    /// form instances, which discards unsaved edits to the slots.
    /// </summary>
    protected override void LoadInfo(DayEntry day)
    {
        if (day == null || day.Info == null)
            return;
        this.DayStart.Value = day.Info.Start.Time;
        this.DayEnd.Value = day.Info.Start.Time.Add(day.Info.Duration);
        this.FirstTimerStart.Value = GetFTSlot(day.Info)?.StartTime ?? default;
        this.FirstTimerEnd.Value = GetFTSlot(day.Info)?.GetEndTime() ?? default;
        this.ProflyerSlots = GetPSlotForms(day.Info);
        this.OnPeakSlots = GetOnPeakSlotForms(day.Info);
    }

    /// <summary>
    /// Type-tests the argument against each list, so one method serves both the proflyer and the
    /// on-peak rows.
    /// </summary>
    private void Remove<T>(T slot)
    {
        if(slot is ProflyerSlotForm pFrom) ProflyerSlots.Remove(pFrom);
        if(slot is OnPeakSlotForm onPeakForm) OnPeakSlots.Remove(onPeakForm);
    } 

    /// <summary>
    /// Slots are ordered first-timer, then proflyer, then on-peak. The first-timer slot is written
    /// only when its end is not midnight. Example: start 09:00 and end 11:00 gives a two-hour slot.
    /// </summary>
    protected override DayPlanInfo GetCurrentEntry() => new(new ACL.Sys.LocalDateTime(OriginalStart.Date, DayStart.Value), DayEnd.Value - DayStart.Value, Entry.DeadlineDays, DefaultSlotDuration.Value,
        [.. FirstTimerEnd.Value == default ? [] : new Slot[] { new FirstTimerSlot(FirstTimerStart.Value, FirstTimerEnd.Value - FirstTimerStart.Value) }, .. ProflyerSlots.Select(s => s.GetSlot()), .. OnPeakSlots.Select(s => s.GetSlot())]);

    /// <summary>
    /// Empties both slot lists. The first-timer fields keep their values.
    /// </summary>
    protected override void OnDayCleared()
    {
        ProflyerSlots.Clear();
        OnPeakSlots.Clear();
    }
}
