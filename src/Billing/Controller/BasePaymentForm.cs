/*
 * Collects one or more payment method rows plus a tip form for a checkout and turns them into a
 * single batched command. Submit calls Apply, which validates the form, then builds the order
 * command, an invoice request and a nested batch of per-method payment commands followed by the
 * tip commands. The tip and deposit totals are spread over the payment rows in list order by
 * TakeUpTo, and each row absorbs at most its own regular amount.
 */
using System;
using System.Linq;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using static ACL.MUI.DOM;
using ACL.MUI.Form;
using ACL.UI.React;
using BC.Billing.CashRegister;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.Billing.Payment;
using static BC.Tr;

namespace MainApp.Billing.Controller
{
  interface IPaymentForm
  {
    VNode Render();
  }

  public abstract class BasePaymentForm : Form, IPaymentForm
  {
    public abstract VNode Render();

    /// <summary>
    /// Payment method rows in display order; this order decides which rows absorb tip and deposit
    /// first in Apply.
    /// </summary>
    protected readonly FormList<BasePaymentMethodForm> Payments = new FormList<BasePaymentMethodForm>(() => null);

    private string ErrorMessage = null;

    protected readonly ICheckoutEnvironment CheckoutEnvironment;

    public BasePaymentForm(ICheckoutEnvironment checkoutEnvironment)
      : base(false)
    {
      CheckoutEnvironment = checkoutEnvironment;

      RegisterForms(Payments, CheckoutEnvironment.TipForm as Form);
    }

    protected VNode RenderButtons()
    {
      // Submit is enabled only while the checkout environment reports no errors. A failed command
      // stores its message for the danger text, and success resets the payment form, as Cancel
      // does.
      return Row(
        Button(ACL.MUI.T.Submit, ButtonType.Primary, () =>
          new CommandAction(Apply(), e => ErrorMessage = e.Message, () => CheckoutEnvironment.ResetPaymentForm()),
          !CheckoutEnvironment.HasErrors),
        Button(ACL.MUI.T.Cancel, ButtonType.Secondary,
          () => CheckoutEnvironment.ResetPaymentForm(), true),
        Text(ErrorMessage, BasicStyles.DangerText));
    }

    private ICommand Apply()
    {
      ApplyForm();

      // On validation errors no command is built: the messages are joined with commas for display
      // and null is returned.
      if (HasErrors)
      {
        ErrorMessage = String.Join(", ", Errors);
        return null;
      }

      // These are working copies: TakeUpTo subtracts from them as each payment row takes its
      // share, so they always hold what is still unassigned.
      var depositAmount = CheckoutEnvironment.DepositAmount;
      var tipAmount = CheckoutEnvironment.TipForm.TipAmount;
      var oc = CheckoutEnvironment.OrderCreation;

      // Argument order matters here: GetOrderCommand runs before OrderID and PayableOrderItems are
      // read, and for a newly created order that call is what sets them.
      return new BatchCommand(false,
      oc.GetOrderCommand(),
      new RequestInvoice(oc.OrderID),
      new BatchCommand(true,
      Payments.Select(p => p.Apply(
        oc.OrderID,
        TakeUpTo(ref tipAmount, p.RegularPaymentAmount),
        TakeUpTo(ref depositAmount, p.RegularPaymentAmount),
        oc.PayableOrderItems, CheckoutEnvironment.CashRegisterID))
      .Concat(CheckoutEnvironment.TipForm.TipCommands).ToArray()));
    }    

    /// <summary>
    /// Takes as much of amount as maxAmount allows, lowers amount by that, and returns it, never
    /// below zero. Example: amount 30 with max 20 returns 20 and leaves 10; a next call with max 50
    /// returns 10 and leaves 0.
    /// </summary>
    internal static decimal TakeUpTo(ref decimal amount, decimal maxAmount)
    {
      var payment = Math.Min(amount, maxAmount);
      amount -= payment;
      return Math.Max(0, payment);
    }

    protected abstract class BasePaymentMethodForm : Form
    {
      public BasePaymentMethodForm(IPaymentSettingsProvider paymentSettingsProvider, PaymentFee fee, decimal defaultAmount = 0M)
        : base(false)
      { 
        PaymentSettingsProvider = paymentSettingsProvider;
        Fee = fee;

        // The default amount is money-rounded before it is shown, and the field rejects negative
        // input.
        Amount = new PriceEditField(() => 0M, PriceInfo.MoneyRoundingFromString, ErroneousState.NoNegativeNumber);
        Amount.Value = PriceInfo.MoneyRounding(defaultAmount);
      }

      protected readonly IPaymentSettingsProvider PaymentSettingsProvider;

      protected readonly PaymentFee Fee;

      private readonly PriceEditField Amount;

      protected abstract string Title { get; }

      public abstract ICommand Apply(AggregateID<Order> orderID, decimal tip, decimal deposit, AggregateID<OrderItem>[] orderItemIDs, AggregateID<CashRegister> cashRegisterID);

      /// <summary>
      /// The fee is computed from the entered amount; without a fee object it is zero.
      /// </summary>
      protected virtual decimal FeeAmount => Fee?.GetFeeAmount(Amount.Value) ?? 0M;

      public decimal RegularPaymentAmount => Amount.Value;
      public decimal AdditionalPaymentAmount => FeeAmount;
      public virtual decimal TotalPaymentAmount => RegularPaymentAmount + AdditionalPaymentAmount;

      public VNode Render()
      {
        // The fee text appears only when the fee is non-zero.
        return Row(Style.PaymentFormStyles.PaymentFormRow,
          Amount.Render(Title, BasicStyles.W7C, "N2"),
          FeeAmount == 0 ? null : Text($"{T.Fee}: {FeeAmount.ToCurrencyString()}", Style.PaymentFormStyles.PaymentFormPrice)
          );
      }

      protected PriceInfo GetTipInfo(decimal tip) => GetPriceInfo(tip, PaymentSettingsProvider.TipTax);

      protected PriceInfo GetPaymentFeeInfo() => GetPriceInfo(FeeAmount, PaymentSettingsProvider.PaymentFeeTax);

      private PriceInfo GetPriceInfo(decimal gross, decimal tax)
      {
        // Zero or negative amounts give null, so a missing tip or fee yields no price info rather
        // than a zero one.
        if (gross <= 0) return null;
        return PriceInfo.FromGross(gross, tax);
      }
    }
  }
}
