/*
 * Keeps upsell buttons as an event-sourced aggregate plus a read-side projection. Handle methods
 * check each command and yield events, and the On methods of both the aggregate and the projection
 * apply those events. A button holds the products it sells and a tree of product filters: And, Or
 * and Negate nodes over product ID, type, catalog and tandem-level leaves. Opening or changing a
 * button checks that tree recursively before any event is yielded. The aggregate remembers only
 * whether the button exists, is disabled or is removed, while the projection holds each live
 * button's latest info and its disabled flag.
 */
using ACL.ES;
using ACL.Sys;
using BC.Webshop.TandemCheckoutButton.Command;
using BC.Webshop.TandemCheckoutButton.Event;

namespace BC.Webshop.TandemCheckoutButton
{
	using BC.Billing.ProductCatalog;
	using Product = BC.Billing.ProductCatalog.Product;

	/// <summary>Whether an upsell button shows in the tandem checkout.</summary>
	public record TandemCheckoutDisplay(bool IsEnabled);

	/// <summary>Whether an upsell button shows when an order is edited.</summary>
	public record OrderOverviewDisplay(bool IsEnabled);

	/// <summary>An upsell button: offers <see cref="ProductsToSell"/> beside the order items that <see cref="ProductFilter"/> matches.</summary>
	public record TandemCheckoutButtonInfo(
		AggregateID<Product>[] ProductsToSell,
		string Name,
		LocalizableString DisplayName,
		string? Notes,
		IProductFilter ProductFilter,
		bool HidesOtherButtons,
		TandemCheckoutDisplay TandemCheckoutDisplay,
		OrderOverviewDisplay OrderFormDisplay);

	/// <summary>Which order items a button is offered for.</summary>
	public interface IProductFilter { }

	/// <summary>A filter made of other filters.</summary>
	public abstract record MultiFilter(IProductFilter[] Filters) : IProductFilter;

	/// <summary>Matches when all its filters match.</summary>
	public record AndFilter(IProductFilter[] Filters) : MultiFilter(Filters);

	/// <summary>Matches when one of its filters matches.</summary>
	public record OrFilter(IProductFilter[] Filters) : MultiFilter(Filters);

	/// <summary>Matches when its filter does not.</summary>
	public record NegateFilter(IProductFilter Filter) : IProductFilter;

	/// <summary>Matches order items of these products.</summary>
	public record ProductIDFilter(AggregateID<Product>[] IDs) : IProductFilter;

	/// <summary>Matches order items of products of this type.</summary>
	public record ProductTypeFilter(ProductType Type) : IProductFilter;

	/// <summary>Matches order items of products in this catalog.</summary>
	public record ProductCatalogFilter(AggregateID<ProductCatalog> ID) : IProductFilter;

	/// <summary>Matches tandem order items of this tandem level.</summary>
	public record TandemLevelFilter(TandemLevel Level) : IProductFilter;

	/// <summary>An upsell button of the tandem checkout and the order form.</summary>
	public class TandemCheckoutButton : Aggregate
	{
		/// <summary>
		/// Set by the Opened event and never cleared, so a second Open fails even after the button
		/// was removed.
		/// </summary>
		bool Exists;
		/// <summary>
		/// Once this is set, every command but Open fails CheckExists, and Open fails on Exists, so
		/// a removed button accepts no command at all.
		/// </summary>
		bool IsRemoved;
		/// <summary>
		/// Starts false, so a freshly opened button counts as enabled. Only the Disabled and
		/// Enabled events change it.
		/// </summary>
		bool IsDisabled;

		/// <summary>
		/// Handle methods are iterators, so their checks run only when the caller enumerates the
		/// result, before the event is yielded.
		/// </summary>
		IEnumerable<IAggregateMessage> Handle(OpenTandemCheckoutButton c)
		{
			Check(!Exists, Tr.TandemCheckoutButtonExists);
			Validate(c.Info);
			yield return new TandemCheckoutButtonOpened(c.ID, c.Info);
		}

		/// <summary>
		/// The aggregate has no On method for the Changed event and stores none of the info, so the
		/// new info is checked on its own, with no comparison to the old info.
		/// </summary>
		IEnumerable<IAggregateMessage> Handle(ChangeTandemCheckoutButton c)
		{
			CheckExists();
			Validate(c.Info);
			yield return new TandemCheckoutButtonChanged(c.ID, c.Info);
		}

