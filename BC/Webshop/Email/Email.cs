using ACL.ES;
using ACL.Sys;
using BC.Billing.Order;
using BC.Message.Template;
using BC.Webshop.Email.Command;
using BC.Webshop.Email.Event;
using ManualTemplate = BC.Webshop.EmailManualTemplate.EmailManualTemplate;

namespace BC.Webshop.Email
{
	/// <summary>An e-mail to a customer about an order (and some of its items), built from its template when it is sent.</summary>
	public abstract record EmailBase(string EmailAddress, AggregateID<Order> OrderID, AggregateID<OrderItem>[] OrderItemIDs, Languages Language);

	/// <summary>An e-mail of a message template (the automatic messages); <paramref name="OverrideEmail"/>: the address it goes to instead, if any (then its <see cref="EmailBase.EmailAddress"/>).</summary>
	public record AutomaticEmail(
		AggregateID<MessageTemplate> TemplateID,
		MessageKind MessageKind,
		string EmailAddress,
		AggregateID<Order> OrderID,
		AggregateID<OrderItem>[] OrderItemIDs,
		Languages Language,
		string? OverrideEmail,
		ResetPasswordInfo? AdditionalInfo = null) : EmailBase(OverrideEmail ?? EmailAddress, OrderID, OrderItemIDs, Language);

	/// <summary>An e-mail of a hand-written (manual) template.</summary>
	public record ManualEmail(
		AggregateID<ManualTemplate> TemplateID,
		string EmailAddress,
		AggregateID<Order> OrderID,
		AggregateID<OrderItem>[] OrderItemIDs,
		Languages Language) : EmailBase(EmailAddress, OrderID, OrderItemIDs, Language);

	/// <summary>What a password-reset mail needs besides its template: the account's address, for the reset link.</summary>
	public record ResetPasswordInfo(string Email);

	/// <summary>The voucher message that a buyer asks for in the shop: the template, the recipient, the order and the voucher item.</summary>
	public record VoucherMessageTrigger(AggregateID<MessageTemplate> TemplateID, string EmailAddress, AggregateID<Order> OrderID, AggregateID<OrderItem> OrderItemID);

	/// <summary>Blocks (or unblocks) the review mails to an address, naming the orders and items it concerned then.</summary>
	public record EmailBlockInfo(string EmailAddress, string Reason, AggregateID<Order>[] OrderIDs, AggregateID<OrderItem>[] OrderItemIDs);

	/// <summary>
	/// One e-mail: recorded as sent (the sender job then builds and sends it), marked failed by the sender when it could not be sent,
	/// and an error marked solved by a user. Blocking an address for review mails is an e-mail record of its own.
	/// </summary>
	public class Email : Aggregate
	{
		bool Exists;
		bool HasFailed;
		bool IsSolved;

