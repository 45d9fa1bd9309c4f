/*
 * Renders a backend screen that lists money transfers filtered by date and lets a user start a new
 * transfer in a modal form. The controller holds an optional TransferForm as its only editing
 * state. The header button creates the form, which makes the modal visible, and the close callback
 * passed to the form's buttons sets it back to null. The form resolves sender and recipient
 * accounts by searching persons, validates the amount against the sender's balance, and sends a
 * batch that requests a transfer and accepts it at once.
 */
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Components.Search;
using static ACL.MUI.DOM;
using ACL.MUI.Form;
using static ACL.MUI.Tools;
using ACL.NUI;
using ACL.UI.React;
using BC;
using BC.Billing.Account;
using BC.Billing.Invoice;
using BC.Manifest.Person;
using BC.Manifest.Transfer;
using BC.Manifest.Transfer.Command;
using BC.Person;
using MainApp.Manifest.Controller.Frontend;
using MainApp.Manifest.Export;
using MainApp.Manifest.TranslationExtensions;

namespace MainApp.Manifest.Controller.Backend;

class AccountBalanceTransferController
{
    /// <summary>
    /// Null while no transfer is being edited; Render uses its presence alone to decide whether the
    /// modal is shown.
    /// </summary>
    private TransferForm? CurrentTransfer;
    readonly DateFilter DateFilter = new DateFilter(DateFilter.RangeMode.Week);


    public class TransferForm : Form
    {
        public EditField<AggregateID<Account>> Sender { get; }
        public EditField<AggregateID<Account>> Recipient { get; }
        public EditField<decimal> Amount { get; }


        public TransferForm() : base(true)
        {
            Sender = new EditField<AggregateID<Account>>(() => default, fromString: null, CheckAccount);
            Recipient = new EditField<AggregateID<Account>>(() => default, fromString: null, CheckAccount);
            // The validator looks up the account projection for the current Sender value, so the
            // balance check uses whichever sender is selected when validation runs.
            Amount = new EditField<decimal>(() => decimal.Zero, PriceInfo.MoneyRoundingFromString,
                amount => TransferController.CheckAccountBalance(amount, ACL.ES.Projection<AccountProjection>.Instance[Sender.Value]));
        }


        /// <summary>
        /// Only the default (unset) ID counts as an error; any other ID passes without checking
        /// that the account exists.
        /// </summary>
        private ErroneousState CheckAccount(AggregateID<Account> accountID)
            => accountID != default ? ErroneousState.False : new ErroneousState(true, T.Select2(BC.Tr.Account));


        public VNode Render() => DOM.Div(
            Amount.Render(T.Amount),
            RenderAccountField(Sender, T.Sender),
            RenderAccountField(Recipient, T.Recipient));

        internal static VNode RenderAccountField(EditField<AggregateID<Account>> acc, string label)
        {
            // With an account chosen, shows its owner and current balance. The cancel icon resets
            // the value to default, so the next render shows the search dropdown again.
            if (acc.Value != default)
            {
                return DOM.Row(
                                ManifestView.ManifestStyles.PersonFieldContainer & BasicStyles.AlignItemsBaseline,
                                DOM.Text(label, BasicStyles.W10C),
                                DOM.Text(RenderAccountOwner(acc.Value), BasicStyles.TextOverflowEllipsis & BasicStyles.W15C),
                                DOM.Text($"{BC.Tr.AccountBalance}:", Styles.MR2),
                                DOM.Text(ACL.ES.Projection<AccountProjection>.Instance[acc.Value]?.Balance.ToCurrencyString(), BasicStyles.W5C).WithCustomStyle("text-align: end;") ,
                                DOM.IconButton(DOM.IconButtonType.Cancel, () => acc.Value = default));
            }
            // Picking a person stores that person's account ID; if the person has no account, the
            // value stays default and CheckAccount reports the field as unset.
            return DropdownSearchComponent<PersonProjection.PersonEntry>.Use(label,
                s => ACL.ES.Projection<PersonProjection>.Instance.Search(s),
                p => DOM.Text(p.NickLastNameOrganization),
                p => acc.Value = ACL.ES.Projection<AccountProjection>.Instance[new PersonAccountOwner(p.PersonID)]?.AccountID ?? default(AggregateID<Account>));
        }


