/*
 * Keeps holiday calendars and their holidays, one aggregate per calendar. The aggregate remembers
 * only whether the calendar exists, whether it was removed and which holiday ids it holds, which
 * is all its checks need; names and dates live in HolidayCalendarProjection. The projection keeps
 * the calendars and, per calendar, a dictionary of holidays, drops both when a calendar is
 * removed, and ignores holiday events for calendars it no longer has. Creation must precede every
 * other command, and removal refuses all later ones.
 */
using ACL.ES;
using ACL.Sys;
using BC.Billing.HolidayCalendar.Command;
using BC.Billing.HolidayCalendar.Event;

namespace BC.Billing.HolidayCalendar
{
	public record HolidayCalendarInfo(string Name);

	/// <summary>A holiday: its date and its name in the shop's languages.</summary>
	public record HolidayInfo(DateOnly Date, LocalizableString Name);

	/// <summary>A calendar of holidays that locations refer to (products may be restricted to or from holidays).
	/// Its holidays are kept in the calendar; each has an id of its own.</summary>
	public class HolidayCalendar : Aggregate
	{
		/// <summary>
		/// Exists stays set after removal and IsRemoved is never reset, so a removed calendar
		/// cannot be created again under the same id.
		/// </summary>
		bool Exists;
		bool IsRemoved;
		/// <summary>
		/// Only holiday ids are kept here, since the checks ask only whether a holiday is present;
		/// changing a holiday leaves this set as it is.
		/// </summary>
		readonly HashSet<AggregateID<HolidayInfo>> Holidays = new();

