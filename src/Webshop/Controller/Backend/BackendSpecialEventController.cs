/*
 * Builds the back-office screen for special events: a list read from the special event projection
 * on the left and an edit form on the right. The list is filtered by the disabled toggle and the
 * search text, and its buttons send enable or disable commands or open a form. The form is opened
 * as new, as a copy or on an existing entry. The form nests list forms for products, days, times
 * and managers and gathers their values into one SpecialEventInfo. Apply sends OpenSpecialEvent or
 * EditSpecialEvent, depending on whether the entry had an ID. Subclasses supply the concrete form,
 * its languages and the product and blueprint forms.
 */
using ACL.ES;
using ACL.MQ;
using ACL.Sys;
using ACL.UI;
using ACL.UI.React;
using ACL.MUI;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using BC.SpecialEvent;
using BC.SpecialEvent.Command;
using MainApp.Billing.Controller;
using MainApp.Controller.ProductView.Webshop;
using Form = ACL.MUI.Form;

using static ACL.MUI.DOM;

namespace MainApp.Webshop.Controller.Backend;
using Components = ACL.MUI.Components;
/// <summary>
/// Holds the screen state that the header and the list share; each callback mutates it directly and
/// the next Render reads it.
/// </summary>
public abstract class BaseSpecialEventController
{
    /// <summary>
    /// Null means no form is open; the form's close callback resets it to null, and edit, copy and
    /// add replace it.
    /// </summary>
    private BaseSpecialEventForm? CurrentForm;
    /// <summary>
    /// Written by the header search box and read by GetSpecialEvents; empty means no text
    /// filtering.
    /// </summary>
    private SearchQuery Query = SearchQuery.Empty;
    /// <summary>
    /// When false, disabled events are hidden from the list.
    /// </summary>
    private bool ShowDisabled = false;
    protected abstract BaseSpecialEventForm GetSpecialEventForm(SpecialEventEntry entry);

    /// <summary>
    /// The close action handed to the form sets CurrentForm back to null, so closing drops the form
    /// and removes it from the next render.
    /// </summary>
    public VNode Render() =>
        Row(NUI.Styles.WFull & NUI.Styles.HFull & NUI.Styles.PT2,
            Col(NUI.Styles.MR4 & NUI.Styles.WFit,
                Fragment(GetSpecialEvents().Select(RenderSpecialEvent))),
            CurrentForm?.Render(() => CurrentForm = null));
    
    /// <summary>
    /// Applies the disabled filter first and the search second. With ShowDisabled false and an
    /// empty query, only enabled entries from the projection are returned, in projection order.
    /// </summary>
    IEnumerable<SpecialEventEntry> GetSpecialEvents()
    {
        var events = Projection<SpecialEventProjection>.Instance.GetAllEventEntries();
        var filtered = ShowDisabled ? events : events.Where(se => !se.IsDisabled);
        return Query.IsEmpty ? filtered : filtered.Where(se => Query.Matches(se));
    }

    VNode RenderSpecialEvent(SpecialEventEntry entry)
    {
        // The label names the action, not the state: a disabled entry shows Enable, and its click
        // sends EnableSpecialEvent; an enabled entry shows Disable and sends DisableSpecialEvent.
        var ToggleText = entry.IsDisabled ? T.Enable : T.Disable;
        return Row(BasicStyles.CardChild & NUI.Styles.ItemsBaseline & NUI.Styles.P1 & NUI.Styles.MT0 & NUI.Styles.MR1 & NUI.Styles.MB1 & NUI.Styles.ML1 & NUI.Styles.WFull,
            Text(entry.Info.Title, NUI.Styles.MaxWSm & NUI.Styles.WFull & BasicStyles.TextOverflowMultiLine),
            RenderHelper.RenderTimeScope(entry.Info.GetStartDay(), entry.Info.GetEndDay(), NUI.Styles.MLAuto & NUI.Styles.OverflowVisible),
            Button(ToggleText, ButtonType.Text,
                onClick: () => new CommandAction(entry.IsDisabled switch
                {
                    false => new DisableSpecialEvent(entry.SpecialEventID),
                    true => new EnableSpecialEvent(entry.SpecialEventID)
                }))
                    .AndStyle(NUI.Styles.ML2),
            IconButton(IconButtonType.Edit, () => CurrentForm = GetSpecialEventForm(entry)),
            IconButton(IconButtonType.Copy, () => CurrentForm = GetCopy(entry)));
    }

