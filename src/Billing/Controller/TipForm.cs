/*
 * Edits one tip row: an amount, the person whose account receives it and a free-text sender. The
 * person is chosen through a search dropdown and is shown by name once set. GetCommand turns a
 * complete row into a tip debit on that person's account.
 */
using System;
using System.Linq;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Components.Search;
using static ACL.MUI.DOM;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.UI.React;
using BC.Billing.Account;
using BC.Billing.Account.Command;
using BC.Billing.Invoice;
using BC.Manifest.Person;
using BC.Person;
using static BC.Tr;

namespace MainApp.Billing.Controller
{
  class TipForm : Form
  {
    public TipForm(AggregateID<Person> personID, string tipSender) 
      : base(false)
    {
      Tip = new PriceEditField(() => 0M, PriceInfo.MoneyRoundingFromString, ErroneousState.NoNegativeNumber);

      PersonID = new EditField<AggregateID<Person>>(() => personID);

      // The sender text is kept as typed, through an identity parser.
      TipSender = new EditField<string>(() => tipSender, s => s);
    }

    public PriceEditField Tip { get; }

    private readonly EditField<AggregateID<Person>> PersonID;
    private readonly EditField<string> TipSender;

    private VNode RenderPersonSelection()
    {
      // A found person is shown with a delete button that clears the selection; otherwise the
      // search dropdown is shown, listing at most 10 matches.
      var person = Projection<PersonProjection>.Instance[PersonID.Value];

      if (person != null)
        return Fragment(
          Text(person.NickLastName, Styles.W40 & Styles.PR2 & Styles.PL4),
          IconButton(IconButtonType.Delete, () => PersonID.Value = default(AggregateID<Person>))
          );

      else
        return Div(Style.PaymentFormStyles.InputHack,
          DropdownSearchComponent<PersonProjection.PersonEntry>.Use(BC.Webshop.Translation.Account,
          query => Projection<PersonProjection>.Instance.Search(query).Take(10),
          entry => Text(entry.NickLastName, BasicStyles.SectionWithoutMargin),
          entry => PersonID.Value = entry.PersonID));
    }

    public VNode Render(Action<TipForm> remove)
    {
      return Row(Styles.ItemsBaseline,
          Row(
            BasicStyles.CardSubChild & Styles.ItemsBaseline & Styles.PB4 & Styles.PR2 & Styles.WFull,

            Tip.Render(T.Tip, Styles.W20, "N2"),
            RenderPersonSelection(),
             TipSender.Render(ACL.MUI.T.Sender, Styles.W64).AndStyle(Styles.MLAuto)
            ),
          IconButton(IconButtonType.Cross,
            () => remove(this))
          );
    }

    public IAggregateCommand GetCommand()
    {
      if (HasErrors)
        return null;

      // A zero tip or an unchosen person produces no command, and so does a person with no account
      // entry below.
      if (Tip.Value == 0 || PersonID.Value == default(AggregateID<Person>))
        return null;

      var accountEntry = Projection<AccountProjection>.Instance[new PersonAccountOwner(PersonID.Value)];

      if (accountEntry == null)
        return null;

      // The debit of type Tip carries the amount and the sender text.
      return new ChangeAccountBalance(accountEntry.AccountID,
        new DebitInfo(DebitType.Tip, Tip.Value, TipSender.Value));
    }
  }
}
