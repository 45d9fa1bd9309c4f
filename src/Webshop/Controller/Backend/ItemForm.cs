/*
 * Renders one order item as a selectable backend row showing the contact name, unpaid and total
 * amounts, tandem status icons and the enabled checkout buttons, each of which sells its products
 * in a new order. Amounts come from the projection entry fetched at construction, while paid state
 * and the row re-read the projection on each access. Selecting the row finds the item's tandem
 * jump and registers its instructor and videographer with the shared tip account form.
 */
using System;
using System.Diagnostics;
using System.Linq;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.UI.Manager;
using ACL.UI.React;
using BC.Billing.Order;
using BC.Manifest.LoadSheet;
using BC.Manifest.Ticket;
using BC.OrderItems;
using BC.Webshop.TandemCheckoutButton;
using MainApp.Billing.Controller;
using MainApp.Manifest.Controller.Backend.ManifestView;
using static ACL.MUI.DOM;

namespace MainApp.Webshop.Controller.Backend
{
	public class ItemForm : Form<OrderItem>
	{
		public ItemForm(OrderItem entry, TipAccountForm tipForm) : base(entry, false, false)
		{
			tipAccountForm = tipForm;
			// Fetched once; the amount properties fall back to 0 when the projection has no entry
			// for this item.
			OrderItemEntry = Projection<OrderProjection>.Instance[entry.OrderItemID];
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private TipAccountForm tipAccountForm;
		
		private readonly OrderItemEntry OrderItemEntry;

		public decimal UnpaidAmount => OrderItemEntry?.UnpaidAmount ?? 0;
		public decimal TotalAmount => OrderItemEntry?.TotalAmount ?? 0;

		private bool _IsSelected;
		public bool IsSelected
		{
			get => _IsSelected;
			set
			{
				if (value != _IsSelected) _IsSelected = value;
				// Only selecting adds accounts; clearing the checkbox removes nothing from the tip
				// form.
				if (value) AddStaffTipForms();
			}
		}
		void AddStaffTipForms()
		{
			TandemJumpInfo jump = FindTandemJump(Entry.OrderItemID)
				?? FindTandemJump((Entry.ReferralSource as OwnOrderReferral)?.OrderItemID ?? default);
			if (jump is not null)
			{
				var contact = TandemCheckout.GetContactString(Entry, Projection<OrderProjection>.Instance[Projection<OrderProjection>.Instance[Entry.OrderItemID]?.OrderID ?? default]);
				// A default person ID means the role is unassigned, so it is skipped.
				if (jump.Instructor.PersonID != default) tipAccountForm.AddAccount(jump.Instructor.PersonID, contact);
				if (jump.Videographer.PersonID != default) tipAccountForm.AddAccount(jump.Videographer.PersonID, contact);
			}
		}

		public bool MarkedAsPaid => Projection<OrderProjection>.Instance[Entry.OrderItemID]?.IsPaidFully ?? false;

		public VNode Render()
		{
			var orderItem = Projection<OrderProjection>.Instance[Entry.OrderItemID];
			// Items missing from the projection produce no row.
			if (orderItem == null) return null;

			var contact = (Entry as ISingleContactItem)?.Contact;

			// With no contact both parts are null, giving " ", which trims to empty and selects
			// the item text instead.
			var personName = (contact?.FirstName + " " + contact?.LastName).Trim();
			if (string.IsNullOrEmpty(personName))
				personName = (string)Entry.Text;
			return Row(
				Styles.ItemsCenter & Styles.WFull,
				Col(
					Styles.WFit,
					CheckBox("", () => IsSelected, state => IsSelected = state)
				),
				Row(Styles.ItemsBaseline & Styles.WFull,
					Text(personName, Styles.W72 & Styles.MRAuto),
					MarkedAsPaid
						? null
						: Text(orderItem.UnpaidAmount.ToCurrencyString(), Styles.RedText & Styles.PR2 & Styles.TextEnd),
					Text(TotalAmount.ToCurrencyString(), Styles.PR2 & Styles.TextEnd),
					Row(
						TandemCheckout.GreenCheckIcon(Entry.OrderItemID)
							.WithStyle(Styles.MRAuto),
						TandemCheckout.AirplaneIcon(Entry.OrderItemID)
					).WithCustomStyle("width: 3.2rem"),
					Fragment(
						TandemCheckoutButtonController
							.GetMatchingButtons(Entry, e => e.Info.TandemCheckoutDisplay.IsEnabled)
							.Select(b => Button(b.Info.DisplayName, Click: () => BaseSession<Session>.Instance.BackendController.SellInNewOrder(orderItem, b.Info.ProductsToSell), Style: Styles.ML2)))
				)
			);
		}
		internal static TandemJumpInfo FindTandemJump(AggregateID<OrderItem> orderItemID)
		{
			if (orderItemID == default) return null;
			// Follows the ticket to the load sheet it was used on; any missing link yields a
			// default ID and a null load sheet.
			var loadSheetId = Projection<TandemTicketProjection>.Instance[orderItemID]?.Ticket.UsedOn?.LoadSheetID;
			var loadSheet = Projection<LoadSheetProjection>.Instance[loadSheetId ?? default];
			return loadSheet?.Jumps.OfType<TandemJumpInfo>().FirstOrDefault(jump => TandemJumpEdit.GetOrderLink(jump)?.OrderItemID == orderItemID);
		}
	}
}
