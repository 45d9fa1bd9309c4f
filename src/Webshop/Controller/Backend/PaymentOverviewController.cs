/*
 * Gives the base payments controller a date filter that starts on the current day, and formats
 * amounts with ToCurrencyString.
 */
using MainApp.Billing.Controller;

namespace MainApp.Webshop.Controller.Backend;

internal class PaymentOverviewController : BasePaymentsController
{
	protected override IDateFilter DateFilter { get; }

	public PaymentOverviewController()
	{
		DateFilter = new Controller.Backend.DateFilter(Controller.Backend.DateFilter.RangeMode.Day);
	}
	
	protected override string RenderCurrency(decimal value) => value.ToCurrencyString();
}
