/*
 * Builds a backend checkout screen for tandem flight orders: a filter header, a paged list of
 * order cards and a payment panel for the chosen card. Render and RenderHeader read the shared
 * filter fields and Query on each call, and GetMatchingLoadEntries turns them into
 * OrderLoadInfoGroup wrappers, each holding an order entry looked up from OrderProjection.
 * Clicking a card or calling SetOrder stores a PaymentForm in CurrentPaymentForm, and
 * RenderPayment shows it until its close button sets the field back to null. Each PaymentForm
 * receives ResetForm so it can be rebuilt for the same group.
 */
using ACL.CSS;
using ACL.ES;
using ACL.MUI;
using static ACL.MUI.DOM;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.Sys;
using ACL.UI.Manager;
using ACL.UI.React;
using BC;
using BC.Billing.Order;
using BC.Location;
using BC.Manifest.LoadSheet;
using BC.Manifest.Ticket;
using BC.OrderItems;
using BC.Webshop;
using static ACL.MUI.DOM;
using static ACL.NUI.Styles;
using static ACL.Sys.InternationalString;
using OrderLoadInfoGroup = MainApp.Webshop.Controller.Backend.TandemCheckout.OrderLoadInfoGroup;

namespace MainApp.Webshop.Controller.Backend;

public class TandemCheckout
{
    /// <summary>
    /// Number of result cards shown. It starts at 10 and moves in steps of CountStep through the
    /// Show more and Show less buttons.
    /// </summary>
    private int MaxCount                  = CountStep;
    private const int CountStep           = 10;
    private SearchQuery Query             = SearchQuery.Empty;
    /// <summary>
    /// Null while no order is open, and RenderPayment draws nothing then.
    /// </summary>
    private PaymentForm? CurrentPaymentForm;
    
    private readonly LocationSelectionModule Locations = new(ScheduleType.TandemFlight, null, null);
    private readonly DateEditField Date                = new(() => Time.Today);
    private readonly BoolEditField ShowDateFilter      = new(() => false);
    private readonly BoolEditField ShowPaidOrders      = new(() => false);
    private readonly BoolEditField ShowSubmittedOrders = new(() => false);


    
    public void SetOrder(AggregateID<Order> orderID, AggregateID<OrderItem> orderItemID)
    {
        PaymentForm form = new(new OrderLoadInfoGroup(orderID), ResetForm);
        // The item is preselected only on this form. ResetForm builds a fresh form without calling
        // SelectOrderItem, so a reset drops this selection.
        form.SelectOrderItem(orderItemID);
        CurrentPaymentForm = form;
    }

    public VNode Render()
        => Row(
            Styles.H100 & PB2,
            RenderResults(),
            RenderPayment()
        );

    public VNode RenderHeader()
        => Row(ItemsBaseline & MB2,
            SearchInput(
                Tr.Search,
                Query.Query,
                s => Query = s
            ).WithNotify(),
            Locations.Render(showFilter: false),
            
            ShowDateFilter.Render(T("Show date filter", "Datumsfilter anzeigen")),
            ShowDateFilter.Value ? Date.Render(Tr.Date) : null,

            ShowPaidOrders.Render(T("Show paid orders", "Bezahlte Bestellung anzeigen")),
            ShowSubmittedOrders.Render(T("Show orders", "Bestellung einblenden"))
            );

    private VNode? RenderResults()
    {
        IEnumerable<OrderLoadInfoGroup>? matchingEntries = GetMatchingLoadEntries();
        if (matchingEntries == null) return null;

        // hasMore controls the Show more button. Show less appears only above one step, so these
        // buttons never take MaxCount below 10. Example: 10, then Show more gives 20 with both
        // buttons, then Show less returns to 10 and hides Show less.
        VNode[] nodes = matchingEntries.Select(RenderResult).ToArray(MaxCount, out bool hasMore);
        return ScrollContainer(
            DOM.Text(Tr.Tandems, SearchController.SearchStyles.SearchResultTitle & ML2),
            Col(
                WrappingRow(SearchController.SearchStyles.SearchResultWrapper, nodes),
                Row(
                    !hasMore ? null : Button(Tr.ShowMore, (ButtonType)CountStep, () => MaxCount += CountStep, true),
                    MaxCount <= CountStep ? null : Button(Tr.ShowLess, (ButtonType)CountStep, () => MaxCount -= CountStep, true)
                )
            )
        )
        .AndStyle(BasicStyles.CardChild & MaxWLg & WFull & P4 & MX2);
    }