        public IEnumerable<VNode> RenderButtons(Action closeForm) {
            yield return DOM.Button(ACL.MUI.T.Cancel, DOM.ButtonType.Cancel, action: closeForm);
            // GetSendCommand runs only when Send is clicked, so validation happens at that moment;
            // on errors it returns null and the messages appear on the modal's error line.
            yield return DOM.Button(ACL.MUI.T.Send, action: () => new CommandAction(GetSendCommand(), null, closeForm));
        }
        private ICommand? GetSendCommand()
        {
            // ApplyForm must run before HasErrors so the field values and their validation reflect
            // the latest input.
            this.ApplyForm();
            if (HasErrors) return null;

            // One fresh transfer ID ties both commands together, so the requested transfer is
            // finished as Accepted in the same batch.
            var tid = AggregateID<Transfer>.Create();
            return new BatchCommand(
                new RequestTransfer(tid, new MoneyTransferInfo(Sender.Value, Recipient.Value, Amount.Value)),
                new FinishTransfer(tid, TransferFinishType.Accepted)
            );
        }
    }



    public VNode RenderHeader() => DOM.Row(
        DateFilter.Render(),
        DOM.Button(BC.Tr.Transfer_VERB, DOM.ButtonType.Agreed, () => CurrentTransfer = new TransferForm()));

    public VNode Render()
    {
        // Keeps only money transfers whose StartedAt date falls in the filter range, newest first;
        // the row code below relies on this filter for its casts to MoneyTransferInfo.
        var transfers = Projection<TransferProjection>.Instance
                                         .Where(t => t.TransferInfo is MoneyTransferInfo)
                                         .Where(t => DateFilter.IsInRange(DateOnly.FromDateTime(t.StartedAt.DateTime)))
                                         .OrderByDescending(t => t.StartedAt);
        // The modal's error text joins all form errors with commas. In the rows, the finish time
        // is shown only for non-pending transfers, and only pending ones get an edit icon, which
        // finishes them as Rejected.
        return DOM.Fragment(
            DOM.Modal(CurrentTransfer != null, BC.Tr.Transfer_VERB,
                content: () => CurrentTransfer?.Render(),
                buttonsWithoutLabel: (CurrentTransfer?.RenderButtons(() => CurrentTransfer = null)).EmptyIfNull().ToArray(),
                error: string.Join(", ", (CurrentTransfer?.Errors).EmptyIfNull())),

            DOM.Row(
                DOM.H4(BC.Tr.Started, BasicStyles.W10C),
                DOM.H4(T.Sender, BasicStyles.W20C),
                DOM.H4(T.Recipient, BasicStyles.W20C),
                DOM.H4(BC.Tr.Status, BasicStyles.W15C),
                DOM.H4(BC.Tr.Finished, BasicStyles.W10C)),

            DOM.Fragment(
                transfers.Select(t => DOM.Row(BasicStyles.GoldenRodAlternating & BasicStyles.AlignItemsBaseline,
                        DOM.Text(t.StartedAt.ToString("g"), BasicStyles.W10C),
                        DOM.Text(RenderAccountOwner(((MoneyTransferInfo)t.TransferInfo).Sender), BasicStyles.W20C),
                        DOM.Text(RenderAccountOwner(((MoneyTransferInfo)t.TransferInfo).Recipient), BasicStyles.W20C),
                        DOM.Text(t.FinishType.T(), BasicStyles.W15C),
                        DOM.Text(t.FinishType == TransferFinishType.Pending ? null : t.FinishedAt.ToString("g"), BasicStyles.W10C),
                        DOM.Text(((MoneyTransferInfo)t.TransferInfo).Amount.ToCurrencyString(), BasicStyles.W6C & Styles.TextAlignRight),
                        t.FinishType != TransferFinishType.Pending
                            ? null
                            : DOM.IconButton(DOM.IconButtonType.Edit, () => new CommandAction(new FinishTransfer(t.TransferID, TransferFinishType.Rejected)))
                              .WithCustomStyle("padding: 0;")
                    )
                )));
    }

    /// <summary>
    /// Goes from account to owner, and from owner to person only when the owner is a
    /// PersonAccountOwner; an unknown account, a non-person owner or a missing person yields the
    /// bracketed deleted label.
    /// </summary>
    private static string RenderAccountOwner(AggregateID<Account> accountID)
        => (Projection<PersonProjection>.Instance[(Projection<AccountProjection>.Instance[accountID]?.Owner as PersonAccountOwner)?.PersonID ?? default])?.NickLastNameOrganization
            ?? $"[{BC.Tr.Deleted}]";
}
