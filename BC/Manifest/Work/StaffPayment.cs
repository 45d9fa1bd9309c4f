using ACL.ES;
using ACL.Units;
using BC.Manifest.Work.Command;
using BC.Manifest.Work.Event;

namespace BC.Manifest.Work
{
	using PackageGroup = BC.Package.PackageGroup.PackageGroup;
	using Package = BC.Package.Package.Package;

	/// <summary>How a ride-down (a staff member riding down in the aircraft instead of jumping) is paid.</summary>
	public enum RideDownPaymentType
	{
		/// <summary>As the pay rule's default says; as a pay rule's own default: like the jump itself.</summary>
		Default,
		FullPayment,
		NoPayment,
	}

	/// <summary>For a kind of ride-down, how it is paid.</summary>
	public record RideDownPaymentHandlingEntry(BC.LoadSheet.RideDownType RideDownType, RideDownPaymentType RideDownPaymentType);

	/// <summary>The ride-down payments of one kind of work that differ from the pay rule's default (null: none differ).</summary>
	public readonly record struct RideDownPaymentHandling(RideDownPaymentHandlingEntry[] RideDownPaymentOverrides);

	/// <summary>Whom a pay rule applies to; a rule without one applies to everybody.</summary>
	public interface IWorkPaymentApplicationRestriction { }

	/// <summary>A pay rule for the members of a work-payment group (the group's id is this restriction's id type).</summary>
	public record PersonGroupRestriction(AggregateID<PersonGroupRestriction> GroupID) : IWorkPaymentApplicationRestriction;

	/// <summary>A pay rule for one person.</summary>
	public record SinglePersonRestriction(AggregateID<BC.Person.Person> PersonID) : IWorkPaymentApplicationRestriction;

	/// <summary>An extra for a tandem instructor whose guest is heavy.</summary>
	public interface IOverweightCharge
	{
		string Name { get; }
		decimal Bonus { get; }
	}

	/// <summary>A bonus for a guest heavier than <see cref="Threshold"/>; <see cref="Color"/> marks such jumps on the manifest (null: no mark).</summary>
	public record ThresholdOverweightCharge(string Name, Weight Threshold, decimal Bonus, string Color) : IOverweightCharge;

	/// <summary>The payment for one package of a camera package group.</summary>
	public record PackagePayment(AggregateID<Package> PackageID, decimal Payment);

	/// <summary>The camera payments for the packages of one package group.</summary>
	public record PackageGroupPayment(AggregateID<PackageGroup> PackageGroupID, PackagePayment[] PackagePayments);

	public record TandemInstructorWorkPayment(decimal BasePayment, PackageGroupPayment[] CameraPayment,
		IOverweightCharge[] OverweightCharges, RideDownPaymentHandling RideDownPayment);

	public record TandemExternalCameraWorkPayment(PackageGroupPayment[] CameraPayment, RideDownPaymentHandling RideDownPayment);

	/// <summary>The payment for instructing one AFF level (named as the configuration names it).</summary>
	public record AffWorkLevelPayment(decimal Payment, string AffLevel);

	public record AffWorkPayment(AffWorkLevelPayment[] Levels, RideDownPaymentHandling RideDownPayment);

	/// <summary>The payment for one tandem instructor training course jump (named as the configuration names it).</summary>
	public record TandemInstructorTrainingWorkLevelPayment(decimal Payment, string Level);

	public record TandemInstructorTrainingWorkPayment(TandemInstructorTrainingWorkLevelPayment[] Levels, RideDownPaymentHandling RideDownPayment);

	public record PilotWorkPayment(decimal Payment, RideDownPaymentHandling RideDownPayment);

	/// <summary>A ground school class pays a base amount and an amount per student.</summary>
	public readonly record struct GroundSchoolWorkPayment(decimal BasePayment, decimal PerStudent);

