/*
 * Validates a voucher code typed into the self-scheduling frontend and, if the voucher can still
 * be used, hands over to a nested SelfSchedulingController. The base class drives the form: its
 * apply button calls Apply, and AdditionalRender shows the nested controller once Apply has
 * created it. When the nested controller resets, the thank-you message is shown.
 */
using ACL.ES;
using ACL.MUI;
using ACL.Sys;
using ACL.UI.React;
using BC.Billing.Order;
using BC.Webshop;
using BC.Webshop.Config;
using static ACL.MUI.DOM;

namespace MainApp.Webshop.Controller.CustomFrontends.SelfScheduling;

#nullable enable

public class RedeemVoucherController : BaseSelfSchedulingFrontend
{
	/// <summary>
	/// Stays null until Apply accepts a code, and OnReset sets it back to null, so nothing extra is
	/// rendered before a valid code or after a reset.
	/// </summary>
	private SelfSchedulingController? SelfSchedulingController; 

	public RedeemVoucherController()
	{
	}

	protected override void OnReset() { SelfSchedulingController = null; }

	protected override InternationalString ErrorMessageMissingCode
		=> Translation.VoucherCodeInvalid;

	protected override InternationalString CodeInputLabel
		=> Translation.VoucherCode;

	protected override VNode ApplyButton()
		=> Button(ApplyButtonText, ButtonType.Contained, Apply, enabled: true);

	protected override LocalizableString TitleText
		=> Projection<ConfigProjection>.Instance.FrontEndTextConfig[FrontEndTextType.RedeemVoucher];

	protected override InternationalString ApplyButtonText
		=> InternationalString.T("Redeem Voucher", "Gutschein einlösen");

	protected override bool Show
		=> Projection<ConfigProjection>.Instance.SelfSchedulingConfig.Permits.Any(p => p.Type == SchedulePermitType.RedeemVoucher && p.IsAllowed);

	protected override LocalizableString ThankYouMessage
		=> Projection<ConfigProjection>.Instance.FrontEndTextConfig[FrontEndTextType.RedeemVoucherThankYou];

	protected override VNode AdditionalRender()
		=> SelfSchedulingController?.Render(additionalOnReset: () => ShowThankYouMessage.Value = true);

	private void Apply()
	{
		var orderItem = Projection<OrderProjection>.Instance.GetOrderItemByVoucherCode(VoucherCode.Value) as ServiceVoucherOrderItemEntry;
		var orderItemId = orderItem?.OrderItem.OrderItemID ?? default;
		// Only tandem order items have an expiry; for any other item the default value leaves the
		// date check in the next line switched off.
		var expiry = orderItem?.OrderItem is BC.OrderItems.BaseTandemOrderItem tandemOrderItem ? tandemOrderItem.GetExpiry() : default;
		// A code is rejected when no voucher item matches, a ticket has already been made from it,
		// it is canceled, its order still has an unpaid amount above zero, or its expiry date is
		// before today.
		var hasError = orderItem is null || orderItem.ResultingTicket != default || orderItem.IsCanceled || orderItem.GetOrderEntry()?.UnpaidAmount > 0 || (expiry != default && expiry < Time.Today);
		SetErrorMessage(hasError);
		if (hasError) return;
		SelfSchedulingController = new SelfSchedulingController(orderItemId, SelfSchedulingType.VoucherRedemption);
	}

}
