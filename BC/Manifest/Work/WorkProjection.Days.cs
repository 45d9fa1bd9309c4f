using System.Collections;
using ACL.ES;
using ACL.Units;
using BC.Manifest.LoadSheet;
using BC.Permit;
using PersonAggregate = BC.Person.Person;

namespace BC.Manifest.Work
{
	/// <summary>One piece of staff work on a day, and what a pay rule pays for it.</summary>
	public abstract record WorkUnit(AggregateID<LoadSheet.LoadSheet> LoadSheetID)
	{
		public abstract decimal GetPayment(WorkPayment payment);
	}

	/// <summary>Work on a camera: what it films.</summary>
	public interface ICameraWork
	{
		PhotoVideoInfo CameraWork { get; }
	}

	/// <summary>
	/// Work on a jump of a load; <see cref="IsRideDown"/> when the customers rode down in the aircraft (paid as the pay rule's ride-down
	/// handling for the load's kind of ride-down says: only <see cref="RideDownPaymentType.NoPayment"/> pays nothing), and
	/// <see cref="IsRequested"/> when the customer asked for this staff member.
	/// </summary>
	public abstract record JumpWork(AggregateID<LoadSheet.LoadSheet> LoadSheetID, AggregateID<IJump> JumpID, bool IsRequested, bool IsRideDown,
		BC.LoadSheet.RideDownType LoadRideDownType) : WorkUnit(LoadSheetID)
	{
		protected decimal UnlessRideDownUnpaid(RideDownPaymentHandling? handling, decimal payment)
			=> IsRideDown && handling?.RideDownPaymentOverrides?.FirstOrDefault(o => o.RideDownType == LoadRideDownType)?.RideDownPaymentType == RideDownPaymentType.NoPayment
				? 0
				: payment;

		/// <summary>The payment of the camera package among the package groups' payments.</summary>
		protected static decimal CameraPayment(PackageGroupPayment[] groups, OrderItems.CameraPackageInfo package)
			=> package == null ? 0
				: groups?.FirstOrDefault(g => g.PackageGroupID == package.PackageGroupID)?.PackagePayments?
					.FirstOrDefault(p => p.PackageID == package.PackageID)?.Payment ?? 0;
	}

	/// <summary>A tandem as its instructor: the guest's weight (for overweight bonuses) and what the hand camera films.</summary>
	public record TandemInstructorWork(AggregateID<LoadSheet.LoadSheet> LoadSheetID, AggregateID<IJump> JumpID, bool IsRequested, bool IsRideDown,
		BC.LoadSheet.RideDownType LoadRideDownType, Weight GuestWeight, PhotoVideoInfo CameraWork, OrderItems.CameraPackageInfo CameraPackage)
		: JumpWork(LoadSheetID, JumpID, IsRequested, IsRideDown, LoadRideDownType), ICameraWork
	{
		/// <summary>The base payment, the camera package's payment if the hand camera films, and the bonus of the highest overweight threshold the guest passes.</summary>
		public override decimal GetPayment(WorkPayment payment)
		{
			var p = payment?.TandemInstructor;
			if (p == null) return 0;
			var overweight = p.OverweightCharges?.OfType<ThresholdOverweightCharge>().Where(c => GuestWeight > c.Threshold)
				.OrderByDescending(c => c.Threshold).FirstOrDefault()?.Bonus ?? 0;
			var camera = CameraWork?.HasAny() == true ? CameraPayment(p.CameraPayment, CameraPackage) : 0;
			return UnlessRideDownUnpaid(p.RideDownPayment, p.BasePayment + camera + overweight);
		}
	}

	/// <summary>A tandem as its videographer (outside camera).</summary>
	public record TandemExternalCameraWork(AggregateID<LoadSheet.LoadSheet> LoadSheetID, AggregateID<IJump> JumpID, bool IsRequested, bool IsRideDown,
		BC.LoadSheet.RideDownType LoadRideDownType, PhotoVideoInfo CameraWork, OrderItems.CameraPackageInfo CameraPackage)
		: JumpWork(LoadSheetID, JumpID, IsRequested, IsRideDown, LoadRideDownType), ICameraWork
	{
		public override decimal GetPayment(WorkPayment payment)
			=> payment?.TandemExternalCameraWork is { } p ? UnlessRideDownUnpaid(p.RideDownPayment, CameraPayment(p.CameraPayment, CameraPackage)) : 0;
	}

