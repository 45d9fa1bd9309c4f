/*
 * Backend screen that lists locations of one schedule type and edits one location at a time in a
 * nested form. The outer controller holds the list filters (show disabled, selected schedule type)
 * and the single open LocationForm. Clicking a card or the add button replaces that form, and its
 * Cancel button or a finished command clears it through the reset callback. The form binds edit
 * fields to the entry and builds an ordered list of default products through a filter picker. It
 * turns the edits into an OpenLocation or ChangeLocation command, while enabling and disabling are
 * sent straight from the list cards.
 */
using ACL.ES;
using ACL.MQ;
using ACL.UI.Manager;
using ACL.UI.React;
using BC.Billing.HolidayCalendar;
using BC.Billing.ProductCatalog;
using BC.Location;
using BC.Location.Command;
using BC.Webshop;
using MainApp.Components;



using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Form;

using static ACL.MUI.DOM;



namespace MainApp.Webshop.Controller.Backend
{
    internal class LocationController
    {
        /// <summary>
        /// Edit form for one location entry; an entry whose LocationID is default is treated as new
        /// and yields OpenLocation instead of ChangeLocation.
        /// </summary>
        public class LocationForm : Form<LocationEntry>
        {
            readonly EditField<string> Title;

            /// <summary>
            /// Callback owned by the controller that sets its CurrentLocationForm to null; the form
            /// calls it on Cancel and hands it to the command it issues.
            /// </summary>
            readonly Action ResetCurrentForm;
            readonly EditField<ScheduleType> Type;
            /// <summary>
            /// Schedule types the customer may create, computed once per form; it can hold zero,
            /// one or two values.
            /// </summary>
            readonly ScheduleType[] AvailableTypes;
            readonly EditField<string> Abbreviation;
            readonly EditField<string> Description;
            readonly ColorEditField Color;
            /// <summary>
            /// Ordered list of product IDs; its order is kept by the up/down controls and copied
            /// into LocationInfo as is.
            /// </summary>
            readonly EditFieldList<EditField<AggregateID<Product>>> DefaultProducts;
            readonly EditField<AggregateID<HolidayCalendar>> HolidayCalendarID;

            readonly FilterHelper.FiltersForm<AggregateID<Product>> FiltersForm;

            public LocationForm(LocationEntry entry, Action resetCurrentForm) : base(entry, false)
            {
                Title = new(() => Entry.Info.Title, s => s, ErroneousState.NoWhiteSpaceString);
                ResetCurrentForm = resetCurrentForm;
                Type = new(() => Entry.ScheduleType);
                AvailableTypes = GetAvailableTypes().ToArray();
                // A new location for a customer with exactly one schedule type gets that type
                // preselected, since the type dropdown is then not rendered.
                if (Entry.LocationID == default && AvailableTypes.Length == 1) Type.Value = AvailableTypes[0];
                Abbreviation = new(() => Entry.Info.Abbreviation, s => s, GetAbbreviationErroneousState);
                Color = new(() => Entry.Info.Color);
                DefaultProducts = new EditFieldList<EditField<AggregateID<Product>>>(() => Entry.Info.DefaultProducts?.Select(id => new EditField<AggregateID<Product>>(() => id, null)));
                HolidayCalendarID = new(() => Entry.Info.HolidayCalendarID, null);
                Description = new(() => Entry.Info.Description, s => s);

                // Must run after DefaultProducts is assigned, because GetFiltersForm reads
                // DefaultProducts and captures it in SelectAction.
                FiltersForm = GetFiltersForm();

                // DefaultProducts is registered as a child form, and Render and GetCommand also
                // check DefaultProducts.HasChanged next to HasChanged.
                RegisterForms(
                    DefaultProducts
                );
            }

            /// <summary>
            /// Builds the product picker: candidates are all non-disabled catalog products, and
            /// choosing one appends it to DefaultProducts.
            /// </summary>
            FilterHelper.FiltersForm<AggregateID<Product>> GetFiltersForm()
            {
                var productEntries = Projection<ProductCatalogProjection>.Instance.GetAllProducts().Where(p => !p.IsDisabled).Select(p => p.ProductID);
                var selectedProductEntries = DefaultProducts.Select(d => d.Value);

                // Display title for a product; null when the projection has no such product or it
                // has no info.
                string ConversionFunc(AggregateID<Product> id) => Projection<ProductCatalogProjection>.Instance[id]?.Product.ProductInfo?.Title;
                void SelectAction(AggregateID<Product> id) => DefaultProducts.Add(new(() => id, null));

                // Yields the product title as a one-element sequence, or an empty sequence when
                // the product or its title is missing.
                static IEnumerable<string> MapIDToProductInfoTitle(AggregateID<Product> id) =>
                    Projection<ProductCatalogProjection>.Instance[id]?.Product.ProductInfo?.Title?.ToString().Yield() ?? Enumerable.Empty<string>();

                FilterHelper.Filter<AggregateID<Product>>[] filters = { FilterHelper.TandemProductFilter, FilterHelper.CourseFilter, FilterHelper.SimpleProductFilter };
                FilterHelper.IFilter<AggregateID<Product>>[] isValidFilters = { FilterHelper.ProductCatalogFilter };

                return new(productEntries, selectedProductEntries, ConversionFunc, SelectAction, MapIDToProductInfoTitle, filters, isValidFilters);
            }

