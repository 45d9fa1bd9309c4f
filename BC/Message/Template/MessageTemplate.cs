using System.Net.Mail;
using ACL.ES;
using ACL.Sys;
using BC.Message.Attachment.File;
using BC.Message.HeaderFooter;
using BC.Message.Template.Command;
using BC.Message.Template.Event;
using PdfTemplateAggregate = BC.Message.Attachment.PdfTemplate.PdfTemplate;
using LocationAggregate = BC.Location.Location;

namespace BC.Message.Template
{
	/// <summary>Whether a message is sent at all, and whether staff (backend) or customers (frontend) may set it off.</summary>
	public record struct TriggerOptions(bool IsDisabled, bool TriggerFromBackend, bool TriggerFromFrontend);

	/// <summary>
	/// The e-mail of a message template: header and footer, subject and HTML content per language, uploaded attachments,
	/// PDF templates to attach, the triggers, and the BCC (<see cref="BccOverrides"/> replace the default BCC address when given).
	/// </summary>
	public record EmailMessage(
		AggregateID<EmailHeaderFooter> HeaderFooterID,
		LocalizableString Subject,
		LocalizableString Content,
		AggregateID<AttachmentFile>[] Attachments,
		AggregateID<PdfTemplateAggregate>[] TemplatedAttachments,
		TriggerOptions Triggers,
		bool IsBusinessEmail,
		bool BccEnabled,
		string[]? BccOverrides = null);

	/// <summary>The SMS of a message template.</summary>
	public record SmsMessage(LocalizableString Content, TriggerOptions Triggers);

	/// <summary>
	/// What is sent on an occasion (<see cref="Kind"/>) for orders of the given <see cref="Locations"/> (none = every location);
	/// <see cref="Offset"/> is the time before (negative) or after the appointment for the time-based kinds.
	/// </summary>
	public record MessageTemplateInfo(MessageKind Kind, AggregateID<LocationAggregate>[] Locations, EmailMessage Email, SmsMessage Sms, TimeSpan Offset);

	public record MessageTemplateEntry(AggregateID<MessageTemplate> MessageTemplateID, MessageTemplateInfo Info);

	/// <summary>A message template: the e-mail and SMS of one kind of message.</summary>
	public class MessageTemplate : Aggregate
	{
		bool Exists;
		bool IsRemoved;
		MessageKind Kind;

		IEnumerable<IAggregateMessage> Handle(CreateMessageTemplate c)
		{
			Check(!Exists, Tr.MessageTemplateExists);
			Validate(c.Info);
			yield return new MessageTemplateCreated(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(ChangeMessageTemplate c)
		{
			Check(Exists && !IsRemoved, Tr.MessageTemplateUnknown);
			Validate(c.Info);
			Check(c.Info.Kind == Kind, Tr.MessageTemplateKindFixed);
			yield return new MessageTemplateChanged(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(RemoveMessageTemplate c)
		{
			Check(Exists && !IsRemoved, Tr.MessageTemplateUnknown);
			yield return new MessageTemplateRemoved(c.ID, c.Reason);
		}

		static void Validate(MessageTemplateInfo info)
		{
			Check(info is { Email: not null, Sms: not null }, Tr.MessageContentMissing);
			Check(info.Email.BccOverrides?.All(IsEmailAddress) ?? true, Tr.InvalidEmailAddress);
		}

		static bool IsEmailAddress(string address) =>
			!string.IsNullOrWhiteSpace(address) && MailAddress.TryCreate(address.Trim(), out var mail) && mail.Address == address.Trim();

		void On(MessageTemplateCreated e) => (Exists, Kind) = (true, e.Info.Kind);
		void On(MessageTemplateRemoved e) => IsRemoved = true;
	}

	/// <summary>The message templates not removed, by id and by kind.</summary>
	public class MessageTemplateProjection : EntryProjection<MessageTemplateProjection, MessageTemplate, MessageTemplateEntry>
	{
		/// <summary>The templates of <paramref name="kind"/>.</summary>
		public IEnumerable<MessageTemplateEntry> this[MessageKind kind] => Entries.Values.Where(e => e.Info.Kind == kind);

		/// <summary>The template of <paramref name="kind"/> for <paramref name="locationID"/>: one naming the location, else one for every location.</summary>
		public MessageTemplateEntry? GetLocationTemplate(MessageKind kind, AggregateID<LocationAggregate> locationID) =>
			this[kind].FirstOrDefault(e => e.Info.Locations?.Contains(locationID) == true)
			?? this[kind].FirstOrDefault(e => e.Info.Locations is null or { Length: 0 });

		void On(MessageTemplateCreated e) => Entries[e.ID] = new(e.ID, e.Info);
		void On(MessageTemplateChanged e) => Update(e.ID, entry => entry with { Info = e.Info });
		void On(MessageTemplateRemoved e) => Entries.Remove(e.ID);
	}
}

namespace BC.Message.Template.Command
{
	public record CreateMessageTemplate(AggregateID<MessageTemplate> ID, MessageTemplateInfo Info) : AggregateCommand<MessageTemplate>(ID);
	public record ChangeMessageTemplate(AggregateID<MessageTemplate> ID, MessageTemplateInfo Info) : AggregateCommand<MessageTemplate>(ID);
	public record RemoveMessageTemplate(AggregateID<MessageTemplate> ID, string Reason) : AggregateCommand<MessageTemplate>(ID);
}

namespace BC.Message.Template.Event
{
	public record MessageTemplateCreated(AggregateID<MessageTemplate> ID, MessageTemplateInfo Info) : AggregateEvent<MessageTemplate>(ID);
	public record MessageTemplateChanged(AggregateID<MessageTemplate> ID, MessageTemplateInfo Info) : AggregateEvent<MessageTemplate>(ID);
	public record MessageTemplateRemoved(AggregateID<MessageTemplate> ID, string Reason) : AggregateEvent<MessageTemplate>(ID);
}
