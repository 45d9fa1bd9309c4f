using ACL.ES;
using ACL.Sys;
using BC.Manifest.LoadSheet;
using BC.Manifest.Person;
using BC.Manifest.Work.Command;
using BC.Manifest.Work.Event;
using PersonAggregate = BC.Person.Person;

namespace BC.Person
{
	public partial class Person
	{
		/// <summary>A staff member lets the others go first: he goes to the end of today's work rotation.</summary>
		IEnumerable<IAggregateMessage> Handle(SkipStaffMember c)
		{
			Check(Exists && !IsDeleted, Tr.PersonUnknown);
			yield return new StaffMemberSkipped(c.ID, Time.Today, Time.Now);
		}
	}
}

namespace BC.Manifest.Work
{
	/// <summary>
	/// The work rotation of one day: staff who worked fewer jumps on the day's loads go first, among equals the one who worked
	/// longest ago; a staff member who skipped goes to the end (the later he skipped, the further back).
	/// </summary>
	public class WorkRotationDay(DateOnly date, IReadOnlyDictionary<AggregateID<PersonAggregate>, DateTimeOffset> skips)
	{
		static readonly JumperType[] WorkTypes =
			[JumperType.TandemInstructor, JumperType.Videographer, JumperType.AffInstructor, JumperType.TandemInstructorTrainingInstructor];

		public DateOnly Date => date;

		public IEnumerable<T> SortRotation<T>(IEnumerable<T> persons) where T : SkydivingPerson
		{
			var work = Projection<LoadSheetProjection>.Instance.GetLoadSheetsForDay(date)
				.SelectMany(l => l.GetSortedJumpers().Where(w => w.Jumper != null).Select(w => (w.Jumper.PersonID, w.Jumper.JumperType, l.ProjectedStartTime)))
				.Where(w => w.PersonID != default && WorkTypes.Contains(w.JumperType))
				.GroupBy(w => w.PersonID)
				.ToDictionary(g => g.Key, g => (Count: g.Count(), Last: g.Max(w => w.ProjectedStartTime)));

			return persons
				.OrderBy(p => skips.TryGetValue(p.PersonID, out var skipped) ? skipped : DateTimeOffset.MinValue)
				.ThenBy(p => work.TryGetValue(p.PersonID, out var w) ? w.Count : 0)
				.ThenBy(p => work.TryGetValue(p.PersonID, out var w) ? w.Last : TimeOnly.MinValue);
		}
	}

	public partial class WorkProjection
	{
		readonly Dictionary<DateOnly, Dictionary<AggregateID<PersonAggregate>, DateTimeOffset>> Skips = new();

		/// <summary>The work rotation of <paramref name="date"/>.</summary>
		public WorkRotationDay this[DateOnly date] => new(date, Skips.GetValueOrDefault(date) ?? new());

		void On(StaffMemberSkipped e)
		{
			if (!Skips.TryGetValue(e.Date, out var day)) Skips[e.Date] = day = new();
			day[e.ID] = e.At;
		}
	}
}

namespace BC.Manifest.Work.Command
{
	public record SkipStaffMember(AggregateID<PersonAggregate> ID) : AggregateCommand<PersonAggregate>(ID);
}

namespace BC.Manifest.Work.Event
{
	public record StaffMemberSkipped(AggregateID<PersonAggregate> ID, DateOnly Date, DateTimeOffset At) : AggregateEvent<PersonAggregate>(ID);
}
