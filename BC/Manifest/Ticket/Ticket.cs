using ACL.ES;
using ACL.Sys;
using ACL.Units;
using BC.Billing.Invoice;
using BC.Manifest.Ticket.Command;
using BC.Manifest.Ticket.Event;

namespace BC.Manifest.Ticket
{
	/// <summary>What a ticket is good for: a kind of jump, gear rental or course, and whose it is.</summary>
	public abstract record TicketInfo;

	/// <summary>A ticket of one person.</summary>
	public abstract record PersonTicketInfo(AggregateID<BC.Person.Person> PersonID) : TicketInfo;

	/// <summary>A sport jump from <see cref="Altitude"/>, with a premium (e.g. a faster aircraft) if any.</summary>
	public record SportTicket(AggregateID<BC.Person.Person> PersonID, Altitude Altitude, string Premium = null) : PersonTicketInfo(PersonID);

	/// <summary>A person's jump in a team, from <see cref="Altitude"/>.</summary>
	public record PersonalTeamTicket(AggregateID<BC.Person.Person> PersonID, Altitude Altitude, string Premium = null) : PersonTicketInfo(PersonID);

	/// <summary>An AFF jump of the level <see cref="AffJumpFullName"/>.</summary>
	public record AffTicket(AggregateID<BC.Person.Person> PersonID, string AffJumpFullName) : PersonTicketInfo(PersonID);

	/// <summary>A jump of the tandem instructor training.</summary>
	public record TandemInstructorTrainingTicket(AggregateID<BC.Person.Person> PersonID, string TandemTrainingJumpFullName) : PersonTicketInfo(PersonID);

	/// <summary>A ride along as an observer of the given kind.</summary>
	public record ObserverTicket(AggregateID<BC.Person.Person> PersonID, string ObserverTypeFullName, string Premium = null) : PersonTicketInfo(PersonID);

	/// <summary>A specialty jump (e.g. a night jump).</summary>
	public record SpecialtyJumpTicket(AggregateID<BC.Person.Person> PersonID, string SpecialtyJumpFullName, string Premium = null) : PersonTicketInfo(PersonID);

	/// <summary>Jumps without count from <see cref="StartDate"/> to <see cref="EndDate"/>; such a ticket cannot be transferred.</summary>
	public abstract record UnlimitedTicket(AggregateID<BC.Person.Person> PersonID, DateOnly StartDate, DateOnly EndDate) : PersonTicketInfo(PersonID);

	public record UnlimitedJumpsTicket(AggregateID<BC.Person.Person> PersonID, DateOnly StartDate, DateOnly EndDate) : UnlimitedTicket(PersonID, StartDate, EndDate);

	public record UnlimitedSportJumpsTicket(AggregateID<BC.Person.Person> PersonID, DateOnly StartDate, DateOnly EndDate) : UnlimitedTicket(PersonID, StartDate, EndDate);

	/// <summary>Rental gear for one jump.</summary>
	public record PerJumpGearRentalTicket(AggregateID<BC.Person.Person> PersonID) : PersonTicketInfo(PersonID);

	/// <summary>Rental gear for a day.</summary>
	public record DailyGearRentalTicket(AggregateID<BC.Person.Person> PersonID) : PersonTicketInfo(PersonID);

	/// <summary>Rental gear for a day, packed by the drop zone.</summary>
	public record DailyGearRentalPackingTicket(AggregateID<BC.Person.Person> PersonID) : PersonTicketInfo(PersonID);

	/// <summary>A place in a course.</summary>
	public record CourseTicketInfo(AggregateID<BC.Person.Person> PersonID, string CourseFullName) : PersonTicketInfo(PersonID);

	/// <summary>A jump of a whole team of <see cref="TeamSize"/> persons, from <see cref="Altitude"/>.</summary>
	public record TeamTicket(AggregateID<BC.Team.Team> TeamID, int TeamSize, Altitude Altitude, string Premium = null) : TicketInfo;

	/// <summary>What the ticket was sold as: the item's name, its price, the day it was sold, the first day it may be used.</summary>
	public record TicketAdditionalInfo(LocalizableString Name, PriceInfo Price, DateOnly IssuanceDate, DateOnly NotUsableBefore = default);