		/// <summary>
		/// Disabling a button that is already disabled yields no event instead of failing, so
		/// repeating the command changes nothing.
		/// </summary>
		IEnumerable<IAggregateMessage> Handle(DisableTandemCheckoutButton c)
		{
			CheckExists();
			if (!IsDisabled) yield return new TandemCheckoutButtonDisabled(c.ID);
		}

		/// <summary>
		/// Works like disabling in reverse: enabling a button that is already enabled yields
		/// nothing.
		/// </summary>
		IEnumerable<IAggregateMessage> Handle(EnableTandemCheckoutButton c)
		{
			CheckExists();
			if (IsDisabled) yield return new TandemCheckoutButtonEnabled(c.ID);
		}

		/// <summary>
		/// There is no already-removed branch here, because CheckExists refuses a removed button,
		/// so a second Remove fails with the unknown-button message.
		/// </summary>
		IEnumerable<IAggregateMessage> Handle(RemoveTandemCheckoutButton c)
		{
			CheckExists();
			Check(!string.IsNullOrWhiteSpace(c.Reason), Tr.ReasonNeeded);
			yield return new TandemCheckoutButtonRemoved(c.ID, c.Reason);
		}

		/// <summary>
		/// Treats a removed button like one that was never opened: both fail with
		/// TandemCheckoutButtonUnknown.
		/// </summary>
		void CheckExists() => Check(Exists && !IsRemoved, Tr.TandemCheckoutButtonUnknown);

		/// <summary>
		/// Static and free of aggregate state, so Open and Change apply exactly the same rules to
		/// the info they carry.
		/// </summary>
		static void Validate(TandemCheckoutButtonInfo info)
		{
			Check(!string.IsNullOrWhiteSpace(info.Name) && !string.IsNullOrWhiteSpace(info.DisplayName), Tr.TandemCheckoutButtonNeedsName);
			// A null or empty array fails this check, and so does an array holding a default ID
			// anywhere in it.
			Check(info.ProductsToSell is { Length: > 0 } && info.ProductsToSell.All(id => id != default), Tr.TandemCheckoutButtonNeedsProduct);
			Check(info.TandemCheckoutDisplay != null && info.OrderFormDisplay != null, Tr.TandemCheckoutButtonNeedsDisplay);
			Check(info.ProductFilter != null, Tr.TandemCheckoutButtonNeedsFilter);
			// The ! only marks the value as already checked. A null filter would also fall to the
			// default branch of CheckFilter and be refused there.
			CheckFilter(info.ProductFilter!);
		}

		/// <summary>
		/// Walks the filter tree recursively. A null node, including one inside a Filters array or
		/// under a NegateFilter, matches no type pattern and lands in the default branch. Example:
		/// AndFilter([ProductTypeFilter(t), NegateFilter(ProductIDFilter([]))]) passes the And node
		/// and the type leaf, goes down through the Negate node and is refused at the empty ID list
		/// with ProductFilterIncomplete.
		/// </summary>
		static void CheckFilter(IProductFilter? filter)
		{
			switch (filter)
			{
				// MultiFilter covers both AndFilter and OrFilter, so both follow one rule: at
				// least one child, and each child valid in turn.
				case MultiFilter multi:
					Check(multi.Filters is { Length: > 0 }, Tr.ProductFilterIncomplete);
					foreach (var f in multi.Filters) CheckFilter(f);
					break;
				case NegateFilter negate:
					CheckFilter(negate.Filter);
					break;
				case ProductIDFilter ids:
					Check(ids.IDs is { Length: > 0 } && ids.IDs.All(id => id != default), Tr.ProductFilterIncomplete);
					break;
				case ProductCatalogFilter catalog:
					Check(catalog.ID != default, Tr.ProductFilterIncomplete);
					break;
				// Type and tandem-level leaves carry no further rule, so any value they hold is
				// accepted.
				case ProductTypeFilter or TandemLevelFilter:
					break;
				// Any other IProductFilter implementation, and null, is refused here, so a new
				// filter kind needs its own case in this switch before a button can use it.
				default:
					throw Reject(Tr.ProductFilterIncomplete);
			}
		}

		/// <summary>
		/// Opened leaves IsDisabled and IsRemoved at their defaults, and no handler here reverses a
		/// removal.
		/// </summary>
		void On(TandemCheckoutButtonOpened e) => Exists = true;
		void On(TandemCheckoutButtonDisabled e) => IsDisabled = true;
		void On(TandemCheckoutButtonEnabled e) => IsDisabled = false;
		void On(TandemCheckoutButtonRemoved e) => IsRemoved = true;
	}