    /// <summary>
    /// Passing a default ID makes the form treat the copy as new, so it gets a fresh ID and Apply
    /// sends OpenSpecialEvent. The site identity is cleared because the form checks it for
    /// uniqueness against that new ID.
    /// </summary>
    protected virtual BaseSpecialEventForm GetCopy(SpecialEventEntry entry) => GetSpecialEventForm(new SpecialEventEntry(default, entry.Info with { SiteIdentity = null }));

    /// <summary>
    /// The Add button opens the subclass form on a default ID with SpecialEventInfo.Default(),
    /// which the form treats as a new event.
    /// </summary>
    public VNode RenderHeader()
    {
        return Row(NUI.Styles.ItemsCenter,
            SearchInput(T.Search, Query.Query, s => Query = s),
            CheckBox(BC.Webshop.Translation.ShowDisabled, () => ShowDisabled, state => ShowDisabled = state),
            Button(T.AddEvent, onClick: () => CurrentForm = GetSpecialEventForm(new (default, SpecialEventInfo.Default()))));
    }
    
    /// <summary>
    /// Edits one event; field values are taken from the entry through getters, and nested lists are
    /// built from the entry's products, days and managers.
    /// </summary>
    protected abstract class BaseSpecialEventForm : Form.Form<SpecialEventEntry>
    {
        protected readonly Form.LanguagePicker Language;
        private readonly Form.LocalizableStringEditField Title;
        private readonly Form.LocalizableStringEditField EventDescription;
        private readonly Form.LocalizableStringEditField EventMessageToCustomer;
        private readonly BaseProductController.PriceForm RegistrationFee;
        private readonly Form.FormList<EventProductForm> Products;
        private readonly Form.FormList<EventDayForm> EventDays;
        private readonly Form.EditField<int> AllowedQuantity;
        private readonly Form.EditField<string?> SiteIdentity;
        protected readonly Form.EditField<EventType> EventType;
        private readonly Form.FormList<EventManagerForm> EventManagers;

        private SearchQuery Query = SearchQuery.Empty;
        /// <summary>
        /// For a new event this ID is created once in the constructor, so repeated Apply clicks on
        /// the same form reuse it.
        /// </summary>
        private readonly AggregateID<BC.SpecialEvent.SpecialEvent> SpecialEventID;
        private readonly bool IsNew;
        /// <summary>
        /// Read inside the base constructor, before any derived constructor body has run, so
        /// overrides must not rely on fields the subclass sets itself.
        /// </summary>
        protected abstract IEnumerable<Languages> Languages { get; }

        protected abstract EventProductForm GetEmptyForm();
        protected abstract EventProductForm GetFromEventProduct(EventProduct eventProduct);
        /// <summary>
        /// Order matters here: IsNew and SpecialEventID are set first, and Language is set before
        /// every localizable field that takes it.
        /// </summary>
        public BaseSpecialEventForm(SpecialEventEntry entry) : base(entry)
        {
            // A default ID is the only signal that the entry is new; GetCopy and the Add button
            // both rely on it.
            IsNew = entry.SpecialEventID == default;
            SpecialEventID = IsNew ? AggregateID<BC.SpecialEvent.SpecialEvent>.Create() : entry.SpecialEventID;
            Language = new Form.LanguagePicker(Languages);
            Title = new Form.LocalizableStringEditField(() => entry.Info.Title, Language, Form.ErroneousState.NoWhiteSpaceString);
            EventDescription = new Form.LocalizableStringEditField(() => entry.Info.EventDescription, Language);
            EventMessageToCustomer = new Form.LocalizableStringEditField(() => entry.Info.EventMessageToCustomer, Language);
            RegistrationFee = new BaseProductController.PriceForm(entry.Info.RegistrationFee, PriceDefinitionOverride.Usual);
            EventType = new Form.EditField<EventType>(() => entry.Info.EventType);
            Products = new Form.FormList<EventProductForm>(() => entry.Info.Products?.Select(GetFromEventProduct));
            EventDays = new Form.FormList<EventDayForm>(() => entry.Info.EventDays.Select(d => new EventDayForm(d)));
            AllowedQuantity = new Form.EditField<int>(() => entry.Info.AllowedQuantity, int.Parse);
            // The validator takes SpecialEventID, so a new event is checked against its freshly
            // created ID.
            SiteIdentity = new Form.EditField<string?>(() => entry.Info.SiteIdentity, s => s, s => ProductIdentityHelper.IsUniqueAndNoWhiteSpace(s, SpecialEventID));
            // Existing managers start collapsed (isEditing false); managers added from the form
            // start in edit mode.
            EventManagers = new Form.FormList<EventManagerForm>(() => entry.Info.EventManagers.Select(em => new EventManagerForm(em, false)));

            // Registers the nested list forms and the price form with the base form; the single
            // fields are not passed here.
            RegisterForms(EventManagers, EventDays, Products, RegistrationFee);
        }

