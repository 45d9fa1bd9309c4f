using ACL.ContextComponents.UserManagement.BC.User;
using ACL.ES;
using ACL.Sys;
using BC.Manifest.JumpRequest.Command;
using BC.Manifest.JumpRequest.Event;
using BC.Manifest.LoadSheet;

namespace BC.Manifest.JumpRequest
{
	/// <summary>What a jumper asks the manifest for: the jumps (also of a group), how long from now the earliest take-off may be,
	/// an aircraft if any, a comment.</summary>
	public record JumpRequestInfo(IJump[] Jumps, TimeSpan EarliestTakeOffOffset, AggregateID<Aircraft.Aircraft> RequestedAircraft, string Comment);

	/// <summary>A jumper's request for jumps, shown to the staff in the manifest until they put it on a load.</summary>
	public class JumpRequest : Aggregate
	{
		bool Exists;

		IEnumerable<IAggregateMessage> Handle(RequestGroup c)
		{
			Check(!Exists, Tr.JumpRequestExists);
			Validate(c.Info);
			yield return new GroupRequested(c.ID, c.JumpGroupID, c.Info, UserProjection.CurrentUser?.UserID ?? default);
		}

		IEnumerable<IAggregateMessage> Handle(ChangeRequestedGroup c)
		{
			Check(Exists, Tr.JumpRequestUnknown);
			Validate(c.Info);
			yield return new RequestedGroupChanged(c.ID, c.Info);
		}

		static void Validate(JumpRequestInfo info)
		{
			Check(info?.Jumps is { Length: > 0 }, Tr.JumpRequestNeedsJumps);
			Check(info.Jumps.All(j => j is not null), Tr.JumpRequestIncompleteJump);
			var persons = info.Jumps.SelectMany(j => j.GetPersons()).ToArray();
			Check(persons.All(p => p != default) && info.Jumps.All(j => j.GetPersons().Any()), Tr.JumpRequestSelectEveryJumper);
			Check(persons.Distinct().Count() == persons.Length, Tr.JumpRequestPersonTwice);
			Check(info.EarliestTakeOffOffset >= TimeSpan.Zero, Tr.JumpRequestOffsetNegative);
		}

		void On(GroupRequested e) => Exists = true;
	}

	public class JumpRequestProjection : EntryProjection<JumpRequestProjection, JumpRequest, JumpRequestProjection.JumpRequestEntry>
	{
		/// <summary>A request; <see cref="Timestamp"/> is when it was made, <see cref="RequestedTakeOff"/> the earliest take-off it asks for
		/// (counted from its last change).</summary>
		public record JumpRequestEntry(
			AggregateID<JumpRequest> JumpRequestID,
			AggregateID<JumpGroup> JumpGroupID,
			JumpRequestInfo Request,
			AggregateID<User> RequestedBy,
			LocalDateTime Timestamp,
			LocalDateTime RequestedTakeOff);

		/// <summary>The requests that <paramref name="userID"/> made.</summary>
		public IEnumerable<JumpRequestEntry> this[AggregateID<User> userID] => Entries.Values.Where(e => e.RequestedBy == userID);

		/// <summary>The requests that wait for the manifest (none of their jumps is on a load).</summary>
		public IEnumerable<JumpRequestEntry> GetActiveRequests() => Entries.Values.Where(e => Projection<LoadSheetProjection>.Instance[e.JumpRequestID] == null);

		void On(GroupRequested e)
		{
			var time = Time.ToTimeZoneLocal(e.Timestamp);
			Entries[e.ID] = new(e.ID, e.JumpGroupID, e.Info, e.RequestedBy, time, time.Add(e.Info.EarliestTakeOffOffset));
		}

		void On(RequestedGroupChanged e) => Update(e.ID, entry => entry with
		{
			Request = e.Info,
			RequestedTakeOff = Time.ToTimeZoneLocal(e.Timestamp).Add(e.Info.EarliestTakeOffOffset)
		});
	}

	public static class JumpRequestExtensions
	{
		/// <summary>The requests whose take-off falls on <paramref name="day"/>.</summary>
		public static IEnumerable<JumpRequestProjection.JumpRequestEntry> OfDay(this IEnumerable<JumpRequestProjection.JumpRequestEntry> requests, DateOnly day) =>
			requests.Where(r => r.RequestedTakeOff.Date == day);

		public static IEnumerable<JumpRequestProjection.JumpRequestEntry> OfToday(this IEnumerable<JumpRequestProjection.JumpRequestEntry> requests) =>
			requests.OfDay(Time.Today);
	}
}

namespace BC.Manifest.JumpRequest.Command
{
	public record RequestGroup(AggregateID<JumpRequest> ID, AggregateID<JumpGroup> JumpGroupID, JumpRequestInfo Info) : AggregateCommand<JumpRequest>(ID);
	public record ChangeRequestedGroup(AggregateID<JumpRequest> ID, JumpRequestInfo Info) : AggregateCommand<JumpRequest>(ID);
}

namespace BC.Manifest.JumpRequest.Event
{
	public record GroupRequested(AggregateID<JumpRequest> ID, AggregateID<JumpGroup> JumpGroupID, JumpRequestInfo Info, AggregateID<User> RequestedBy) : AggregateEvent<JumpRequest>(ID);
	public record RequestedGroupChanged(AggregateID<JumpRequest> ID, JumpRequestInfo Info) : AggregateEvent<JumpRequest>(ID);
}