    public static VNode? GreenCheckIcon(AggregateID<OrderItem> orderItemID)
    {
        OrderItemEntry? orderItemEntry = Projection<OrderProjection>.Instance[orderItemID];
        if (orderItemEntry == null) return null;

        // Shows a red dollar sign until the item is paid fully, then a green check. Shows no icon
        // when the projection has no entry for the item.
        return  !orderItemEntry.IsPaidFully ? Icon("fas fa-dollar-sign", TextRed600, Solid: true) :
                Icon("fas fa-check"           , TextGreen700       , Solid: true);
    }
    /// <summary>
    /// Shows a jet icon only once the tandem ticket has a UsedOn value. Returns null when there is
    /// no ticket entry.
    /// </summary>
    public static VNode? AirplaneIcon(AggregateID<OrderItem> orderItemID)
        => Projection<TandemTicketProjection>.Instance[orderItemID]?.Ticket.UsedOn != null ? Icon("fas fa-fighter-jet", TextGreen700, Solid: true) : null;

    public static string? GetContactString(OrderItem orderItem, OrderEntry? order) 
        => GetContactString((orderItem as ISingleContactItem)?.Contact, order?.Order.Contact);

    public static string? GetContactString(ContactInfo? itemContact, ContactInfo? orderContact)
    {
        ContactInfo? contact = itemContact;
        // Falls back to the order contact when the item has no contact or both of its names are
        // empty.
        if (contact == null || string.IsNullOrEmpty(contact.FirstName) && string.IsNullOrEmpty(contact.LastName)) contact = orderContact;
        // Concatenation turns null names into empty text, so the result is never null. Trim
        // removes the lone space: first name "A" alone gives "A", and no contact gives an empty
        // string.
        return (contact?.FirstName + " " + contact?.LastName).Trim();
    }
    
    private VNode RenderResult(OrderLoadInfoGroup grouping)
    {
        // The card title uses a default contact in the session language when the order entry is
        // missing.
        ContactInfo contact = grouping.OrderEntry?.Order.Contact ?? ContactInfo.Default(Session.Instance.Language);
        string fullName = contact.FirstName + " " + contact.LastName;

        Style style = BasicStyles.SelectableCardSubChild & MaxWMd & WFull & ML4 & MR4 & CursorPointer & P2;
        
        // Clicking anywhere on the card replaces any open payment form with a new one for this
        // group.
        return Div(style, () => CurrentPaymentForm = new PaymentForm(grouping, ResetForm),
            Text(fullName, TextLg),
            Fragment(grouping.Items.Select(item => {
                AggregateID<OrderItem> orderItemID = item.OrderItemID;

                // Items that carry no value show 0.
                decimal amount = (item as IValueOrderItem)?.ValueInfo.Amount.GrossAmount ?? decimal.Zero;

                string name = GetContactString(item, grouping.OrderEntry)!;
                
                return Col(BasicStyles.CardChild & W96,
                           Row(ItemsBaseline,
                               Text(name, MRAuto & W72),
                               Text(amount.ToCurrencyString()),
                               GreenCheckIcon(item.OrderItemID)
                               ),
                           Row(ItemsBaseline,
                               Text(item.Text, Truncate & WFull),
                               AirplaneIcon(orderItemID)?.AndStyle(MLAuto)
                               ));
            })),
            Text($"{ACL.MUI.T.Total}: {grouping.OrderEntry?.PaidAmount.ToCurrencyString()} / {grouping.OrderEntry?.TotalAmount.GrossAmount.ToCurrencyString()}", 
                TandemCheckoutStyles.TotalPrice)
            );
    }
    
    private void ResetForm()
    {
        // Does nothing once the form has been closed. Otherwise it rebuilds the form for the same
        // group and passes itself again, so later resets keep working.
        if (CurrentPaymentForm != null)
            CurrentPaymentForm = new PaymentForm(CurrentPaymentForm.OrderLoadInfoGroup, ResetForm);
    }
    