	/// <summary>An AFF jump of the level <see cref="AffLevel"/> as its instructor.</summary>
	public record AffInstructorWork(AggregateID<LoadSheet.LoadSheet> LoadSheetID, AggregateID<IJump> JumpID, bool IsRequested, bool IsRideDown,
		BC.LoadSheet.RideDownType LoadRideDownType, string AffLevel)
		: JumpWork(LoadSheetID, JumpID, IsRequested, IsRideDown, LoadRideDownType)
	{
		public override decimal GetPayment(WorkPayment payment)
			=> payment?.Aff is { } p ? UnlessRideDownUnpaid(p.RideDownPayment, p.Levels?.FirstOrDefault(l => l.AffLevel == AffLevel)?.Payment ?? 0) : 0;
	}

	/// <summary>A tandem instructor training course jump of the kind <see cref="Level"/> as its instructor.</summary>
	public record TandemInstructorTrainingInstructorWork(AggregateID<LoadSheet.LoadSheet> LoadSheetID, AggregateID<IJump> JumpID, bool IsRequested, bool IsRideDown,
		BC.LoadSheet.RideDownType LoadRideDownType, string Level)
		: JumpWork(LoadSheetID, JumpID, IsRequested, IsRideDown, LoadRideDownType)
	{
		public override decimal GetPayment(WorkPayment payment)
			=> payment?.TandemInstructorTraining is { } p ? UnlessRideDownUnpaid(p.RideDownPayment, p.Levels?.FirstOrDefault(l => l.Level == Level)?.Payment ?? 0) : 0;
	}

	/// <summary>Flying a load as its pilot.</summary>
	public record PilotWork(AggregateID<LoadSheet.LoadSheet> LoadSheetID) : WorkUnit(LoadSheetID)
	{
		public override decimal GetPayment(WorkPayment payment) => payment?.Pilot?.Payment ?? 0;
	}

	/// <summary>A staff member's work on one day.</summary>
	public record DayEntry(DateOnly Date, WorkUnit[] Work)
	{
		public IEnumerable<TandemInstructorWork> TandemWork => Work.OfType<TandemInstructorWork>();
		public int TandemWorkCount => TandemWork.Count();
		public IEnumerable<TandemExternalCameraWork> TandemVideoWork => Work.OfType<TandemExternalCameraWork>();
		public int TandemVideoWorkCount => TandemVideoWork.Count();
		public IEnumerable<AffInstructorWork> AffWork => Work.OfType<AffInstructorWork>();
		public int AffWorkCount => AffWork.Count();
		public IEnumerable<TandemInstructorTrainingInstructorWork> TandemInstructorTrainingWork => Work.OfType<TandemInstructorTrainingInstructorWork>();
		public int TandemInstructorTrainingWorkCount => TandemInstructorTrainingWork.Count();
		public int PilotWorkCount => Work.OfType<PilotWork>().Count();

		/// <summary>What the day's work pays by the pay rule (nothing without one).</summary>
		public decimal GetTotal(WorkPayment? payment) => payment == null ? 0 : Work.Sum(w => w.GetPayment(payment));

		/// <summary>The day's work that a permit of the kind allows (all of it for no permit).</summary>
		public IEnumerable<WorkUnit> GetWork(PermitType permitType) => permitType switch
		{
			PermitType.None => Work,
			PermitType.Tandem or PermitType.TandemInstructor or PermitType.TandemMaster or PermitType.TandemCoach or PermitType.IspTandemInstructor
				or PermitType.FasNonIaTi => TandemWork,
			PermitType.Camera or PermitType.Videographer => TandemVideoWork,
			PermitType.AffInstructor or PermitType.AFFInstructor or PermitType.JumpAff => AffWork,
			PermitType.CourseInstructor => TandemInstructorTrainingWork,
			PermitType.Pilot => Work.OfType<PilotWork>(),
			_ => [],
		};
	}

