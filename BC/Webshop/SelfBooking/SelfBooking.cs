using System.Security.Cryptography;
using ACL.ES;
using ACL.Sys;
using BC.Billing.Order;
using BC.Location;
using BC.Message.Template;
using BC.Webshop.Email;
using BC.Webshop.Email.Command;
using BC.Webshop.SelfBooking.Command;
using BC.Webshop.SelfBooking.Event;
using Newtonsoft.Json;

namespace BC.Webshop.SelfBooking
{
	/// <summary>What a self-booking link opens: the self-scheduling of the item, or the payment of its order.</summary>
	public enum LinkType
	{
		SchedulingLink,
		PaymentLink,
		Payment = PaymentLink
	}

	/// <summary>A link for the order item <paramref name="OrderItemID"/> that works until <paramref name="ExpirationTime"/>, under <paramref name="BaseUrl"/>.</summary>
	public record SelfBookingInfo(AggregateID<OrderItem> OrderItemID, DateTimeOffset ExpirationTime, string BaseUrl, LinkType LinkType = LinkType.SchedulingLink);

	/// <summary>
	/// A self-booking link: a customer opens it (by its hash, without login) to schedule the item himself or to pay the order.
	/// <see cref="GenerateLink"/> makes a link of its own, <see cref="GenerateMessageLink"/> records the link that a message being built carries.
	/// </summary>
	public class SelfBooking : Aggregate
	{
		bool Exists;

		IEnumerable<IAggregateMessage> Handle(GenerateLink c)
		{
			Validate(c.Info);
			yield return new LinkGenerated(c.ID, c.Info, GetHash(c.Info.OrderItemID, Time.Now, c.Projection ?? SelfBookingProjection.Instance));
		}

		IEnumerable<IAggregateMessage> Handle(GenerateMessageLink c)
		{
			Validate(c.Info);
			Check(!string.IsNullOrWhiteSpace(c.Hash), Tr.SelfBookingHashMissing);
			Check(SelfBookingProjection.Instance[c.Hash] == null, Tr.SelfBookingHashTaken);
			yield return new MessageLinkGenerated(c.ID, c.Info, c.Hash);
		}

		void Validate(SelfBookingInfo info)
		{
			Check(!Exists, Tr.SelfBookingExists);
			Check(info != null && info.OrderItemID != default, Tr.SelfBookingOrderItemMissing);
			Check(info!.ExpirationTime > Time.Now, Tr.SelfBookingExpired);
		}

		/// <summary>A new hash for a link of <paramref name="orderItemID"/> made at <paramref name="now"/>: url-safe, not yet used by a link of <paramref name="projection"/>.</summary>
		public static string GetHash(AggregateID<OrderItem> orderItemID, DateTimeOffset now, SelfBookingProjection projection)
		{
			for (var attempt = 0; ; attempt++)
			{
				var bytes = SHA256.HashData([.. orderItemID.ID.ToByteArray(), .. BitConverter.GetBytes(now.UtcTicks), .. BitConverter.GetBytes(attempt), .. RandomNumberGenerator.GetBytes(8)]);
				var hash = Convert.ToBase64String(bytes, 0, 15).Replace('+', '-').Replace('/', '_');
				if (projection[hash] == null) return hash;
			}
		}

		void On(LinkGenerated e) => Exists = true;
		void On(MessageLinkGenerated e) => Exists = true;
	}

	/// <summary>The self-booking links that have not expired, by their hash and by their order item.</summary>
	public class SelfBookingProjection : EntryProjection<SelfBookingProjection, SelfBooking, SelfBookingProjection.SelfBookingEntry>
	{
		public record SelfBookingEntry(AggregateID<SelfBooking> SelfBookingID, SelfBookingInfo Info, string Hash)
		{
			public bool IsExpired => Time.Now >= Info.ExpirationTime;
			/// <summary>The link that opens the self-scheduling of the item.</summary>
			public string GetBookingLink() => GetLink(Info.BaseUrl, LinkType.SchedulingLink, Hash);
			/// <summary>The link that opens the payment of the item's order.</summary>
			public string GetPaymentLink() => GetLink(Info.BaseUrl, LinkType.PaymentLink, Hash);
			/// <summary>The link of the kind it was generated for.</summary>
			public string GetGeneratedLink() => GetLink(Info.BaseUrl, Info.LinkType, Hash);
		}

