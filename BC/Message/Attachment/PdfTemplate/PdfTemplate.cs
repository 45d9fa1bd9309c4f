/*
 * Keeps PDF templates as an event-sourced aggregate: create, change and remove commands are
 * checked against the aggregate's state and become events, which both the aggregate and a
 * projection of templates by id apply. The aggregate tracks only the concrete record type of the
 * created info and whether the template was removed. That is enough to allow one creation per id,
 * to allow change and removal only while the template exists, and to prevent a change of kind. The
 * projection holds the full info and drops a template once it is removed.
 */
using ACL.ES;
using ACL.Sys;
using BC.Billing.ProductCatalog;
using BC.Message.Attachment.File;
using BC.Message.Attachment.PdfTemplate.Command;
using BC.Message.Attachment.PdfTemplate.Event;
using LocationAggregate = BC.Location.Location;

namespace BC.Message.Attachment.PdfTemplate
{
	/// <summary>
	/// A PDF made from an HTML template (per language) printed on an optional PDF background (an uploaded attachment),
	/// attached as <see cref="FileName"/>.pdf to e-mails for orders of the given <see cref="Locations"/> (none = every location).
	/// </summary>
	public abstract record PdfTemplateInfo(string Name, string FileName, LocalizableString HtmlTemplate, AggregateID<AttachmentFile> PdfBackground, AggregateID<LocationAggregate>[] Locations);

	/// <summary>The invoice of an order.</summary>
	public record InvoiceTemplateInfo(string Name, string FileName, LocalizableString HtmlTemplate, AggregateID<AttachmentFile> PdfBackground, AggregateID<LocationAggregate>[] Locations)
		: PdfTemplateInfo(Name, FileName, HtmlTemplate, PdfBackground, Locations);

	/// <summary>One PDF per order item; <see cref="ProductFilter"/> limits it to these products (none = all).</summary>
	public abstract record OrderItemTemplateInfo(string Name, string FileName, LocalizableString HtmlTemplate, AggregateID<AttachmentFile> PdfBackground, AggregateID<LocationAggregate>[] Locations, AggregateID<Product>[] ProductFilter)
		: PdfTemplateInfo(Name, FileName, HtmlTemplate, PdfBackground, Locations);

	/// <summary>
	/// The order-item kinds share every field, so only the record type tells them apart, and that
	/// type is fixed when the template is created.
	/// </summary>
	public record TandemTicketTemplateInfo(string Name, string FileName, LocalizableString HtmlTemplate, AggregateID<AttachmentFile> PdfBackground, AggregateID<LocationAggregate>[] Locations, AggregateID<Product>[] ProductFilter)
		: OrderItemTemplateInfo(Name, FileName, HtmlTemplate, PdfBackground, Locations, ProductFilter);

	public record TandemVoucherTemplateInfo(string Name, string FileName, LocalizableString HtmlTemplate, AggregateID<AttachmentFile> PdfBackground, AggregateID<LocationAggregate>[] Locations, AggregateID<Product>[] ProductFilter)
		: OrderItemTemplateInfo(Name, FileName, HtmlTemplate, PdfBackground, Locations, ProductFilter);

	public record MoneyVoucherTemplateInfo(string Name, string FileName, LocalizableString HtmlTemplate, AggregateID<AttachmentFile> PdfBackground, AggregateID<LocationAggregate>[] Locations, AggregateID<Product>[] ProductFilter)
		: OrderItemTemplateInfo(Name, FileName, HtmlTemplate, PdfBackground, Locations, ProductFilter);

	public record PdfTemplateEntry(AggregateID<PdfTemplate> PdfTemplateID, PdfTemplateInfo Info);

	/// <summary>A PDF template (invoice, tandem ticket, tandem voucher or money voucher).</summary>
	public class PdfTemplate : Aggregate
	{
		/// <summary>
		/// The concrete record type of the created info: null until creation, and still set after
		/// removal, so a removed template's id cannot be created again.
		/// </summary>
		Type? InfoType;
		bool IsRemoved;

		IEnumerable<IAggregateMessage> Handle(CreatePdfTemplate c)
		{
			Check(InfoType == null, Tr.PdfTemplateExists);
			Validate(c.Info);
			yield return new PdfTemplateCreated(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(ChangePdfTemplate c)
		{
			Check(InfoType != null && !IsRemoved, Tr.PdfTemplateUnknown);
			Validate(c.Info);
			// Validate runs first, so a null info fails the name check before GetType is read.
			// PdfTemplateChanged does not update InfoType, so the kind chosen at creation holds
			// for every later change.
			Check(c.Info.GetType() == InfoType, Tr.PdfTemplateTypeFixed);
			yield return new PdfTemplateChanged(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(RemovePdfTemplate c)
		{
			// Removing twice fails, since IsRemoved is already set.
			Check(InfoType != null && !IsRemoved, Tr.PdfTemplateUnknown);
			yield return new PdfTemplateRemoved(c.ID, c.Reason);
		}

		static void Validate(PdfTemplateInfo info)
		{
			// Names and file names made only of whitespace count as missing.
			Check(info != null && !string.IsNullOrWhiteSpace(info.Name), Tr.NameMissing);
			Check(!string.IsNullOrWhiteSpace(info.FileName), Tr.FileNameMissing);
		}

		/// <summary>
		/// The aggregate keeps no other part of the info; names and templates live only in the
		/// events and the projection.
		/// </summary>
		void On(PdfTemplateCreated e) => InfoType = e.Info.GetType();
		void On(PdfTemplateRemoved e) => IsRemoved = true;
	}

	/// <summary>The PDF templates not removed, by id.</summary>
	public class PdfTemplateProjection : EntryProjection<PdfTemplateProjection, PdfTemplate, PdfTemplateEntry>
	{
		void On(PdfTemplateCreated e) => Entries[e.ID] = new(e.ID, e.Info);
		/// <summary>
		/// Keeps the entry's id and replaces its info; the aggregate has already checked that the
		/// new info's type matches.
		/// </summary>
		void On(PdfTemplateChanged e) => Update(e.ID, entry => entry with { Info = e.Info });
		/// <summary>
		/// Removed templates leave the projection, while the events and the aggregate's state still
		/// hold them.
		/// </summary>
		void On(PdfTemplateRemoved e) => Entries.Remove(e.ID);
	}
}

namespace BC.Message.Attachment.PdfTemplate.Command
{
	public record CreatePdfTemplate(AggregateID<PdfTemplate> ID, PdfTemplateInfo Info) : AggregateCommand<PdfTemplate>(ID);
	public record ChangePdfTemplate(AggregateID<PdfTemplate> ID, PdfTemplateInfo Info) : AggregateCommand<PdfTemplate>(ID);
	/// <summary>
	/// The reason goes into the removal event; nothing shown here checks it or keeps it beyond
	/// that.
	/// </summary>
	public record RemovePdfTemplate(AggregateID<PdfTemplate> ID, string Reason) : AggregateCommand<PdfTemplate>(ID);
}

namespace BC.Message.Attachment.PdfTemplate.Event
{
	public record PdfTemplateCreated(AggregateID<PdfTemplate> ID, PdfTemplateInfo Info) : AggregateEvent<PdfTemplate>(ID);
	public record PdfTemplateChanged(AggregateID<PdfTemplate> ID, PdfTemplateInfo Info) : AggregateEvent<PdfTemplate>(ID);
	public record PdfTemplateRemoved(AggregateID<PdfTemplate> ID, string Reason) : AggregateEvent<PdfTemplate>(ID);
}
