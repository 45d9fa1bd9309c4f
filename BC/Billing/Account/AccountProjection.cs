using ACL.ES;
using BC.Billing.Account.Event;
using BC.Manifest.Transfer;
using BC.Manifest.Transfer.Event;
using BC.Person;
using BC.Person.Event;

namespace BC.Billing.Account
{
	/// <summary>The accounts with their movements: their own (deposits, tips, charges) and the balance transfers finished between them.</summary>
	public class AccountProjection : EntryProjection<AccountProjection, Account, AccountProjection.AccountEntry>
	{
		/// <summary>One movement of an account at the time it happened.</summary>
		public record BalanceEntry(DateTimeOffset Timestamp, BalanceChangeInfo Change);

		/// <summary>An account; it stays the same object while its movements come in, so that a screen holding it sees them.</summary>
		public class AccountEntry(AggregateID<Account> accountID, IAccountOwner owner)
		{
			readonly List<BalanceEntry> Changes = new();

			public AggregateID<Account> AccountID { get; } = accountID;
			public IAccountOwner Owner { get; } = owner;

			/// <summary>The sum of the movements.</summary>
			public decimal Balance => Changes.Sum(c => c.Change.SignedAmount);

			/// <summary>The short code that the owner gives to others, so that they can send him money.</summary>
			public string Code => AccountID.ID.ToString("N")[..8].ToUpperInvariant();

			/// <summary>The movements between <paramref name="from"/> and <paramref name="to"/> (both days included; <c>default</c> is open), newest first.</summary>
			public IEnumerable<BalanceEntry> GetChanges(DateOnly from, DateOnly to) =>
				Changes.Where(c => (from == default || DateOnly.FromDateTime(c.Timestamp.Date) >= from)
				                   && (to == default || DateOnly.FromDateTime(c.Timestamp.Date) <= to))
					.Reverse();

			internal void Add(BalanceEntry change) => Changes.Add(change);

			/// <summary>Takes the movements of <paramref name="other"/> in, in the order they happened.</summary>
			internal void Take(AccountEntry other)
			{
				var all = Changes.Concat(other.Changes).OrderBy(c => c.Timestamp).ToArray();
				Changes.Clear();
				Changes.AddRange(all);
			}
		}

		readonly Dictionary<AggregateID<Transfer>, MoneyTransferInfo> RequestedMoneyTransfers = new();

		public AccountEntry? this[IAccountOwner owner] => owner == null ? null : Entries.Values.FirstOrDefault(e => Equals(e.Owner, owner));

		/// <summary>The account whose <see cref="AccountEntry.Code"/> is <paramref name="code"/> (case and spaces do not matter).</summary>
		public AccountEntry? this[string code] => string.IsNullOrWhiteSpace(code) ? null
			: Entries.Values.FirstOrDefault(e => string.Equals(e.Code, code.Trim(), StringComparison.OrdinalIgnoreCase));

		void On(AccountOpened e) => Entries[e.ID] = new(e.ID, e.Owner);
		void On(AccountBalanceChanged e) => AddChange(e.ID, new(e.Timestamp, e.Change));

		void On(TransferRequested e)
		{
			if (e.Info is MoneyTransferInfo money) RequestedMoneyTransfers[e.ID] = money;
		}

		void On(TransferFinished e)
		{
			if (!RequestedMoneyTransfers.Remove(e.ID, out var money) || e.FinishType != TransferFinishType.Completed) return;
			AddChange(money.Sender, new(e.Timestamp, new CreditInfo(CreditType.Transfer, money.Amount, this[money.Recipient]?.Code)));
			AddChange(money.Recipient, new(e.Timestamp, new DebitInfo(DebitType.Transfer, money.Amount, this[money.Sender]?.Code)));
		}

		/// <summary>The merged person's movements go to the account of the person he was merged into.</summary>
		void On(PersonMerged e)
		{
			if (this[new PersonAccountOwner(e.MergedPersonID)] is not { } merged || this[new PersonAccountOwner(e.ID)] is not { } kept) return;
			kept.Take(merged);
			Entries.Remove(merged.AccountID);
		}

		void AddChange(AggregateID<Account> id, BalanceEntry change) => this[id]?.Add(change);
	}
}