		IEnumerable<IAggregateMessage> Handle(SendEmail c)
		{
			Check(!Exists, Tr.EmailExists);
			Check(c.Info != null, Tr.EmailMissing);
			CheckAddress((c.Info as AutomaticEmail)?.OverrideEmail ?? c.Info.EmailAddress);
			yield return new EmailSent(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(TriggerEmailToVoucherRecipient c)
		{
			Check(!Exists, Tr.EmailExists);
			var template = MessageTemplateProjection.Instance[c.Trigger.TemplateID];
			Check(template != null, Tr.MessageTemplateUnknown);
			CheckAddress(c.Trigger.EmailAddress);
			yield return new EmailSent(c.ID, new AutomaticEmail(c.Trigger.TemplateID, template!.Info.Kind, c.Trigger.EmailAddress, c.Trigger.OrderID,
				c.Trigger.OrderItemID == default ? [] : [c.Trigger.OrderItemID], Local.CurrentLanguage, null));
		}

		IEnumerable<IAggregateMessage> Handle(FailEmailSending c)
		{
			Check(Exists, Tr.EmailUnknown);
			yield return new EmailSendingFailed(c.ID, c.OrderID, c.ErrorMessage, c.Details);
		}

		IEnumerable<IAggregateMessage> Handle(SolveEmailSendingError c)
		{
			Check(Exists, Tr.EmailUnknown);
			Check(HasFailed && !IsSolved, Tr.EmailHasNoError);
			Check(!string.IsNullOrWhiteSpace(c.Comment), Tr.EmailSolvingCommentMissing);
			yield return new EmailSendingErrorSolved(c.ID, c.OrderID, c.Comment);
		}

		IEnumerable<IAggregateMessage> Handle(BlockEmailAddress c)
		{
			Check(!Exists, Tr.EmailExists);
			Check(c.Info != null, Tr.EmailMissing);
			CheckAddress(c.Info.EmailAddress);
			yield return new EmailAddressBlocked(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(UnblockEmailAddress c)
		{
			Check(!Exists, Tr.EmailExists);
			Check(c.Info != null, Tr.EmailMissing);
			Check(EmailProjection.Instance.IsBlockedEmailAddress(c.Info.EmailAddress), Tr.EmailAddressNotBlocked);
			yield return new EmailAddressUnblocked(c.ID, c.Info);
		}

		static void CheckAddress(string? address) =>
			Check(!string.IsNullOrWhiteSpace(address) && System.Net.Mail.MailAddress.TryCreate(address.Trim(), out _), Tr.InvalidEmailAddress);

		void On(EmailSent e) => Exists = true;
		void On(EmailAddressBlocked e) => Exists = true;
		void On(EmailAddressUnblocked e) => Exists = true;
		void On(EmailSendingFailed e) => (HasFailed, IsSolved) = (true, false);
		void On(EmailSendingErrorSolved e) => IsSolved = true;
	}

	/// <summary>The e-mails sent, per e-mail and per order, with their errors; and the addresses blocked for review mails.</summary>
	public class EmailProjection : EntryProjection<EmailProjection, Email, EmailProjection.EmailEntry>
	{
		/// <summary>One e-mail; it <see cref="NeedsAttention"/> while its sending failed and nobody marked the error solved.</summary>
		public record EmailEntry(AggregateID<Email> EmailID, EmailBase Info, bool HasFailed = false, string? ErrorMessage = null, string? SolvingComment = null)
		{
			public bool NeedsAttention => HasFailed && SolvingComment == null;
		}

		readonly Dictionary<string, bool> BlockedAddresses = new(StringComparer.OrdinalIgnoreCase);

		/// <summary>The e-mails about the order <paramref name="orderID"/>, in the order they were sent.</summary>
		public IEnumerable<EmailEntry> this[AggregateID<Order> orderID] => Entries.Values.Where(e => e.Info.OrderID == orderID);

		/// <summary>Whether review mails to <paramref name="emailAddress"/> are blocked (its last block was not lifted).</summary>
		public bool IsBlockedEmailAddress(string? emailAddress) =>
			!string.IsNullOrWhiteSpace(emailAddress) && BlockedAddresses.GetValueOrDefault(emailAddress.Trim());

		void On(EmailSent e) => Entries[e.ID] = new(e.ID, e.GeneratedEmail);
		void On(EmailSendingFailed e) => Update(e.ID, entry => entry with { HasFailed = true, ErrorMessage = e.ErrorMessage, SolvingComment = null });
		void On(EmailSendingErrorSolved e) => Update(e.ID, entry => entry with { SolvingComment = e.Comment });
		void On(EmailAddressBlocked e) => BlockedAddresses[e.Info.EmailAddress.Trim()] = true;
		void On(EmailAddressUnblocked e) => BlockedAddresses[e.Info.EmailAddress.Trim()] = false;
	}
}

namespace BC.Webshop.Email.Command
{
	public record SendEmail(AggregateID<Email> ID, EmailBase Info) : AggregateCommand<Email>(ID);
	/// <summary>Sends the voucher message of a shop order to the recipient the buyer named.</summary>
	public record TriggerEmailToVoucherRecipient(AggregateID<Email> ID, VoucherMessageTrigger Trigger) : AggregateCommand<Email>(ID);
	/// <summary>The sender could not send the e-mail: <paramref name="ErrorMessage"/> for the user, <paramref name="Details"/> for the log.</summary>
	public record FailEmailSending(AggregateID<Email> ID, AggregateID<Order> OrderID, string ErrorMessage, string Details) : AggregateCommand<Email>(ID);
	public record SolveEmailSendingError(AggregateID<Email> ID, AggregateID<Order> OrderID, string Comment) : AggregateCommand<Email>(ID);
	public record BlockEmailAddress(AggregateID<Email> ID, EmailBlockInfo Info) : AggregateCommand<Email>(ID);
	public record UnblockEmailAddress(AggregateID<Email> ID, EmailBlockInfo Info) : AggregateCommand<Email>(ID);
}

namespace BC.Webshop.Email.Event
{
	public record EmailSent(AggregateID<Email> ID, EmailBase GeneratedEmail) : AggregateEvent<Email>(ID);
	public record EmailSendingFailed(AggregateID<Email> ID, AggregateID<Order> OrderID, string ErrorMessage, string Details) : AggregateEvent<Email>(ID);
	public record EmailSendingErrorSolved(AggregateID<Email> ID, AggregateID<Order> OrderID, string Comment) : AggregateEvent<Email>(ID);
	public record EmailAddressBlocked(AggregateID<Email> ID, EmailBlockInfo Info) : AggregateEvent<Email>(ID);
	public record EmailAddressUnblocked(AggregateID<Email> ID, EmailBlockInfo Info) : AggregateEvent<Email>(ID);
}