        public VNode Render(Action close) =>
            ScrollContainer(null,
                Col(BasicStyles.CardChild,
                    Col(SpecialEventStyles.FormListWrapper,
                        Row(NUI.Styles.ItemsBaseline,
                            H2(BC.Webshop.Translation.General, NUI.Styles.ML2 & NUI.Styles.MR4),
                            Language.Render()),
                        Row(
                            Title.Render(T.Title),
                            SiteIdentity.Render(T.SiteIdentity)),
                        Row(
                            EventDescription.RenderTextArea(T.Description),
                            EventMessageToCustomer.RenderTextArea(BC.Webshop.Translation.MessageToCustomer)),
                        Row(NUI.Styles.MT2 & NUI.Styles.MB2,
                            H4(T.RegistrationFee, SpecialEventStyles.Text & SpecialEventStyles.AlignSelfCenter & NUI.Styles.ML2),
                            RegistrationFee.Render(),
                            EnumPicker(EventType),
                            AllowedQuantity.Render(T.AllowedQuantity, BasicStyles.W6C))),
                    Div(SpecialEventStyles.FormListWrapper,
                        Row(NUI.Styles.ItemsBaseline & NUI.Styles.MT1,
                            H2(T.RelatedProducts, NUI.Styles.ML2),
                            IconButton(IconButtonType.AddBlankPage, () => Products.Add(GetEmptyForm()))),
                        Row(NUI.Styles.FlexWrap & NUI.Styles.ML2,
                            Fragment(Products.Select(p => p.Render(() => Products.Remove(p)))))),

                    Div(SpecialEventStyles.FormListWrapper,
                        Row(NUI.Styles.ItemsBaseline & NUI.Styles.MT1,
                            H2(T.EventDays, NUI.Styles.ML2),
                            IconButton(IconButtonType.AddBlankPage, () => EventDays.Add(new EventDayForm(new EventDay(Time.Today, [new EventTime(default, default)]))))),
                        Row(NUI.Styles.FlexWrap & NUI.Styles.ML2,
                            Fragment(EventDays.Select(ed => ed.Render(EventDays.Remove))))),

                    Div(SpecialEventStyles.FormListWrapper,
                        Row(NUI.Styles.ItemsBaseline & NUI.Styles.MB1,
                            H2(T.EventManagers, NUI.Styles.ML2),
                            SearchInput(T.Search, Query.Query, s => Query = s, BasicStyles.W10C),
                            IconButton(IconButtonType.AddBlankPage, () => EventManagers.Add(new EventManagerForm(new EventManager(default, default, default, default, default), true)))),
                        Col(!Query.IsEmpty ? Fragment(Projection<SpecialEventProjection>.Instance.GetEventManagers().Where(em => Query.Matches(em) && !EventManagers.Any(m => m.GetNewEntry().EmailAddress?.Equals(em.EmailAddress, StringComparison.OrdinalIgnoreCase) == true)).Select(RenderEventManagerOverview)) : null),
                        Row(NUI.Styles.FlexWrap & NUI.Styles.ML2,
                            Fragment(EventManagers.Select(ev => ev.Render(EventManagers.Remove))))),

                    Row(
                        Button(T.Apply, onClick: () => Apply(close), enabled: !HasErrors && HasChanged),
                        Button(T.Close, onClick: close))))
                .AndStyle(NUI.Styles.MaxW4Xl & NUI.Styles.WFull);

