/*
 * Backend order-item card for a money voucher, built on ValueOrderItemForm. The constructor takes
 * the existing MoneyVoucherOrderItem, or a blank default for new items, and the description,
 * contact and external-payment subforms read from it. The card shows remaining against original
 * gross value and embeds the external payment form. Saving builds a new item that keeps the
 * voucher code and message, takes the edited contact, and sets both dates to default. No products
 * are offered.
 */
using System;
using BC.Billing.Order;
using BC.Billing.Payment;
using BC.Billing.ProductCatalog;
using BC.Webshop;
using BC.Webshop.Config;
using ACL.Sys;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.UI.Manager;
using ACL.UI.React;
using static ACL.MUI.DOM;
using ACL.ES;
using Array = System.Array;
using DateOnly = System.DateOnly;

namespace MainApp.Webshop.Controller.Backend.Orchestrator
{
	public class MoneyVoucherForm : ValueOrderItemForm
	{
		private readonly MoneyVoucherOrderItem MoneyVoucherOrderItem;

		private readonly EditField<string> Description;

		private readonly ExternalPaymentForm ExternalPaymentForm;

		private readonly ContactForm Contact;

		/// <summary>
		/// Also true when the voucher has no payment entry, not only when its remaining value is
		/// zero or below.
		/// </summary>
		public bool IsFullyUsed
		{
			get
			{
				PaymentProjection.VoucherPaymentEntry voucherEntry = Projection<PaymentProjection>.Instance.GetVoucherEntry(MoneyVoucherOrderItem.VoucherInfo?.Code.Code);
				if (voucherEntry != null)
				{
					return voucherEntry.RemainingValue <= 0m;
				}

				return true;
			}
		}

		public MoneyVoucherForm(OrderItemEntry entry, OrderForm orderForm)
			: base(entry, orderForm, isProductBasedPrice: false)
		{
			MoneyVoucherOrderItem moneyVoucherOrderItem = new MoneyVoucherOrderItem(OrderItemID, LocalizableString.T(Translation.MoneyVoucher), default(AggregateID<Product>), VoucherInfo.Default, 0m, null);
			// An existing item whose entry is not a MoneyVoucherOrderItem falls back to the blank
			// default.
			MoneyVoucherOrderItem = ((!IsNewItem) ? base.Entry as MoneyVoucherOrderItem ?? moneyVoucherOrderItem : moneyVoucherOrderItem);
			Description = new EditField<string>(() => MoneyVoucherOrderItem.Description, (string s) => s);
			// The code is read once here, and the external payment form looks the voucher up by it
			// on each render and validation.
			ExternalPaymentForm = new ExternalPaymentForm(MoneyVoucherOrderItem.VoucherInfo.Code.Code);
			Contact = ContactForm.BackendConstructor(MoneyVoucherOrderItem?.VoucherInfo.Recipient ?? ContactInfo.Default(ACL.UI.Manager.Application<Application>.Instance.DefaultLanguage), IsNewItem, () => false);
			if (IsNewItem)
			{
				// New items open directly in edit mode.
				ShowEdit = true;
			}
		}

		protected override OrderItemCardRenderObject GetCurrentRenderObject()
		{
			string orderItemColor = (Projection<ConfigProjection>.Instance.UiConfig.GetOrderItemColor(OrderItemType.MoneyVoucher));
			// Without a voucher entry the remaining value falls back to the entered gross value; a
			// voucher worth 100 with 30 left shows 30 / 100.
			decimal remainingValue = Projection<PaymentProjection>.Instance.GetVoucherEntry(MoneyVoucherOrderItem?.VoucherInfo.Code.Code)?.RemainingValue ?? ValueInfoForm.GetNewValueInfo().Amount.GrossAmount;
			string price = remainingValue.ToCurrencyString() + " / " + ValueInfoForm.GetNewValueInfo().Amount.GrossAmount.ToCurrencyString();
			return OrderItemCardRenderObject.FromMoneyVoucherOrderItem(
					orderItemColor, price, IsNewItem ? null : MoneyVoucherOrderItem?.VoucherInfo.Code.Code,
					ExternalPaymentForm.Render(IsNewItem))
				with
				{
					Contact = Contact
				};
		}

		protected override MoneyVoucherOrderItem GetNewOrderItemWithoutMetadata()
		{
			// Existing items keep their stored gross amount, matching the edit view, which shows
			// their price as fixed text.
			decimal amount = ((!IsNewItem) ? MoneyVoucherOrderItem.ValueInfo.Amount.GrossAmount : ValueInfoForm.GetNewValueInfo().Amount.GrossAmount);
			ContactInfo contact = Contact.GetNewContactInfo();
			return new MoneyVoucherOrderItem(OrderItemID, MoneyVoucherOrderItem.Text, default(AggregateID<Product>), new VoucherInfo(MoneyVoucherOrderItem.VoucherInfo.Code, default(DateOnly), default(DateOnly), contact, MoneyVoucherOrderItem.VoucherInfo.VoucherMessage), amount, Description.Value);
		}

		protected override VNode RenderEdit()
		{
			// New items get an editable price; existing items show the price as text beside the
			// description.
			return Col(OrderStyles.TandemEdit,
				(IsNewItem
					? Fragment(
						ValueInfoForm.RenderPrice(),
						Description.Render(Translation.Description))
					: Row(OrderStyles.OrderItemCardRow & ACL.MUI.BasicStyles.AlignItemsBaseline,
						Text((T.Price + ": " + ValueInfoForm.GetNewValueInfo().Amount.GrossAmount.ToCurrencyString()), OrderStyles.UnchangablePrice & ACL.MUI.BasicStyles.W8C),
						Description.Render(Translation.Description))),
				Contact.RenderOrderItemEdit());
		}

		protected override LocalizableString AlternateTitleString()
		{
			return Translation.MoneyVoucher.ToLocalizableString();
		}

		protected override ProductEntry[] GetProducts()
		{
			return Array.Empty<ProductEntry>();
		}

		/// <summary>
		/// Every product is rejected, in line with the empty product list.
		/// </summary>
		protected override bool InvalidProduct(ProductEntry product)
		{
			return true;
		}

		public override void CalculatePrice()
		{
		}
	}
}
