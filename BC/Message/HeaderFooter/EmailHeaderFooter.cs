/*
 * Keeps a named e-mail header and footer as an event-sourced aggregate. Each Handle method checks
 * the flags, validates and yields one event, and the On methods set those flags from the events.
 * Since the Handle methods are iterators, their checks run only when the returned sequence is
 * enumerated. The projection applies the same events to keep one entry per id with the latest
 * info, and drops removed ones.
 */
using ACL.ES;
using ACL.Sys;
using BC.Message.HeaderFooter.Command;
using BC.Message.HeaderFooter.Event;

namespace BC.Message.HeaderFooter
{
	/// <summary>A named header and footer that e-mails are framed with (HTML template text per language).</summary>
	public record EmailHeaderFooterInfo(string Name, LocalizableString Header, LocalizableString Footer);

	public record EmailHeaderFooterEntry(AggregateID<EmailHeaderFooter> MessageHeaderFooterID, EmailHeaderFooterInfo Info);

	/// <summary>A header and footer of e-mails.</summary>
	public class EmailHeaderFooter : Aggregate
	{
		/// <summary>
		/// Set by the created event and never cleared, so the create check still fails for a
		/// removed id.
		/// </summary>
		bool Exists;
		/// <summary>
		/// Never reset, so once an id is removed, every later change or remove is refused.
		/// </summary>
		bool IsRemoved;

		IEnumerable<IAggregateMessage> Handle(CreateEmailHeaderFooter c)
		{
			Check(!Exists, Tr.HeaderFooterExists);
			Validate(c.Info);
			yield return new EmailHeaderFooterCreated(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(ChangeEmailHeaderFooter c)
		{
			Check(Exists && !IsRemoved, Tr.HeaderFooterUnknown);
			Validate(c.Info);
			yield return new EmailHeaderFooterChanged(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(RemoveEmailHeaderFooter c)
		{
			Check(Exists && !IsRemoved, Tr.HeaderFooterUnknown);
			yield return new EmailHeaderFooterRemoved(c.ID, c.Reason);
		}

		static void Validate(EmailHeaderFooterInfo info)
		{
			// The && stops at a null info, so a null info fails the check instead of throwing; a
			// name of only spaces fails too.
			Check(info != null && !string.IsNullOrWhiteSpace(info.Name), Tr.NameMissing);
		}

		/// <summary>
		/// There is no handler for the changed event, since no check depends on the info.
		/// </summary>
		void On(EmailHeaderFooterCreated e) => Exists = true;
		void On(EmailHeaderFooterRemoved e) => IsRemoved = true;
	}

	/// <summary>The headers and footers not removed, by id.</summary>
	public class EmailHeaderFooterProjection : EntryProjection<EmailHeaderFooterProjection, EmailHeaderFooter, EmailHeaderFooterEntry>
	{
		void On(EmailHeaderFooterCreated e) => Entries[e.ID] = new(e.ID, e.Info);
		/// <summary>
		/// with copies the entry, replaces only Info and keeps the id.
		/// </summary>
		void On(EmailHeaderFooterChanged e) => Update(e.ID, entry => entry with { Info = e.Info });
		void On(EmailHeaderFooterRemoved e) => Entries.Remove(e.ID);
	}
}

namespace BC.Message.HeaderFooter.Command
{
	public record CreateEmailHeaderFooter(AggregateID<EmailHeaderFooter> ID, EmailHeaderFooterInfo Info) : AggregateCommand<EmailHeaderFooter>(ID);
	public record ChangeEmailHeaderFooter(AggregateID<EmailHeaderFooter> ID, EmailHeaderFooterInfo Info) : AggregateCommand<EmailHeaderFooter>(ID);
	public record RemoveEmailHeaderFooter(AggregateID<EmailHeaderFooter> ID, string Reason) : AggregateCommand<EmailHeaderFooter>(ID);
}

namespace BC.Message.HeaderFooter.Event
{
	public record EmailHeaderFooterCreated(AggregateID<EmailHeaderFooter> ID, EmailHeaderFooterInfo Info) : AggregateEvent<EmailHeaderFooter>(ID);
	public record EmailHeaderFooterChanged(AggregateID<EmailHeaderFooter> ID, EmailHeaderFooterInfo Info) : AggregateEvent<EmailHeaderFooter>(ID);
	public record EmailHeaderFooterRemoved(AggregateID<EmailHeaderFooter> ID, string Reason) : AggregateEvent<EmailHeaderFooter>(ID);
}
