/*
 * Builds one order of 100 that is paid in two parts: 40 in cash at once, and 60 by card that only
 * counts once the provider's report arrives. It checks the payment overview screen, its
 * payment-method filter, the refund limit, the state after store.Open, and the Excel export.
 */
using ACL.ES;
using ACL.Sys;
using ACL.UI.React;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.Billing.Payment;
using BC.Billing.Payment.Command;
using BC.OrderItems;
using MainApp.Webshop.Controller.Backend;
using MainApp.Webshop.Reports;
using NPOI.XSSF.UserModel;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

public class PaymentOverviewTests
{
	[Fact]
	public void CashAndOnlinePayment_ShownWhenPaid_InTheDownload_SurviveRestart()
	{
		using var store = new TestStore();
		var orderID = AggregateID<Order>.Create();
		var contact = OrderContactInfo.Default(Languages.en) with { FirstName = "Ann", LastName = "Air", ZIP = "35578", EMail = "ann@example.com" };
		// A single tandem item at gross 100 with 19% tax. ApplyQuantity(1) hands back the quantity
		// that is passed beside the value.
		var jump = new SimpleOrderItem(AggregateID<OrderItem>.Create(), LocalizableString.T("Tandem", "Tandem"), default, new CharacteristicsInfo(),
			new ValueInfo(PriceInfo.FromGross(100m, 0.19m)).ApplyQuantity(1, out var quantity), quantity);
		store.Bus.Send(new SubmitOrder(orderID, new OrderInfo(contact), [jump], 10, VoucherCodeProvider.Instance));

		// The cash payment of 40 counts towards the order straight away.
		store.Bus.Send(new RegisterPayment(AggregateID<Payment>.Create(), new CashPaymentInfo(orderID, 40, 50, 10)));
		var onlineID = AggregateID<Payment>.Create();
		// The card payment is only requested. Its reference number is what the provider's report
		// refers to, and the projection is looked up by it further down.
		store.Bus.Send(new RequestPayment(onlineID, new EnginePaymentInfo(orderID, 60, EnginePaymentHandlingType.OnlinePaymentCreditCard)));
		store.Bus.Send(new SetPaymentReferenceNumber(onlineID, "idpayment-7"));

		var controller = new PaymentOverviewController();
		VNode render() => ACL.MUI.DOM.Div(controller.RenderHeader(), controller.Render());
		Assert.True(Shows(render(), "Ann Air"));
		Assert.True(Shows(render(), 40m.ToCurrencyString()));
		// The unreported 60 is neither shown nor counted, so 100 - 40 = 60 is still unpaid.
		Assert.False(Shows(render(), 60m.ToCurrencyString()));
		Assert.Equal(60m, OrderProjection.Instance[orderID]!.UnpaidAmount);

		// the provider reports the payment as paid: what Application.PaymentCallback sends
		store.Bus.Send(new SetPaymentState(PaymentProjection.Instance["idpayment-7"]!.PaymentID, PaymentState.Success, new CreditCardInfo("4242", "Ann Air", "VISA", "12/29")));
		Assert.True(Shows(render(), 60m.ToCurrencyString()));
		// Once success is reported, the 60 and the order total of 100 appear, and 100 - 40 - 60 =
		// 0 is unpaid.
		Assert.True(Shows(render(), 100m.ToCurrencyString()));
		Assert.Equal(0m, OrderProjection.Instance[orderID]!.UnpaidAmount);

		// Turning on the payment-method filter keeps the cash payment and hides the card payment.
		Type(render, "Filter by payment method", "true");
		Assert.True(Shows(render(), 40m.ToCurrencyString()));
		Assert.False(Shows(render(), 60m.ToCurrencyString()));

		// A refund of 100.01 is rejected because it exceeds the 100 paid.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new RequestRefund(AggregateID<Payment>.Create(), new RefundInfo(orderID, new CashRefund(default), 100.01m))));

		store.Open();
		// A new controller, because the old one holds the state from before the reopen.
		controller = new PaymentOverviewController();
		Assert.True(Shows(render(), 100m.ToCurrencyString()));
		// The reported Success is stored as the state Succeeded.
		Assert.Equal(PaymentState.Succeeded, PaymentProjection.Instance["idpayment-7"]!.State);

		using var file = new MemoryStream();
		// The report is built with an empty DateRange, and both payments appear in it.
		new PaymentExcelReport(new DateRange()).GetMimeContent().WriteTo(file);
		file.Position = 0;
		var sheet = new XSSFWorkbook(file).GetSheetAt(0);
		// Row 0 is the header, and LastRowNum is the index of the last row. With two data rows it
		// is 2, so Range(1, 2) reads rows 1 and 2.
		var rows = Enumerable.Range(1, sheet.LastRowNum).Select(i => sheet.GetRow(i)).ToArray();
		Assert.Equal(2, rows.Length);
		Assert.All(rows, r => Assert.Equal(("Ann Air", "35578"), (r.GetCell(3).StringCellValue, r.GetCell(4).StringCellValue)));
		// Sorted first, because the order of the rows is not fixed.
		Assert.Equal([40d, 60d], rows.Select(r => r.GetCell(8).NumericCellValue).Order());
		Assert.Contains(rows, r => r.GetCell(7).StringCellValue == nameof(PaymentMethod.CreditCard));
	}
}
