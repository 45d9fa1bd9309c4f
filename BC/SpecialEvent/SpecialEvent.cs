using ACL.ES;
using ACL.Sys;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using BC.SpecialEvent.Command;
using BC.SpecialEvent.Event;

namespace BC.SpecialEvent
{
	/// <summary>What the event is about: jumps or tandem jumps; it picks the products the event may offer.</summary>
	public enum EventType { Jump, Tandem }

	/// <summary>How a product belongs to the event's booking.</summary>
	public enum IncludeOption { Optional, Included, IncludedAndReplaceable, Mandatory, Included_Otherwise_Free }

	/// <summary>How an event manager hears of bookings.</summary>
	public enum EventNotificationType { Email, Sms, EmailAndSms }

	/// <summary>One time of an event day: it starts at <see cref="Start"/> and lasts <see cref="Duration"/>.</summary>
	public record EventTime(TimeOnly Start, TimeSpan Duration);

	/// <summary>A day of the event with its times.</summary>
	public record EventDay(DateOnly Date, EventTime[] EventTimes);

	/// <summary>A product offered with the event: the order item it books (<see cref="OrderItemBlueprint"/>), how it is included, how many.</summary>
	public record EventProduct(OrderItem OrderItemBlueprint, IncludeOption IncludeOption, int Quantity, LocalizableString AlternativeTitle,
		LocalizableString AlternativeDescription, bool UsesFixedQuantity);

	public interface IEventManager
	{
		string FirstName { get; }
		string LastName { get; }
		string EmailAddress { get; }
		string PhoneNumber { get; }
		EventNotificationType NotificationType { get; }
	}

	/// <summary>A person who runs the event and is told of its bookings.</summary>
	public record EventManager(string FirstName, string LastName, string EmailAddress, string PhoneNumber, EventNotificationType NotificationType) : IEventManager
	{
		public static EventManager FromIEventManager(IEventManager manager)
			=> new(manager.FirstName, manager.LastName, manager.EmailAddress, manager.PhoneNumber, manager.NotificationType);
	}

	/// <summary>A special event: its page (<see cref="SiteIdentity"/>) in the shop, its days, the products it offers, the registration fee and how many may book.</summary>
	public record SpecialEventInfo(LocalizableString Title, LocalizableString EventDescription, LocalizableString EventMessageToCustomer, ProductPrice RegistrationFee,
		EventProduct[] Products, EventDay[] EventDays, int AllowedQuantity, string SiteIdentity, EventType EventType, EventManager[] EventManagers)
	{
		public static SpecialEventInfo Default() => new(null, null, null, ProductPrice.Zero, [], [], 1, null, EventType.Jump, []);

		public DateOnly GetStartDay() => EventDays is { Length: > 0 } ? EventDays.Min(d => d.Date) : default;
		public DateOnly GetEndDay() => EventDays is { Length: > 0 } ? EventDays.Max(d => d.Date) : default;
	}

	public record SpecialEventEntry(AggregateID<SpecialEvent> SpecialEventID, SpecialEventInfo Info, bool IsDisabled = false) : ACL.Sys.ISearchable
	{
		/// <summary>An event is found by its title (the manifest's checkout picks events by search).</summary>
		public IEnumerable<string?> GetPropertyStrings() => [Info?.Title?.ToString()];
	}

	/// <summary>A special event with its days and products; it can be disabled and enabled again.</summary>
	public class SpecialEvent : Aggregate
	{
		bool Exists;
		bool IsDisabled;

