/*
 * Backend screen for writing a manual email or SMS and sending it to the customers behind selected
 * tandem ticket order items. The left pane has two views. The unscheduled view lists orders whose
 * tandem tickets have no appointment yet. The appointment view shows one day's timeslots for the
 * selected locations. Both views write item IDs into one shared selection set. The nested form
 * reads that set through a callback when Send is clicked and turns it into a single batch command.
 * The batch can save an edited template copy, reschedule items, change allowed locations, and send
 * emails and SMS. The header picks or creates the template that the form edits, and switching
 * views clears the selection and resets the form's view-specific options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Form;
using ACL.Net;
using ACL.Sys;
using ACL.UI.React;
using BC;
using BC.Billing.Order;
using BC.Location;
using BC.Location.Command;
using BC.Message.HeaderFooter;
using BC.Message.Template;
using BC.OrderItems;
using BC.Webshop;
using BC.Webshop.Config;
using BC.Webshop.EmailManualTemplate;
using BC.Webshop.EmailManualTemplate.Command;
using BC.Webshop.Email;
using BC.Webshop.Email.Command;
using BC.Webshop.Sms;
using BC.Webshop.Sms.Command;
using MainApp.Webshop.Controller.Backend.Orchestrator;
using static ACL.MUI.DOM;
using ACL.UI.Manager;

using static BC.Webshop.Translation;
using System.Xml.Linq;
using BC.Billing;
using AngleSharp.Text;
using ACL.MQ;


namespace MainApp.Webshop.Controller.Backend;

/// <summary>
/// Holds all view state for one screen instance. Render, RenderHeader and RenderLegend are separate
/// entry points that read and write the same fields.
/// </summary>
public class EmailSmsController
{

    /// <summary>
    /// Pairs an order with only those of its items that passed the unscheduled filter, so selection
    /// and display work on that subset rather than on every item of the order.
    /// </summary>
    private record UIOrder(OrderEntry OrderEntry, OrderItemEntry[] OrderItems)
    {
        /// <summary>
        /// Lazily projects the kept items to their IDs, so each enumeration walks the array again.
        /// </summary>
        public IEnumerable<AggregateID<OrderItem>> OrderItemIDs => OrderItems.Select(o => o.OrderItem.OrderItemID);
        
        /// <summary>
        /// Computed once when the record is built: the newest location change time across the kept
        /// items. An item without a location projection contributes default. DefaultIfEmpty makes
        /// Max return default for an empty array instead of throwing.
        /// </summary>
        public DateTimeOffset LastAppointmentChange { get; } =
            OrderItems
                .Select(entry => Projection<LocationProjection>.Instance[entry.OrderItem.OrderItemID]?.LastChangeTimeStamp ?? default)
                .DefaultIfEmpty()
                .Max();
    }

    /// <summary>
    /// Search text for the unscheduled view; the input field replaces the whole query on each
    /// change.
    /// </summary>
    private SearchQuery Query = SearchQuery.Empty;

    /// <summary>
    /// Day shown in the appointment view; it starts at today and is moved by the previous/next
    /// buttons.
    /// </summary>
    private readonly ACL.MUI.Form.DateEditField Date = new(() => ACL.Sys.Time.Today);
    /// <summary>
    /// Location filter used by both views and rendered in the header; the unscheduled view keeps an
    /// item only if one of its allowed locations is selected here.
    /// </summary>
    private readonly LocationSelectionModule Locations = new(ScheduleType.Tandem);
    /// <summary>
    /// Selection is kept per order item, not per order. Being a set, adding an ID twice or removing
    /// an absent one changes nothing. It is cleared on a view switch and after a successful send.
    /// </summary>
    private readonly HashSet<AggregateID<OrderItem>> SelectedOrderItems = [];

    /// <summary>
    /// Null means no template is open and the form column is not rendered.
    /// </summary>
    private EmailSmsForm? CurrentEmailSmsForm = null;

    private RenderMode RenderMode = RenderMode.Unscheduled;

    /// <summary>
    /// Kept as the opposite of SortByOrderDate by both sort checkboxes; only SortByOrderDate is
    /// read when sorting.
    /// </summary>
    private bool SortByLastAppointmentChangedDate = false;
    private bool SortByOrderDate = true;
    /// <summary>
    /// Page size of the unscheduled list; Show more and Show less change QuantityDisplayed by this
    /// step.
    /// </summary>
    private const int QuantityChangeStep = 25;
    private int QuantityDisplayed = QuantityChangeStep;

    /// <summary>
    /// Set to an order entry just before navigating to its tandem booking. The next Render passes
    /// it to SetFocusTo; it is the same object the order row uses as its key.
    /// </summary>
    private object? JumpBackToOrder = null;

    public EmailSmsController()
    {

    }

    /// <summary>
    /// The selection is dropped so IDs picked in one view do not stay selected, unseen, in the
    /// other. The open form also clears its location and mode-specific options.
    /// </summary>
    private void SetRenderMode(RenderMode renderMode)
    {
        SelectedOrderItems.Clear();
        this.RenderMode = renderMode;
        CurrentEmailSmsForm?.ResetWhenModeChanges();
    }

    public VNode Render()
    {
        // Used once only: cleared right after focusing, so later renders do not pull focus back to
        // that order.
        if (JumpBackToOrder != null)
        {
            UIContext.SetFocusTo(JumpBackToOrder, FocusFlags.Disabled);
            JumpBackToOrder = null;
        }

        // The form receives callbacks rather than state. These are a getter for the current
        // selection and a reload that replaces the form with a fresh one built from a projection
        // entry, remembering the old template ID. There is also a close that drops the form, a
        // mode getter, and the selection's Clear to run after a successful send.
        return Row(Styles.H100, [
            RenderMode == RenderMode.Appointment ? RenderTandemDay() : RenderUnscheduled(),
            CurrentEmailSmsForm == null ? null : Col(EmailSmsStyles.EmailSmsFormColumn, [
                CurrentEmailSmsForm?.Render(() => SelectedOrderItems, (id, oldID) => CurrentEmailSmsForm = new EmailSmsForm(Projection<BC.Webshop.EmailManualTemplate.EmailManualTemplateProjection>.Instance[id], oldID), () => CurrentEmailSmsForm = null, () => RenderMode, SelectedOrderItems.Clear)
            ])
        ]);
    }

    /// <summary>
    /// The template picker shows the open template's title, or a placeholder when there is none.
    /// Shadow templates are left out of its list, and picking an entry opens a form with no
    /// original ID. New template opens a form on an entry with default IDs, empty title and body
    /// texts, and UseSmsText false.
    /// </summary>
    public VNode RenderHeader()
    {
        return Row(Orchestrator.PrintStyles.DateRow, [
            RenderModeSwitch(),
            RenderDateNavigation(),
            Locations.Render(),
            DropdownPickerComponent<EmailManualTemplateProjection.EmailManualTemplateEntry>.Use(
                string.IsNullOrEmpty((string)CurrentEmailSmsForm?.Entry.EmailTemplate.Title) ? OpenTemplate : (string)CurrentEmailSmsForm?.Entry.EmailTemplate.Title,
                Projection<EmailManualTemplateProjection>.Instance.Where(t => !t.IsShadowTemplate),
                entry => Text(entry.EmailTemplate.Title.GetValue(Application.Instance.DefaultLanguage)),
                entry => CurrentEmailSmsForm = new EmailSmsForm(entry, default)),
            Button(NewTemplate, ButtonType.Default, () => CurrentEmailSmsForm = new EmailSmsForm(
                new EmailManualTemplateProjection.EmailManualTemplateEntry(
                    default,
                    new EmailTemplate(
                        default,
                        LocalizableString.T(""),
                        LocalizableString.T(""),
                        new LocalizableString((IEnumerable<LocalizableString.LocalizedString>)LocalizableString.T("")),
                        false),
                    default,
                    false),
                default))
        ]);
    }

    /// <summary>
    /// Returns null outside the appointment view so no legend is drawn. The first item shows the
    /// configured default altitude formatted in its unit; the second marks every other altitude.
    /// </summary>
    public VNode RenderLegend()
    {
        if (RenderMode != RenderMode.Appointment) return null;

        var config = Projection<ConfigProjection>.Instance.GeneralConfig;

        return Row(ACL.NUI.Styles.GapX4 & ACL.NUI.Styles.P2, [
            RenderLegendItem(Orchestrator.TandemStyles.DefaultAltitude, $"{config.DefaultAltitudeWithUnit.ToString(config.DefaultAltitudeUnit)} {UnitTranslations.I(config.DefaultAltitudeUnit)}"),
            RenderLegendItem(Orchestrator.TandemStyles.OtherAltitude, InternationalString.T("Other Altitude", "Andere Höhe"))
        ]);
    }

    /// <summary>
    /// Only the appointment view is tied to a day. Each button moves Date by exactly one day, for
    /// example from the 10th to the 9th or the 11th.
    /// </summary>
    private VNode RenderDateNavigation()
    {
        if (RenderMode != RenderMode.Appointment) return null;

        return Fragment([
            Button(PreviousDayWithSymbol, ButtonType.Default, () => Date.Value = Date.Value.AddDays(-1)),
            Date.Render(Translation.Date, BasicStyles.W11C),
            Button(NextDayWithSymbol, ButtonType.Default, () => Date.Value = Date.Value.AddDays(1))
        ]);
    }

    /// <summary>
    /// Two icon buttons. The one matching the current mode gets the Selected marker, and clicking
    /// either goes through SetRenderMode so the selection is cleared.
    /// </summary>
    private VNode RenderModeSwitch() => Row([
        Div(Orchestrator.OrderStyles.IconButton & Orchestrator.OrderStyles.Left & (RenderMode != RenderMode.Unscheduled ? null : MarkerStyles.Selected), () => SetRenderMode(RenderMode.Unscheduled), [
            Icon("far fa-list-alt", null, null, true)
        ]),
        Div(Orchestrator.OrderStyles.IconButton & Orchestrator.OrderStyles.Right & (RenderMode != RenderMode.Appointment ? null : MarkerStyles.Selected), () => SetRenderMode(RenderMode.Appointment), [
            Icon("far fa-calendar-alt", null, null, true)
        ])
    ]);

    /// <summary>
    /// Shared helper that draws a coloured circle in the given style next to a text.
    /// </summary>
    internal static VNode RenderLegendItem(Style style, string text) => Row(ACL.NUI.Styles.ItemsCenter & ACL.NUI.Styles.GapX2, [
        Div(Orchestrator.TandemStyles.Circle & style),
        Text(text)
    ]);

    /// <summary>
    /// All over an empty sequence returns true, so a select-all box over nothing to select shows as
    /// checked.
    /// </summary>
    private bool Selected(IEnumerable<AggregateID<OrderItem>> orderItemIDs) => orderItemIDs.All(SelectedOrderItems.Contains);

    /// <summary>
    /// Routes a checkbox toggle to adding or removing every given ID, so a group checkbox affects
    /// all of its items at once.
    /// </summary>
    private void SetState(bool state, IEnumerable<AggregateID<OrderItem>> orderItemIDs)
    {
        if (state) Select(orderItemIDs);
        else Deselect(orderItemIDs);
    }

    private void Select(IEnumerable<AggregateID<OrderItem>> orderItemIDs)
    {
        foreach (var id in orderItemIDs) SelectedOrderItems.Add(id);
    }

    private void Deselect(IEnumerable<AggregateID<OrderItem>> orderItemIDs)
    {
        foreach (var id in orderItemIDs) SelectedOrderItems.Remove(id);
    }

    /// <summary>
    /// A null slot list is treated as empty. orderItemIDs is lazy, so the select-all box reads the
    /// items of the current slots each time it is evaluated.
    /// </summary>
    private VNode RenderTandemDay()
    {
        var timeslots = TandemBookingView
                        .Instance[Date.Value, Locations.SelectedTandemLocations]
                        .Slots ?? [];

        var orderItemIDs = timeslots.SelectMany(slot => slot.TandemTimeSlot.OrderItems);

        // The select-all box is hidden when every slot is a default slot, which also covers a day
        // with no slots, because All is true for an empty list.
        return Col(EmailSmsStyles.TandemDayColumn, [
            timeslots.All(a => a.IsDefault) ? null : CheckBox(SelectAll, () => Selected(orderItemIDs), state => SetState(state, orderItemIDs)),
            Row(
               EmailSmsStyles.OrderCardRow,
               Fragment(timeslots.Select(RenderDaySlotCard))
            )
        ]);
    }

    /// <summary>
    /// Default slots and slots without order cards render nothing. The slot checkbox selects every
    /// order item booked into that timeslot.
    /// </summary>
    private VNode RenderDaySlotCard(TandemBookingView.UITimeSlot slot)
    {
        if (slot.IsDefault || !slot.OrderCards.Any()) return null;

        var orderItemIDs = slot.TandemTimeSlot.OrderItems;

        return Col(EmailSmsStyles.ESmsTimeSlotCard, [
            Row(BasicStyles.AlignItemsCenter, [
                CheckBox(SelectTimeslot, () => Selected(orderItemIDs), state => SetState(state, orderItemIDs), EmailSmsStyles.CheckboxStyle),
                ExtensionMethods.RenderLocationPill(slot.LocationID, Locations),
                Text(slot.Time.ToShortTimeString(), EmailSmsStyles.TimeSlotTime)
            ]),
            RenderDayTimeSlot(slot)
        ]);
    }

    /// <summary>
    /// Draws one card per order card in the slot; a default slot yields null.
    /// </summary>
    private VNode RenderDayTimeSlot(TandemBookingView.UITimeSlot slot)
    {
        if (slot.IsDefault) return null;

        return Div(
            Fragment(slot.OrderCards.Select(RenderDayOrderCard))
        );
    }

    /// <summary>
    /// The card's checkbox covers only the items of its own appointments. The atlas icon opens
    /// tandem booking for the first appointment's order and item, and passes default IDs when the
    /// card has no appointments.
    /// </summary>
    private VNode RenderDayOrderCard(TandemBookingView.OrderCard item)
    {
        var orderItemIDs = item.Appointments.Select(a => a.OrderItem.OrderItemID) ?? [];
        var firstItem = item.Appointments.FirstOrDefault();
        
        return Row(EmailSmsStyles.ESmsOrderCard, [
            CheckBox("", () => Selected(orderItemIDs), state => SetState(state, orderItemIDs), EmailSmsStyles.CheckboxStyle),
            Col([
                Fragment(RenderAppointments(item.Appointments))
            ]),
            Col([
                Text(item.FirstName, Orchestrator.TandemStyles.OrderCardName),
                Text(item.LastName, Orchestrator.TandemStyles.OrderCardName & Orchestrator.TandemStyles.LastName),
            ]),
            IconButton("fas fa-atlas", () => Session.Instance
                                                    .BackendController
                                                    .GoToTandemBooking(firstItem?.OrderID ?? default,
                                                                            firstItem?.OrderItem.OrderItemID ?? default), null, null, true)
        ]);
    }

    /// <summary>
    /// Yields nothing for a null array; otherwise yields one row per appointment, in array order.
    /// </summary>
    private IEnumerable<VNode> RenderAppointments(OrderItemEntry[] appointments) 
    {
        if (appointments == null) yield break;
        for (int c = 0; c < appointments.Length; c++)
        {
            yield return RenderDayAppointment(appointments[c]);
        }
    }

    private VNode RenderDayAppointment(OrderItemEntry orderItemEntry)
    {
        return Row(Orchestrator.TandemStyles.TandemItemCard, [
            Orchestrator.TandemBooking.CustomerContent(orderItemEntry)
        ]);
    }

    /// <summary>
    /// An order is kept only if it is not canceled and at least one item survives these filters.
    /// The item must be a tandem ticket with no appointment; a missing location projection counts
    /// as none. One of its allowed locations must be selected. The query must match the ticket, the
    /// order or the first appointment location's title. The ticket must not be expired. A default
    /// expiry means none, and an expiry equal to today is excluded. Newest come first by submit
    /// date or by LastAppointmentChange, capped at QuantityDisplayed.
    /// </summary>
    private VNode RenderUnscheduled()
    {
        var orders = Projection<OrderProjection>.Instance
                        .Where(entry => !entry.IsCanceled)
                        .Select(orderEntry => new UIOrder(orderEntry, orderEntry
                            .OrderItems
                            .Where(entry => entry.OrderItem is TandemTicketOrderItem tandemTicket &&
                                            Projection<LocationProjection>
                                                                    .Instance[entry.OrderItem.OrderItemID]
                                                                    is var scheduled &&
                                            scheduled?.HasAppointment != true &&
                                            Projection<LocationProjection>
                                                                    .Instance.GetAllowedLocations(entry.OrderItem.OrderItemID).Any(id => Locations.IsSelected(id)) &&
                                            (Query.Matches(tandemTicket) ||
                                             Query.Matches(orderEntry) ||
                                             Query.Matches(scheduled?.FirstAppointmentLocation ?? default,
                                                 id => [Projection<LocationProjection>.Instance[id]?.Info.Title])) &&
                                            (tandemTicket.Expiry == default || tandemTicket.Expiry > ACL.Sys.Time.Today))
                            .ToArray()))
                        .Where(o => o.OrderItems.Length > 0)
                        .OrderByDescending(o => SortByOrderDate ? o.OrderEntry.Submitted : o.LastAppointmentChange)
                        .ToArray(QuantityDisplayed, out var mayContainMoreItems);

        // External point-of-sale orders are left out of select-all, matching RenderOrder, which
        // does not draw them. They still count toward the QuantityDisplayed cap.
        var orderItemIDs = orders
                            .Where(entry => entry.OrderEntry.Order.PointOfSale != PointOfSale.External)
                            .SelectMany(entry => entry.OrderItemIDs);

        // Show more appears when the capped list reports that more orders may exist. Show less
        // appears only above one step, so 50 goes back to 25 but 25 never drops to 0.
        return Col(EmailSmsStyles.TandemDayColumn, [
            Row([
                InputField(Search, Query.Query, s => Query = s).WithNotify(),
                CheckBox(SortByOrderSubmittedDate, () => SortByOrderDate, state =>
                {
                    // Checking either sort box unchecks the other. Unchecking the order-date box
                    // switches sorting to the last appointment change.
                    SortByOrderDate = state;
                    SortByLastAppointmentChangedDate = !state;
                }),
                CheckBox(SortByLastAppointmentChangeTimestamp, () => SortByLastAppointmentChangedDate, state =>
                {
                    SortByLastAppointmentChangedDate = state;
                    SortByOrderDate = !state;
                })
            ]),
            CheckBox(SelectAll, () => Selected(orderItemIDs), b => SetState(b, orderItemIDs)),
            Fragment(orders.Select(RenderOrder)),
            Row([
                mayContainMoreItems ? Button(Tr.ShowMore, ButtonType.Link, () => QuantityDisplayed += QuantityChangeStep) : null,
                QuantityDisplayed > QuantityChangeStep ? Button(Tr.ShowLess, ButtonType.Link, () => QuantityDisplayed -= QuantityChangeStep) : null
            ])
        ]);
    }

    /// <summary>
    /// isSelected is taken once per render, so both the checkbox and the row click toggle from the
    /// state seen when the row was drawn. External orders return null, which matches their
    /// exclusion from select-all.
    /// </summary>
    private VNode RenderOrder(UIOrder order)
    {
        var orderItemIDs = order.OrderItemIDs;
        var isSelected = Selected(orderItemIDs);

        if (order.OrderEntry.Order.PointOfSale == PointOfSale.External) return null;

        return Row(BasicStyles.CardChild, [
            Col([
                CheckBox(null, () => isSelected, state => SetState(state, orderItemIDs), EmailSmsStyles.CheckboxStyle),
                Div([
                    IconButton("fas fa-atlas", () =>
                    {
                        // Remembered before navigating so that, on return, Render focuses this
                        // order's row.
                        JumpBackToOrder = order.OrderEntry;
                        Session.Instance.BackendController.GoToTandemBooking(order.OrderEntry.OrderID, default);
                    }, null, null, false)
                ]).WithStyle(EmailSmsStyles.OrderIcon)
            ]),
            Col([
                    Orchestrator.Orchestrator.RenderOrderSingleColumn(order.OrderEntry, isSelected, _ => SetState(!isSelected, orderItemIDs), order.OrderItems, true, Application.Instance.Customer == Customers.AlvaTro)
            ])
        ]).WithKey(order.OrderEntry);
    }


    /// <summary>
    /// Editor for one manual template plus the send options. The base Form's HasChanged and
    /// HasErrors decide what the buttons do. Edited text is not written over the template when
    /// sending. Instead it is saved as a shadow template under NewTemplateID, the messages refer to
    /// that ID, and the form is then reopened on the shadow copy.
    /// </summary>
    private class EmailSmsForm : Form<EmailManualTemplateProjection.EmailManualTemplateEntry>
    {
        private object Key = new();
        /// <summary>
        /// The localizable text fields edit the value of the language chosen here.
        /// </summary>
        private readonly LanguagePicker Language = new(Projection<ConfigProjection>.Instance.GeneralConfig.LanguagePickerLanguages);
        private readonly BoolEditField SendSMS;
        private readonly BoolEditField SendEmail;
        private readonly BoolEditField SendChangeAppointmentMail;
        private readonly BoolEditField UnscheduleSelectedOrderItems;
        private readonly BoolEditField UseSmsText;
        private readonly LocalizableStringEditField Subject;
        private readonly LocalizableStringEditField EmailContent;
        private readonly LocalizableStringEditField SmsContent;
        private readonly LocationSelectionModule Locations;
        private readonly EditField<SchedulingType> SchedulingReason;
        private readonly EditField<AggregateID<EmailHeaderFooter>> HeaderFooterID;
        /// <summary>
        /// Created once per form instance. It is the ID of the shadow template written on send and
        /// the target ID of SaveTemplate.
        /// </summary>
        private readonly AggregateID<EmailManualTemplate> NewTemplateID;
        /// <summary>
        /// Template the form was opened from when it now shows a shadow copy; default when a
        /// template was opened directly.
        /// </summary>
        private readonly AggregateID<EmailManualTemplate> OriginalID;
        /// <summary>
        /// AllowOtherLocations and OverrideAllowedLocations are kept mutually exclusive by their
        /// checkboxes.
        /// </summary>
        private bool AllowOtherLocations = false;
        private bool OverrideAllowedLocations = false;

        /// <summary>
        /// All send and unschedule flags start off on every new form, including the form reopened
        /// after a send. The scheduling reason starts as Unscheduled until one is picked.
        /// </summary>
        public EmailSmsForm(EmailManualTemplateProjection.EmailManualTemplateEntry entry, AggregateID<EmailManualTemplate> originalID)
            : base(entry, false, false, onChange: null!)
        {

            UseSmsText = new BoolEditField(() => entry.EmailTemplate.UseSmsText);
            
            Language.OnLanguageChange = _ => Key = new();
            Subject = new LocalizableStringEditField(() => entry.EmailTemplate.Title, Language);
            EmailContent = new LocalizableStringEditField(() => entry.EmailTemplate.TextBody, Language);
            SmsContent = new LocalizableStringEditField(() => entry.EmailTemplate.SmsBody, Language);
            SendSMS = new BoolEditField(() => false);
            SendEmail = new BoolEditField(() => false);
            SendChangeAppointmentMail = new BoolEditField(() => false);
            UnscheduleSelectedOrderItems = new BoolEditField(() => false);
            Locations = new LocationSelectionModule(ScheduleType.Tandem);
            SchedulingReason = new EditField<SchedulingType>(() => SchedulingType.Unscheduled);
            AggregateID<EmailHeaderFooter> headerFooterID = entry.EmailTemplate.HeaderFooterID;
            // Header/footer fallback order. First the template's own value, then the configured
            // mass-email default, then the only existing header/footer if exactly one exists.
            // Otherwise the value stays default, which marks the field erroneous.
            if (headerFooterID == default)
            {
                AggregateID<EmailHeaderFooter> id = Projection<ConfigProjection>.Instance.EmailConfig.HeaderFooterDefaults.MassEmailDefault;
                if (id != default)
                    headerFooterID = id;
                else if (Projection<EmailHeaderFooterProjection>.Instance.Count == 1)
                    headerFooterID = Projection<EmailHeaderFooterProjection>.Instance.First().MessageHeaderFooterID;
            }
            // The validator makes HasErrors true while no header/footer is chosen, which disables
            // both Send and Save.
            HeaderFooterID = new(() => headerFooterID, null, GetHeaderFooterErroneousState);

            NewTemplateID = AggregateID<EmailManualTemplate>.Create();
            OriginalID = originalID;

        }

        /// <summary>
        /// Only the default ID counts as an error; any chosen ID is accepted without checking that
        /// it still exists.
        /// </summary>
        private ErroneousState GetHeaderFooterErroneousState(AggregateID<EmailHeaderFooter> id)
        {
            if (id == default)
                return new(true, InternationalString.T("Header & Footer needs to be selected", "Header & Footer nicht ausgewählt"));
            else
                return ErroneousState.False;
        }

        /// <summary>
        /// Clears the location options and the two mode-only options. Without this, the
        /// scheduling-link mail, which is drawn only in the unscheduled view but checked in no mode
        /// when building commands, could stay on and be sent from the appointment view.
        /// </summary>
        public void ResetWhenModeChanges()
        {
            AllowOtherLocations = OverrideAllowedLocations = false;
            Locations.Reset();
            
            UnscheduleSelectedOrderItems.Reset();
            SendChangeAppointmentMail.Reset();
        }

        /// <summary>
        /// GetCommands is an iterator, so the selection and field values are read when Send calls
        /// commands.ToArray(), not when the form is drawn. Send is enabled only without errors and
        /// with email, SMS or scheduling-link mail chosen. Save is enabled for a shadow template or
        /// when any template field changed, and afterwards reopens the saved template.
        /// </summary>
        public VNode Render(Func<IEnumerable<AggregateID<OrderItem>>> getOrderItemIDs, Action<AggregateID<EmailManualTemplate>, AggregateID<EmailManualTemplate>> reloadFromProjection, Action close, Func<RenderMode> getCurrentRenderMode, Action onSuccess)
        {
            var commands = GetCommands(getOrderItemIDs, getCurrentRenderMode);
            // Text longer than 160 characters is drawn in red; the counter below shows the
            // default-language length against 160.
            var smsContentStyle = SmsContent.Value?.ToString()?.Length > 160 ? Styles.RedText : null;
            // Looked up once per render and used by the email preview to wrap the body in the
            // chosen header and footer.
            var headerFooter = Projection<EmailHeaderFooterProjection>.Instance[HeaderFooterID.Value];
            
            return Div([
                Language.Render(),
                UseSmsText.Render(UseDifferentSmsText),
                DropdownPickerComponent<EmailHeaderFooterEntry>.Use(
                    HeaderFooterID.Value == default ? SelectHeaderFooter : Projection<EmailHeaderFooterProjection>.Instance[HeaderFooterID.Value]?.Info.Name, 
                    Projection<EmailHeaderFooterProjection>.Instance,
                    entry => Text(entry.Info.Name),
                    entry => HeaderFooterID.Value = entry.MessageHeaderFooterID),
                Row([
                    Col(EmailSmsStyles.ColStyle, [
                        H4(Translation.Email, EmailSmsStyles.Title),
                        EditMessageHelper.GetEditModal(Translation.Email, EmailContent, MessageKind.OptInMailToCustomer, EditMessageHelper.ShowPreviewIcon(() => EditMessageHelper.GetHtmlMimeContent(headerFooter?.Info.Header, EmailContent.Value, headerFooter?.Info.Footer, Subject.Value, false))),
                        Subject.Render(Title),
                    ]),  

                    UseSmsText.Value ? Col(EmailSmsStyles.ColStyle, [
                        H4("SMS", EmailSmsStyles.Title),
                        EditMessageHelper.GetEditModal("Sms", SmsContent, MessageKind.OptInMailToCustomer, EditMessageHelper.ShowPreviewIcon(() => EditMessageHelper.GetHtmlMimeContent(null, SmsContent.Value, null, null))),
                        Text($"{SmsContent.Value?.GetValue(Application.Instance.DefaultLanguage)?.Length} / 160", smsContentStyle & Styles.FloatRight),
                    ]) : null
                ]),
                SendSMS.Render(Translation.SendSms),
                SendEmail.Render(SendMail),
                getCurrentRenderMode.Invoke() != RenderMode.Unscheduled ? null : SendChangeAppointmentMail.Render(SendSchedulingLink),
                RenderUnscheduleOrderItems(getCurrentRenderMode),
                RenderLocationOptions(),
                Row([
                    Button(SendMessages, ButtonType.Default, () => new CommandAction(new BatchCommand(commands.ToArray()), onSuccess: () =>
                    {
                        // After a send with edits, the form is reopened on the shadow template. It
                        // remembers the template it came from: OriginalID if this form was already
                        // a shadow copy, otherwise the current template. For example, editing
                        // template A once reopens on shadow S with original A.
                        AggregateID<EmailManualTemplate> template = OriginalID == default ? Entry.TemplateID : OriginalID;

                        if (HasChanged)
                            reloadFromProjection(NewTemplateID, template);

                        // Runs last and clears the selection, even when the form was not reopened.
                        onSuccess();

                    }), !HasErrors && (SendEmail.Value || SendSMS.Value || SendChangeAppointmentMail.Value)),
                    Button(Translation.SaveTemplate, ButtonType.Default, () => new CommandAction(GetSaveCommand(), onSuccess: () => reloadFromProjection(Projection<EmailManualTemplateProjection>.Instance[NewTemplateID] != null ? NewTemplateID : Entry.TemplateID, default)), !HasErrors && (Projection<EmailManualTemplateProjection>.Instance[Entry.TemplateID]?.IsShadowTemplate == true || Subject.HasChanged || EmailContent.HasChanged || SmsContent.HasChanged || UseSmsText.HasChanged || HeaderFooterID.HasChanged)),
                    Button(Translation.RemoveTemplate, ButtonType.Negative, () => Remove(close)),
                ])
            ]);
        }

        /// <summary>
        /// A shadow template is turned into a regular one. When its original is known, the original
        /// is removed in the same batch so only the saved copy remains. Any other template is saved
        /// under NewTemplateID with the current field values, with the current template ID passed
        /// along.
        /// </summary>
        private ICommand GetSaveCommand()
        {
            var shadowTemplate = Projection<EmailManualTemplateProjection>.Instance[Entry.TemplateID];
            
            if (shadowTemplate?.IsShadowTemplate == true)
            {
                var transformCommand = new TransformIntoTemplate(Entry.TemplateID);
                var removeCommand = new RemoveTemplate(OriginalID);

                if (OriginalID != default)
                    return new BatchCommand(transformCommand, removeCommand);
                else return transformCommand;
            }
            else return new SaveTemplate(NewTemplateID, Entry.TemplateID, new EmailTemplate(HeaderFooterID.Value, Subject.Value, EmailContent.Value, SmsContent.Value, UseSmsText.Value));
        }
        

        /// <summary>
        /// Only in the appointment view. A reason picker with exactly three scheduling reasons
        /// appears under the checkbox once it is ticked.
        /// </summary>
        private VNode RenderUnscheduleOrderItems(Func<RenderMode> getCurrentRenderMode)
        {
            if (getCurrentRenderMode.Invoke() != RenderMode.Appointment) return null;

            return Fragment([
                UnscheduleSelectedOrderItems.Render(Unschedule),
                !UnscheduleSelectedOrderItems.Value ? null : Row(BasicStyles.AlignItemsBaseline, [
                    Text(ReschedulingReason),
                    EnumPicker(
                        SchedulingReason,
                        value => value.T(),
                        Tools.Yield(SchedulingType.InboundCancellation).Append(SchedulingType.NotArrived).Append(SchedulingType.InternalReschedule))
                ]).WithCustomStyle("margin-left: 2.2rem;")
            ]);
        }

        /// <summary>
        /// Hidden when exactly one location is enabled. Checking either box unchecks the other, but
        /// unchecking leaves the other as it was. The location picker is shown while either is on.
        /// </summary>
        private VNode RenderLocationOptions()
        {
            if (Locations.EnabledLocations.Count() == 1)
                return null;

            return Fragment([
                CheckBox(Translation.AllowOtherLocations, () => AllowOtherLocations, state =>
                {
                    AllowOtherLocations = state;
                    if (state)
                        OverrideAllowedLocations = !state;
                }),

                CheckBox(ChangeAllowedLocations, () => OverrideAllowedLocations, state =>
                {
                    OverrideAllowedLocations = state;
                    if (state)
                        AllowOtherLocations = !state;
                }),

                !(AllowOtherLocations || OverrideAllowedLocations)
                    ? null
                    : Locations.Render()
            ]);
        }

        /// <summary>
        /// A template that has never been saved is not in the projection, so nothing is sent for
        /// it. The form is closed in both cases.
        /// </summary>
        private void Remove(Action close)
        {
            if (Projection<EmailManualTemplateProjection>.Instance[Entry.TemplateID] != null)
                Application.Bus.Send(new RemoveTemplate(Entry.TemplateID));

            close();
        }
        // ReSharper disable PossibleMultipleEnumeration

        private IEnumerable<ICommand> GetCommands(Func<IEnumerable<AggregateID<OrderItem>>> getOrderItemIDs, Func<RenderMode> getCurrentRenderMode)
        {
            // One snapshot of the selection, so every later step sees the same IDs.
            var orderItemIDs = getOrderItemIDs().ToArray();
            var templateID = HasChanged ? NewTemplateID : Entry.TemplateID;

            // Items are grouped by their order entry. Items whose order is not found share a null
            // key and get a default order ID below.
            var groupedByOrder = orderItemIDs.GroupBy(id => Projection<OrderProjection>.Instance[id]?.GetOrderEntry());

            // With validation errors the sequence is empty. The Send button is disabled in that
            // case anyway.
            if (HasErrors)
                yield break;

            // Yielded first, so in the batch the shadow template is saved before the sends that
            // refer to its ID.
            if (HasChanged)
                yield return new SaveShadowTemplate(NewTemplateID, new EmailTemplate(HeaderFooterID.Value, Subject.Value, EmailContent.Value, SmsContent.Value, UseSmsText.Value));

            foreach (var group in groupedByOrder)
            {
                // Within an order, items are grouped by their most recent location. Items with
                // none are scheduled at the default location.
                foreach (var locationGroup in group.GroupBy(Projection<LocationProjection>.Instance.GetMostRecentLocation))
                {
                    var locationID = locationGroup.Key;
                    if (locationID == default)
                    {
                        locationID = BC.Location.Location.DefaultLocation;
                    }
                    var scheduledOrderItems = locationGroup.Select(id => new ScheduledOrderItem(id, group.Key?.OrderID ?? default, default, SchedulingReason.Value, locationID, null)).ToArray();

                    // Unscheduling applies only in the appointment view; each order-and-location
                    // group becomes one command carrying the chosen reason.
                    if (UnscheduleSelectedOrderItems.Value && getCurrentRenderMode.Invoke() == RenderMode.Appointment)
                        yield return new ScheduleOrderItems(locationID, scheduledOrderItems);

                    foreach (var id in locationGroup)
                    {
                        // Adds the selected locations plus the group key. For items without a
                        // recent location this key is the raw default, not the substituted default
                        // location.
                        if (AllowOtherLocations)
                            yield return new AllowLocations(id, [.. Locations.GetSelectedLocations(), locationGroup.Key]);

                        // Replacing allowed locations is skipped while no location is selected, so
                        // an empty picker cannot clear an item's allowed set.
                        if (OverrideAllowedLocations && Locations.GetSelectedLocations().Any())
                            yield return new SetAllowedLocations(id, Locations.GetSelectedLocations().ToArray());
                    }
                }
            }

            // The helper turns each order group into sending objects carrying an address, a
            // language and item IDs, and each of them can yield up to two emails.
            foreach (var sendingObject in groupedByOrder.SelectMany(group => BC.EmailAndPhoneNumberHelper.GetEmails(group.Key, group.ToArray())))
                foreach (var command in GetEmailCommands(sendingObject, getCurrentRenderMode, templateID))
                    yield return command;

            // SMS commands come last; sending objects that yield no command give null and are
            // filtered out.
            foreach (var sms in groupedByOrder.SelectMany(group => BC.EmailAndPhoneNumberHelper.GetSms(group.Key, group.ToArray())).Select(i => GetSmsCommand(i, getCurrentRenderMode, templateID)).WhereNotNull())
                yield return sms;
        }
        // ReSharper restore PossibleMultipleEnumeration

        private ICommand GetSmsCommand(BC.EmailAndPhoneNumberHelper.MessageSendingObject sendingObject, Func<RenderMode> getCurrentRenderMode, AggregateID<EmailManualTemplate> templateID)
        {
            // An SMS is built only when SMS sending is on and the order contact's first phone is
            // non-empty; it goes to the helper-provided number.
            if (SendSMS.Value &&
                !string.IsNullOrEmpty(sendingObject.Order.Order.Contact.Phone1))
                return new SendSms(AggregateID<Sms>.Create(), new ManualSms(
                    templateID,
                    sendingObject.Language,
                    sendingObject.NumberOrEmailAddress,
                    sendingObject.Order.OrderID,
                    sendingObject.OrderItemIDs
                ));
            else return null;
        }

        private IEnumerable<ICommand> GetEmailCommands(BC.EmailAndPhoneNumberHelper.MessageSendingObject sendingObject, Func<RenderMode> getCurrentRenderMode, AggregateID<EmailManualTemplate> templateID)
        {
            // The manual email uses the template ID chosen in GetCommands, that is, the shadow
            // copy when the form had unsaved edits.
            if (SendEmail.Value)
                yield return new SendEmail(AggregateID<Email>.Create(), new ManualEmail(
                    templateID,
                    sendingObject.NumberOrEmailAddress,
                    sendingObject.Order.OrderID,
                    sendingObject.OrderItemIDs,
                    sendingObject.Language));

            // The scheduling-link mail uses the first appointment-changed message template; if
            // none exists, nothing extra is sent.
            if (SendChangeAppointmentMail.Value && Projection<MessageTemplateProjection>.Instance[MessageKind.AppointmentChanged].FirstOrDefault() is { } template)
                yield return new SendEmail(AggregateID<Email>.Create(), new AutomaticEmail(template?.MessageTemplateID ?? default, MessageKind.AppointmentChanged, sendingObject.NumberOrEmailAddress, sendingObject.Order.OrderID, sendingObject.OrderItemIDs, sendingObject.Language, null));
        }
    }

    /// <summary>
    /// Style fields are filled by registration in the static constructor and are defined in Rules.
    /// Several combine shared card and tandem styles with local sizes.
    /// </summary>
    public class EmailSmsStyles
    {
        public static Style ESmsTimeSlotCard;
        public static Style CheckboxStyle;
        public static Style TimeSlotTime;
        public static Style OrderIcon;
        public static Style ESmsOrderCard;
        public static Style TandemDayColumn;
        public static Style EmailSmsFormColumn;
        public static Style OrderCardRow;
        public static Style Title;
        public static Style ColStyle;
        public static Style Spacer;
        public static Style TextArea;
        public static Style Comment;
        public static Style NoInvoiceWarning;

        static EmailSmsStyles()
        {
            ACL.CSS.DOM.RegisterStyles<EmailSmsStyles>();
        }

        public ACL.CSS.Rule[] Rules => RuleSet(
            Def(ESmsTimeSlotCard, Orchestrator.TandemStyles.TimeSlotCard, BasicStyles.CardChild, Width("16rem")),
            Def(TimeSlotTime, BasicStyles.WidthFitContent, Overflow("visible")),
            Def(OrderIcon, MarginTop("auto")),
            Def(Title, MarginLeft("0.5rem")),
            Def(NoInvoiceWarning, BorderColor("red")),
            Def(Spacer, Height("2.8rem")),
            Def(TextArea, BackgroundColor("aliceblue")),
            Def(Comment, BasicStyles.TextOverflowMultiLine, PaddingLeft("0.5rem"), MaxWidth("35rem")),
            Def(ColStyle, MarginRight("0.5rem")),
            Def(CheckboxStyle, MarginRight("1rem")),
            Def(ESmsOrderCard, Orchestrator.TandemStyles.OrderCard, Width("fit-content")),
            Def(TandemDayColumn, Width("50%"), Padding("1rem"), Overflow("auto")),
            Def(EmailSmsFormColumn, BasicStyles.CardChild, Padding("1rem"), Height("fit-content")),
            Def(OrderCardRow, BasicStyles.FlexWrap, Width("100%"), Height("10rem"), Overflow("auto"), FlexGrow("1"), PlaceContent("flex-start"))
        );
    }
}
