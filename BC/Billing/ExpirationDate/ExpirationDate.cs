/*
 * Reckons expiry dates from a day of sale and keeps the named rule sets as aggregates.
 * ExpirationRule.Apply does one step and ExpirationDateInfo.GetExpiration folds the rules in their
 * order, so the order of rules changes the result. The ExpirationDate aggregate checks title,
 * rules and amounts and tracks whether it is disabled. The projection keeps the entries, clears
 * the default flags of every other entry when one claims a default, and strips the flags on
 * disabling, so it holds at most one entry per default.
 */
using ACL.ES;
using BC.Billing.ExpirationDate.Command;
using BC.Billing.ExpirationDate.Event;

namespace BC.Billing.ExpirationDate
{
	/// <summary>One step from the day of sale towards the expiry: add days, months or years, or go to the end of the month or year.</summary>
	public enum ExpirationRuleType { AddDays, AddMonths, AddYears, EndOfMonth, EndOfYear }

	/// <summary>
	/// Amount is read only by the three add kinds; end of month and end of year ignore it.
	/// </summary>
	public record ExpirationRule(ExpirationRuleType Type, int Amount)
	{
		public bool NeedsAmount => Type is ExpirationRuleType.AddDays or ExpirationRuleType.AddMonths or ExpirationRuleType.AddYears;

