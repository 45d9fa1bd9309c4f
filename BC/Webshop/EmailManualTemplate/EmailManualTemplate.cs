using ACL.ES;
using ACL.Sys;
using BC.Message.HeaderFooter;
using BC.Webshop.EmailManualTemplate.Command;
using BC.Webshop.EmailManualTemplate.Event;

namespace BC.Webshop.EmailManualTemplate
{
	/// <summary>A hand-written e-mail (title and body per language) with its SMS text (<see cref="SmsBody"/> when <see cref="UseSmsText"/>, else the body).</summary>
	public record EmailTemplate(AggregateID<EmailHeaderFooter> HeaderFooterID, LocalizableString Title, LocalizableString TextBody, LocalizableString SmsBody, bool UseSmsText)
	{
		public LocalizableString GetSmsBody() => UseSmsText ? SmsBody : TextBody;
	}

	/// <summary>
	/// A template of manual (mass and comment) messages. Saving a changed template makes a new one that replaces the old one;
	/// messages keep naming the template they were sent with, so a replaced template stays as a shadow template:
	/// kept for the messages sent with it, not offered for new ones. A shadow template is also saved for a message sent with unsaved changes.
	/// </summary>
	public class EmailManualTemplate : Aggregate
	{
		bool Exists;
		bool IsShadow;
		bool IsRemoved;

		IEnumerable<IAggregateMessage> Handle(SaveTemplate c)
		{
			Check(!Exists, Tr.EmailTemplateExists);
			Check(c.Template != null, Tr.EmailTemplateMissing);
			Check(c.ID != c.ReplacedTemplateID, Tr.EmailTemplateReplacesItself);
			yield return new TemplateSaved(c.ID, c.ReplacedTemplateID, c.Template);
		}

		IEnumerable<IAggregateMessage> Handle(SaveShadowTemplate c)
		{
			Check(!Exists, Tr.EmailTemplateExists);
			Check(c.Template != null, Tr.EmailTemplateMissing);
			yield return new ShadowTemplateSaved(c.ID, c.Template);
		}

		IEnumerable<IAggregateMessage> Handle(TransformIntoTemplate c)
		{
			Check(Exists && !IsRemoved, Tr.EmailTemplateUnknown);
			if (IsShadow) yield return new TransformedIntoTemplate(c.ID);
		}

		IEnumerable<IAggregateMessage> Handle(RemoveTemplate c)
		{
			Check(Exists && !IsRemoved, Tr.EmailTemplateUnknown);
			yield return new TemplateRemoved(c.ID);
		}

		void On(TemplateSaved e) => Exists = true;
		void On(ShadowTemplateSaved e) => (Exists, IsShadow) = (true, true);
		void On(TransformedIntoTemplate e) => IsShadow = false;
		void On(TemplateRemoved e) => IsRemoved = true;
	}

	/// <summary>The manual templates not removed; <see cref="EmailManualTemplateEntry.ReplacedTemplateID"/> is the template a saved one replaced.</summary>
	public class EmailManualTemplateProjection : EntryProjection<EmailManualTemplateProjection, EmailManualTemplate, EmailManualTemplateProjection.EmailManualTemplateEntry>
	{
		public record EmailManualTemplateEntry(AggregateID<EmailManualTemplate> TemplateID, EmailTemplate EmailTemplate, AggregateID<EmailManualTemplate> ReplacedTemplateID, bool IsShadowTemplate);

		void On(TemplateSaved e)
		{
			Entries[e.ID] = new(e.ID, e.Template, e.ReplacedTemplateID, false);
			Update(e.ReplacedTemplateID, entry => entry with { IsShadowTemplate = true });
		}

		void On(ShadowTemplateSaved e) => Entries[e.ID] = new(e.ID, e.Template, default, true);
		void On(TransformedIntoTemplate e) => Update(e.ID, entry => entry with { IsShadowTemplate = false });
		void On(TemplateRemoved e) => Entries.Remove(e.ID);
	}
}

namespace BC.Webshop.EmailManualTemplate.Command
{
	/// <summary>Saves <paramref name="Template"/> as a new template that replaces <paramref name="ReplacedTemplateID"/> (none: a new one).</summary>
	public record SaveTemplate(AggregateID<EmailManualTemplate> ID, AggregateID<EmailManualTemplate> ReplacedTemplateID, EmailTemplate Template) : AggregateCommand<EmailManualTemplate>(ID);
	public record SaveShadowTemplate(AggregateID<EmailManualTemplate> ID, EmailTemplate Template) : AggregateCommand<EmailManualTemplate>(ID);
	public record TransformIntoTemplate(AggregateID<EmailManualTemplate> ID) : AggregateCommand<EmailManualTemplate>(ID);
	public record RemoveTemplate(AggregateID<EmailManualTemplate> ID) : AggregateCommand<EmailManualTemplate>(ID);
}

namespace BC.Webshop.EmailManualTemplate.Event
{
	public record TemplateSaved(AggregateID<EmailManualTemplate> ID, AggregateID<EmailManualTemplate> ReplacedTemplateID, EmailTemplate Template) : AggregateEvent<EmailManualTemplate>(ID);
	public record ShadowTemplateSaved(AggregateID<EmailManualTemplate> ID, EmailTemplate Template) : AggregateEvent<EmailManualTemplate>(ID);
	public record TransformedIntoTemplate(AggregateID<EmailManualTemplate> ID) : AggregateEvent<EmailManualTemplate>(ID);
	public record TemplateRemoved(AggregateID<EmailManualTemplate> ID) : AggregateEvent<EmailManualTemplate>(ID);
}
