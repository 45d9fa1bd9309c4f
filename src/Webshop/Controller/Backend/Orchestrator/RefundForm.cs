/*
 * Lets the user choose how an overpaid order is refunded, and turns that choice into a
 * RequestRefund command. The constructor builds the offered payout kinds from the order's person,
 * and an EditField holds the chosen one. Its validator reports a missing choice only while a
 * refund is due. Render shows the choices as mutually exclusive checkboxes, and GetCommand applies
 * the form and then asks the chosen payout for its refund specifics.
 */
using System.Linq;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.Sys;
using ACL.UI.React;
using BC;
using BC.Billing.Account;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.Payment;
using BC.Billing.Payment.Command;
using BC.Manifest.Person;
using BC.OrderItems;
using BC.Person;
using static ACL.MUI.DOM;

namespace MainApp.Webshop.Controller.Backend.Orchestrator;

public class RefundForm : Form {
   private readonly BasePayout[] Payouts;
   private readonly EditField<BasePayout> SelectedPayout;
   private readonly OrderForm OrderForm;

   public RefundForm(OrderForm form) : base(true) {
      OrderForm = form;
      var person = Person.Projection[form.PersonIdField.Value];

      // Account refunds are offered only when the order's person exists in the person projection.
      // Even then, AccountPayout hides itself if no account is found.
      Payouts = person == null ? [new NoPayout(), new CashPayout()] : [new NoPayout(), new CashPayout(), new AccountPayout(form.Entry)];
      // The field starts with no selection, which GetErroneousState flags as an error whenever a
      // refund is due.
      SelectedPayout = new EditField<BasePayout>(() => null, null, GetErroneousState);
   }

   /// <summary>
   /// A refund is due when more was paid than the gross total plus all payments' additional costs.
   /// Example: paid 120, total 100, costs 10 gives 120 &lt;= 110, which is false, so a refund is
   /// due. If Entry is null on an existing order, the lifted comparison is false, so a refund is
   /// also treated as due.
   /// </summary>
   private bool NoRefundNeeded => OrderForm.IsNewOrder || OrderForm.Entry?.PaidAmount <= OrderForm.TotalAmount.GrossAmount + OrderForm.Entry?.Payments.Select(p => p.AdditionalCost).Sum().GrossAmount;

   private ErroneousState GetErroneousState(BasePayout bp) {
      if (HideErrors || bp != null || NoRefundNeeded) return ErroneousState.False;
      return new ErroneousState(true, InternationalString.T("No refund type selected", "Kein Rückzahlungstyp gewählt"));
   }

   /// <summary>
   /// The checkboxes act like radio buttons: each is checked only while it is the selected payout,
   /// and ticking one replaces the selection. forceRefundRender shows the choices even when no
   /// refund is due.
   /// </summary>
   public VNode Render(bool forceRefundRender = false) {
      var text = Errors.FirstOrDefault();

      if (NoRefundNeeded && !forceRefundRender) return null;
      return Col(
         Row(Styles.ItemsCenter & Styles.MB4,
            H3($"{Tr.Refund}:", Styles.ML2),
            Fragment(Payouts.Where(p => p.CanBeSelected).Select(p => CheckBox(p.Caption, () => SelectedPayout.Value == p, _ => SelectedPayout.Value = p)))
         ),
         HideErrors ? null : Text(text, Styles.RedText & Styles.ML2)
      );
   }

   /// <summary>
   /// Returns null when validation fails, and also when None is chosen, because NoPayout yields no
   /// specifics, so null means no refund is requested. Each refund gets a new payment aggregate ID.
   /// </summary>
   public ICommand GetCommand() {
      ApplyForm();
      if (HasErrors) return null;

      var refundSpecifics = SelectedPayout.Value?.GetRefundSpecifics();
      if (refundSpecifics == null) return null;

      return new RequestRefund(AggregateID<Payment>.Create(), new RefundInfo(OrderForm.OrderID, refundSpecifics));
   }

   private abstract class BasePayout {
      public abstract bool CanBeSelected { get; }
      public abstract string Caption { get; }

      public abstract IRefundSpecifics GetRefundSpecifics();

      public virtual VNode Render() => null;
   }

   private class NoPayout : BasePayout {
      public override string Caption => Tr.None;
      public override bool CanBeSelected => true;

      public override IRefundSpecifics GetRefundSpecifics() => null;
   }

   private class CashPayout : BasePayout {
      public override string Caption => Tr.Cash;
      public override bool CanBeSelected => true;
      /// <summary>
      /// Reads the cash register that is selected when the command is built, not when the payout
      /// was chosen.
      /// </summary>
      public override IRefundSpecifics GetRefundSpecifics() => new CashRefund(RootController.CashRegisterSelection.SelectedCashRegisterID);

      public override VNode Render() => RootController.CashRegisterSelection.Render();
   }

   private class AccountPayout : BasePayout {
      private readonly AggregateID<Account> AccountID;

      /// <summary>
      /// If the order or its registered-customer info is missing, the lookup uses the default
      /// person ID. If no account is found, AccountID stays default, which makes CanBeSelected
      /// false and hides the option.
      /// </summary>
      public AccountPayout(OrderEntry order) => AccountID = Account.Projection[new PersonAccountOwner((order?.Order.ExtraInfo as RegisteredPersonExtraOrderInfo)?.Customer ?? default)]?.AccountID ?? default;

      public override string Caption => Tr.AccountBalance;
      public override bool CanBeSelected => AccountID != default;

      public override IRefundSpecifics GetRefundSpecifics() => new AccountRefund(AccountID);
   }
}
