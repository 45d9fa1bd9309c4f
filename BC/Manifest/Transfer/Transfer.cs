using ACL.ES;
using BC.Billing.Account;
using BC.Manifest.Transfer.Command;
using BC.Manifest.Transfer.Event;

namespace BC.Manifest.Transfer
{
	/// <summary>
	/// How a transfer ended. The second names are the same values as the screens name them: the recipient accepts (completed)
	/// or denies (rejected) an offer, the sender cancels it.
	/// </summary>
	public enum TransferFinishType
	{
		Pending,
		Completed,
		Cancelled,
		Rejected,
		Accepted = Completed,
		Canceled = Cancelled,
		Denied = Rejected,
	}

	/// <summary>What a transfer moves.</summary>
	public interface ITransferInfo { }

	/// <summary>Money from one account to another.</summary>
	public record MoneyTransferInfo(AggregateID<Account> Sender, AggregateID<Account> Recipient, decimal Amount) : ITransferInfo;

	/// <summary>A ticket from one person to another.</summary>
	public record TicketTransferInfo(AggregateID<BC.Person.Person> Sender, AggregateID<BC.Person.Person> Recipient, AggregateID<Ticket.Ticket> TicketID) : ITransferInfo;

	/// <summary>
	/// A transfer of balance or of a ticket between two persons: requested (offered) by the sender, then finished once, by
	/// the recipient accepting or denying it, or by the sender or the staff cancelling or rejecting it. Accepted money moves
	/// on the accounts (<see cref="AccountProjection"/>); it must be on the sender's account, when requested and when accepted.
	/// </summary>
	public class Transfer : Aggregate
	{
		bool Exists;
		bool IsFinished;
		ITransferInfo Info;

		IEnumerable<IAggregateMessage> Handle(RequestTransfer c)
		{
			Check(!Exists, Tr.TransferExists);
			switch (c.Info)
			{
				case MoneyTransferInfo money:
					Check(money.Sender != default && money.Recipient != default, Tr.SelectAccount);
					Check(money.Sender != money.Recipient, Tr.TransferToSameAccount);
					Check(money.Amount > 0, Tr.AmountMustBePositive);
					Check(AccountProjection.Instance[money.Recipient] != null, Tr.NoAccountExists);
					CheckBalance(money);
					break;
				case TicketTransferInfo ticket:
					Check(ticket.Sender != default && ticket.Recipient != default, Tr.SelectPerson);
					Check(ticket.Sender != ticket.Recipient, Tr.TransferToSamePerson);
					Check(ticket.TicketID != default, Tr.SelectTicket);
					Check(!TransferProjection.Instance.Any(t => t.FinishType == TransferFinishType.Pending
						&& t.TransferInfo is TicketTransferInfo other && other.TicketID == ticket.TicketID), Tr.TicketOfferedAlready);
					break;
				default:
					throw Reject(Tr.TransferNeedsInfo);
			}
			yield return new TransferRequested(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(FinishTransfer c)
		{
			Check(Exists, Tr.TransferUnknown);
			Check(!IsFinished, Tr.TransferFinishedAlready);
			Check(c.FinishType != TransferFinishType.Pending, Tr.TransferFinishTypeMissing);
			if (c.FinishType == TransferFinishType.Completed && Info is MoneyTransferInfo money)
				CheckBalance(money);
			yield return new TransferFinished(c.ID, c.FinishType);
		}

		static void CheckBalance(MoneyTransferInfo money)
		{
			var sender = AccountProjection.Instance[money.Sender];
			Check(sender != null, Tr.NoAccountExists);
			Check(money.Amount <= sender.Balance, Tr.NotEnoughMoneyOnAccount);
		}

		void On(TransferRequested e) => (Exists, Info) = (true, e.Info);
		void On(TransferFinished e) => IsFinished = true;
	}

	/// <summary>All transfers, newest last, with their state.</summary>
	public class TransferProjection : EntryProjection<TransferProjection, Transfer, TransferProjection.TransferEntry>
	{
		public record TransferEntry(AggregateID<Transfer> TransferID, ITransferInfo TransferInfo, DateTimeOffset StartedAt)
		{
			public TransferFinishType FinishType { get; init; } = TransferFinishType.Pending;
			public DateTimeOffset FinishedAt { get; init; }
		}

		/// <summary>The pending transfers that <paramref name="personID"/> sent or may accept.</summary>
		public IEnumerable<TransferEntry> GetRelevantOffers(AggregateID<BC.Person.Person> personID) =>
			this.Where(t => t.FinishType == TransferFinishType.Pending && t.TransferInfo switch
			{
				MoneyTransferInfo money => IsOwner(money.Sender, personID) || IsOwner(money.Recipient, personID),
				TicketTransferInfo ticket => ticket.Sender == personID || ticket.Recipient == personID,
				_ => false
			});

		static bool IsOwner(AggregateID<Account> accountID, AggregateID<BC.Person.Person> personID) =>
			AccountProjection.Instance[accountID]?.Owner is BC.Person.PersonAccountOwner owner && owner.PersonID == personID;

		void On(TransferRequested e) => Entries[e.ID] = new(e.ID, e.Info, e.Timestamp);
		void On(TransferFinished e) => Update(e.ID, entry => entry with { FinishType = e.FinishType, FinishedAt = e.Timestamp });
	}
}

namespace BC.Manifest.Transfer.Command
{
	public record RequestTransfer(AggregateID<Transfer> ID, ITransferInfo Info) : AggregateCommand<Transfer>(ID);
	public record FinishTransfer(AggregateID<Transfer> ID, TransferFinishType FinishType) : AggregateCommand<Transfer>(ID);
}

namespace BC.Manifest.Transfer.Event
{
	public record TransferRequested(AggregateID<Transfer> ID, ITransferInfo Info) : AggregateEvent<Transfer>(ID);
	public record TransferFinished(AggregateID<Transfer> ID, TransferFinishType FinishType) : AggregateEvent<Transfer>(ID);
}
