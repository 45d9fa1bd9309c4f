namespace MainApp.Manifest.Controller.Backend;

using BC.Billing.Account;
using BC.Billing.Order;
using BC.OrderItems;
using BC.Person;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.Sys;
using static MainApp.Manifest.Controller.Backend.CheckoutController;
using static ACL.MUI.DOM;
using static BC.Tr;
using ACL.UI.React;

class AccountBalanceController : MainApp.Billing.Controller.BaseAccountBalanceController
{
    private AccountBalanceTransferController.TransferForm? CurrentTransfer;

    public AccountBalanceController(IAccountOwner accountOwner, MainApp.Billing.Controller.IDateFilter filter, MainApp.Billing.Controller.CashRegisterModule cashRegisterModule) : base(accountOwner, filter, cashRegisterModule)
    {
    }

    protected override OrderInfo? GetOrderInfo()
    {
        // Only person owners get order info. For any other owner kind this returns null.
        if (this.AccountOwner is not PersonAccountOwner personOwner) return null;
        var contactInfo = GetContactInfo(personOwner.PersonID);
        return new OrderInfo(contactInfo, new RegisteredPersonExtraOrderInfo(personOwner.PersonID));
    }

    protected override VNode? RenderTransferButton()
    {
        return Div(
                Button(
                        Transfer_VERB,
                        ButtonType.NegativeButton, () =>
                        {
                            CurrentTransfer = new();
                            // Fills in this owner's account as sender. If the owner has no
                            // account, the default ID is used, and the form's account check
                            // reports it as an error.
                            CurrentTransfer.Sender.Value = Projection<AccountProjection>.Instance[AccountOwner]?.AccountID ?? default;
                        }),

                Modal(
                        CurrentTransfer != null,
                        Transfer_VERB,
                        () => CurrentTransfer?.Render(),
                        (CurrentTransfer?.RenderButtons(() => CurrentTransfer = null)).EmptyIfNull().ToArray(),
                        string.Join(", ", (CurrentTransfer?.Errors).EmptyIfNull()))
        );
    }
}
