/*
 * Checks two ticket joins. In the first test a load sheet holds a sport jump of anna paid by bert
 * and a tandem with carl as instructor; bert then buys a ticket and a staff payment rule is set.
 * Check asserts that the jump uses bert's ticket and that carl's tandem earns 60, before and after
 * the store is reopened. The second test checks that a course ticket is used only by its holder's
 * ground school class.
 */
using ACL.ES;
using ACL.Sys;
using ACL.Units;
using BC.Billing.Invoice;
using BC.Manifest;
using BC.Manifest.Config;
using BC.Manifest.GroundSchoolClass;
using BC.Manifest.GroundSchoolClass.Command;
using BC.Manifest.Gear;
using BC.Manifest.LoadSheet;
using BC.Manifest.LoadSheet.Command;
using BC.Manifest.Ticket;
using BC.Manifest.Ticket.Command;
using BC.Manifest.Work;
using BC.Manifest.Work.Command;
using BC.Person;
using BC.Person.Command;
using Ticket = BC.Manifest.Ticket.Ticket;

namespace MainApp.Tests;

/// <summary>
/// The join of jumps and tickets and the staff work of a day, computed from the load sheets (the screens that show them, the
/// person's ticket view and work compensation view, wait for MainApp.Styles): a sport jump paid by another person is unpaid until
/// that person buys a ticket, which it then uses (so it can no longer be voided); the tandem is its instructor's work and pays by the rule.
/// </summary>
public class JumpTicketJoinTests
{
	/// <summary>
	/// Registers a person with a first name and the last name Test and returns the new ID.
	/// </summary>
	static AggregateID<Person> Register(TestStore store, string first)
	{
		var id = AggregateID<Person>.Create();
		store.Bus.Send(new RegisterPerson(id, new PersonInfo(null, null, first, null, "Test", null, null, Gender.Unknown, default, null, null), false));
		return id;
	}

