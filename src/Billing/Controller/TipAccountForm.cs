/*
 * Keeps a list of tip rows, each crediting a person's account, and exposes their summed tip and
 * the account commands they produce. The header button adds an empty row, and each row removes
 * itself through the callback passed to its Render.
 */
using System.Collections.Generic;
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
using BC.Webshop;

namespace MainApp.Billing.Controller
{
  public interface ITipForm
  {
    decimal TipAmount { get; }
    IEnumerable<IAggregateCommand> TipCommands { get; }
    VNode Render();
  }

  public class TipAccountForm : Form, ITipForm
  {
    public TipAccountForm()
      : base(false)
    {
      TipForms = new FormList<TipForm>(() => null);
      RegisterForms(TipForms);
    }

    private readonly FormList<TipForm> TipForms;
   
    /// <summary>
    /// Sums the tip of every row, including rows that yield no command.
    /// </summary>
    public decimal TipAmount => TipForms.Sum(form => form.Tip.Value);

    public void AddAccount(AggregateID<Person> personID, string tipSender)
      => TipForms.Add(new TipForm(personID, tipSender));

    public VNode Render()
    {
      return Col(Styles.WFit, Row(Styles.ItemsBaseline,
                  H4(Translation.Tips, null, null),
                  IconButton(ACL.MUI.DOM.IconButtonType.Add,
                    () => TipForms.Add(new TipForm(default(AggregateID<Person>), null)))),
                Fragment(TipForms.Select(form => form.Render(TipForms.Remove))));
    }

    /// <summary>
    /// Rows with errors, or lacking a tip, a person or an account, return null and are dropped
    /// here.
    /// </summary>
    public IEnumerable<IAggregateCommand> TipCommands => TipForms.Select(form => form.GetCommand()).WhereNotNull();
  }
}
