/*
 * Shows one imported customer as a set of tabs: a default history tab, tabs for creating a tandem
 * order or merging with an account, and a manual settle tab. Whether the account is settled is
 * read again from the account projection on each access, so tabs and balances follow the
 * projection without rebuilding the form. The two order forms are built once in the constructor
 * around the same customer, so what is entered in them is kept while switching tabs. Once the
 * account is settled, the order and settle tabs show the history view instead of their inputs.
 */
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.NUI;
using ACL.UI.React;
using static ACL.MUI.DOM;

namespace MainApp.Manifest.Controller.Backend.PersonView.JumpRunImport;

internal class JumpRunImportForm
{
    private readonly JRImport.Customer Customer;
    private readonly WebshopOrderForm WebshopOrderForm;
    private readonly ManifestOrderForm ManifestOrderForm;
    /// <summary>
    /// Holds the reason typed into the settle input between renders; it stays null until the user
    /// types something.
    /// </summary>
    private string? SettleReason;

    public JumpRunImportForm(JRImport.Customer customer)
    {
        Customer = customer;
        WebshopOrderForm = new(Customer);
        ManifestOrderForm = new(Customer);
    }

    /// <summary>
    /// This is not cached, so a settle command that reaches the projection changes every later
    /// render of this form.
    /// </summary>
    private bool IsSettled => Projection<BC.JumpRunAccount.JumpRunAccountProjection>.Instance.IsSettled(Customer.JumpRunNo);

    public VNode Render() =>
        TabComponent.Use([.. GetTabs()]);

    /// <summary>
    /// These are rebuilt on each call to Render, so the tab list follows the current settled state.
    /// </summary>
    private IEnumerable<TabComponent.TabItem> GetTabs()
    {
        yield return new
        (
            label: BC.Webshop.Translation.History,
            renderer: RenderCustomer,
            isDefault: true
        );

        // When settled, the tandem order tab is left out entirely, while the merge and settle tabs
        // stay and show the history view.
        if (!IsSettled)
        {
            yield return new
            (
                label: "_create tandem order",
                renderer: RenderSellWebshopTickets
            );
        }

        yield return new
        (
            label: "_merge with account",
            renderer: RenderSellManifestTickets
        );

        yield return new
        (
            label: "_settle manually",
            renderer: RenderSettleManually
        );
    }

    private VNode? RenderCustomer() =>
        RenderJRResult(Customer);

    /// <summary>
    /// Returns null for a null customer, so the tab renders nothing.
    /// </summary>
    private VNode? RenderJRResult(JRImport.Customer? c)
    {
        if (c is null) return null;
        return ScrollContainer
        (
            Row
            (
                Text(c.JumpRunNo.ToString(), Styles.FontMedium & Styles.W16 & Styles.TextRight & Styles.MR4),
                Div
                (
                    Text(c.FirstName, Styles.TextGray500 & Styles.W40),
                    Text(c.LastName, Styles.W40)
                ),
                Div
                (
                    Text(c.EMail, Styles.FontLight & Styles.W60),
                    Text(c.Phone, Styles.TextGray500 & Styles.FontLight & Styles.W32)
                ),
                Text(IsSettled ? "_settled" : c.TotalBalance.ToCurrencyString(), Styles.FontMedium & Styles.W28 & Styles.TextRight)
            ),
            Row
            (
                Div
                (
                    Styles.P2,
                    Text(c.Address, Styles.FontLight),
                    Text(c.City, Styles.FontLight & Styles.W24),
                    Text(c.ZIP, Styles.FontLight & Styles.W12),
                    Text(c.State, Styles.FontLight & Styles.W20)
                ),
                RenderCustomerDetail(c)
            )
        );
    }

    /// <summary>
    /// The projection lookup can return null, and the settled row is shown only when the account is
    /// settled and that lookup found data.
    /// </summary>
    private VNode? RenderCustomerDetail(JRImport.Customer c)
    {
        var data = Projection<BC.JumpRunAccount.JumpRunAccountProjection>.Instance[c.JumpRunNo];
        // The link to the order appears only when RelatedOrderID is not its default value. The
        // daily summaries follow the settled row either way.
        return Div
        (
            Styles.P2,
            IsSettled && data is not null
            ? Row
            (
                Text(data.SettledOn.ToShortDateString(), Styles.TextGray500 & Styles.W32 & Styles.MR4 & Styles.TextRight),
                Text("_settled", Styles.FontMedium & Styles.W28 & Styles.MR4 & Styles.TextRight),
                Div(Styles.W24 & Styles.MR4), // spacer
                Text(data.SettleReason, Styles.TextSm),
                data.RelatedOrderID == default
                ? null
                : Text("_go to order", Styles.TextSm & Styles.FontBold & Styles.ML2 & Styles.CursorPointer, () => Session.Instance.BackendController.GoToTandemBooking(data.RelatedOrderID, default))
            ) : null,
            Fragment(c.Days.Select(RenderDay))
        );
    }

    private VNode RenderDay(JRImport.DailySummary s) =>
        Row
        (
            Styles.MB2,
            Text(s.Date.ToShortDateString(), Styles.TextGray500 & Styles.W32 & Styles.MR4 & Styles.TextRight),
            Text(s.Balance.ToCurrencyString(), Styles.FontMedium & Styles.W28 & Styles.MR4 & Styles.TextRight),
            Div
            (
                Styles.TextSm,
                s.Details.Select(RenderDetailEntry)
            )
        );

    /// <summary>
    /// A zero amount renders as empty text. For an invoice with an empty Load, Trim removes the
    /// leading space left by the interpolation. Entries that are neither invoice nor payment show
    /// only their amount.
    /// </summary>
    private VNode RenderDetailEntry(JRImport.ITimestamped e) =>
        Row
        (
            Text(e.MoneyValue is not 0 ? e.MoneyValue.ToCurrencyString() : null, Styles.FontLight & Styles.MR4 & Styles.W24 & Styles.TextRight),
            e switch
            {
                JRImport.Invoice i => Fragment(Text(i.ItemName, Styles.MR2), Text($"{i.Load} {i.Comment}".Trim(), Styles.TextGray500)),
                JRImport.Payment r => Fragment(Text(r.Type.ToString(), Styles.MR2), Text(r.Comment, Styles.TextGray500)),
                _ => null
            }
        );

    /// <summary>
    /// The settled check is repeated here because this tab can already be open when the account
    /// becomes settled.
    /// </summary>
    private VNode? RenderSellWebshopTickets() =>
        IsSettled
        ? RenderCustomer()
        : WebshopOrderForm.Render();

    private VNode? RenderSellManifestTickets() =>
        IsSettled
        ? RenderCustomer()
        : ManifestOrderForm.Render();

    /// <summary>
    /// The button builds a settle command with a newly created aggregate ID, the customer's number
    /// and the typed reason.
    /// </summary>
    private VNode? RenderSettleManually() =>
        IsSettled
        ? RenderCustomer()
        : Row
        (
            InputField("_settle reason", SettleReason, s => SettleReason = s),
            Button
            (
                text: "_settle",
                type: ButtonType.Secondary,
                func: () => new(new BC.JumpRunAccount.Command.SettleJumpRunAccount(AggregateID<BC.JumpRunAccount.JumpRunAccount>.Create(), Customer.JumpRunNo, SettleReason!))
            )
        );
}
