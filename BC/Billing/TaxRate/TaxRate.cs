/*
 * Models tax rates as an event-sourced aggregate plus a projection. TaxRate checks each command
 * against its Exists and IsDisabled flags and validates the info, then yields an event; its On
 * methods track only those flags, while TaxRateProjection keeps the full info by id for readers.
 * Disable and enable emit an event only when the state would change.
 */
using ACL.ES;
using BC.Billing.TaxRate.Command;
using BC.Billing.TaxRate.Event;

namespace BC.Billing.TaxRate
{
	/// <summary>One part of a tax rate, e.g. a state and a city tax; <see cref="TaxRate"/> is a fraction (0.19 for 19 %).</summary>
	public record Tax(string Name, decimal TaxRate)
	{
		/// <summary>
		/// Gives a null name and a rate of 0, which Validate refuses, so such a tax needs a
		/// positive rate before use.
		/// </summary>
		public Tax() : this(null, 0) { }
	}

	/// <summary>A value: a screen reads it from a nullable entry as <c>info.Value</c>.</summary>
	public record struct TaxRateInfo(string Name, Tax[] Taxes, decimal TaxRate);

	/// <summary>A tax rate that products and orders are billed with.</summary>
	public class TaxRate : Aggregate
	{
		bool Exists;
		bool IsDisabled;

		IEnumerable<IAggregateMessage> Handle(RegisterTaxRate c)
		{
			Check(!Exists, Tr.TaxRateExists);
			Validate(c.Info);
			yield return new TaxRateRegistered(c.ID, c.Info);
		}

		/// <summary>
		/// Allowed for a disabled rate too, since only existence is checked.
		/// </summary>
		IEnumerable<IAggregateMessage> Handle(ChangeTaxRate c)
		{
			Check(Exists, Tr.TaxRateUnknown);
			Validate(c.Info);
			yield return new TaxRateChanged(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(DisableTaxRate c)
		{
			Check(Exists, Tr.TaxRateUnknown);
			// Disabling an already disabled rate succeeds with no event, and EnableTaxRate mirrors
			// this.
			if (!IsDisabled) yield return new TaxRateDisabled(c.ID);
		}

		IEnumerable<IAggregateMessage> Handle(EnableTaxRate c)
		{
			Check(Exists, Tr.TaxRateUnknown);
			if (IsDisabled) yield return new TaxRateEnabled(c.ID);
		}

		static void Validate(TaxRateInfo info)
		{
			// The pattern is false for a null array as well as an empty one, so the next check can
			// read Length; a part of exactly 0 fails.
			Check(info.Taxes is { Length: > 0 } && info.Taxes.All(t => t.TaxRate > 0), Tr.TaxRateMustBePositive);
			// && binds tighter than ||, so one tax needs no names, while two taxes, such as 0.06
			// and 0.02, need both tax names and the rate's Name to be non-blank.
			Check(info.Taxes.Length == 1 || !string.IsNullOrWhiteSpace(info.Name) && info.Taxes.All(t => !string.IsNullOrWhiteSpace(t.Name)), Tr.TaxNeedsName);
		}

		void On(TaxRateRegistered e) => Exists = true;
		void On(TaxRateDisabled e) => IsDisabled = true;
		void On(TaxRateEnabled e) => IsDisabled = false;
	}

	public class TaxRateProjection : EntryProjection<TaxRateProjection, TaxRate, TaxRateProjection.TaxRateEntry>
	{
		public record TaxRateEntry(AggregateID<TaxRate> TaxRateID, TaxRateInfo TaxRateInfo, bool IsDisabled = false);

		/// <summary>
		/// Filters again on each enumeration, so later Disable and Enable events show up without a
		/// rebuild.
		/// </summary>
		public IEnumerable<TaxRateEntry> EnabledEntries => Entries.Values.Where(e => !e.IsDisabled);

		void On(TaxRateRegistered e) => Entries[e.ID] = new(e.ID, e.Info);
		/// <summary>
		/// Only the projection keeps the info, because the aggregate ignores TaxRateChanged.
		/// </summary>
		void On(TaxRateChanged e) => Update(e.ID, entry => entry with { TaxRateInfo = e.Info });
		void On(TaxRateDisabled e) => Update(e.ID, entry => entry with { IsDisabled = true });
		void On(TaxRateEnabled e) => Update(e.ID, entry => entry with { IsDisabled = false });
	}
}

namespace BC.Billing.TaxRate.Command
{
	public record RegisterTaxRate(AggregateID<TaxRate> ID, TaxRateInfo Info) : AggregateCommand<TaxRate>(ID);
	public record ChangeTaxRate(AggregateID<TaxRate> ID, TaxRateInfo Info) : AggregateCommand<TaxRate>(ID);
	public record DisableTaxRate(AggregateID<TaxRate> ID) : AggregateCommand<TaxRate>(ID);
	public record EnableTaxRate(AggregateID<TaxRate> ID) : AggregateCommand<TaxRate>(ID);
}

namespace BC.Billing.TaxRate.Event
{
	public record TaxRateRegistered(AggregateID<TaxRate> ID, TaxRateInfo Info) : AggregateEvent<TaxRate>(ID);
	public record TaxRateChanged(AggregateID<TaxRate> ID, TaxRateInfo Info) : AggregateEvent<TaxRate>(ID);
	public record TaxRateDisabled(AggregateID<TaxRate> ID) : AggregateEvent<TaxRate>(ID);
	public record TaxRateEnabled(AggregateID<TaxRate> ID) : AggregateEvent<TaxRate>(ID);
}