            /// <summary>
            /// Abbreviation must be 1 to 3 characters; null and "" fail, "AB" passes and "ABCD"
            /// (length 4) fails with the between-1-and-3 message.
            /// </summary>
            ErroneousState GetAbbreviationErroneousState(string s) =>
                s?.Length is null or < 1 or > 3
                    ? new(true, BC.Webshop.Translation.NotBetweenNumber1And2(1, 3))
                    : ErroneousState.False;

            /// <summary>
            /// The left card shows the default products with reorder and remove buttons; Apply is
            /// only enabled when the form fields or the product list changed. The right column
            /// holds the fields, the holiday calendar search, the type dropdown and the product
            /// filter.
            /// </summary>
            public VNode Render()
            {
                return
                    Row(
                        BasicStyles.CardChild & NUI.Styles.P4 & NUI.Styles.WFull & NUI.Styles.HFull & NUI.Styles.GapX4,
                        ScrollContainer(
                            header: DOM.H2(BC.Webshop.Translation.ShopProducts, NUI.Styles.MB2),
                            content:
                                Col(
                                    NUI.Styles.GapY2 & NUI.Styles.MR2,
                                    DefaultProducts.Select(field =>
                                        Row(
                                            NUI.Styles.ItemsBaseline,
                                            DefaultProducts.RenderUpDownHorizontal(field),
                                            Row(
                                                NUI.Styles.RoundedLg & NUI.Styles.PX4 & NUI.Styles.PY2 & NUI.Styles.BgEmerald400 & NUI.Styles.ItemsBaseline,
                                                DOM.Text(Projection<ProductCatalogProjection>.Instance[field.Value]?.Product.ProductInfo?.Title, NUI.Styles.MaxWSm),
                                                DOM.IconButton(DOM.IconButtonType.Cross, () => DefaultProducts.Remove(field))
                                            )
                                        )
                                    )
                                ),
                            footer:
                                Row(
                                    DOM.Button(ACL.MUI.T.Cancel, DOM.ButtonType.Cancel, ResetCurrentForm),
                                    DOM.Button(ACL.MUI.T.Apply, DOM.ButtonType.Primary, GetCommand, HasChanged || DefaultProducts.HasChanged)
                                )
                        ),
                        Col(
                            NUI.Styles.HFull,
                            Row(
                                Title.Render(ACL.MUI.T.Name, NUI.Styles.W56),
                                Abbreviation.Render(BC.Webshop.Translation.Abbreviation, NUI.Styles.W32),
                                Color.Render(BC.Webshop.Translation.Color),
                                DropdownSearchComponent<HolidayCalendarEntry>.Use(
                                    BC.Tr.HolidayCalendar,
                                    Projection<HolidayCalendarProjection>.Instance.GetCalendars().OrderBy(c => c.Info.Name),
                                    c => HolidayCalendarID.Value = c?.ID ?? default,
                                    () => HolidayCalendarID.Value == default
                                        ? null
                                        : DOM.Text(Projection<HolidayCalendarProjection>.Instance[HolidayCalendarID.Value] is { } calendar ? calendar.Info.Name : (string)BC.Tr.Deleted),
                                    c => DOM.Text(c.Info.Name, Styles.DropdownSearchResult),
                                    PopperComponent.Placement.BottomStart,
                                    NUI.Styles.ML2,
                                    default
                                )
                            ),

                            Row(
                                Description.Render(BC.Webshop.Translation.Description)
                            ),

                            AvailableTypes.Length <= 1 ? null :
                            DropdownPickerComponent<ScheduleType>.Use(BC.Webshop.Translation.Type, AvailableTypes, type => DOM.Text(type.ToString()), type => Type.Value = type),

                            FiltersForm.Render().AndStyle(NUI.Styles.H10 & NUI.Styles.Grow)
                        )
                    );
            }

            /// <summary>
            /// Returns null, so no command is sent, when any field is in error or nothing changed.
            /// A new entry gets a freshly created location ID and the chosen Type, while an
            /// existing one is changed without a type, so its schedule type is not edited here.
            /// </summary>
            CommandAction GetCommand()
            {
                var isNew = Entry.LocationID == default;
                var info = new LocationInfo(Title.Value, Abbreviation.Value, Description.Value, Color.Value, DefaultProducts.Select(s => s.Value).ToArray(), HolidayCalendarID.Value);
                if (HasErrors || (!HasChanged && !DefaultProducts.HasChanged)) return null;
                ICommand command =
                    !isNew
                        ? new ChangeLocation(Entry.LocationID, info)
                        : new OpenLocation(AggregateID<Location>.Create(), info, Type.Value);

                return new(command, null, ResetCurrentForm);
            }

