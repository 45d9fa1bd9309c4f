/*
 * Exercises the manifest board against events sent straight to the store's bus, rendering header
 * and body together on each call and acting through node handlers. The first test imports a
 * waiver, opens a location and a load, selects the checked-in tandem in the queue and puts it into
 * an empty slot. The load must then hold that student's tandem jump, before and after the store is
 * reopened. The second test turns on half sheets, books a webshop tandem into a day plan slot,
 * opens a half sheet linked to that order item, and rain-checks it from the queue.
 */
using ACL.ES;
using ACL.Sys;
using ACL.UI.React;
using BC.Manifest.LoadSheet;
using BC.Manifest.SchoolTandem;
using BC.Manifest.SchoolTandem.Command;
using ACL.Units;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.Config.Command;
using BC.Location;
using BC.Location.Command;
using BC.Manifest;
using BC.Manifest.Config;
using BC.Manifest.HalfSheet;
using BC.Manifest.HalfSheet.Command;
using BC.OrderItems;
using BC.Webshop;
using MainApp.Manifest.Controller.Backend.ManifestView;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>The manifest board's queue (ManifestController): a tandem checked in by its waiver today is picked from the queue and put into an empty slot of a load;
/// a checked-in tandem of a webshop order is rain-checked from the queue.</summary>
public class ManifestQueueTests
{
	[Fact]
	public void CheckedInTandem_FromTheQueueOntoALoad()
	{
		using var store = new TestStore();
		var dora = AggregateID<SchoolTandem>.Create();
		store.Bus.Send(new ImportWaiver(dora, HalfSheetTests.Waiver(dora, "Dora", "Lind", null)));
		store.Bus.Send(new BC.Location.Command.OpenLocation(BC.Location.Location.DefaultLocation, new BC.Location.LocationInfo("Field", "FD"), BC.Location.ScheduleType.Main));
		var load = AggregateID<LoadSheet>.Create();
		// The load is dated today and starts 30 minutes after the current time.
		store.Bus.Send(new BC.Manifest.LoadSheet.Command.OpenLoadSheet(load, new LoadSheetInfo(BC.Location.Location.DefaultLocation, "7", 4, false, 1, default, default,
			Time.Today, new AbsoluteStart(Time.NowTime.Add(TimeSpan.FromMinutes(30))), TimeSpan.FromMinutes(20), new AircraftIDLink(default))));
		var board = new ManifestController();
		Func<VNode> render = () => ACL.MUI.DOM.Div(board.RenderHeader(), board.Render());
		Assert.Contains("Waivers", render().InnerText);
		Click(board.RenderLoadTimeline, "| 4");
		// no tandem selected: an empty slot takes nobody
		Assert.DoesNotContain(All(render()), n => n.ExtendedClick != null);

		// Clicks the first child of the last node that contains the student's name and has a
		// clickable first child, which selects the tandem; after that an empty slot carries an
		// ExtendedClick.
		All(render()).Last(n => n.InnerText.Contains("Dora") && n.Children.Count > 0 && n.Children[0].Click != null).Children[0].Click!();
		All(render()).First(n => n.ExtendedClick != null).ExtendedClick!(new KeyInfo());

		// There must be exactly one scheduled jump, and it must be a tandem jump carrying the
		// waiver's name.
		var jump = Assert.IsType<TandemJumpInfo>(Assert.Single(LoadSheetProjection.Instance[load]!.ScheduledJumps).Jump);
		Assert.Equal(("Dora", "Lind"), (jump.Student.FirstName, jump.Student.LastName));
		store.Open();
		Assert.Equal("Lind", Assert.IsType<TandemJumpInfo>(Assert.Single(LoadSheetProjection.Instance[load]!.ScheduledJumps).Jump).Student.LastName);
	}

	[Fact]
	public void RainCheck_UnschedulesTheOrderedTandem_AndDropsItsHalfSheet()
	{
		using var store = new TestStore();
		// Copies the current program config and changes only UseHalfsheets inside its half sheet
		// settings.
		store.Bus.Send(new SetConfig(ConfigProjection.Instance.ProgramConfig with { Halfsheet = ConfigProjection.Instance.ProgramConfig.Halfsheet with { UseHalfsheets = true } }));
		var location = Location.DefaultLocation;
		store.Bus.Send(new OpenLocation(location, new LocationInfo("Drop zone", "DZ"), ScheduleType.Main));
		store.Bus.Send(new ScheduleDay(location, new DayPlanInfo(new LocalDateTime(Time.Today, new TimeOnly(9, 0)), TimeSpan.FromHours(8), 1, TimeSpan.FromMinutes(30),
			[new TandemSlot(new TimeOnly(10, 0), default, null, false, false, 2)])));
		var orderID = AggregateID<Order>.Create();
		var tandem = TandemTicketOrderItem.Default(new TandemInfo(CameraPackageInfo.Default, new Altitude(4000))) with { OrderItemID = AggregateID<OrderItem>.Create(), Text = LocalizableString.T("Tandem") };
		store.Bus.Send(new SubmitOrder(orderID, new OrderInfo(OrderContactInfo.Default(Languages.en) with { FirstName = "Ann", LastName = "Lee" }), [tandem], 10, VoucherCodeProvider.Instance));
		// Books the ordered tandem into today's 10:00 slot with time scheduling.
		store.Bus.Send(new ScheduleOrderItems(location, [new ScheduledOrderItem(tandem.OrderItemID, orderID, new LocalDateTime(Time.Today, new TimeOnly(10, 0)), SchedulingType.Time, location)]));
		var ann = AggregateID<SchoolTandem>.Create();
		store.Bus.Send(new ImportWaiver(ann, HalfSheetTests.Waiver(ann, "Ann", "Lee", null)));
		var sheet = AggregateID<HalfSheet>.Create();
		// The half sheet's OrderLink points at the order and its tandem item, which ties the
		// checked-in person to the booking.
		store.Bus.Send(new OpenHalfSheet(sheet, HalfSheetTests.Sheet(ann, AggregateID<HalfsheetInfo>.Create()) with { OrderLink = new WebshopOrderLink(orderID, tandem.OrderItemID) }));

		var board = new ManifestController();
		Func<VNode> render = () => ACL.MUI.DOM.Div(board.RenderHeader(), board.Render());
		Assert.Contains("Checked-in tandems", render().InnerText);
		// Rain check is offered only once a tandem is selected, as the click two lines below
		// shows.
		Assert.DoesNotContain("Rain check", render().InnerText);
		All(render()).Last(n => n.InnerText.Contains("Ann") && n.Children.Count > 0 && n.Children[0].Click != null).Children[0].Click!();
		Click(render, "Rain check");

		// Rain-checking drops the half sheet. After reopening, the order item has no appointment,
		// is a delayed jump request and is marked rain-checked, and the customer no longer shows
		// on the board.
		Assert.Null(HalfSheetProjection.Instance[sheet]);
		store.Open();
		var item = LocationProjection.Instance[tandem.OrderItemID]!;
		Assert.Equal((default(LocalDateTime), SchedulingType.JumpRequestDelayed, true), (item.Info.Appointment, item.Info.SchedulingType, item.WasRainChecked));
		Assert.DoesNotContain("Lee", render().InnerText);
	}
}