        /// <summary>
        /// Clicking a suggestion adds a copy of that manager as an editable form and clears the
        /// query, which also empties the suggestion list.
        /// </summary>
        VNode RenderEventManagerOverview(IEventManager manager)
        {
            return Row(BasicStyles.SelectableCardChild & NUI.Styles.ShadowMd,
            () =>
            {
                EventManagers.Add(new EventManagerForm(EventManager.FromIEventManager(manager), true));
                Query = SearchQuery.Empty;
            },
            Text(manager.FirstName, SpecialEventStyles.Text),
            Text(manager.LastName));
        }

        /// <summary>
        /// Chooses the command by IsNew; both variants send the same ID and info and pass close as
        /// the third argument.
        /// </summary>
        private CommandAction Apply(Action close) => IsNew switch {
          true => new CommandAction(new OpenSpecialEvent(SpecialEventID, GetSpecialEventInfo()), null, close),
          false => new CommandAction(new EditSpecialEvent(SpecialEventID, GetSpecialEventInfo()), null, close)
        };
        /// <summary>
        /// Arguments are positional and must follow SpecialEventInfo's constructor order; each
        /// nested list is copied into an array of the sub-forms' current entries.
        /// </summary>
        private SpecialEventInfo GetSpecialEventInfo() => new SpecialEventInfo(
            Title.Value,
            EventDescription.Value,
            EventMessageToCustomer.Value,
            RegistrationFee.GetNewPrice(),
            Products.Select(p => p.GetNewEntry()).ToArray(),
            EventDays.Select(edf => edf.GetNewEntry()).ToArray(),
            AllowedQuantity.Value,
            SiteIdentity.Value,
            EventType.Value,
            EventManagers.Select(emf => emf.GetNewEntry()).ToArray());
    }

    /// <summary>
    /// Form for one order item blueprint; subclasses decide how it renders and what OrderItem it
    /// yields.
    /// </summary>
    protected abstract class OrderItemBlueprintForm : Form.Form
    {
        public abstract VNode Render();
        public abstract OrderItem GetBlueprint();
        protected OrderItemBlueprintForm() : base(false)
        {
        }
    }

    /// <summary>
    /// Edits one product of the event. Its blueprint list holds at most one form, and that form is
    /// replaced whenever the chosen product changes.
    /// </summary>
    protected abstract class EventProductForm : Form.Form<EventProduct>
    {
        private readonly Form.LanguagePicker Language;
        /// <summary>
        /// Called on every render to supply the dropdown options.
        /// </summary>
        private readonly Func<IEnumerable<AggregateID<Product>>> GetProducts;
        private readonly Form.EditField<AggregateID<Product>> ProductID;
        private readonly Form.EditField<IncludeOption> IncludeOptionField;
        private readonly Form.EditField<int> Quantity;
        private readonly Form.LocalizableStringEditField AlternativeTitle;
        private readonly Form.LocalizableStringEditField AlternativeDescription;
        private readonly Form.BoolEditField UsesFixedQuantity;
        private readonly Form.FormList<OrderItemBlueprintForm> OrderItemBlueprint;

        protected abstract OrderItemBlueprintForm GetFromProduct(AggregateID<Product> productID);
        protected abstract OrderItemBlueprintForm GetFromBlueprint(OrderItem blueprint);

        public EventProductForm(EventProduct entry, Form.LanguagePicker language, Func<IEnumerable<AggregateID<Product>>> getProducts) : base(entry)
        {
            // A null blueprint yields a null sequence; otherwise the list starts with the single
            // form built from that blueprint.
            OrderItemBlueprint = new Form.FormList<OrderItemBlueprintForm>(() => (entry.OrderItemBlueprint is null) ? null : GetFromBlueprint(entry.OrderItemBlueprint).Yield());
            Language = language;
            GetProducts = getProducts;
            // Starts at the blueprint's product, or at the default ID when there is no blueprint,
            // which ProductTitle shows as "Default".
            ProductID = new Form.EditField<AggregateID<Product>>(() => entry.OrderItemBlueprint?.ProductID ?? default);
            // Clearing before adding keeps exactly one blueprint form, built by the subclass for
            // the newly chosen product.
            ProductID.ValueChanged += (sender, e) => { OrderItemBlueprint.Clear(); OrderItemBlueprint.Add(GetFromProduct(e.NewValue)); };
            IncludeOptionField = new Form.EditField<IncludeOption>(() => entry.IncludeOption);
            Quantity = new Form.EditField<int>(() => entry.Quantity, int.Parse, Form.ErroneousState.NoLower1Number);
            AlternativeTitle = new Form.LocalizableStringEditField(() => entry.AlternativeTitle, Language);
            AlternativeDescription = new Form.LocalizableStringEditField(() => entry.AlternativeDescription, Language);
            UsesFixedQuantity = new Form.BoolEditField(() => entry.UsesFixedQuantity);

            RegisterForms(OrderItemBlueprint);
        }