	/// <summary>What each kind of staff work pays (<see cref="TandemInstructorTraining"/> is null where no courses are configured).</summary>
	public record WorkPayment(TandemInstructorWorkPayment TandemInstructor, TandemExternalCameraWorkPayment TandemExternalCameraWork,
		AffWorkPayment Aff, TandemInstructorTrainingWorkPayment TandemInstructorTraining, PilotWorkPayment Pilot,
		GroundSchoolWorkPayment GroundSchool);

	/// <summary>
	/// A pay rule: what staff work pays from <see cref="ValidFrom"/> to <see cref="ValidUntil"/> for the persons of
	/// <see cref="ApplicationRestriction"/> (null: everybody). The first rule (the base entry) applies always and to everybody.
	/// </summary>
	public record WorkPaymentInfo(DateOnly ValidFrom, DateOnly ValidUntil, string Name, string Notes,
		IWorkPaymentApplicationRestriction ApplicationRestriction, WorkPayment Payment, RideDownPaymentType DefaultRideDownPaymentType);

	/// <summary>A named group of persons that pay rules can apply to.</summary>
	public record WorkPaymentGroupInfo(string Name, AggregateID<BC.Person.Person>[] Members);

	/// <summary>The drop zone's staff pay rules and work-payment groups: one aggregate, so that a rule can name only a group that exists.</summary>
	public class StaffPayment : Aggregate
	{
		public static readonly AggregateID<StaffPayment> SingletonID = new(new Guid("5afe0a70-0000-4000-8000-000000000007"));

		AggregateID<WorkPaymentInfo> BaseID;
		readonly Dictionary<AggregateID<PersonGroupRestriction>, string> Groups = new();

		IEnumerable<IAggregateMessage> Handle(SetStaffPayment c)
		{
			Check(c.PaymentID != default && c.Info?.Payment != null, Tr.WorkPaymentMissing);
			var info = c.Info;
			Check(!string.IsNullOrWhiteSpace(info.Name), Tr.WorkPaymentNeedsName);
			Check(info.ValidFrom <= info.ValidUntil, Tr.WorkPaymentEndsBeforeStart);
			if (BaseID == default || BaseID == c.PaymentID)
				Check(info.ApplicationRestriction == null && info.ValidFrom == DateOnly.MinValue && info.ValidUntil == DateOnly.MaxValue,
					Tr.BaseWorkPaymentAppliesAlways);
			switch (info.ApplicationRestriction)
			{
				case PersonGroupRestriction g:
					Check(Groups.ContainsKey(g.GroupID), Tr.SelectGroup);
					break;
				case SinglePersonRestriction p:
					Check(p.PersonID != default, Tr.SelectPerson);
					break;
			}
			Check(Amounts(info.Payment).All(a => a >= 0), Tr.WorkPaymentMustNotBeNegative);
			Check(info.Payment.TandemInstructor?.OverweightCharges?.All(o => o != null && !string.IsNullOrWhiteSpace(o.Name)) != false,
				Tr.OverweightBonusNeedsName);
			yield return new StaffPaymentSet(c.ID, c.PaymentID, info);
		}

