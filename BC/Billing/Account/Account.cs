using ACL.ES;
using ACL.Sys;
using BC.Billing.Account.Command;
using BC.Billing.Account.Event;

namespace BC.Billing.Account
{
	/// <summary>Whom an account belongs to, e.g. a person (<see cref="BC.Person.PersonAccountOwner"/>); owners are compared by value.</summary>
	public interface IAccountOwner { }

	/// <summary>What puts money on an account.</summary>
	public enum DebitType { Deposit, Tip, Transfer }

	/// <summary>What takes money from an account.</summary>
	public enum CreditType { Charge, Withdrawal, Transfer }

	/// <summary>More about a movement, e.g. the work it pays.</summary>
	public interface IAdditionalBalanceInfo { }

	/// <summary>The work jump that a movement pays a staff member for (the account screen shows its day, load and kind of work).</summary>
	public record WorkPaymentBalanceInfo(DateTimeOffset TakeOffTime, string LoadSheetCode, string WorkType) : IAdditionalBalanceInfo;

	/// <summary>One movement of an account; <see cref="Amount"/> is always positive, the kind tells its direction.</summary>
	public abstract record BalanceChangeInfo(decimal Amount, string Comment)
	{
		/// <summary>What the movement does to the balance: + for a debit, - for a credit.</summary>
		public abstract decimal SignedAmount { get; }
	}

	/// <summary>Money put on the account (green).</summary>
	public record DebitInfo(DebitType Type, decimal Amount, string Comment, IAdditionalBalanceInfo AdditionalInfo = null) : BalanceChangeInfo(Amount, Comment)
	{
		public override decimal SignedAmount => Amount;
	}

	/// <summary>Money taken from the account (red).</summary>
	public record CreditInfo(CreditType Type, decimal Amount, string Comment, IAdditionalBalanceInfo AdditionalInfo = null) : BalanceChangeInfo(Amount, Comment)
	{
		public override decimal SignedAmount => -Amount;
	}

	/// <summary>
	/// A money account of a person at the drop zone: deposits, tips and charges are its own movements; balance transfers
	/// (<see cref="BC.Manifest.Transfer.Transfer"/>) move money between two accounts. Its balance is the sum of its movements.
	/// </summary>
	public class Account : Aggregate
	{
		/// <summary>The accounts, as <see cref="AccountProjection"/> keeps them.</summary>
		public static AccountProjection Projection => AccountProjection.Instance;

		bool Exists;

		IEnumerable<IAggregateMessage> Handle(OpenAccount c)
		{
			Check(!Exists, Tr.AccountExists);
			Check(c.Owner != null, Tr.AccountNeedsOwner);
			Check(AccountProjection.Instance[c.Owner] == null, Tr.OwnerHasAccount);
			yield return new AccountOpened(c.ID, c.Owner);
		}

		IEnumerable<IAggregateMessage> Handle(ChangeAccountBalance c)
		{
			Check(Exists, Tr.NoAccountExists);
			Check(c.Change != null && c.Change.Amount > 0, Tr.AmountMustBePositive);
			Check(c.Change is not DebitInfo { Type: DebitType.Transfer } and not CreditInfo { Type: CreditType.Transfer }, Tr.TransferOnlyBetweenAccounts);
			yield return new AccountBalanceChanged(c.ID, c.Change);
		}

		void On(AccountOpened e) => Exists = true;
	}

	/// <summary>The translations of the movement kinds.</summary>
	public static class BalanceTypeTranslations
	{
		public static InternationalString T(DebitType type) => type switch
		{
			DebitType.Deposit => InternationalString.T("Deposit", "Einzahlung"),
			DebitType.Tip => InternationalString.T("Tip", "Trinkgeld"),
			DebitType.Transfer => InternationalString.T("Transfer received", "Übertrag erhalten"),
			_ => Log.MissingTranslation()
		};

		public static InternationalString T(CreditType type) => type switch
		{
			CreditType.Charge => InternationalString.T("Charge", "Belastung"),
			CreditType.Withdrawal => InternationalString.T("Pay out", "Auszahlung"),
			CreditType.Transfer => InternationalString.T("Transfer sent", "Übertrag gesendet"),
			_ => Log.MissingTranslation()
		};
	}
}

namespace BC.Billing.Account.Command
{
	public record OpenAccount(AggregateID<Account> ID, IAccountOwner Owner) : AggregateCommand<Account>(ID);
	public record ChangeAccountBalance(AggregateID<Account> ID, BalanceChangeInfo Change) : AggregateCommand<Account>(ID);
}

namespace BC.Billing.Account.Event
{
	public record AccountOpened(AggregateID<Account> ID, IAccountOwner Owner) : AggregateEvent<Account>(ID);
	public record AccountBalanceChanged(AggregateID<Account> ID, BalanceChangeInfo Change) : AggregateEvent<Account>(ID);
}