        public VNode Render(Action remove)
        {
            return Div(SpecialEventStyles.FormListWrapperWhite & NUI.Styles.ShadowMd,
                        Row(NUI.Styles.ItemsBaseline,
                            Components.DropdownPickerComponent<AggregateID<Product>>.Use(ProductTitle(ProductID.Value), GetProducts(), id => Text(ProductTitle(id)), id => ProductID.Value = id),
                            EnumPicker(IncludeOptionField),
                            Quantity.Render(T.Quantity, BasicStyles.W5C),
                            IconButton(IconButtonType.Delete, remove, NUI.Styles.MLAuto)),
                        UsesFixedQuantity.Render(T.UsesFixedQuantity),
                        AlternativeTitle.Render(T.AlternativeTitle),
                        AlternativeDescription.RenderTextArea(T.AlternativeDescription),
                        Fragment(OrderItemBlueprint.Select(f => f.Render())));

            // Maps the default ID to the fixed label "Default"; any other ID is looked up in the
            // product catalog projection and its title is cast to string.
            static string ProductTitle(AggregateID<Product> id) => id switch
            {
                AggregateID<Product> _ when id == default => "Default",
                AggregateID<Product> pID => (string)Projection<ProductCatalogProjection>.Instance[pID]?.Product.ProductInfo?.Title
            };
        }

        /// <summary>
        /// First() throws InvalidOperationException when the blueprint list is empty, so an entry
        /// can only be built once a blueprint exists or a product has been picked.
        /// </summary>
        public EventProduct GetNewEntry() => new EventProduct(
            OrderItemBlueprint.First().GetBlueprint(),
            IncludeOptionField.Value,
            Quantity.Value,
            AlternativeTitle.Value,
            AlternativeDescription.Value,
            UsesFixedQuantity.Value
        );
    }

    /// <summary>
    /// Edits one day and its list of start/duration times.
    /// </summary>
    private class EventDayForm : Form.Form<EventDay>
    {
        private readonly Form.DateEditField Date;
        private readonly Form.FormList<EventTimeForm> EventTimes;

        public EventDayForm(EventDay entry) : base(entry)
        {
            Date = new Form.DateEditField(() => entry.Date);
            EventTimes = new Form.FormList<EventTimeForm>(() => entry.EventTimes.Select(et => new EventTimeForm(et)));
            RegisterForms(EventTimes);
        }

        /// <summary>
        /// The parent passes its list removal, so the Delete button removes this day from
        /// EventDays.
        /// </summary>
        public VNode Render(Action<EventDayForm> remove)
        {
            return Row(SpecialEventStyles.FormListWrapperWhite & NUI.Styles.MaxWSm & NUI.Styles.ShadowMd,
                Col(
                    Date.Render(BC.Webshop.Translation.Date),
                    Row(BasicStyles.AlignItemsBaseline,
                        H4(T.EventTimes, NUI.Styles.ML2),
                        IconButton(IconButtonType.AddBlankPage, () => EventTimes.Add(new EventTimeForm(new EventTime(default, default))))),
                    Fragment(EventTimes.Select(etf => etf.Render(EventTimes.Remove)))
                    ),
                Col(NUI.Styles.MLAuto,
                IconButton(IconButtonType.Delete, () => remove(this))));
        }

        /// <summary>
        /// Builds the day from the date field and every time form, in list order.
        /// </summary>
        public EventDay GetNewEntry() => new EventDay(Date.Value, EventTimes.Select(et => et.GetNewEntry()).ToArray());
    }

