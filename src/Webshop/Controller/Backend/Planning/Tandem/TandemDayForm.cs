/*
 * Edits one location's tandem planning day: a deadline in days, a list of skydiving slot forms,
 * and a separate form for the next slot to add. Slots come from the location projection's day
 * entry and are flagged when two share a start time. LoadInfo and OnDayCleared empty the list in
 * place, and LoadInfo then refills it. GetCurrentEntry combines day start and end, deadline,
 * default slot length and every slot into a DayPlanInfo.
 */
using System.Collections.Generic;
using System.Linq;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.React;
using BC.Location;
using BC.Webshop;
using static MainApp.Webshop.Controller.Backend.Planning.Tandem.TandemStyles;
using DayEntry = BC.Location.DayEntry;
using static MainApp.Webshop.Controller.Backend.Planning.Tunnel.TunnelStyles;

namespace MainApp.Webshop.Controller.Backend.Planning.Tandem;

public class TandemDayForm : ScheduleBaseDayForm
{
	private readonly EditField<int> DeadlineDays;
	private FormList<SkydivingSlotForm> SkydivingSlots;
	private SkydivingSlotForm NewSlot;

	/// <summary>
	/// An empty day starts at midnight of the date with zero duration and zero deadline days, and
	/// takes its slot length from the general config default.
	/// </summary>
	public TandemDayForm(AggregateID<Location> locationID, DateOnly date) : this(locationID, new DayPlanInfo(new LocalDateTime(date, default), default, 0, Projection<BC.Webshop.Config.ConfigProjection>.Instance.GeneralConfig.DefaultTandemSlotDuration))
	{
	}

	public TandemDayForm(AggregateID<Location> locationID, DayPlanInfo info) : base(locationID, info)
	{
		DeadlineDays = new EditField<int>(() => info.DeadlineDays, int.Parse);
		// May be null when the location or date has no entry; GetSlots then returns an empty list.
		var day = Projection<LocationProjection>.Instance[locationID]?[info.Start.Date];
		SkydivingSlots = new FormList<SkydivingSlotForm>(() => GetSlots(day));
		// This form joins SkydivingSlots only when the add button is clicked; its remove callback
		// targets the list.
		NewSlot = new SkydivingSlotForm(GetErroneousState, SkydivingSlots.Remove);

		RegisterForms(SkydivingSlots);
	}

	private List<SkydivingSlotForm> GetSlots(DayEntry? day)
	{
		// Only TandemSlotEntry slots become forms; other planned slot kinds are skipped.
		var ts = day?.PlannedTimeSlots.OfType<TandemSlotEntry>() ?? [];
		return ts.Select(c => new SkydivingSlotForm(c.Slot, GetErroneousState, slot => SkydivingSlots.Remove(slot))).ToList();
	}

	private Func<TimeOnly, ErroneousState> GetErroneousState
	{
		// Counts matches only among forms already in the list, so a time is marked as an error
		// once two listed slots share it.
		get
			=> to => SkydivingSlots.Select(s => s.Start.Value).Count(c => c == to) > 1
						 ? new ErroneousState(true, Translation.StartTimeUsedMultipleTimes)
						 : ErroneousState.False;
	}

	protected override void LoadInfo(DayEntry? day)
	{
		// A missing day or missing info leaves every field unchanged.
		if (day == null || day.Info == null) return;

		DayStart.Value = day.Info.Start.Time;
		DayEnd.Value = day.Info.Start.Time.Add(day.Info.Duration);
		DeadlineDays.Value = day.Info.DeadlineDays;
		// Removal goes over a ToArray snapshot, because removing while enumerating the live list
		// would invalidate the enumeration.
		foreach (var slot in SkydivingSlots.ToArray())
			SkydivingSlots.Remove(slot);

		List<SkydivingSlotForm> entries = GetSlots(day);
		foreach (var slot in entries)
			SkydivingSlots.Add(slot);
	}

	protected override VNode RenderCustomContent()
	{
		// Sorting affects display only; the list itself keeps insertion order.
		var slots = SkydivingSlots.OrderBy(o => o.Start.Value).ToArray();
		return DOM.Fragment(DeadlineDays.Render(Translation.Deadline, TimeInput),
							DOM.Col(SkydivingSlotContainer, DOM.Fragment(slots.Select(c => c.Render(false)))),
							DOM.Row(NewSlot.Render(true), DOM.Button(Translation.AddSlot, onClick: () =>
																								   {
																									   // The current form object itself is added, then
																									   // replaced by a new form starting right after it:
																									   // 10:00 with 20 minutes gives 10:20, and a zero
																									   // duration falls back to DefaultSlotDuration.
																									   SkydivingSlots.Add(NewSlot);
																									   var current = NewSlot.GetSlot();
																									   NewSlot = new SkydivingSlotForm(current with { StartTime = current.StartTime.Add(current.Duration == default ? DefaultSlotDuration.Value : current.Duration) }, GetErroneousState, SkydivingSlots.Remove);
																								   }))
		);
	}

	protected override DayPlanInfo GetCurrentEntry()
	{
		// The date comes from OriginalStart, so editing times never moves the plan to another day.
		var start = new LocalDateTime(OriginalStart.Date, DayStart.Value);
		var duration = DayEnd.Value - DayStart.Value;
		var deadlineDays = DeadlineDays.Value;
		var slotLength = DefaultSlotDuration.Value;
		var slots = SkydivingSlots.Select(s => s.GetSlot()).ToArray();
		return new DayPlanInfo(start, duration, deadlineDays, slotLength, slots);
	}

	protected override void OnDayCleared()
	{
		// Uses the same snapshot approach as LoadInfo, so clearing never enumerates the list it is
		// changing.
		foreach (var slot in SkydivingSlots.ToArray())
			SkydivingSlots.Remove(slot);
	}
}
