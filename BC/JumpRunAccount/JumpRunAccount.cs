using ACL.ES;
using ACL.Sys;
using BC.JumpRunAccount.Command;
using BC.JumpRunAccount.Event;

namespace BC.JumpRunAccount
{
	/// <summary>
	/// The settling of one customer account of the legacy JumpRun program (its number <c>JumpRunNo</c> in the imported list): once settled,
	/// by hand with a reason or by an order that took over its balance, the account is not sold from again.
	/// </summary>
	public class JumpRunAccount : Aggregate
	{
		bool IsSettled;

		IEnumerable<IAggregateMessage> Handle(SettleJumpRunAccount c)
		{
			Check(c.JumpRunNo > 0, Tr.JumpRunAccountUnknown);
			Check(!string.IsNullOrWhiteSpace(c.Reason), Tr.JumpRunSettleReasonMissing);
			Check(!IsSettled && !JumpRunAccountProjection.Instance.IsSettled(c.JumpRunNo), Tr.JumpRunAccountSettled);
			yield return new JumpRunAccountSettled(c.ID, c.JumpRunNo, c.Reason.Trim(), c.RelatedOrderID);
		}

		void On(JumpRunAccountSettled e) => IsSettled = true;
	}

	/// <summary>The settled JumpRun accounts, by their JumpRun number.</summary>
	public class JumpRunAccountProjection : Projection<JumpRunAccountProjection>
	{
		public record JumpRunAccountEntry(AggregateID<JumpRunAccount> ID, int JumpRunNo, DateTime SettledOn, string SettleReason,
			AggregateID<Billing.Order.Order> RelatedOrderID);

		readonly Dictionary<int, JumpRunAccountEntry> Entries = new();

		public JumpRunAccountEntry this[int jumpRunNo] => Entries.GetValueOrDefault(jumpRunNo);
		public bool IsSettled(int jumpRunNo) => Entries.ContainsKey(jumpRunNo);

		void On(JumpRunAccountSettled e) =>
			Entries[e.JumpRunNo] = new(e.ID, e.JumpRunNo, Time.ToTimeZone(e.Timestamp).DateTime, e.Reason, e.RelatedOrderID);

		/// <summary>An order paid from the JumpRun balance took the account over.</summary>
		void On(Billing.Payment.Event.PaymentRegistered e)
		{
			if (e.Payment is Billing.Payment.JumpRunImportPayment p && p.JumpRunNo > 0 && !Entries.ContainsKey(p.JumpRunNo))
				Entries[p.JumpRunNo] = new(default, p.JumpRunNo, Time.ToTimeZone(e.Timestamp).DateTime, Tr.PaidFromJumpRunBalance, p.OrderID);
		}
	}
}

namespace BC.JumpRunAccount.Command
{
	public record SettleJumpRunAccount(AggregateID<JumpRunAccount> ID, int JumpRunNo, string Reason,
		AggregateID<Billing.Order.Order> RelatedOrderID = default) : AggregateCommand<JumpRunAccount>(ID);
}

namespace BC.JumpRunAccount.Event
{
	public record JumpRunAccountSettled(AggregateID<JumpRunAccount> ID, int JumpRunNo, string Reason,
		AggregateID<Billing.Order.Order> RelatedOrderID) : AggregateEvent<JumpRunAccount>(ID);
}
