using ACL.ES;
using ACL.Sys;
using BC.Billing.Order;
using BC.Message.Template;
using BC.Webshop.Sms.Command;
using BC.Webshop.Sms.Event;
using ManualTemplate = BC.Webshop.EmailManualTemplate.EmailManualTemplate;

namespace BC.Webshop.Sms
{
	/// <summary>An SMS to a customer about an order (and some of its items), built from its template when it is sent.</summary>
	public abstract record SmsBase(string PhoneNumber, Languages Language, AggregateID<Order> OrderID, AggregateID<OrderItem>[] OrderItemIDs);

	/// <summary>The SMS text of a hand-written (manual) template.</summary>
	public record ManualSms(
		AggregateID<ManualTemplate> ManualTemplateID,
		Languages Language,
		string PhoneNumber,
		AggregateID<Order> OrderID,
		AggregateID<OrderItem>[] OrderItemIDs) : SmsBase(PhoneNumber, Language, OrderID, OrderItemIDs);

	/// <summary>The SMS of a message template (the automatic messages).</summary>
	public record AutomaticSms(
		AggregateID<MessageTemplate> TemplateID,
		MessageKind MessageKind,
		string PhoneNumber,
		AggregateID<Order> OrderID,
		AggregateID<OrderItem>[] OrderItemIDs,
		Languages Language) : SmsBase(PhoneNumber, Language, OrderID, OrderItemIDs);

	/// <summary>What the SMS gateway last reported of a message (<see cref="Unknown"/>: no report yet).</summary>
	public enum MessageState { Unknown, Transmitting, TransmissionImpossible, TransmissionFailed, TransmissionUnconfirmed, Transmitted }

	public static class MessageStateTranslations
	{
		public static InternationalString T(this MessageState state) => state switch
		{
			MessageState.Transmitting => InternationalString.T("Transmitting", "Wird übertragen"),
			MessageState.TransmissionImpossible => InternationalString.T("Transmission impossible", "Übertragung nicht möglich"),
			MessageState.TransmissionFailed => InternationalString.T("Transmission failed", "Übertragung fehlgeschlagen"),
			MessageState.TransmissionUnconfirmed => InternationalString.T("Transmission unconfirmed", "Übertragung unbestätigt"),
			MessageState.Transmitted => InternationalString.T("Delivered", "Zugestellt"),
			_ => InternationalString.T("Unknown", "Unbekannt")
		};
	}

	/// <summary>One SMS: recorded as sent (the sender job then hands it to the gateway), then in the state of the gateway's delivery reports.</summary>
	public class Sms : Aggregate
	{
		bool Exists;
		MessageState MessageState;

		IEnumerable<IAggregateMessage> Handle(SendSms c)
		{
			Check(!Exists, Tr.SmsExists);
			Check(c.Info != null, Tr.SmsMissing);
			Check(!string.IsNullOrWhiteSpace(c.Info.PhoneNumber), Tr.SmsPhoneNumberMissing);
			yield return new SmsSent(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(SetMessageState c)
		{
			Check(Exists, Tr.SmsUnknown);
			Check(Enum.IsDefined(c.MessageState), Tr.SmsStateUnknown);
			if (c.MessageState != MessageState) yield return new MessageStateSet(c.ID, c.MessageState);
		}

		void On(SmsSent e) => Exists = true;
		void On(MessageStateSet e) => MessageState = e.MessageState;
	}

	/// <summary>The SMS sent, each with the state of its last delivery report.</summary>
	public class SmsProjection : EntryProjection<SmsProjection, Sms, SmsProjection.SmsEntry>
	{
		public record SmsEntry(AggregateID<Sms> SmsID, SmsBase Info, MessageState MessageState = MessageState.Unknown);

		void On(SmsSent e) => Entries[e.ID] = new(e.ID, e.Info);
		void On(MessageStateSet e) => Update(e.ID, entry => entry with { MessageState = e.MessageState });
	}
}

namespace BC.Webshop.Sms.Command
{
	public record SendSms(AggregateID<Sms> ID, SmsBase Info) : AggregateCommand<Sms>(ID);
	/// <summary>A delivery report of the gateway for the SMS.</summary>
	public record SetMessageState(AggregateID<Sms> ID, MessageState MessageState) : AggregateCommand<Sms>(ID);
}

namespace BC.Webshop.Sms.Event
{
	public record SmsSent(AggregateID<Sms> ID, SmsBase Info) : AggregateEvent<Sms>(ID);
	public record MessageStateSet(AggregateID<Sms> ID, MessageState MessageState) : AggregateEvent<Sms>(ID);
}
