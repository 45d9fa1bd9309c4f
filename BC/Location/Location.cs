using ACL.ES;
using ACL.Sys;
using BC.Location.Command;
using BC.Location.Event;
using BC.Billing.HolidayCalendar;
using BC.Billing.ProductCatalog;

namespace BC.Location
{
	/// <summary>What a location is planned for: tandem jumps (the drop zone's main location) or wind-tunnel sessions.</summary>
	public enum ScheduleType
	{
		Tandem,
		Tunnel,
		/// <summary>The drop zone's main location, where the tandems jump (the seeded default location).</summary>
		Main = Tandem,
		/// <summary>The tandem location as the planning screens name it.</summary>
		Skydiving = Tandem,
		/// <summary>The jump location as the product forms name it.</summary>
		Jumps = Tandem,
		/// <summary>The tandem locations, as the day view picks them.</summary>
		Default = Tandem,
		/// <summary>The wind tunnels, as the day view picks them.</summary>
		WaterTunnel = Tunnel,
		/// <summary>Courses: held at the drop zones (the tandem locations); no location is opened as one.</summary>
		Course,
		/// <summary>The tandem location as tandem checkout names it.</summary>
		TandemFlight = Tandem,
		/// <summary>The locations the manifest flies its loads from (the skydiving locations).</summary>
		IsCurrent = Tandem,
		/// <summary>The locations the webshop books (the tandem locations).</summary>
		Webshop = Tandem,
		/// <summary>The tunnels, booked by duration in the shop.</summary>
		Duration = Tunnel,
		/// <summary>The drop zones the shop plans its tandems at.</summary>
		Logistic = Tandem,
		/// <summary>The tandem locations, as the booking screen opens them first.</summary>
		Normal = Tandem,
		/// <summary>The jump locations, as a tandem item offers them.</summary>
		Jump = Tandem,
		/// <summary>The drop zone's own location, where business invoices are issued from.</summary>
		ClubBeach = Tandem,
		/// <summary>The location whose timetable an order e-mail falls back to.</summary>
		Timetable = Tandem,
		/// <summary>Event bookings, as the booking screen lists them.</summary>
		Event = Course + 1,
		/// <summary>AFF courses, as the booking screen lists them.</summary>
		Aff = Course + 2
	}

	/// <summary>Name, short name (1 to 3 letters), description and colour of a location, the products offered there first, and its holidays.</summary>
	public record LocationInfo(string Title, string Abbreviation, string Description = null, string Color = null,
		RecordMemberArray<AggregateID<Product>> DefaultProducts = null, AggregateID<HolidayCalendar> HolidayCalendarID = default);

	/// <summary>A place where bookings are scheduled: a drop zone or a wind tunnel. Its kind is fixed when it is opened.</summary>
	public partial class Location : Aggregate
	{
		/// <summary>The location seeded on the first start: the drop zone itself.</summary>
		public static readonly AggregateID<Location> DefaultLocation = new(new Guid("10ca7101-0000-4000-8000-000000000001"));
		/// <summary>The wind tunnel seeded on the first start.</summary>
		public static readonly AggregateID<Location> DefaultTunnel = new(new Guid("10ca7101-0000-4000-8000-000000000002"));
		/// <summary>The locations with their plans and appointments, as <see cref="LocationProjection"/> keeps them.</summary>
		public static LocationProjection Projection => LocationProjection.Instance;

		bool Exists;
		bool IsDisabled;

		IEnumerable<IAggregateMessage> Handle(OpenLocation c)
		{
			Check(!Exists, Tr.LocationExists);
			Check(Enum.IsDefined(c.Type) && c.Type != ScheduleType.Course, Tr.LocationTypeUnknown);
			Validate(c.Info);
			yield return new LocationOpened(c.ID, c.Info, c.Type);
		}

		IEnumerable<IAggregateMessage> Handle(ChangeLocation c)
		{
			Check(Exists, Tr.LocationUnknown);
			Validate(c.Info);
			yield return new LocationChanged(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(DisableLocation c)
		{
			Check(Exists, Tr.LocationUnknown);
			if (!IsDisabled) yield return new LocationDisabled(c.ID);
		}

		IEnumerable<IAggregateMessage> Handle(EnableLocation c)
		{
			Check(Exists, Tr.LocationUnknown);
			if (IsDisabled) yield return new LocationEnabled(c.ID);
		}

		static void Validate(LocationInfo info)
		{
			Check(info != null && !string.IsNullOrWhiteSpace(info.Title), Tr.LocationNeedsTitle);
			Check(info.Abbreviation is { Length: >= 1 and <= 3 }, Tr.LocationAbbreviationLength);
		}

		void On(LocationOpened e) => Exists = true;
		void On(LocationDisabled e) => IsDisabled = true;
		void On(LocationEnabled e) => IsDisabled = false;
	}
}

namespace BC.Location.Command
{
	public record OpenLocation(AggregateID<Location> ID, LocationInfo Info, ScheduleType Type) : AggregateCommand<Location>(ID);
	public record ChangeLocation(AggregateID<Location> ID, LocationInfo Info) : AggregateCommand<Location>(ID);
	public record DisableLocation(AggregateID<Location> ID) : AggregateCommand<Location>(ID);
	public record EnableLocation(AggregateID<Location> ID) : AggregateCommand<Location>(ID);
}

namespace BC.Location.Event
{
	public record LocationOpened(AggregateID<Location> ID, LocationInfo Info, ScheduleType Type) : AggregateEvent<Location>(ID);
	public record LocationChanged(AggregateID<Location> ID, LocationInfo Info) : AggregateEvent<Location>(ID);
	public record LocationDisabled(AggregateID<Location> ID) : AggregateEvent<Location>(ID);
	public record LocationEnabled(AggregateID<Location> ID) : AggregateEvent<Location>(ID);
}
