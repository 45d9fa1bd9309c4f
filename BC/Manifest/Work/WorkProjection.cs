using ACL.ES;
using ACL.Sys;
using BC.Manifest.Work.Event;

namespace BC.Manifest.Work
{
	public record WorkPaymentEntry(AggregateID<WorkPaymentInfo> WorkPaymentID, WorkPaymentInfo Info);

	public record WorkPaymentGroupEntry(AggregateID<PersonGroupRestriction> WorkPaymentGroupID, WorkPaymentGroupInfo GroupInfo) : ISearchable
	{
		public IEnumerable<string?> GetPropertyStrings() => [GroupInfo.Name];
	}

	/// <summary>The staff pay rules and work-payment groups, and which rule pays a person on a day.</summary>
	public partial class WorkProjection : Projection<WorkProjection>
	{
		readonly Dictionary<AggregateID<WorkPaymentInfo>, WorkPaymentEntry> Payments = new();
		readonly Dictionary<AggregateID<PersonGroupRestriction>, WorkPaymentGroupEntry> Groups = new();

		public int PaymentEntriesCount => Payments.Count;
		public IEnumerable<WorkPaymentEntry> PaymentEntries => Payments.Values;
		public IEnumerable<WorkPaymentGroupEntry> WorkPaymentGroupEntries => Groups.Values;

		public WorkPaymentGroupEntry? this[AggregateID<PersonGroupRestriction> groupID] => Groups.GetValueOrDefault(groupID);

		/// <summary>
		/// The rule that pays <paramref name="personID"/> on <paramref name="date"/>: among the rules valid that day that apply to him,
		/// one for him alone before one for a group of his before one for everybody; of these the one that starts last.
		/// </summary>
		public WorkPaymentEntry? GetEffectivePayment(AggregateID<BC.Person.Person> personID, DateOnly date) =>
			Payments.Values
				.Where(e => e.Info.ValidFrom <= date && date <= e.Info.ValidUntil)
				.Select(e => (Entry: e, Rank: Rank(e.Info.ApplicationRestriction, personID)))
				.Where(r => r.Rank >= 0)
				.OrderByDescending(r => r.Rank)
				.ThenByDescending(r => r.Entry.Info.ValidFrom)
				.Select(r => r.Entry)
				.FirstOrDefault();

		/// <summary>How closely a restriction names a person: 2 himself, 1 a group of his, 0 everybody, -1 not him.</summary>
		int Rank(IWorkPaymentApplicationRestriction restriction, AggregateID<BC.Person.Person> personID) => restriction switch
		{
			null => 0,
			SinglePersonRestriction p => p.PersonID == personID ? 2 : -1,
			PersonGroupRestriction g => Groups.GetValueOrDefault(g.GroupID)?.GroupInfo.Members?.Contains(personID) == true ? 1 : -1,
			_ => -1
		};

		void On(StaffPaymentSet e) => Payments[e.PaymentID] = new(e.PaymentID, e.Info);
		void On(WorkPaymentGroupRegistered e) => Groups[e.GroupID] = new(e.GroupID, e.Info);
		void On(WorkPaymentGroupChanged e) => Groups[e.GroupID] = new(e.GroupID, e.Info);
		void On(WorkPaymentGroupRemoved e) => Groups.Remove(e.GroupID);
	}
}