	/// <summary>A staff member's work, per day.</summary>
	public record PersonWorkEntry(AggregateID<PersonAggregate> PersonID, DayEntry[] Days)
	{
		public DayEntry? this[DateOnly date] => Days.FirstOrDefault(d => d.Date == date);
	}

	/// <summary>
	/// The staff work, computed from the load sheets that are not closed: pilots fly their loads, tandem instructors and videographers
	/// work their tandems, AFF and course instructors their jumps (course jumps of a kind that is no work excepted).
	/// </summary>
	public partial class WorkProjection : IEnumerable<PersonWorkEntry>
	{
		/// <summary>The person's work, none if he has not worked.</summary>
		public PersonWorkEntry? this[AggregateID<PersonAggregate> personID] => personID == default ? null : GetWork().FirstOrDefault(w => w.PersonID == personID);

		public IEnumerator<PersonWorkEntry> GetEnumerator() => GetWork().GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		static IEnumerable<PersonWorkEntry> GetWork()
			=> GetWorkUnits()
				.GroupBy(w => w.PersonID)
				.Select(g => new PersonWorkEntry(g.Key, g.GroupBy(w => w.Date).OrderBy(d => d.Key).Select(d => new DayEntry(d.Key, d.Select(w => w.Work).ToArray())).ToArray()))
				.ToArray();

		static IEnumerable<(AggregateID<PersonAggregate> PersonID, DateOnly Date, WorkUnit Work)> GetWorkUnits()
		{
			foreach (var load in LoadSheetProjection.Instance.Where(l => l.ManualState != LoadSheetState.Closed).OrderBy(l => l.Info.Date))
			{
				var (id, date, rideDownType) = (load.LoadSheetID, load.Info.Date, load.Info.RideDownType);
				if (load.Info.PilotID != default) yield return (load.Info.PilotID, date, new PilotWork(id));
				foreach (var jump in load.ScheduledJumps.OrderBy(j => j.Slot).Select(j => j.Jump))
					switch (jump)
					{
						case TandemJumpInfo t:
							var rideDown = t.RideDownType != JumpRideDownType.None;
							if (t.Instructor is { } ti && ti.PersonID != default)
								yield return (ti.PersonID, date, new TandemInstructorWork(id, t.JumpID, ti.IsRequested, rideDown, rideDownType,
									t.Student?.Weight ?? default, t.CameraPackageInfo?.HandCamera ?? new(), t.CameraPackageInfo));
							if (t.Videographer is { } tv && tv.PersonID != default)
								yield return (tv.PersonID, date, new TandemExternalCameraWork(id, t.JumpID, tv.IsRequested, rideDown, rideDownType,
									t.CameraPackageInfo?.OutsideCamera ?? new(), t.CameraPackageInfo));
							break;
						case AffJumpInfo a:
							var affRideDown = a.StudentInfo.Students.Length > 0 && a.StudentInfo.Students.All(s => s.RideDownType != JumpRideDownType.None);
							foreach (var i in a.InstructorInfo.Instructors.Where(i => i.PersonID != default))
								yield return (i.PersonID, date, new AffInstructorWork(id, a.JumpID, i.IsRequested, affRideDown, rideDownType, a.FullName));
							break;
						case TandemInstructorTrainingJumpInfo c when !c.IsNoWorkJump:
							var courseRideDown = c.StudentInfo.Students.Length > 0 && c.StudentInfo.Students.All(s => s.RideDownType != JumpRideDownType.None);
							foreach (var i in c.InstructorInfo.Instructors.Where(i => i.PersonID != default))
								yield return (i.PersonID, date, new TandemInstructorTrainingInstructorWork(id, c.JumpID, i.IsRequested, courseRideDown, rideDownType, c.FullName));
							break;
					}
			}
		}
	}
}