	/// <summary>The kinds of ticket the ticket views filter by.</summary>
	[Flags]
	public enum TicketTypeFilter { None = 0, JumpTicket = 1, GearTicket = 2, CourseTicket = 4 }

	public enum PaidFilter { None, Paid, Unpaid }

	public enum UsedFilter { None, Used, Unused }

	public enum VoidedFilter { Valid, Voided }

	/// <summary>
	/// A jump, gear or course ticket of a person or a team: sold (by an order item or the manifest's checkout), then used (by a
	/// jump), voided, transferred to another person (directly, or by a finished <see cref="BC.Manifest.Transfer.Transfer"/>),
	/// transferred to another system, or converted into another kind. Only an unused, valid ticket changes hands or kind.
	/// </summary>
	public class Ticket : Aggregate
	{
		bool Exists;
		bool IsVoided;
		bool IsUsed;
		bool IsGone;
		TicketInfo Info;

		IEnumerable<IAggregateMessage> Handle(SellTicket c)
		{
			Check(!Exists, Tr.TicketExists);
			Validate(c.Info);
			Check(c.AdditionalInfo?.Price is not { GrossAmount: < 0 }, Tr.TicketPriceMustNotBeNegative);
			yield return new TicketSold(c.ID, c.Info, c.AdditionalInfo, c.Comment, c.OrderItemID);
		}

		IEnumerable<IAggregateMessage> Handle(UseTicket c)
		{
			CheckUsable();
			Check(!IsUsed || Info is UnlimitedTicket, Tr.TicketUsedAlready);
			Check(!TicketProjection.Instance.IsUsedByService(c.ID), Tr.TicketUsedAlready);
			yield return new TicketUsed(c.ID, c.DateUsed, string.IsNullOrWhiteSpace(c.Reason) ? null : c.Reason);
		}

		IEnumerable<IAggregateMessage> Handle(VoidTicket c)
		{
			Check(Exists, Tr.TicketUnknown);
			Check(!IsVoided, Tr.TicketVoidedAlready);
			Check(!IsUsed && !TicketProjection.Instance.IsUsedByService(c.ID), Tr.TicketUsedAlready);
			Check(!IsGone, Tr.TicketInOtherSystem);
			yield return new TicketVoided(c.ID, c.Reason);
		}

		IEnumerable<IAggregateMessage> Handle(TransferTicket c)
		{
			CheckUnused();
			Check(c.Recipient != default, Tr.SelectPerson);
			var owner = TicketProjection.Instance[c.ID]?.Info as PersonTicketInfo;
			Check(owner != null && owner is not UnlimitedTicket, Tr.TicketNotTransferable);
			Check(owner.PersonID != c.Recipient, Tr.TransferToSamePerson);
			yield return new TicketTransferred(c.ID, owner.PersonID, c.Recipient);
		}

		IEnumerable<IAggregateMessage> Handle(TransferTicketToOtherSystem c)
		{
			CheckUnused();
			Check(c.OtherWebshopID != default && BC.TransferSystem.TransferSystemProjection.Instance[c.OtherWebshopID] != null, Tr.SelectTransferSystem);
			yield return new TicketTransferredToOtherSystem(c.ID, c.OtherWebshopID);
		}

		IEnumerable<IAggregateMessage> Handle(ConvertTicket c)
		{
			CheckUnused();
			Validate(c.NewInfo);
			var current = TicketProjection.Instance[c.ID]?.Info;
			Check(current is PersonTicketInfo p && p is not UnlimitedTicket && p.PersonID == c.NewInfo.PersonID, Tr.TicketNotConvertible);
			if (current != c.NewInfo) yield return new TicketConverted(c.ID, c.NewInfo);
		}

		IEnumerable<IAggregateMessage> Handle(ChangeTicketPrice c)
		{
			Check(Exists, Tr.TicketUnknown);
			Check(!IsVoided, Tr.TicketVoidedAlready);
			Check(c.Price is { GrossAmount: >= 0 }, Tr.TicketPriceMustNotBeNegative);
			Check(!string.IsNullOrWhiteSpace(c.Reason), Tr.TicketPriceChangeNeedsReason);
			yield return new TicketPriceChanged(c.ID, c.Price, c.Reason);
		}

