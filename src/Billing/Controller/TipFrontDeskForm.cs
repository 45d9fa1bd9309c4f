/*
 * Holds a single tip amount entered at the front desk, with no account behind it. It issues no
 * commands of its own, so its tip counts only through TipAmount, which the payment form spreads
 * over its payment rows.
 */
using System.Collections.Generic;
using System.Linq;
using ACL.ES;
using ACL.MUI;
using static ACL.MUI.DOM;
using ACL.MUI.Form;
using ACL.UI.React;
using BC.Billing.Invoice;
using static BC.Tr;
using BC.Webshop;
using MainApp.Billing.Style;

namespace MainApp.Billing.Controller
{
  public class TipFrontDeskForm : Form, ITipForm
  {
    public TipFrontDeskForm()
      : base(false)
    { }

    /// <summary>
    /// Input is parsed with decimal.Parse, and negative values are rejected.
    /// </summary>
    private readonly PriceEditField Tip = new PriceEditField(() => 0M, decimal.Parse, ErroneousState.NoNegativeNumber);

    public decimal TipAmount => Tip.Value;

    public IEnumerable<IAggregateCommand> TipCommands => Enumerable.Empty<IAggregateCommand>();

    public VNode Render()
    {
      return Row(PaymentFormStyles.PaymentFormRow,
        Text(Translation.Tip),
        Div(PaymentFormStyles.PaymentFormPrice,
        Tip.Render(T.Tip, BasicStyles.W5C, "N2")));
    }
  }
}
