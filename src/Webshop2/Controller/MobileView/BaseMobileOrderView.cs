/*
 * Mobile order browser: lists the most recent orders matching a search query, newest first, and
 * opens a MobileOrderForm in place of the list when a row is tapped. The form edits the order's
 * items through a SelfschedulingModule; its buttons remove, unschedule or reschedule the selected
 * items. Apply then collects all resulting changes into one BatchCommand. The view's state is just
 * the open form and the current search query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.Location;
using BC.Location.Command;
using BC.Products;
using BC.Webshop;
using MainApp.Webshop.Controller.CustomFrontends.SelfScheduling;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using static ACL.MUI.DOM;
using ACL.MUI.Form;
using ACL.Net;
using ACL.Sys;
using ACL.UI.React;

namespace MainApp.Webshop2.Controller.MobileView;

internal class BaseMobileOrderView
{
    /// <summary>
    /// While set, this form is rendered instead of the list; its close callback clears it again.
    /// </summary>
    protected BaseMobileOrderView.MobileOrderForm? CurrentOrderForm;

    public VNode Render()
    {
        return CurrentOrderForm?.Render(() => CurrentOrderForm = null) ?? RenderOverview();
    }

    private VNode RenderOverview()
    {
        // Filters by SearchQuery, sorts by Submitted descending and keeps the first
        // displayedQuantity (10) orders.
        return DOM.Div(MobileViewStyles.OuterContainer, DOM.Fragment(
            from entry in Projection<OrderProjection>.Instance
                .Where(entry => SearchQuery.Matches(entry))
                .OrderByDescending(entry => entry.Submitted)
                .Take(displayedQuantity)
            select RenderEntry(entry)));
    }

    protected virtual VNode RenderEntry(OrderEntry entry)
    {
        OrderContactInfo contact = entry.Order.Contact;
        // Tapping the row opens the order form. The right side shows paid amount over gross total.
        return DOM.Row(MobileViewStyles.OrderEntry,
            () => CurrentOrderForm = new MobileOrderForm(entry), (contact.FirstName + " " + contact.LastName).Text(), (entry.PaidAmount.ToCurrencyString() + " / " + entry.TotalAmount.GrossAmount.ToCurrencyString()).Text(
                BasicStyles.FloatRight));
    }

    /// <summary>
    /// Each keystroke replaces SearchQuery via its string conversion, and the next render filters
    /// with it.
    /// </summary>
    public VNode RenderHeader() => DOM.SearchInput(Translation.Search, SearchQuery.Query,
        (Action<string>)(s => SearchQuery = (SearchQuery)s), BasicStyles.W10C);

    protected SearchQuery SearchQuery = SearchQuery.Empty;
    private int displayedQuantity = 10;

    protected class MobileOrderForm : Form<OrderEntry>
    {
        private readonly SelfschedulingModule State;
        private ScheduleForm? SchedulingForm;

        public MobileOrderForm(OrderEntry entry) : base(entry)
        {
            // The module is keyed by the order's first item ID, or the default ID when the order
            // has no items.
            State = new(entry.OrderItems.FirstOrDefault()?.OrderItem.OrderItemID ?? default, SelfSchedulingType.ChangeAppointment);
            RegisterForms([State]);
        }

        public virtual VNode? Render(Action close)
        {
            // The total shown is the sum of OriginalAmount over items still in the module. For
            // example, paid 100 with items of 60 and 80 left shows 100 / 140.
            decimal originalTotal = State.OrderItems.Sum(s => s.OriginalAmount);
            string text = base.Entry.PaidAmount.ToCurrencyString() + " / " + originalTotal.ToCurrencyString();
            IEnumerable<OrderItemEntryForm> orderItemEntryForms = from form in State.OrderItems
                where form.IsSelected
                select form;
            // An open ScheduleForm replaces this form until it closes. The remove, unschedule and
            // reschedule buttons appear only when an item is selected, and Apply appears only when
            // HasChanged.
            return SchedulingForm?.Render(() => SchedulingForm = null) ?? DOM.Div(MobileViewStyles.OrderForm,DOM.Row(BasicStyles.AlignItemsBaseline & BasicStyles.W100,
                DOM.H4(Translation.Order),
                DOM.IconButton(IconButtonType.Close, close, BasicStyles.FloatRight)), DOM.Fragment(from form in State.OrderItems
                select form.Render(State)), text.Text(BasicStyles.FloatRight),
                DOM.WrappingRow(!orderItemEntryForms.Any() ? null : DOM.Fragment(DOM.Button(Translation.Remove, ButtonType.Primary, RemoveOrderItems,
                     true, Size.Small),DOM.Button(Translation.Unschedule, ButtonType.Primary, ResetDates, true, Size.Small), DOM.Button(Translation.ScheduleChange, ButtonType.Primary,
                     () => SchedulingForm = new ScheduleForm(this.State), true, Size.Small)) ,HasChanged ? DOM.Button(Translation.Apply, ButtonType.Primary, Apply, true, Size.Small) : null));
        }

        protected virtual CommandAction? Apply()
        {
            // Returns null on errors, so no command is sent.
            if (HasErrors) return null;

            // Commands go in this order: item commands, then scheduling commands, then
            // cancellations.
            List<ICommand> list = [];
            IEnumerable<ICommand> orderItemCommands = State.ValidOrderItems.SelectMany(vo => vo.GetCommands());
            list.AddRange(orderItemCommands);
            // One ScheduleOrderItems per location. For example, three scheduled items at two
            // locations give two commands.
            IEnumerable<ScheduleOrderItems> scheduleCommands = from locationGroup in State.ValidOrderItems.Select(item => item.GetScheduledOrderItem()).WhereNotNull()
                .GroupBy(s => s.LocationID)
                
                select new ScheduleOrderItems(locationGroup.Key, locationGroup.ToArray());
            list.AddRange(scheduleCommands);
            AggregateID<OrderItem>[] orderItemIDs = State.OrderItems.Select(s => s.Entry.OrderItem.OrderItemID).ToArray();
            // Items in the original order that are no longer in the module, such as those removed
            // with the remove button, get a cancellation request each.
            IEnumerable<OrderItemEntry> entriesToRemove = from item in base.Entry.OrderItems
                                                          where !orderItemIDs.Contains(item.OrderItem.OrderItemID)
                                                          select item;
            IEnumerable<RequestOrderItemCancellation> cancellationCommands = from item in entriesToRemove
                                                                    select new RequestOrderItemCancellation(base.Entry.OrderID, item.OrderItem.OrderItemID);
            list.AddRange(cancellationCommands);

            return new CommandAction(new BatchCommand(list.ToArray()));
        }

        private void RemoveOrderItems()
        {
            foreach (ValidTandemOrderItemForm selected in State.Selection)
            {
                State.OrderItems.Remove(selected);
            }
        }

        private void ResetDates()
        {
            // Only TandemOrderItemForm selections are cleared; date and time go back to their
            // default values.
            foreach (var tandemOrderItemForm in State.Selection.OfType<TandemOrderItemForm>())
            {
                tandemOrderItemForm.Date.Value = default;
                tandemOrderItemForm.Time.Value = default;
            }
        }
    }
}
