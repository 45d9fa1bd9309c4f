namespace MainApp.Manifest.Controller.Frontend;

using BC.Billing.Account;
using BC.Manifest.Ordering;
using BC.Manifest.Ticket;
using BC.Manifest.Transfer;
using BC.Manifest.Transfer.Command;
using BC.Person;
using ACL.ES;
using ACL.MQ;
using ACL.MUI.Form;
using ACL.UI.React;
using static ACL.MUI.DOM;
using static BC.Tr;
using static ACL.MUI.T;
using static ACL.MUI.BasicStyles;
using static BC.ProjectionStore;
using ACL.MUI;

/// <summary>
/// Page where one person sends money or tickets and answers pending transfers. FrontendController
/// builds a new instance whenever the logged-in person changes.
/// </summary>
class TransferController
{
    private readonly EditField<decimal> Amount;
    /// <summary>
    /// The text entered for the recipient is used as the key into Accounts. If no account matches,
    /// neither send action produces a command.
    /// </summary>
    private readonly EditField<string>? Recipient = new EditField<string>(() => null, s => s);

    public AggregateID<Person> PersonID { get; }
    private readonly AccountProjection.AccountEntry? Account;
    private readonly TicketProjection.PersonEntry? PersonTickets;
    private readonly TicketController TicketController;
    private static TicketProjection Tickets => BC.ProjectionStore.Tickets;
    private static TransferProjection Transfers => BC.ProjectionStore.Transfers;

    public TransferController(AggregateID<Person> personID)
    {
        // Starts at 0, which CheckAccountBalance rejects, so the money send button starts
        // disabled.
        this.Amount = new EditField<decimal>(
            () => 0,
            BC.Billing.Invoice.PriceInfo.MoneyRoundingFromString,
            amount => CheckAccountBalance(amount, Account));
        this.PersonID = personID;
        this.Account = Accounts[new PersonAccountOwner(personID)];
        this.PersonTickets = Tickets.GetJumpTicketEntry(personID);
        TicketController = new TicketController(personID);
    }
    private AccountProjection.AccountEntry? GetRecipient() => Accounts[Recipient.Value];

    /// <summary>
    /// The amount must be positive and no more than the sender's balance, and a missing sender
    /// counts as balance 0. With a balance of 50, an amount of 50 passes and 50.01 fails.
    /// </summary>
    public static ErroneousState CheckAccountBalance(decimal amount, AccountProjection.AccountEntry? sender)
    {
        if (amount <= 0) return new(true, Select2(BC.Tr.Amount));
        decimal senderBalance = sender?.Balance ?? 0;
        if (amount > senderBalance) return new(true, NotEnoughMoneyOnAccount);
        return ErroneousState.False;
    }

    public VNode Render()
    {
        if (Account == null) return Text(ACL.Sys.InternationalString.T("No matching account found", "Keinen passenden Account gefunden"));
        if (PersonTickets == null) return Text(ACL.Sys.InternationalString.T("No matching ticket account found", "Keinen passenden Ticketaccount gefunden"));
        // Re-renders every 5 seconds so the balance and transfers started by others show up
        // without a reload.
        UIContext.RefreshIn(TimeSpan.FromSeconds(5));
        return Div(
            H2($"{BC.Tr.AccountBalance}: {Account.Balance.ToCurrencyString()} {ACL.MUI.T.Code}: {Account.Code}"),
            Row(
                Amount.Render(ACL.MUI.T.Amount),
                Recipient.Render(ACL.MUI.T.Recipient),
                Button(Send2(ACL.MUI.T.Money),
                    ButtonType.Primary,
                    () => new(GetSendOfferCommand(Account.AccountID)),
                    !Amount.IsErroneous)),

            H3(AvailableTickets),
            TicketController.RenderAvailableTicketList(PersonTickets.AvailableTickets, id =>
                RenderSendTicketButton(PersonID, id[0])),

            H3(PendingTransfers),
            Fragment(Transfers.GetRelevantOffers(PersonID).Select(o => RenderOffer(PersonID, Account.AccountID, o))));
    }

    /// <summary>
    /// Null when the amount is invalid or no recipient account matches. The button then has no
    /// command to run.
    /// </summary>
    private ICommand? GetSendOfferCommand(AggregateID<Account> sender)
    {
        if (Amount.IsErroneous) return null;
        var recipient = GetRecipient();
        if (recipient == null) return null;
        return new RequestTransfer(AggregateID<Transfer>.Create(), new MoneyTransferInfo(sender, recipient.AccountID, Amount.Value));
    }

    private VNode? RenderSendTicketButton(AggregateID<Person> sender, TicketProjection.TicketEntry ticket)
    {
        // The per-ticket send button is only shown when a recipient account matches and the ticket
        // is not unlimited.
        var command = GetSendOfferCommand(sender, ticket);
        if (command == null) return null;
        return Button(
            Send,
            ButtonType.Primary,
            () => new(command));
    }