		readonly Dictionary<string, SelfBookingEntry> ByHash = new();

		/// <summary>The link whose hash is <paramref name="hash"/>, unless it expired.</summary>
		public SelfBookingEntry? this[string hash] => hash != null && ByHash.GetValueOrDefault(hash) is { IsExpired: false } entry ? entry : null;

		/// <summary>The links of the order item that have not expired, the newest last.</summary>
		public IEnumerable<SelfBookingEntry> this[AggregateID<OrderItem> orderItemID] =>
			Entries.Values.Where(e => e.Info.OrderItemID == orderItemID && !e.IsExpired).OrderBy(e => e.Info.ExpirationTime);

		/// <summary>The <paramref name="linkType"/> link under <paramref name="baseUrl"/> of the link with hash <paramref name="hash"/>; null if there is none (or it expired).</summary>
		public string? GetMessageLink(string hash, LinkType linkType, string baseUrl) =>
			this[hash] is { } entry ? GetLink(baseUrl ?? entry.Info.BaseUrl, linkType, entry.Hash) : null;

		static string GetLink(string baseUrl, LinkType linkType, string hash) =>
			$"{baseUrl?.TrimEnd('/')}/?{(linkType == LinkType.PaymentLink ? "selfpayment" : "selfbooking")}&id={Uri.EscapeDataString(hash)}";

		void On(LinkGenerated e) => Add(new(e.ID, e.Info, e.Hash));
		void On(MessageLinkGenerated e) => Add(new(e.ID, e.Info, e.Hash));

		void Add(SelfBookingEntry entry) => Entries[entry.SelfBookingID] = ByHash[entry.Hash] = entry;
	}

	/// <summary>
	/// Mails a link made on its own to the order's contact: a scheduling link (a customer asked for it with his ticket code) with the scheduling-link template,
	/// a payment link (sent from the order screen) with the payment request template.
	/// </summary>
	class SelfBookingLinkMailer : Listener
	{
		static void On(LinkGenerated e)
		{
			var order = OrderProjection.Instance[e.Info.OrderItemID]?.GetOrderEntry();
			var location = LocationProjection.Instance.GetMostRecentLocation(e.Info.OrderItemID);
			var kind = e.Info.LinkType == LinkType.PaymentLink ? MessageKind.MakePayment : MessageKind.SchedulingLink;
			var template = MessageTemplateProjection.Instance.GetLocationTemplate(kind, location == default ? LocationProjection.Instance.FirstOrDefault()?.LocationID ?? default : location);
			if (order == null || template == null || template.Info.Email.Triggers.IsDisabled) return;
			ACL.UI.Manager.Application.Bus.Send(new SendEmail(AggregateID<Email.Email>.Create(), new AutomaticEmail(template.MessageTemplateID, kind,
				order.Order.Contact.EMail, order.OrderID, [e.Info.OrderItemID], order.Order.Contact.Language, null)));
		}
	}
}

namespace BC.Webshop.SelfBooking.Command
{
	/// <summary>Makes a new link; <paramref name="Projection"/> is where its hash must be new.</summary>
	public record GenerateLink(AggregateID<SelfBooking> ID, SelfBookingInfo Info, [property: JsonIgnore] SelfBookingProjection Projection) : AggregateCommand<SelfBooking>(ID);
	/// <summary>Records the link with the hash <paramref name="Hash"/> (from <see cref="SelfBooking.GetHash"/>) that a message carries.</summary>
	public record GenerateMessageLink(AggregateID<SelfBooking> ID, SelfBookingInfo Info, string Hash) : AggregateCommand<SelfBooking>(ID);
}

namespace BC.Webshop.SelfBooking.Event
{
	public record LinkGenerated(AggregateID<SelfBooking> ID, SelfBookingInfo Info, string Hash) : AggregateEvent<SelfBooking>(ID);
	public record MessageLinkGenerated(AggregateID<SelfBooking> ID, SelfBookingInfo Info, string Hash) : AggregateEvent<SelfBooking>(ID);
}