            /// <summary>
            /// Yields Tandem before Tunnel, each only if the application flags the customer for it.
            /// </summary>
            IEnumerable<ScheduleType> GetAvailableTypes()
            {
                if (Application<Application>.Instance.IsTandemCustomer) yield return ScheduleType.Tandem;
                if (Application<Application>.Instance.IsTunnelCustomer) yield return ScheduleType.Tunnel;
            }
        }

        /// <summary>
        /// The one form shown beside the list; null means no form is open.
        /// </summary>
        LocationForm CurrentLocationForm;
        bool ShowDisabled;
        /// <summary>
        /// Starts on Tandem for tandem customers, otherwise on Tunnel, even when the customer has
        /// neither flag.
        /// </summary>
        ScheduleType Type = Application<Application>.Instance.IsTandemCustomer ? ScheduleType.Tandem : ScheduleType.Tunnel;

        /// <summary>
        /// Lists the locations whose schedule type equals the selected Type, leaving out disabled
        /// ones unless ShowDisabled is set. The heading is only shown when at least one entry
        /// matches.
        /// </summary>
        public VNode Render()
        {
            var entries = (ShowDisabled ? Projection<LocationProjection>.Instance
                : Projection<LocationProjection>.Instance.Where(w => !w.IsDisabled))
                .Where(w => w.ScheduleType == Type);

            return
                Row(
                    NUI.Styles.HFull & NUI.Styles.P4 & NUI.Styles.GapX4,
                    ScrollContainer(
                        entries.Any() ? DOM.H2(BC.Webshop.Translation.Locations, NUI.Styles.MB2) : null,
                        DOM.Fragment(entries.Select(RenderLocation))
                    ),
                    CurrentLocationForm?.Render()
                );
        }

        /// <summary>
        /// The type switch only appears for customers with both tandem and tunnel; clicking a type
        /// name sets Type, which filters the list.
        /// </summary>
        VNode RenderScheduleSelection() =>
            !Application<Application>.Instance.IsTandemCustomer || !Application<Application>.Instance.IsTunnelCustomer ? null :
            Row(
                DOM.Fragment(
                    Enum.GetValues<ScheduleType>().Select(e => DOM.Text(e.ToString(), Styles.LocationForm & (e == Type ? MarkerStyles.Selected : null), () => Type = e))
                )
            );

        /// <summary>
        /// Header with the show-disabled checkbox, the type switch and the add button; the add
        /// button opens a form on a blank tandem entry whose default ID marks it as new.
        /// </summary>
        public VNode RenderHeader() =>
            Row(
                NUI.Styles.ItemsCenter,
                DOM.CheckBox(BC.Webshop.Translation.ShowDisabled, () => ShowDisabled, b => ShowDisabled = b, NUI.Styles.MR4),
                RenderScheduleSelection(),
                DOM.Button(
                    BC.Webshop.Translation.AddLocation,
                    () => CurrentLocationForm = new(new TandemLocationEntry(default, new(string.Empty, string.Empty)), ResetCurrentForm)
                )
            );

        /// <summary>
        /// Closing the form drops any unsaved edits, since each click on a card creates a new
        /// LocationForm from the entry.
        /// </summary>
        void ResetCurrentForm() => CurrentLocationForm = null;

        /// <summary>
        /// Clicking the card opens an edit form on that entry. A disabled entry offers Enable. An
        /// active entry offers Disable unless it is the only active location of the selected type:
        /// it counts itself, so a count of 1 means it is the last one.
        /// </summary>
        VNode RenderLocation(LocationEntry entry)
        {
            return
                Row(
                    BasicStyles.SelectableCardChild & NUI.Styles.ItemsBaseline,
                    () => CurrentLocationForm = new(entry, ResetCurrentForm),
                    DOM.Text(entry.Info.Title, NUI.Styles.W40 & NUI.Styles.TextEllipsis),
                    entry.IsDisabled
                        ? DOM.Button(
                            ACL.MUI.T.Enable,
                            DOM.ButtonType.Primary,
                            () => new CommandAction(new EnableLocation(entry.LocationID), null)
                        )
                        : Projection<LocationProjection>.Instance.Where(a => !a.IsDisabled && a.ScheduleType == Type).Count() == 1
                            ? null // There should always be at least one active location
                            : DOM.Button(
                                ACL.MUI.T.Disable,
                                DOM.ButtonType.Touchpoint,
                                () => new CommandAction(new DisableLocation(entry.LocationID), null)
                            )
                );
        }
    }
}
