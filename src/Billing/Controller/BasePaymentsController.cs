/*
 * Builds a filterable, paged list of payments with a running total. RenderHeader draws the filter
 * controls, and MatchesFilter reads their current values. Render walks the payment projection and
 * keeps the entries that pass every filter. It sums their amounts, sorts them newest first and
 * hands them to a pager that draws each row with RenderPayment. Subclasses supply the currency
 * formatting and the date filter, and may override how an order's contact name is shown. Filter
 * state lives in fields, so it carries over between renders of the same instance.
 */
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.React;
using BC;
using BC.Billing.CashRegister;
using BC.Billing.Order;
using BC.Billing.Payment;
using MainApp.Billing.Style;
using System.Linq;

namespace MainApp.Billing.Controller;

public abstract class BasePaymentsController
{
  private SearchQuery Search = SearchQuery.Empty;

  private readonly CashRegisterModule CurrentCashRegister = new();
  private readonly BoolEditField FilterRegister = new(() => false);
  /// <summary>
  /// The state filter always applies, starting at Captured; unlike the register and method filters
  /// it has no on/off toggle.
  /// </summary>
  private readonly EditField<PaymentState> PaymentStateFilter = new(() => PaymentState.Captured);
  private readonly BoolEditField FilterPaymentMethod = new(() => false);
  private readonly EditField<PaymentMethod> PaymentMethodFilter = new(() => PaymentMethod.Cash);
  private readonly BoolEditField ShowCanceled = new(() => true);

  protected abstract string RenderCurrency(decimal value);
  protected abstract IDateFilter DateFilter { get; }

  public VNode Render()
  {
    // The sum is added up as a side effect inside Select, so it is complete only once ToArray has
    // enumerated the query. Negative amounts reduce it: for example, 50 and -20 give 30.
    var sum = 0m;

    var payments = Projection<PaymentProjection>.Instance
      .Where(MatchesFilter)
      .Select(p =>
      {
        sum += p.PaymentInfo.Amount;
        return p;
      })
      .OrderByDescending(p => p.DateTimeOffset)
      .ToArray();

    return DOM.ScrollContainer(null, ACL.MUI.Components
      .PagerComponent<PaymentProjection.PaymentEntry>
      .Use(payments, payments.Length, key: "key", render: RenderPayment),
      DOM.Row(
        DOM.H2(T.Total, BasicStyles.W12C),
        DOM.Text(RenderCurrency(sum), PaymentStyles.TotalAmount)
      )
    );
  }

  private VNode RenderPayment(PaymentProjection.PaymentEntry p)
  {
    return DOM.Row(BasicStyles.GoldenRodAlternating,
      DOM.Text(p.DateTimeOffset.ToString("g"), BasicStyles.W15C),
      DOM.Text(GetOrderPersonName(p.PaymentInfo.OrderID), BasicStyles.W20C),
      DOM.Text(RenderCashRegister(p.PaymentInfo.CashRegisterID), BasicStyles.W10C),
      DOM.Text($"{PaymentHandlingTypeTranslations.T(p.PaymentInfo.PaymentMethod)} {(p.PaymentInfo as CashPaymentInfo is { } ci ? RenderCurrency(ci.CashGiven) : null)}", BasicStyles.W15C),
      DOM.Text(Projection<OrderProjection>.Instance[p.PaymentInfo.OrderID] is {IsCanceled: true} ? BC.Webshop.Translation.OrderCancelled : null, BasicStyles.W10C),
      DOM.Text(RenderCurrency(p.PaymentInfo.Amount), AbStyles.BalanceChangeValue & (p.PaymentInfo.Amount < 0 ? AbStyles.Credit: AbStyles.Debit))
    );
  }

  public VNode RenderHeader() =>
    DOM.Row(BasicStyles.AlignItemsBaseline, DateFilter.Render(), DOM.SearchInput(T.Search, Search.Query, s => Search = s, BasicStyles.W10C),
      FilterRegister.Render(Tr.FilterCashRegister),
      FilterRegister.Value ? DOM.Div(CurrentCashRegister.Render()): null,
      DOM.EnumPicker(PaymentStateFilter),
      FilterPaymentMethod.Render(Tr.FilterPaymentMethod),
      FilterPaymentMethod.Value ? DOM.EnumPicker(PaymentMethodFilter, t => PaymentHandlingTypeTranslations.T(t)) : null,
      ShowCanceled.Render(BC.Webshop.Translation.ShowDeletedEntries)

    );
  
  protected virtual string GetOrderPersonName(AggregateID<Order> orderID)
  {
    var contact = Projection<OrderProjection>.Instance[orderID]?.Order.Contact;
    // If the order or its contact is missing, both null parts concatenate as empty, which yields a
    // single space.
    return contact?.FirstName + " " + contact?.LastName;
  }

  private bool MatchesFilter(PaymentProjection.PaymentEntry e)
  {
    var order = Projection<OrderProjection>.Instance[e.PaymentInfo.OrderID];
    // A payment whose order is not in the order projection is always hidden.
    if (order is null || (order.IsCanceled && !ShowCanceled.Value))
      return false;
    if (e.State != PaymentStateFilter.Value)
      return false;
    if(FilterRegister.Value && CurrentCashRegister.SelectedCashRegisterID != e.PaymentInfo.CashRegisterID)
      return false;
    if(FilterPaymentMethod.Value && e.PaymentInfo.PaymentMethod != PaymentMethodFilter.Value)
      return false;

    // This uses the offset's own clock time rather than a converted one.
    if (!DateFilter.IsInRange(DateOnly.FromDateTime(e.DateTimeOffset.DateTime)))
      return false;

    // The search text is matched only against the contact name.
    if (!Search.Matches(Tools.Yield(GetOrderPersonName(e.PaymentInfo.OrderID))))
      return false;

    return true;
  }

  private string RenderCashRegister(AggregateID<CashRegister> cashRegisterID)
  {
    // The default ID means no register was set. A register missing from the projection falls back
    // to its raw ID text.
    if(cashRegisterID == default)
      return T.None;
    var cr = Projection<CashRegisterProjection>.Instance[cashRegisterID];
    return cr?.Info.Name ?? cashRegisterID.ID.ToString();
  }
}