		void CheckUsable()
		{
			Check(Exists, Tr.TicketUnknown);
			Check(!IsVoided, Tr.TicketVoidedAlready);
			Check(!IsGone, Tr.TicketInOtherSystem);
		}

		void CheckUnused()
		{
			CheckUsable();
			Check(!IsUsed && !TicketProjection.Instance.IsUsedByService(new AggregateID<Ticket>(ID)), Tr.TicketUsedAlready);
		}

		static void Validate(TicketInfo info)
		{
			Check(info switch
			{
				PersonTicketInfo p => p.PersonID != default,
				TeamTicket t => t.TeamID != default && t.TeamSize > 0,
				_ => false
			}, Tr.TicketNeedsOwner);
			Check(info is not UnlimitedTicket u || u.StartDate <= u.EndDate, Tr.TicketEndBeforeStart);
		}

		void On(TicketSold e) => (Exists, Info) = (true, e.Info);
		void On(TicketUsed e) => IsUsed = true;
		void On(TicketVoided e) => IsVoided = true;
		void On(TicketTransferredToOtherSystem e) => IsGone = true;
		void On(TicketConverted e) => Info = e.NewInfo;
	}
}

namespace BC.Manifest.Ticket.Command
{
	public record SellTicket(AggregateID<Ticket> ID, TicketInfo Info, TicketAdditionalInfo AdditionalInfo, string Comment = null,
		AggregateID<BC.Billing.Order.OrderItem> OrderItemID = default) : AggregateCommand<Ticket>(ID);
	/// <summary>Marks the ticket used by hand; with a reason it counts as used outside the manifest on <see cref="DateUsed"/> (default: today).</summary>
	public record UseTicket(AggregateID<Ticket> ID, DateOnly DateUsed = default, string Reason = null) : AggregateCommand<Ticket>(ID);
	public record VoidTicket(AggregateID<Ticket> ID, string Reason) : AggregateCommand<Ticket>(ID);
	public record TransferTicket(AggregateID<Ticket> ID, AggregateID<BC.Person.Person> Recipient) : AggregateCommand<Ticket>(ID);
	public record ConvertTicket(AggregateID<Ticket> ID, PersonTicketInfo NewInfo) : AggregateCommand<Ticket>(ID);
	public record ChangeTicketPrice(AggregateID<Ticket> ID, PriceInfo Price, string Reason) : AggregateCommand<Ticket>(ID);

	/// <summary>Hands the ticket over to another system of the drop zone (<see cref="BC.TransferSystem.TransferSystem"/>).</summary>
	public record TransferTicketToOtherSystem : AggregateCommand<Ticket>
	{
		public AggregateID<BC.TransferSystem.TransferSystem> OtherWebshopID { get; init; }

		public TransferTicketToOtherSystem(AggregateID<Ticket> ticketId, AggregateID<BC.TransferSystem.TransferSystem> otherWebshopID) : base(ticketId)
			=> OtherWebshopID = otherWebshopID;
	}
}

namespace BC.Manifest.Ticket.Event
{
	public record TicketSold(AggregateID<Ticket> ID, TicketInfo Info, TicketAdditionalInfo AdditionalInfo, string Comment,
		AggregateID<BC.Billing.Order.OrderItem> OrderItemID) : AggregateEvent<Ticket>(ID);
	public record TicketUsed(AggregateID<Ticket> ID, DateOnly DateUsed = default, string Reason = null) : AggregateEvent<Ticket>(ID);
	public record TicketVoided(AggregateID<Ticket> ID, string Reason) : AggregateEvent<Ticket>(ID);
	public record TicketTransferred(AggregateID<Ticket> ID, AggregateID<BC.Person.Person> PreviousOwner, AggregateID<BC.Person.Person> NewOwner) : AggregateEvent<Ticket>(ID);
	public record TicketTransferredToOtherSystem(AggregateID<Ticket> ID, AggregateID<BC.TransferSystem.TransferSystem> OtherWebshopID) : AggregateEvent<Ticket>(ID);
	public record TicketConverted(AggregateID<Ticket> ID, PersonTicketInfo NewInfo) : AggregateEvent<Ticket>(ID);
	public record TicketPriceChanged(AggregateID<Ticket> ID, PriceInfo Price, string Reason) : AggregateEvent<Ticket>(ID);
}