	/// <summary>
	/// IsDisabled defaults to false, and the Opened handler relies on that to list a new button as
	/// enabled.
	/// </summary>
	public record TandemCheckoutButtonEntry(AggregateID<TandemCheckoutButton> TandemCheckoutButtonID, TandemCheckoutButtonInfo Info, bool IsDisabled = false);

	/// <summary>
	/// Holds one entry per live button, keyed by the button's ID. Removed buttons are deleted from
	/// Entries rather than flagged.
	/// </summary>
	public class TandemCheckoutButtonProjection : EntryProjection<TandemCheckoutButtonProjection, TandemCheckoutButton, TandemCheckoutButtonEntry>
	{
		/// <summary>
		/// Needs no test for removal, because removed buttons no longer have an entry.
		/// </summary>
		public IEnumerable<TandemCheckoutButtonEntry> GetEnabledEntries() => Entries.Values.Where(e => !e.IsDisabled);

		void On(TandemCheckoutButtonOpened e) => Entries[e.ID] = new(e.ID, e.Info);
		/// <summary>
		/// Each with-copy keeps the other field, so a change keeps the disabled flag, and disabling
		/// or enabling keeps the latest info.
		/// </summary>
		void On(TandemCheckoutButtonChanged e) => Update(e.ID, entry => entry with { Info = e.Info });
		void On(TandemCheckoutButtonDisabled e) => Update(e.ID, entry => entry with { IsDisabled = true });
		void On(TandemCheckoutButtonEnabled e) => Update(e.ID, entry => entry with { IsDisabled = false });
		/// <summary>
		/// The reason for the removal is not kept in the projection.
		/// </summary>
		void On(TandemCheckoutButtonRemoved e) => Entries.Remove(e.ID);
	}
}

namespace BC.Webshop.TandemCheckoutButton.Command
{
	/// <summary>
	/// Open and Change carry the full info that Validate checks, Remove carries a reason, and
	/// Disable and Enable carry only the ID.
	/// </summary>
	public record OpenTandemCheckoutButton(AggregateID<TandemCheckoutButton> ID, TandemCheckoutButtonInfo Info) : AggregateCommand<TandemCheckoutButton>(ID);
	public record ChangeTandemCheckoutButton(AggregateID<TandemCheckoutButton> ID, TandemCheckoutButtonInfo Info) : AggregateCommand<TandemCheckoutButton>(ID);
	public record DisableTandemCheckoutButton(AggregateID<TandemCheckoutButton> ID) : AggregateCommand<TandemCheckoutButton>(ID);
	public record EnableTandemCheckoutButton(AggregateID<TandemCheckoutButton> ID) : AggregateCommand<TandemCheckoutButton>(ID);
	/// <summary>
	/// The reason must not be null, empty or whitespace, or the command fails with ReasonNeeded.
	/// </summary>
	public record RemoveTandemCheckoutButton(AggregateID<TandemCheckoutButton> ID, string Reason) : AggregateCommand<TandemCheckoutButton>(ID);
}

namespace BC.Webshop.TandemCheckoutButton.Event
{
	/// <summary>
	/// Events carry the whole info, so Changed replaces the projected info as a whole rather than
	/// patching single fields.
	/// </summary>
	public record TandemCheckoutButtonOpened(AggregateID<TandemCheckoutButton> ID, TandemCheckoutButtonInfo Info) : AggregateEvent<TandemCheckoutButton>(ID);
	public record TandemCheckoutButtonChanged(AggregateID<TandemCheckoutButton> ID, TandemCheckoutButtonInfo Info) : AggregateEvent<TandemCheckoutButton>(ID);
	public record TandemCheckoutButtonDisabled(AggregateID<TandemCheckoutButton> ID) : AggregateEvent<TandemCheckoutButton>(ID);
	public record TandemCheckoutButtonEnabled(AggregateID<TandemCheckoutButton> ID) : AggregateEvent<TandemCheckoutButton>(ID);
	/// <summary>
	/// Carries the reason that the Remove command required.
	/// </summary>
	public record TandemCheckoutButtonRemoved(AggregateID<TandemCheckoutButton> ID, string Reason) : AggregateEvent<TandemCheckoutButton>(ID);
}
