using ACL.ES;
using ACL.Sys;
using BC.Person.Event;
using BC.PersonAttendance.Command;
using BC.PersonAttendance.Event;
using PersonAggregate = BC.Person.Person;

namespace BC.PersonAttendance
{
	/// <summary>
	/// A change of a person's attendance on the day it is sent. The present tense (<see cref="CheckIn"/>, <see cref="ClockIn"/>) is what
	/// manifesting a jump sends: it makes sure the person is in and changes nothing if he is; the past tense is the check-in screens' button,
	/// refused if the person is in already.
	/// </summary>
	public enum AttendanceChange
	{
		CheckIn,
		CheckedIn,
		CheckOut,
		CheckedOut,
		ClockIn,
		ClockedIn,
		ClockedOut,
	}

	/// <summary>What an AFF student wants on the day he is checked in: the AFF level (index into the configured levels) of his next jump,
	/// whether he wants more than one jump, and the instructor he asks for.</summary>
	public record AffStudentCheckInInfo(int NextAffJumpIndex, bool WantsMultipleJumps, AggregateID<PersonAggregate> RequestedInstructor);

	/// <summary>
	/// The attendance of one person: per day, whether he is checked in as a jumper, clocked in as staff, on call ("as needed"), and as an AFF
	/// student what he wants. Every person has one; its id carries the person's id (<see cref="PersonAttendanceProjection.PersonAttendanceEntry"/>).
	/// </summary>
	public class PersonAttendance : Aggregate
	{
		record DayState(bool IsCheckedIn, bool IsClockedIn, bool IsAsNeeded);

		readonly Dictionary<DateOnly, DayState> Days = new();

		DayState Day(DateOnly date) => Days.GetValueOrDefault(date) ?? new(false, false, false);

		IEnumerable<IAggregateMessage> Handle(ChangeAttendanceStatus c)
		{
			Check(c.ID != default, Tr.PersonAttendanceUnknown);
			var today = Time.Today;
			var now = Time.NowTime;
			var day = Day(today);
			switch (c.Change)
			{
				case AttendanceChange.CheckIn when day.IsCheckedIn:
				case AttendanceChange.ClockIn when day.IsClockedIn:
					yield break;
				case AttendanceChange.CheckIn or AttendanceChange.CheckedIn:
					Check(!day.IsCheckedIn, Tr.AlreadyCheckedIn);
					yield return new PersonCheckedIn(c.ID, today, now);
					break;
				case AttendanceChange.CheckOut or AttendanceChange.CheckedOut:
					Check(day.IsCheckedIn, Tr.NotCheckedIn);
					yield return new PersonCheckedOut(c.ID, today, now);
					break;
				case AttendanceChange.ClockIn or AttendanceChange.ClockedIn:
					Check(!day.IsClockedIn, Tr.AlreadyClockedIn);
					yield return new PersonClockedIn(c.ID, today, now);
					break;
				case AttendanceChange.ClockedOut:
					Check(day.IsClockedIn, Tr.NotClockedIn);
					yield return new PersonClockedOut(c.ID, today, now);
					break;
				default:
					throw Reject(Tr.PersonAttendanceUnknown);
			}
		}

		IEnumerable<IAggregateMessage> Handle(ToggleAsNeeded c)
		{
			Check(c.ID != default, Tr.PersonAttendanceUnknown);
			var today = Time.Today;
			yield return new AsNeededToggled(c.ID, today, !Day(today).IsAsNeeded);
		}

		IEnumerable<IAggregateMessage> Handle(SetAffCheckInInfo c)
		{
			Check(c.ID != default, Tr.PersonAttendanceUnknown);
			var today = Time.Today;
			Check(Day(today).IsCheckedIn, Tr.NotCheckedIn);
			Check(c.Info != null && c.Info.NextAffJumpIndex >= 0, Tr.AffLevelMissing);
			yield return new AffCheckInInfoSet(c.ID, today, c.Info);
		}

		void On(PersonCheckedIn e) => Days[e.Date] = Day(e.Date) with { IsCheckedIn = true };
		void On(PersonCheckedOut e) => Days[e.Date] = Day(e.Date) with { IsCheckedIn = false };
		void On(PersonClockedIn e) => Days[e.Date] = Day(e.Date) with { IsClockedIn = true };
		void On(PersonClockedOut e) => Days[e.Date] = Day(e.Date) with { IsClockedIn = false };
		void On(AsNeededToggled e) => Days[e.Date] = Day(e.Date) with { IsAsNeeded = e.IsAsNeeded };
	}
}

namespace BC.PersonAttendance.Command
{
	public record ChangeAttendanceStatus(AggregateID<PersonAttendance> ID, AttendanceChange Change) : AggregateCommand<PersonAttendance>(ID);
	public record ToggleAsNeeded(AggregateID<PersonAttendance> ID) : AggregateCommand<PersonAttendance>(ID);
	public record SetAffCheckInInfo(AggregateID<PersonAttendance> ID, AffStudentCheckInInfo Info) : AggregateCommand<PersonAttendance>(ID);
}

namespace BC.PersonAttendance.Event
{
	public record PersonCheckedIn(AggregateID<PersonAttendance> ID, DateOnly Date, TimeOnly Time) : AggregateEvent<PersonAttendance>(ID);
	public record PersonCheckedOut(AggregateID<PersonAttendance> ID, DateOnly Date, TimeOnly Time) : AggregateEvent<PersonAttendance>(ID);
	public record PersonClockedIn(AggregateID<PersonAttendance> ID, DateOnly Date, TimeOnly Time) : AggregateEvent<PersonAttendance>(ID);
	public record PersonClockedOut(AggregateID<PersonAttendance> ID, DateOnly Date, TimeOnly Time) : AggregateEvent<PersonAttendance>(ID);
	public record AsNeededToggled(AggregateID<PersonAttendance> ID, DateOnly Date, bool IsAsNeeded) : AggregateEvent<PersonAttendance>(ID);
	public record AffCheckInInfoSet(AggregateID<PersonAttendance> ID, DateOnly Date, AffStudentCheckInInfo Info) : AggregateEvent<PersonAttendance>(ID);
}
