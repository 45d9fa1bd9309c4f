/*
 * Builds the page shown on return from payment. It resolves the payment by ID and then its order,
 * and returns null if either is missing. Otherwise it passes the order ID, payment state, handling
 * type, disabled engine types, contact and gross total to the shared booking callback renderer
 * inside the shop container.
 */
using System.Linq;

namespace MainApp.Webshop.Controller {
	internal class PaymentReturnController {
		public PaymentReturnController(Session session) {
		}

		public ACL.UI.React.VNode? Render(string idPayment) {
			BC.Billing.Payment.PaymentProjection.PaymentEntry? payment = ACL.ES.Projection< BC.Billing.Payment.PaymentProjection >.Instance[idPayment];
			BC.Billing.Order.OrderEntry? order = ACL.ES.Projection< BC.Billing.Order.OrderProjection >.Instance[payment?.PaymentInfo.OrderID ?? default];

			if (payment == null || order == null) return null;

			ACL.ES.AggregateID< BC.Billing.Order.Order > orderID = order?.OrderID ?? new();
			// Payment info that is not engine payment info falls back to the enum default.
			BC.Billing.Payment.EnginePaymentHandlingType paymentHandlingType = (payment?.PaymentInfo as BC.Billing.Payment.EnginePaymentInfo)?.PaymentHandlingType ?? default;

			return ACL.MUI.DOM.Div(
				Styles.ShopContainer,
				renderCallback()
			);

			ACL.UI.React.VNode? renderCallback() => MainApp.Webshop.Controller.CustomFrontends.BaseBooking.RenderCallback(
				orderID,
				payment?.State ?? BC.Billing.Payment.PaymentState.Unknown,
				paymentHandlingType,
				ACL.ES.Projection< BC.Webshop.Config.ConfigProjection >.Instance.PaymentConfig.DisabledEngineTypes.GetValuesWithoutDefault().ToArray(),
				order.Order.Contact,
				order.TotalAmount.GrossAmount
			);
		}
	}
}
