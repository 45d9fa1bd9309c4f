/*
 * Handles a ticket code for self-scheduling by issuing a GenerateLink command for a time-limited
 * link, instead of scheduling on the page. Apply looks up a tandem ticket by the code and shows an
 * error for an unknown or canceled ticket. Otherwise it returns a CommandAction that carries the
 * command and a callback that turns on the thank-you message.
 */
using ACL.ES;
using ACL.MUI;
using ACL.Sys;
using ACL.UI.React;
using BC.Billing.Order;
using BC.OrderItems;
using BC.Webshop;
using BC.Webshop.Config;
using BC.Webshop.SelfBooking;
using Command = BC.Webshop.SelfBooking.Command;
using static ACL.MUI.DOM;

namespace MainApp.Webshop.Controller.CustomFrontends.SelfScheduling;

#nullable enable

public class RequestLinkController : BaseSelfSchedulingFrontend
{

	public RequestLinkController()
	{
	}

	protected override LocalizableString TitleText
		=> Projection<ConfigProjection>.Instance.FrontEndTextConfig[FrontEndTextType.Modify];

	protected override InternationalString ApplyButtonText
		=> InternationalString.T("Request Link", "Link Anfordern");

	protected override InternationalString ErrorMessageMissingCode
		=> Translation.TicketCodeInvalid;

	protected override InternationalString CodeInputLabel
		=> Translation.TicketCode;

	/// <summary>
	/// Shown when any allowed permit is of a type other than voucher redemption, which is the case
	/// RedeemVoucherController covers.
	/// </summary>
	protected override bool Show
		=> Projection<ConfigProjection>.Instance.SelfSchedulingConfig.Permits.Any(p => p.Type != SchedulePermitType.RedeemVoucher && p.IsAllowed);

	protected override LocalizableString ThankYouMessage
		=> Projection<ConfigProjection>.Instance.FrontEndTextConfig[FrontEndTextType.EmailThankYou];

	protected override VNode ApplyButton()
		=> Button(ApplyButtonText, ButtonType.Contained, Apply, enabled: true);

	private CommandAction? Apply()
	{
		// The filter limits the code lookup to tandem ticket items, so a voucher code does not
		// match here.
		var orderItem = Projection<OrderProjection>
		               .Instance
		               .GetOrderItemByVoucherCode(VoucherCode.Value, item => item is TandemTicketOrderItem);
		var orderItemId = orderItem?.OrderItem.OrderItemID ?? default;
		var orderEntry = orderItem?.GetOrderEntry();
		var orderContact = orderEntry?.Order.Contact;
		SetErrorMessage(orderItem == null || orderItem.IsCanceled);
		// A missing order entry also stops here, though the error message only reflects an unknown
		// or canceled item.
		if (orderItem is null || orderEntry is null || orderItem.IsCanceled) return null;
		var aggregateId = AggregateID<SelfBooking>.Create();
		// Each request gets a new SelfBooking aggregate ID. The link lifetime is the configured
		// EmailLinkTTL counted from now, so a TTL of two days gives a link that ends two days
		// after the request.
		var generateLink = new Command.GenerateLink(aggregateId,
		                                           new SelfBookingInfo(orderItemId,
		                                                               Time.Now + Projection<ConfigProjection>.Instance.SelfSchedulingConfig.EmailLinkTTL,
		                                                               Projection<ConfigProjection>.Instance.GeneralConfig.BaseURL),
		                                           Projection<SelfBookingProjection>.Instance);
		return new CommandAction(generateLink, null, () => ShowThankYouMessage.Value = true);
	}

}
