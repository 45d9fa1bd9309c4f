/*
 * Both tests fill the store and render StatisticController to plain text. They assert on the row
 * printed for each product: its label with an altitude or a value, then the Backend, Frontend,
 * Unassigned and Gesamt counts.
 */
using ACL.ES;
using ACL.Sys;
using ACL.Units;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.Location;
using BC.Location.Command;
using BC.OrderItems;
using ACL.UI.React;
using MainApp.Webshop.Controller.Backend;
using MainApp.Webshop.Controller.Backend.Orchestrator;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>Reports › Statistic: this week's tandems are counted apart from the tandem vouchers (no appointment); a sale in Booking counts as Backend.</summary>
public class StatisticTests
{
	[Fact]
	public void ThisWeeksTandemAndVoucher_AreCountedApart_AfterRestart()
	{
		using var store = new TestStore();
		var location = Location.DefaultLocation;
		store.Bus.Send(new OpenLocation(location, new LocationInfo("Drop zone", "DZ"), ScheduleType.Main));
		var booked = Tandem();
		var booking = AggregateID<Order>.Create();
		store.Bus.Send(new SubmitOrder(booking, new OrderInfo(OrderContactInfo.Default(Languages.en)), [booked], 10, VoucherCodeProvider.Instance));
		// Scheduling gives this tandem a time 30 days ahead at the location; the two tandems of
		// the second order stay unscheduled.
		store.Bus.Send(new ScheduleOrderItems(location, [new ScheduledOrderItem(booked.OrderItemID, booking, new LocalDateTime(Time.Today.AddDays(30), new TimeOnly(10, 0)), SchedulingType.Time, location)]));
		store.Bus.Send(new SubmitOrder(AggregateID<Order>.Create(), new OrderInfo(OrderContactInfo.Default(Languages.en)), [Tandem(), Tandem()], 10, VoucherCodeProvider.Instance));

		store.Open();
		var text = new StatisticController().Render().InnerText;
		// The scheduled tandem counts under Tandem and the two unscheduled ones under Tandem
		// voucher. Orders sent straight to the bus fall under Unassigned.
		Assert.Contains("Tandem 4,000:Backend: 0Frontend: 0Unassigned: 1Gesamt: 1", text);
		Assert.Contains("Tandem voucher 4,000:Backend: 0Frontend: 0Unassigned: 2Gesamt: 2", text);
	}

	[Fact]
	public void MoneyVoucherSoldInBooking_CountsAsBackend()
	{
		using var store = new TestStore();
		_ = new Session(new ACL.UI.Manager.SessionStartupInfo());
		var orchestrator = new Orchestrator();
		// Top bar and body are rendered together, so the UI helpers find controls in both.
		VNode Render() => ACL.MUI.DOM.Div(orchestrator.RenderTopBar(), orchestrator.Render());
		OrchestratorTests.NewMoneyVoucherOrder(Render);
		Type(Render, "E-mail", "lee@example.com");
		Click(Render, "Save");
		Assert.Contains("Wertgutschein 100:Backend: 1Frontend: 0Gesamt: 1", new StatisticController().Render().InnerText);
	}

	/// <summary>
	/// Each call makes a new OrderItemID, so the two tandems of one order stay distinct items.
	/// </summary>
	static TandemTicketOrderItem Tandem() => TandemTicketOrderItem.Default(new TandemInfo(CameraPackageInfo.Default, new Altitude(4000))) with
	{
		OrderItemID = AggregateID<OrderItem>.Create(), Text = LocalizableString.T("Tandem jump", "Tandemsprung")
	};
}