		IEnumerable<IAggregateMessage> Handle(RegisterWorkPaymentGroup c)
		{
			Check(c.GroupID != default && !Groups.ContainsKey(c.GroupID), Tr.WorkPaymentGroupExists);
			ValidateGroup(c.GroupID, c.Info);
			yield return new WorkPaymentGroupRegistered(c.ID, c.GroupID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(ChangeWorkPaymentGroup c)
		{
			Check(Groups.ContainsKey(c.GroupID), Tr.WorkPaymentGroupUnknown);
			ValidateGroup(c.GroupID, c.Info);
			yield return new WorkPaymentGroupChanged(c.ID, c.GroupID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(RemoveWorkPaymentGroup c)
		{
			Check(Groups.ContainsKey(c.GroupID), Tr.WorkPaymentGroupUnknown);
			yield return new WorkPaymentGroupRemoved(c.ID, c.GroupID);
		}

		void ValidateGroup(AggregateID<PersonGroupRestriction> id, WorkPaymentGroupInfo info)
		{
			Check(!string.IsNullOrWhiteSpace(info?.Name), Tr.WorkPaymentGroupNeedsName);
			Check(!Groups.Any(g => g.Key != id && string.Equals(g.Value.Trim(), info.Name.Trim(), StringComparison.OrdinalIgnoreCase)),
				Tr.WorkPaymentGroupNameTaken);
			var members = info.Members ?? [];
			Check(members.All(m => m != default) && members.Distinct().Count() == members.Length, Tr.WorkPaymentGroupMemberTwice);
		}

		/// <summary>Every amount of money a pay rule names.</summary>
		static IEnumerable<decimal> Amounts(WorkPayment p)
		{
			IEnumerable<decimal> Camera(PackageGroupPayment[] groups) =>
				(groups ?? []).SelectMany(g => g.PackagePayments ?? []).Select(pp => pp.Payment);

			if (p.TandemInstructor is { } t)
				foreach (var a in Camera(t.CameraPayment).Append(t.BasePayment).Concat((t.OverweightCharges ?? []).Select(o => o?.Bonus ?? 0)))
					yield return a;
			if (p.TandemExternalCameraWork is { } v)
				foreach (var a in Camera(v.CameraPayment)) yield return a;
			foreach (var a in (p.Aff?.Levels ?? []).Select(l => l.Payment)) yield return a;
			foreach (var a in (p.TandemInstructorTraining?.Levels ?? []).Select(l => l.Payment)) yield return a;
			if (p.Pilot is { } pilot) yield return pilot.Payment;
			yield return p.GroundSchool.BasePayment;
			yield return p.GroundSchool.PerStudent;
		}

		void On(StaffPaymentSet e)
		{
			if (BaseID == default) BaseID = e.PaymentID;
		}

		void On(WorkPaymentGroupRegistered e) => Groups[e.GroupID] = e.Info.Name;
		void On(WorkPaymentGroupChanged e) => Groups[e.GroupID] = e.Info.Name;
		void On(WorkPaymentGroupRemoved e) => Groups.Remove(e.GroupID);
	}
}

namespace BC.Manifest.Work.Command
{
	public record SetStaffPayment(AggregateID<WorkPaymentInfo> PaymentID, WorkPaymentInfo Info) : AggregateCommand<StaffPayment>(StaffPayment.SingletonID);
	public record RegisterWorkPaymentGroup(AggregateID<PersonGroupRestriction> GroupID, WorkPaymentGroupInfo Info) : AggregateCommand<StaffPayment>(StaffPayment.SingletonID);
	public record ChangeWorkPaymentGroup(AggregateID<PersonGroupRestriction> GroupID, WorkPaymentGroupInfo Info) : AggregateCommand<StaffPayment>(StaffPayment.SingletonID);
	public record RemoveWorkPaymentGroup(AggregateID<PersonGroupRestriction> GroupID) : AggregateCommand<StaffPayment>(StaffPayment.SingletonID);
}

namespace BC.Manifest.Work.Event
{
	public record StaffPaymentSet(AggregateID<StaffPayment> ID, AggregateID<WorkPaymentInfo> PaymentID, WorkPaymentInfo Info) : AggregateEvent<StaffPayment>(ID);
	public record WorkPaymentGroupRegistered(AggregateID<StaffPayment> ID, AggregateID<PersonGroupRestriction> GroupID, WorkPaymentGroupInfo Info) : AggregateEvent<StaffPayment>(ID);
	public record WorkPaymentGroupChanged(AggregateID<StaffPayment> ID, AggregateID<PersonGroupRestriction> GroupID, WorkPaymentGroupInfo Info) : AggregateEvent<StaffPayment>(ID);
	public record WorkPaymentGroupRemoved(AggregateID<StaffPayment> ID, AggregateID<PersonGroupRestriction> GroupID) : AggregateEvent<StaffPayment>(ID);
}