    private ICommand? GetSendOfferCommand(AggregateID<Person> sender, TicketProjection.TicketEntry ticket)
    {
        var recipient = Accounts[Recipient.Value];
        if (recipient == null) return null;
        if (ticket.Info is UnlimitedTicket) return null; //Unlimited tickets cannot be sent
        // Ticket transfers go from person to person. The recipient account is reduced to its
        // owner, and a non-person owner gives the default person ID.
        return new RequestTransfer(AggregateID<Transfer>.Create(), new TicketTransferInfo(sender, GetAccountOwner(recipient), ticket.TicketID));
    }

    private VNode? RenderOffer(AggregateID<Person> personID, AggregateID<Account> accountID, TransferProjection.TransferEntry entry)
    {
        // Money offers are matched by account and ticket offers by person. Offers involving
        // neither are not listed. Sender is checked first, so an offer sent to oneself shows as
        // sent.
        if (entry.TransferInfo is MoneyTransferInfo moneyTransferInfo)
        {
            if (moneyTransferInfo.Sender == accountID)
            {
                return RenderSentOffer(entry);
            }
            if (moneyTransferInfo.Recipient == accountID)
            {
                return RenderReceivedOffer(entry);
            }
            return null;
        }
        if (entry.TransferInfo is TicketTransferInfo ticketTransferInfo)
        {
            if (ticketTransferInfo.Sender == personID)
            {
                return RenderSentOffer(entry);
            }
            if (ticketTransferInfo.Recipient == personID)
            {
                return RenderReceivedOffer(entry);
            }
            return null;
        }
        return null;
    }

    private VNode? RenderSentOffer(TransferProjection.TransferEntry entry)
    {
        // The sender can only cancel. Decline and accept are offered only to the recipient.
        var cancelButton = Button(
            T.Cancel,
            ButtonType.NegativeButton,
            () => new CommandAction(new FinishTransfer(entry.TransferID, TransferFinishType.Canceled)));

        if (entry.TransferInfo is MoneyTransferInfo moneyTransferInfo)
        {
            // Sent amounts are shown negated, so sending 20 appears as -20.
            return Row(
                Styles.MultiTextRow & AlignItemsBaseline,
                Text($"{To_PERSON}:"),
                Text(GetAccountOwnerName(moneyTransferInfo.Recipient)),
                Text((-moneyTransferInfo.Amount).ToCurrencyString()),
                cancelButton);
        }
        if (entry.TransferInfo is TicketTransferInfo ticketTransferInfo)
        {
            var ticketEntry = Tickets[ticketTransferInfo.TicketID];
            return Row(
                Styles.MultiTextRow & AlignItemsBaseline,
                Text($"{To_PERSON}:"),
                Text(BC.ProjectionStore.Persons[ticketTransferInfo.Recipient]?.FirstNameLastName),
                TicketController.RenderTicketInfo(ticketEntry),
                cancelButton);
        }
        return null;
    }

    private VNode? RenderReceivedOffer(TransferProjection.TransferEntry entry)
    {
        var finishButtons = Fragment(
            Button(
                Decline,
                ButtonType.NegativeButton,
                () => new CommandAction(new FinishTransfer(entry.TransferID, TransferFinishType.Denied))),
            Button(
                Accept,
                ButtonType.Primary,
                () => new CommandAction(new FinishTransfer(entry.TransferID, TransferFinishType.Accepted))));

        if (entry.TransferInfo is MoneyTransferInfo moneyTransferInfo)
        {
            return Row(
                Styles.MultiTextRow & AlignItemsBaseline,
                Text($"{From}:"),
                Text(GetAccountOwnerName(moneyTransferInfo.Sender)),
                Text(moneyTransferInfo.Amount.ToCurrencyString()),
                finishButtons);
        }
        if (entry.TransferInfo is TicketTransferInfo ticketTransferInfo)
        {
            var ticketEntry = Tickets[ticketTransferInfo.TicketID];
            return Row(
                Styles.MultiTextRow & AlignItemsBaseline,
                Text($"{From}:"),
                Text(BC.ProjectionStore.Persons[ticketTransferInfo.Sender]?.FirstNameLastName),
                TicketController.RenderTicketInfo(ticketEntry),
                finishButtons);
        }
        return null;
    }

    /// <summary>
    /// Unknown accounts and accounts not owned by a person map to the default person ID.
    /// </summary>
    private static AggregateID<Person> GetAccountOwner(AccountProjection.AccountEntry? account)
            => (account?.Owner as PersonAccountOwner)?.PersonID ?? default;

    private static AggregateID<Person> GetAccountOwner(AggregateID<Account> accountID)
        => GetAccountOwner(Accounts[accountID]);

    private static string? GetAccountOwnerName(AggregateID<Account> accountID)
        => BC.ProjectionStore.Persons[GetAccountOwner(accountID)]?.FirstNameLastName;
}
