using ACL.ES;
using BC.Location.Event;

namespace BC.Location
{
	/// <summary>A location as the screens see it; its kind is <see cref="ScheduleType"/>.</summary>
	public partial record LocationEntry(AggregateID<Location> LocationID, LocationInfo Info, ScheduleType ScheduleType, bool IsDisabled = false);

	/// <summary>A location where tandems are planned.</summary>
	public record TandemLocationEntry(AggregateID<Location> LocationID, LocationInfo Info) : LocationEntry(LocationID, Info, ScheduleType.Tandem);

	/// <summary>All locations in the order they were opened.</summary>
	public partial class LocationProjection : EntryProjection<LocationProjection, Location, LocationEntry>
	{
		/// <summary>The enabled locations of <paramref name="type"/> (for courses: the tandem locations); all enabled ones when it is null.</summary>
		public IEnumerable<LocationEntry> this[ScheduleType? type] =>
			Entries.Values.Where(e => !e.IsDisabled && (type == null || e.ScheduleType == (type == ScheduleType.Course ? ScheduleType.Tandem : type)));

		void On(LocationOpened e) => Entries[e.ID] = e.Type == ScheduleType.Tandem
			? new TandemLocationEntry(e.ID, e.Info)
			: new LocationEntry(e.ID, e.Info, e.Type);

		void On(LocationChanged e) => Update(e.ID, entry => entry with { Info = e.Info });
		void On(LocationDisabled e) => Update(e.ID, entry => entry with { IsDisabled = true });
		void On(LocationEnabled e) => Update(e.ID, entry => entry with { IsDisabled = false });
	}
}