	[Fact]
	public void JumpUsesThePayersTicket_InstructorWorkIsPaid_SurviveRestart()
	{
		using var store = new TestStore();
		var (anna, bert, carl) = (Register(store, "Anna"), Register(store, "Bert"), Register(store, "Carl"));
		var load = AggregateID<BC.Manifest.LoadSheet.LoadSheet>.Create();
		var today = Time.Today;
		store.Bus.Send(new OpenLoadSheet(load, new LoadSheetInfo(AggregateID<BC.Location.Location>.Create(), "L1", 4, false, 1, default, default,
			today, new AbsoluteStart(new TimeOnly(10, 0)), TimeSpan.FromMinutes(20), new AircraftIDLink(default))));
		// Slot 0 holds anna's 4000 m sport jump with bert passed as the paying person.
		store.Bus.Send(new ScheduleJump(load, 0, new SportJumpInfo(AggregateID<IJump>.Create(), new JumperInfo(anna, GearRentalPaymentType.Undefined, JumpRideDownType.None),
			new Altitude(4000), SportjumperDiscountType.None, null, null, bert, null), new LoadSheetSettings(-1, false)));
		// Slot 1 holds a tandem with a 110 kg student and carl as instructor.
		store.Bus.Send(new ScheduleJump(load, 1, TandemJumpInfo.Default with
		{
			JumpID = AggregateID<IJump>.Create(),
			Student = new(new Weight(110), "Emil", "Guest", null, null, default, null),
			Instructor = new(carl, GearRentalPaymentType.Undefined, true),
		}, new LoadSheetSettings(-1, false)));

		// Before any ticket is sold, the 4000 m sport ticket is missing for bert, not for anna.
		var needed = Assert.Single(TicketProjection.Instance.GetJumpTicketEntry(bert)!.UnpaidServiceUsages);
		Assert.Equal(new SportTicket(bert, new Altitude(4000)), needed.NeededTicket);
		Assert.Empty(TicketProjection.Instance.GetJumpTicketEntry(anna)!.UnpaidServiceUsages);

		var ticket = AggregateID<Ticket>.Create();
		store.Bus.Send(new SellTicket(ticket, new SportTicket(bert, new Altitude(4000)), new TicketAdditionalInfo(null, PriceInfo.FromGross(30), today)));
		// The tandem rule pays 50 per tandem, plus 10 for a student over 100 kg.
		store.Bus.Send(new SetStaffPayment(AggregateID<WorkPaymentInfo>.Create(), new WorkPaymentInfo(DateOnly.MinValue, DateOnly.MaxValue, "Base", null, null,
			new WorkPayment(new TandemInstructorWorkPayment(50, [], [new ThresholdOverweightCharge("Heavy", new Weight(100), 10, null)], default),
				new TandemExternalCameraWorkPayment([], default), new AffWorkPayment([], default), null, new PilotWorkPayment(0, default), default),
			RideDownPaymentType.Default)));

		void Check()
		{
			var annas = (TicketProjection.PersonJumpEntry)Assert.Single(TicketProjection.Instance.GetJumpTicketEntry(anna)!.ServiceUsages);
			Assert.Equal((ticket, true, bert, load), (annas.UsedTicket.TicketID, annas.PayableByOtherPerson, annas.PayableBy, annas.LoadSheetID));
			var berts = TicketProjection.Instance.GetJumpTicketEntry(bert)!;
			// bert's only ticket is used up by anna's jump, so none is left and nothing is unpaid.
			Assert.Equal((0, 0), (berts.AvailableTicketCount, berts.UnpaidServiceUsages.Count()));
			Assert.Same(annas.Jump, Assert.Single(berts.PayingForOthers).Jump);

			var day = WorkProjection.Instance[carl]![today]!;
			var work = Assert.Single(day.TandemWork);
			Assert.Equal((true, 1), (work.IsRequested, day.TandemWorkCount));
			// 50 base plus 10 for the 110 kg student over the 100 kg threshold gives 60.
			Assert.Equal(60m, day.GetTotal(WorkProjection.Instance.GetEffectivePayment(carl, today)!.Info.Payment));
			// anna did no staff work, so she has no work entry.
			Assert.Null(WorkProjection.Instance[anna]);
		}
		Check();
		// A ticket in use can no longer be voided.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new VoidTicket(ticket, "mistake")));
		store.Open();
		Check();
	}

	[Fact]
	public void GroundSchoolStudentUsesHisCourseTicket_OthersStayUnpaid()
	{
		using var store = new TestStore();
		var (anna, bert, ida) = (Register(store, "Anna"), Register(store, "Bert"), Register(store, "Ida"));
		var course = AggregateID<Ticket>.Create();
		// The course ticket belongs to anna only.
		store.Bus.Send(new SellTicket(course, new CourseTicketInfo(anna, "AFF"), new TicketAdditionalInfo(null, PriceInfo.FromGross(200), Time.Today)));
		var gsc = AggregateID<GroundSchoolClass>.Create();
		store.Bus.Send(new OpenGroundSchoolClass(gsc, Time.Today));
		store.Bus.Send(new SetGroundSchoolClassInfo(gsc, new(new CourseTypeDefinition("AFF", "A"), ida, [anna, bert])));

		void Check()
		{
			var annas = TicketProjection.Instance.GetPersonCourseEntry(anna)!;
			var used = Assert.IsType<TicketProjection.GroundSchoolParticipationEntry>(Assert.Single(annas.ServiceUsages));
			Assert.Equal((gsc, course, 0), (used.GroundSchoolClassID, used.UsedTicket.TicketID, annas.AvailableTicketCount));
			// bert has no course ticket, so his place in the class stays unpaid.
			Assert.False(Assert.Single(TicketProjection.Instance.GetPersonCourseEntry(bert)!.UnpaidServiceUsages).IsPaid);
		}
		Check();
		// A ticket in use can't be transferred to bert.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new TransferTicket(course, bert)));
		store.Open();
		Check();
	}
}