		/// <summary>
		/// DateOnly.AddMonths moves to the month's last day when the day does not exist, e.g.
		/// 2024-01-31 plus 1 month gives 2024-02-29; EndOfMonth on 2023-02-10 gives 2023-02-28
		/// through DaysInMonth.
		/// </summary>
		public DateOnly Apply(DateOnly date) => Type switch
		{
			ExpirationRuleType.AddDays => date.AddDays(Amount),
			ExpirationRuleType.AddMonths => date.AddMonths(Amount),
			ExpirationRuleType.AddYears => date.AddYears(Amount),
			ExpirationRuleType.EndOfMonth => new DateOnly(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month)),
			ExpirationRuleType.EndOfYear => new DateOnly(date.Year, 12, 31),
			_ => date
		};
	}

	/// <summary>
	/// A named way to reckon an expiry from the day of sale: its rules apply one after the other (e.g. add 2 years, then end of year).
	/// At most one expiration date is the default for tickets and one for vouchers.
	/// </summary>
	public record ExpirationDateInfo(string Title, ExpirationRule[] Rules, bool IsTicketDefault = false, bool IsVoucherDefault = false)
	{
		/// <summary>
		/// Example of why order matters: sold 2024-01-31, AddDays 1 then EndOfMonth gives
		/// 2024-02-01 then 2024-02-29, while EndOfMonth then AddDays 1 gives 2024-01-31 then
		/// 2024-02-01. Null Rules returns the day of sale unchanged.
		/// </summary>
		public DateOnly GetExpiration(DateOnly soldOn) => (Rules ?? []).Aggregate(soldOn, (date, rule) => rule.Apply(date));
	}

	/// <summary>An expiration rule that products, vouchers and tickets refer to.</summary>
	public class ExpirationDate : Aggregate
	{
		/// <summary>
		/// Exists is never cleared, as there is no removal; an expiration date can only be
		/// disabled.
		/// </summary>
		bool Exists;
		bool IsDisabled;

		IEnumerable<IAggregateMessage> Handle(RegisterExpirationDate c)
		{
			Check(!Exists, Tr.ExpirationDateExists);
			Validate(c.Info);
			yield return new ExpirationDateRegistered(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(ChangeExpirationDate c)
		{
			Check(Exists, Tr.ExpirationDateUnknown);
			Validate(c.Info);
			// A disabled expiration date may still be changed, but only to info that claims
			// neither the ticket nor the voucher default; an enabled one may claim either.
			Check(!IsDisabled || !c.Info.IsTicketDefault && !c.Info.IsVoucherDefault, Tr.DisabledExpirationDateNoDefault);
			yield return new ExpirationDateChanged(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(DisableExpirationDate c)
		{
			Check(Exists, Tr.ExpirationDateUnknown);
			// Disabling an already disabled one yields no event, so repeating the command does
			// nothing; enabling below works the same way.
			if (!IsDisabled) yield return new ExpirationDateDisabled(c.ID);
		}

		IEnumerable<IAggregateMessage> Handle(EnableExpirationDate c)
		{
			Check(Exists, Tr.ExpirationDateUnknown);
			if (IsDisabled) yield return new ExpirationDateEnabled(c.ID);
		}

		static void Validate(ExpirationDateInfo info)
		{
			Check(!string.IsNullOrWhiteSpace(info.Title), Tr.ExpirationDateNeedsTitle);
			// A null or empty rule list fails here.
			Check(info.Rules is { Length: > 0 }, Tr.ExpirationDateNeedsRule);
			// Only the add kinds need an Amount above 0; an end-of-month or end-of-year rule with
			// Amount 0 passes.
			Check(info.Rules.All(r => !r.NeedsAmount || r.Amount > 0), Tr.ExpirationAmountMustBePositive);
		}

		void On(ExpirationDateRegistered e) => Exists = true;
		void On(ExpirationDateDisabled e) => IsDisabled = true;
		void On(ExpirationDateEnabled e) => IsDisabled = false;
	}

	public class ExpirationDateProjection : EntryProjection<ExpirationDateProjection, ExpirationDate, ExpirationDateProjection.ExpirationDateEntry>
	{
		public record ExpirationDateEntry(AggregateID<ExpirationDate> ExpirationDateID, ExpirationDateInfo Info, bool IsDisabled = false);

		/// <summary>The expiration date that tickets (vouchers) get when their product names none.</summary>
		public ExpirationDateEntry? TicketDefault => Entries.Values.FirstOrDefault(e => e.Info.IsTicketDefault && !e.IsDisabled);
		/// <summary>
		/// Both defaults skip disabled entries, and FirstOrDefault returns null when no enabled
		/// entry holds the flag.
		/// </summary>
		public ExpirationDateEntry? VoucherDefault => Entries.Values.FirstOrDefault(e => e.Info.IsVoucherDefault && !e.IsDisabled);

		void On(ExpirationDateRegistered e) => Set(e.ID, e.Info);
		void On(ExpirationDateChanged e) => Set(e.ID, e.Info);
		/// <summary>
		/// Disabling also clears both default flags on the entry, and enabling does not give them
		/// back, so a re-enabled expiration date must be changed again to become a default.
		/// </summary>
		void On(ExpirationDateDisabled e) => Update(e.ID, entry => entry with { IsDisabled = true, Info = entry.Info with { IsTicketDefault = false, IsVoucherDefault = false } });
		void On(ExpirationDateEnabled e) => Update(e.ID, entry => entry with { IsDisabled = false });

		/// <summary>A new default takes the place of the former one.</summary>
		void Set(AggregateID<ExpirationDate> id, ExpirationDateInfo info)
		{
			// ToArray is needed because the loop writes into Entries while going through it.
			// Example: A is the ticket default and B is set with IsTicketDefault, so A loses its
			// ticket flag but keeps its voucher flag unless B claims that too.
			foreach (var other in Entries.Values.Where(o => o.ExpirationDateID != id).ToArray())
				Entries[other.ExpirationDateID] = other with
				{
					Info = other.Info with
					{
						IsTicketDefault = other.Info.IsTicketDefault && !info.IsTicketDefault,
						IsVoucherDefault = other.Info.IsVoucherDefault && !info.IsVoucherDefault
					}
				};
			// An existing entry keeps its IsDisabled flag and gets only the new info; a new entry
			// starts enabled.
			Entries[id] = Entries.TryGetValue(id, out var entry) ? entry with { Info = info } : new(id, info);
		}
	}
}

namespace BC.Billing.ExpirationDate.Command
{
	public record RegisterExpirationDate(AggregateID<ExpirationDate> ID, ExpirationDateInfo Info) : AggregateCommand<ExpirationDate>(ID);
	public record ChangeExpirationDate(AggregateID<ExpirationDate> ID, ExpirationDateInfo Info) : AggregateCommand<ExpirationDate>(ID);
	public record DisableExpirationDate(AggregateID<ExpirationDate> ID) : AggregateCommand<ExpirationDate>(ID);
	public record EnableExpirationDate(AggregateID<ExpirationDate> ID) : AggregateCommand<ExpirationDate>(ID);
}

namespace BC.Billing.ExpirationDate.Event
{
	public record ExpirationDateRegistered(AggregateID<ExpirationDate> ID, ExpirationDateInfo Info) : AggregateEvent<ExpirationDate>(ID);
	public record ExpirationDateChanged(AggregateID<ExpirationDate> ID, ExpirationDateInfo Info) : AggregateEvent<ExpirationDate>(ID);
	public record ExpirationDateDisabled(AggregateID<ExpirationDate> ID) : AggregateEvent<ExpirationDate>(ID);
	public record ExpirationDateEnabled(AggregateID<ExpirationDate> ID) : AggregateEvent<ExpirationDate>(ID);
}