    /// <summary>
    /// A leaf form with no nested lists, so it registers no child forms.
    /// </summary>
    private class EventTimeForm : Form.Form<EventTime>
    {
        private readonly Form.TimeEditField Start;
        private readonly Form.TimeSpanEditField Duration;

        public EventTimeForm(EventTime entry) : base(entry)
        {
            Start = new Form.TimeEditField(() => entry.Start);
            Duration = new Form.TimeSpanEditField(() => entry.Duration);
        }

        public VNode Render(Action<EventTimeForm> remove)
        {
            return Row(BasicStyles.AlignItemsBaseline,
                Start.Render(T.Start),
                Duration.Render(T.Duration),
                IconButton(IconButtonType.Delete, () => remove(this)));
        }

        public EventTime GetNewEntry() => new EventTime(Start.Value, Duration.Value);
    }

    /// <summary>
    /// Edits one manager. The card shows name and notification type, and the editor expands below
    /// it while IsEditing is true.
    /// </summary>
    private class EventManagerForm : Form.Form<EventManager>
    {
        private bool IsEditing { get; set; }
        private readonly Form.EditField<string> FirstName;
        private readonly Form.EditField<string> LastName;
        private readonly Form.EditField<string> Email;
        private readonly Form.EditField<string> PhoneNumber;
        private readonly Form.EditField<EventNotificationType> NotificationType;

        public EventManagerForm(EventManager entry, bool isEditing) : base(entry)
        {
            IsEditing = isEditing;
            // Both names must pass the non-whitespace check; email and phone are taken as typed
            // with no validator.
            FirstName = new Form.EditField<string>(() => entry.FirstName, s => s, Form.ErroneousState.NoWhiteSpaceString);
            LastName = new Form.EditField<string>(() => entry.LastName, s => s, Form.ErroneousState.NoWhiteSpaceString);
            Email = new Form.EditField<string>(() => entry.EmailAddress, s => s);
            PhoneNumber = new Form.EditField<string>(() => entry.PhoneNumber, s => s);
            NotificationType = new Form.EditField<EventNotificationType>(() => entry.NotificationType);
        }

        public VNode Render(Action<EventManagerForm> remove)
        {
            return Div(SpecialEventStyles.FormListWrapperWhite & NUI.Styles.ShadowMd,
                RenderCard(remove),
                IsEditing ? RenderEdit() : null);
        }

        private VNode RenderCard(Action<EventManagerForm> remove)
        {
            // Any notification type outside the three listed values shows an empty label.
            var notificationTypeText = NotificationType.Value switch
            {
                EventNotificationType.Email => "Email",
                EventNotificationType.Sms => "SMS",
                EventNotificationType.EmailAndSms => "Email & SMS",
                _ => ""
            };

            // Only one button gets the auto left margin: the Edit button when collapsed, or the
            // Delete button when editing, because Edit is hidden then.
            var MLAuto = IsEditing ? null : NUI.Styles.MLAuto;
            var MLAutoEdit = IsEditing ? NUI.Styles.MLAuto : null;

            return Row(NUI.Styles.ItemsBaseline,
                Text(FirstName.Value + " " + LastName.Value, SpecialEventStyles.Text & BasicStyles.W10C),
                Text(notificationTypeText),
                IsEditing ? null : IconButton(IconButtonType.Edit, () => IsEditing = true, MLAuto),
                IconButton(IconButtonType.Delete, () => remove(this), MLAutoEdit));
        }

        /// <summary>
        /// Close is disabled while the form has errors, so the editor stays open until both names
        /// are filled in.
        /// </summary>
        private VNode RenderEdit()
        {
            return Div(
                Row(
                    FirstName.Render(T.FirstName, BasicStyles.W10C),
                    LastName.Render(T.LastName, BasicStyles.W10C)),
                Row(
                    Email.Render(T.Email, BasicStyles.W10C),
                    PhoneNumber.Render(T.PhoneNumber, BasicStyles.W10C)),
                EnumPicker(NotificationType),
                Button(T.Close, onClick: () => IsEditing = false, enabled: !HasErrors));
        }

        /// <summary>
        /// Gathers the current field values in the order EventManager's constructor takes them.
        /// </summary>
        public EventManager GetNewEntry() => new EventManager(FirstName.Value, LastName.Value, Email.Value, PhoneNumber.Value, NotificationType.Value);
    }
}