    private IEnumerable<OrderLoadInfoGroup>? GetMatchingLoadEntries()
    {
        OrderLoadInfoGroup[]? orders = [];
        // Empty queries and queries under three characters list orders for one day. Example: "ab"
        // lists, while "abc" searches across all days.
        if (string.IsNullOrEmpty(Query.Query) || Query.Query.Length < 3)
        {
            DateOnly date = !ShowDateFilter.Value ? Time.Today : Date.Value;
            // Optionally adds that day's non-canceled orders that have at least one item whose
            // InitialPointOfSale is not Trader.
            AggregateID<Order>[] submittedOrders = ShowSubmittedOrders.Value
                ? Projection<OrderProjection>.Instance[date].Select(entry => entry.GetOrderEntry())
                    .Distinct()
                    .WhereNotNull()
                    .Where(entry => !entry.IsCanceled && entry.OrderItems.Any(i => i.InitialPointOfSale != PointOfSale.Trader))
                    .Select(entry => entry.OrderID).ToArray<AggregateID<Order>>()
                : [];

            // Distinct after Concat keeps an order that is both scheduled and submitted to one
            // card.
            orders = Locations.SelectedTandemLocations
                .SelectMany<TandemLocationEntry, AggregateID<Order>>(l => (l[date]?.ScheduledOrderItems
                        .Select(s => s.Info.OrderID)).EmptyIfNull())
                .Concat(submittedOrders).Distinct()
                .Select(s => new OrderLoadInfoGroup(s)).Where(IsShown).ToArray();
            
            // A missing order entry makes null > 0 false, so that order is hidden unless paid
            // orders are shown.
            bool IsShown(OrderLoadInfoGroup o)
                => ShowPaidOrders.Value || o.OrderEntry?.UnpaidAmount > 0;
        }
        else
        {
            // This branch applies no paid filter. With ShowSubmittedOrders on, it covers every
            // non-canceled order instead of the selected locations.
            IEnumerable<AggregateID<Order>> allOrderIDs = ShowSubmittedOrders.Value ?
                Projection<OrderProjection>.Instance.Where(s => !s.IsCanceled).Select(o => o.OrderID) :
                Locations.SelectedTandemLocations.SelectMany(l => l.GetAllDays().SelectMany(t => t.ScheduledOrderItems.Select(s => s.Info.OrderID)));

            orders = allOrderIDs.Distinct().Select(s => new OrderLoadInfoGroup(s))
                .Where(lig => Query.Matches(lig.OrderEntry)).ToArray();
        }

        return orders ?? [];
    }

    private VNode? RenderPayment()
    {
        if (CurrentPaymentForm == null) return null;
        
        Style paymentWrapper = BasicStyles.CardChild & P2 & HFit;
        // The header shows the paid amount over the gross total. The close button clears
        // CurrentPaymentForm, which removes this panel.
        return Col(paymentWrapper,
            Row(
                H3(Tr.Payment, PR2),
                H3($"{CurrentPaymentForm.OrderEntry?.PaidAmount.ToCurrencyString()} / " +
                    $"{CurrentPaymentForm.OrderEntry?.TotalAmount.GrossAmount.ToCurrencyString()}"),
                IconButton(DOM.IconButtonType.Close, () => CurrentPaymentForm = null, TandemCheckoutStyles.DeleteButton)
            ),
            CurrentPaymentForm.Render()
        );
    }
    
    public class OrderLoadInfoGroup
    {
        public OrderEntry? OrderEntry { get; }
        
        /// <summary>
        /// Empty when the order entry is missing. OfType drops entries that have no OrderItem.
        /// </summary>
        public IEnumerable<OrderItem> Items => OrderEntry?.OrderItems.Select(s => s.OrderItem).OfType<OrderItem>() 
                                               ?? [];
        
        readonly Dictionary<AggregateID<OrderItem>, LoadSheetEntry> _ManifestInfos = new();

        /// <summary>
        /// The order entry is looked up once, when the group is built.
        /// </summary>
        public OrderLoadInfoGroup(AggregateID<Order> orderID)
            => OrderEntry = Projection<OrderProjection>.Instance[orderID];
    }

    public class TandemCheckoutStyles 
    {
        public static Style DeleteButton;
        public static Style SelectionPlaceholder;
        public static Style TotalPrice;
        public static Style DepositContainer;
        public static Style AmountsContainer;
    
        /// <summary>
        /// Runs before any static style field is first used, so DOM.RegisterStyles is called for
        /// this type before the styles are read.
        /// </summary>
        static TandemCheckoutStyles()
        {
            DOM.RegisterStyles<TandemCheckoutStyles>();
        }

        public Rule[] Rules => RuleSet(
            Def(DepositContainer,
                MarginTop("1rem"),
                MarginBottom("1rem")
            ),
            Def(AmountsContainer,
                MarginTop("2rem"),
                MarginBottom("1rem")
            ),
            Def(SelectionPlaceholder,
                Width("2.7rem")
            ),
            Def(TotalPrice,
                MarginLeft("auto"),
                Width("fit-content")
            ),
            Def(DeleteButton,
                MarginLeft("auto"),
                Height("fit-content")
            )
        );
    }    
}