		IEnumerable<IAggregateMessage> Handle(CreateHolidayCalendar c)
		{
			Check(!Exists, Tr.HolidayCalendarExists);
			Validate(c.Info);
			yield return new HolidayCalendarCreated(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(ChangeHolidayCalendar c)
		{
			CheckExists();
			Validate(c.Info);
			yield return new HolidayCalendarChanged(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(RemoveHolidayCalendar c)
		{
			CheckExists();
			yield return new HolidayCalendarRemoved(c.ID, c.Reason);
		}

		IEnumerable<IAggregateMessage> Handle(AddHoliday c)
		{
			CheckExists();
			// The default id is refused with the same message, HolidayExists, as an id already in
			// the calendar.
			Check(c.HolidayID != default && !Holidays.Contains(c.HolidayID), Tr.HolidayExists);
			Validate(c.Info);
			yield return new HolidayAdded(c.ID, c.HolidayID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(ChangeHoliday c)
		{
			CheckExists();
			// Changing or removing needs a holiday that was added and not removed since.
			Check(Holidays.Contains(c.HolidayID), Tr.HolidayUnknown);
			Validate(c.Info);
			yield return new HolidayChanged(c.ID, c.HolidayID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(RemoveHoliday c)
		{
			CheckExists();
			Check(Holidays.Contains(c.HolidayID), Tr.HolidayUnknown);
			yield return new HolidayRemoved(c.ID, c.HolidayID, c.Reason);
		}

		void CheckExists() => Check(Exists && !IsRemoved, Tr.HolidayCalendarUnknown);

		/// <summary>
		/// The null-conditional access lets a null info fail the name check as a missing name.
		/// </summary>
		static void Validate(HolidayCalendarInfo info) => Check(!string.IsNullOrWhiteSpace(info?.Name), Tr.HolidayCalendarNeedsName);

		static void Validate(HolidayInfo info)
		{
			// A default date, 0001-01-01, counts as no date.
			Check(info != null && info.Date != default, Tr.HolidayNeedsDate);
			// The name passes if at least one of its entries has text that is not blank.
			Check(info.Name != null && info.Name.Any(n => !string.IsNullOrWhiteSpace(n.Value)), Tr.HolidayNeedsName);
		}

		void On(HolidayCalendarCreated e) => Exists = true;
		void On(HolidayCalendarRemoved e) => IsRemoved = true;
		void On(HolidayAdded e) => Holidays.Add(e.HolidayID);
		void On(HolidayRemoved e) => Holidays.Remove(e.HolidayID);
	}

	/// <summary>
	/// Search sees only the calendar's name.
	/// </summary>
	public record HolidayCalendarEntry(AggregateID<HolidayCalendar> ID, HolidayCalendarInfo Info) : ISearchable
	{
		public IEnumerable<string?> GetPropertyStrings() => [Info.Name];
	}

	public record HolidayEntry(AggregateID<HolidayCalendar> CalendarID, AggregateID<HolidayInfo> ID, HolidayInfo Info);

	/// <summary>The calendars that are not removed, and their holidays.</summary>
	public class HolidayCalendarProjection : Projection<HolidayCalendarProjection>
	{
		readonly Dictionary<AggregateID<HolidayCalendar>, HolidayCalendarEntry> Calendars = new();
		readonly Dictionary<AggregateID<HolidayCalendar>, Dictionary<AggregateID<HolidayInfo>, HolidayEntry>> Holidays = new();

		/// <summary>The calendar of <paramref name="id"/>; null for none or a removed one.</summary>
		public HolidayCalendarEntry? this[AggregateID<HolidayCalendar> id] => Calendars.GetValueOrDefault(id);

		/// <summary>
		/// The values of the dictionary, in no set order.
		/// </summary>
		public IEnumerable<HolidayCalendarEntry> GetCalendars() => Calendars.Values;

		/// <summary>The holidays of the calendar <paramref name="calendarID"/> in <paramref name="year"/>, by date.</summary>
		public IEnumerable<HolidayEntry> GetHolidays(AggregateID<HolidayCalendar> calendarID, int year) =>
			Holidays.TryGetValue(calendarID, out var holidays)
				? holidays.Values.Where(h => h.Info.Date.Year == year).OrderBy(h => h.Info.Date).ToArray()
				: [];

		void On(HolidayCalendarCreated e)
		{
			Calendars[e.ID] = new(e.ID, e.Info);
			// An empty holiday dictionary is made on creation, so that HolidayAdded has a place to
			// go and GetHolidays returns an empty list rather than nothing known.
			Holidays[e.ID] = new();
		}

		void On(HolidayCalendarChanged e)
		{
			// A change for a removed or unknown calendar is ignored, so it cannot bring the
			// calendar back.
			if (Calendars.ContainsKey(e.ID)) Calendars[e.ID] = new(e.ID, e.Info);
		}

		void On(HolidayCalendarRemoved e)
		{
			Calendars.Remove(e.ID);
			// The holidays go with the calendar; none are kept for later lookups.
			Holidays.Remove(e.ID);
		}

		void On(HolidayAdded e)
		{
			// A holiday for an unknown or removed calendar is dropped; an id already present is
			// overwritten.
			if (Holidays.TryGetValue(e.ID, out var holidays)) holidays[e.HolidayID] = new(e.ID, e.HolidayID, e.Info);
		}

		void On(HolidayChanged e)
		{
			// A change for a holiday the projection does not have is ignored rather than added.
			if (Holidays.TryGetValue(e.ID, out var holidays) && holidays.ContainsKey(e.HolidayID)) holidays[e.HolidayID] = new(e.ID, e.HolidayID, e.Info);
		}

		void On(HolidayRemoved e)
		{
			// Removing a holiday of an unknown calendar, or one that is not there, does nothing.
			if (Holidays.TryGetValue(e.ID, out var holidays)) holidays.Remove(e.HolidayID);
		}
	}
}

namespace BC.Billing.HolidayCalendar.Command
{
	public record CreateHolidayCalendar(AggregateID<HolidayCalendar> ID, HolidayCalendarInfo Info) : AggregateCommand<HolidayCalendar>(ID);
	public record ChangeHolidayCalendar(AggregateID<HolidayCalendar> ID, HolidayCalendarInfo Info) : AggregateCommand<HolidayCalendar>(ID);
	public record RemoveHolidayCalendar(AggregateID<HolidayCalendar> ID, string Reason) : AggregateCommand<HolidayCalendar>(ID);
	public record AddHoliday(AggregateID<HolidayCalendar> ID, AggregateID<HolidayInfo> HolidayID, HolidayInfo Info) : AggregateCommand<HolidayCalendar>(ID);
	public record ChangeHoliday(AggregateID<HolidayCalendar> ID, AggregateID<HolidayInfo> HolidayID, HolidayInfo Info) : AggregateCommand<HolidayCalendar>(ID);
	public record RemoveHoliday(AggregateID<HolidayCalendar> ID, AggregateID<HolidayInfo> HolidayID, string Reason) : AggregateCommand<HolidayCalendar>(ID);
}

namespace BC.Billing.HolidayCalendar.Event
{
	public record HolidayCalendarCreated(AggregateID<HolidayCalendar> ID, HolidayCalendarInfo Info) : AggregateEvent<HolidayCalendar>(ID);
	public record HolidayCalendarChanged(AggregateID<HolidayCalendar> ID, HolidayCalendarInfo Info) : AggregateEvent<HolidayCalendar>(ID);
	public record HolidayCalendarRemoved(AggregateID<HolidayCalendar> ID, string Reason) : AggregateEvent<HolidayCalendar>(ID);
	public record HolidayAdded(AggregateID<HolidayCalendar> ID, AggregateID<HolidayInfo> HolidayID, HolidayInfo Info) : AggregateEvent<HolidayCalendar>(ID);
	public record HolidayChanged(AggregateID<HolidayCalendar> ID, AggregateID<HolidayInfo> HolidayID, HolidayInfo Info) : AggregateEvent<HolidayCalendar>(ID);
	public record HolidayRemoved(AggregateID<HolidayCalendar> ID, AggregateID<HolidayInfo> HolidayID, string Reason) : AggregateEvent<HolidayCalendar>(ID);
}
