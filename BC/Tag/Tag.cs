/*
 * Runs tags through commands and events: the Tag aggregate checks each command against its own
 * Exists and IsDisabled flags and yields an event, the On methods set those flags from the events,
 * and TagProjection keeps one TagEntry per tag, building a new entry with the changed field on
 * each later event. Names are checked, and colours are stored as given.
 */
using ACL.ES;
using BC.Tag.Command;
using BC.Tag.Event;

namespace BC.Tag
{
	/// <summary>A tag's name and its colour (CSS text, e.g. #ff0000).</summary>
	public record TagInfo(string Name, string Color);

	/// <summary>A coloured tag that the backend can put on orders.</summary>
	public partial class Tag : Aggregate
	{
		bool Exists;
		bool IsDisabled;

		IEnumerable<IAggregateMessage> Handle(OpenTag c)
		{
			Check(!Exists, Tr.TagExists);
			Validate(c.Info);
			yield return new TagOpened(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(ChangeTag c)
		{
			Check(Exists, Tr.TagUnknown);
			Validate(c.Info);
			yield return new TagChanged(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(DisableTag c)
		{
			Check(Exists, Tr.TagUnknown);
			// Disabling a tag that is already disabled yields no event, so a repeated command does
			// nothing instead of failing; EnableTag works the same way.
			if (!IsDisabled) yield return new TagDisabled(c.ID);
		}

		IEnumerable<IAggregateMessage> Handle(EnableTag c)
		{
			Check(Exists, Tr.TagUnknown);
			if (IsDisabled) yield return new TagEnabled(c.ID);
		}

		/// <summary>
		/// A null info fails too, since info?.Name is then null; a name of only spaces fails, and
		/// Color is not checked.
		/// </summary>
		static void Validate(TagInfo info) => Check(!string.IsNullOrWhiteSpace(info?.Name), Tr.TagNeedsName);

		/// <summary>
		/// The aggregate tracks only existence and the disabled flag, so TagChanged needs no
		/// handler here.
		/// </summary>
		void On(TagOpened e) => Exists = true;
		void On(TagDisabled e) => IsDisabled = true;
		void On(TagEnabled e) => IsDisabled = false;
	}

	public record TagEntry(AggregateID<Tag> TagID, TagInfo Info, bool IsDisabled = false);

	public partial class TagProjection : EntryProjection<TagProjection, Tag, TagEntry>
	{
		public IEnumerable<TagEntry> EnabledTags => Entries.Values.Where(e => !e.IsDisabled);

		void On(TagOpened e) => Entries[e.ID] = new(e.ID, e.Info);
		void On(TagChanged e) => Update(e.ID, entry => entry with { Info = e.Info });
		void On(TagDisabled e) => Update(e.ID, entry => entry with { IsDisabled = true });
		void On(TagEnabled e) => Update(e.ID, entry => entry with { IsDisabled = false });
	}
}

namespace BC.Tag.Command
{
	public record OpenTag(AggregateID<Tag> ID, TagInfo Info) : AggregateCommand<Tag>(ID);
	public record ChangeTag(AggregateID<Tag> ID, TagInfo Info) : AggregateCommand<Tag>(ID);
	public record DisableTag(AggregateID<Tag> ID) : AggregateCommand<Tag>(ID);
	public record EnableTag(AggregateID<Tag> ID) : AggregateCommand<Tag>(ID);
}

namespace BC.Tag.Event
{
	public record TagOpened(AggregateID<Tag> ID, TagInfo Info) : AggregateEvent<Tag>(ID);
	public record TagChanged(AggregateID<Tag> ID, TagInfo Info) : AggregateEvent<Tag>(ID);
	public record TagDisabled(AggregateID<Tag> ID) : AggregateEvent<Tag>(ID);
	public record TagEnabled(AggregateID<Tag> ID) : AggregateEvent<Tag>(ID);
}