		IEnumerable<IAggregateMessage> Handle(OpenSpecialEvent c)
		{
			Check(!Exists, Tr.SpecialEventExists);
			Validate(c.ID, c.Info);
			yield return new SpecialEventOpened(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(EditSpecialEvent c)
		{
			Check(Exists, Tr.SpecialEventUnknown);
			Validate(c.ID, c.Info);
			yield return new SpecialEventEdited(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(DisableSpecialEvent c)
		{
			Check(Exists, Tr.SpecialEventUnknown);
			if (!IsDisabled) yield return new SpecialEventDisabled(c.ID);
		}

		IEnumerable<IAggregateMessage> Handle(EnableSpecialEvent c)
		{
			Check(Exists, Tr.SpecialEventUnknown);
			if (IsDisabled) yield return new SpecialEventEnabled(c.ID);
		}

		static void Validate(AggregateID<SpecialEvent> id, SpecialEventInfo info)
		{
			Check(info.Title?.Any(t => !string.IsNullOrWhiteSpace(t.Value)) == true, Tr.SpecialEventNeedsTitle);
			Check(!string.IsNullOrWhiteSpace(info.SiteIdentity), Tr.SpecialEventNeedsSiteIdentity);
			Check(!SpecialEventProjection.Instance.Any(e => e.SpecialEventID != id && string.Equals(e.Info.SiteIdentity, info.SiteIdentity, StringComparison.OrdinalIgnoreCase)),
				Tr.SpecialEventSiteIdentityTaken);
			Check(info.AllowedQuantity > 0, Tr.SpecialEventQuantityMustBePositive);
			Check(info.EventDays is { Length: > 0 } && info.EventDays.All(d => d.EventTimes is { Length: > 0 }), Tr.SpecialEventNeedsDay);
			Check(info.EventDays.Select(d => d.Date).Distinct().Count() == info.EventDays.Length, Tr.SpecialEventDayTwice);
			Check(info.EventDays.All(d => d.EventTimes.All(t => t.Duration >= TimeSpan.Zero)), Tr.SpecialEventTimeNegative);
			Check((info.Products ?? []).All(p => p.OrderItemBlueprint != null && ProductCatalogProjection.Instance[p.OrderItemBlueprint.ProductID] != null),
				Tr.SpecialEventProductUnknown);
			Check((info.Products ?? []).All(p => p.Quantity >= 1), Tr.SpecialEventProductQuantity);
			Check((info.EventManagers ?? []).All(m => !string.IsNullOrWhiteSpace(m.EmailAddress) || m.NotificationType == EventNotificationType.Sms),
				Tr.SpecialEventManagerNeedsEmail);
			Check((info.EventManagers ?? []).All(m => !string.IsNullOrWhiteSpace(m.PhoneNumber) || m.NotificationType == EventNotificationType.Email),
				Tr.SpecialEventManagerNeedsPhone);
		}

		void On(SpecialEventOpened e) => Exists = true;
		void On(SpecialEventDisabled e) => IsDisabled = true;
		void On(SpecialEventEnabled e) => IsDisabled = false;
	}

	public class SpecialEventProjection : EntryProjection<SpecialEventProjection, SpecialEvent, SpecialEventEntry>
	{
		public IEnumerable<SpecialEventEntry> GetAllEventEntries() => Entries.Values.OrderBy(e => e.Info.GetStartDay());

		/// <summary>The managers of all events, once per e-mail address (the newest entry).</summary>
		public IEnumerable<IEventManager> GetEventManagers() => Entries.Values.SelectMany(e => e.Info.EventManagers ?? [])
			.Reverse().DistinctBy(m => (m.EmailAddress ?? "").ToLowerInvariant()).Reverse();

		void On(SpecialEventOpened e) => Entries[e.ID] = new(e.ID, e.Info);
		void On(SpecialEventEdited e) => Update(e.ID, entry => entry with { Info = e.Info });
		void On(SpecialEventDisabled e) => Update(e.ID, entry => entry with { IsDisabled = true });
		void On(SpecialEventEnabled e) => Update(e.ID, entry => entry with { IsDisabled = false });
	}
}

namespace BC.SpecialEvent.Command
{
	public record OpenSpecialEvent(AggregateID<SpecialEvent> ID, SpecialEventInfo Info) : AggregateCommand<SpecialEvent>(ID);
	public record EditSpecialEvent(AggregateID<SpecialEvent> ID, SpecialEventInfo Info) : AggregateCommand<SpecialEvent>(ID);
	public record DisableSpecialEvent(AggregateID<SpecialEvent> ID) : AggregateCommand<SpecialEvent>(ID);
	public record EnableSpecialEvent(AggregateID<SpecialEvent> ID) : AggregateCommand<SpecialEvent>(ID);
}

namespace BC.SpecialEvent.Event
{
	public record SpecialEventOpened(AggregateID<SpecialEvent> ID, SpecialEventInfo Info) : AggregateEvent<SpecialEvent>(ID);
	public record SpecialEventEdited(AggregateID<SpecialEvent> ID, SpecialEventInfo Info) : AggregateEvent<SpecialEvent>(ID);
	public record SpecialEventDisabled(AggregateID<SpecialEvent> ID) : AggregateEvent<SpecialEvent>(ID);
	public record SpecialEventEnabled(AggregateID<SpecialEvent> ID) : AggregateEvent<SpecialEvent>(ID);
}
