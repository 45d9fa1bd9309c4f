/*
 * Backend admin screen for tandem checkout buttons. It lists the buttons held in a projection, and
 * lets an operator create, edit, duplicate, enable, disable and delete them. It also offers a
 * static lookup of which enabled buttons apply to a given order item. Render and RenderHeader
 * share two fields: ShowDisabled drives the list filter, and CurrentForm holds the single open
 * editor, which the close callback clears. The editor builds a tree of FilterForm subforms that
 * mirrors an IProductFilter tree: CreateForm maps a stored filter to its form, and each GetInfo
 * maps it back, so Apply can send the rebuilt info in an Open or Change command.
 * GetMatchingButtons evaluates the same filter types recursively through Matches.
 */
using System.Diagnostics.CodeAnalysis;
using ACL;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Components.Search;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.React;
using BC;
using BC.Billing.ProductCatalog;
using BC.Manifest.Config;
using BC.OrderItems;
using BC.Webshop;
using BC.Webshop.TandemCheckoutButton;
using BC.Webshop.TandemCheckoutButton.Command;
using MainApp.Manifest;
using BC.Billing.Order;

namespace MainApp.Webshop.Controller.Backend;

public class TandemCheckoutButtonController
{
    /// <summary>
    /// Bound to the header checkbox. It is passed negated as the condition to ConditionalWhere,
    /// together with a predicate that drops disabled entries.
    /// </summary>
    private bool ShowDisabled;
    /// <summary>
    /// Holds the one editor shown beside the list, or null when none is open. Add, Edit and
    /// Duplicate each assign a new form, so the previous form and its unsaved input are replaced.
    /// </summary>
    private TandemCheckoutButtonForm? CurrentForm;

    public VNode Render()
    {
        var entries = Projection<TandemCheckoutButtonProjection>.Instance.ConditionalWhere(!ShowDisabled, e => !e.IsDisabled);

        // Two columns: the scrollable button list on the left and the open form on the right. The
        // lambda passed to the form sets CurrentForm back to null, which removes the form from the
        // next render.
        return MUI.DOM.Row(NUI.Styles.HFull & NUI.Styles.PT2,
            MUI.DOM.Col(NUI.Styles.HFull & NUI.Styles.OverflowYAuto & NUI.Styles.MaxWMd & NUI.Styles.WFull &
                NUI.Styles.PL2 &
                NUI.Styles.GapY1,
                entries.Select(RenderCheckoutButtonOverview)),
            MUI.DOM.Div(NUI.Styles.HFull & NUI.Styles.OverflowYAuto,
                CurrentForm?.Render(() => CurrentForm = null)));
    }

    public VNode RenderHeader()
    {
        return MUI.DOM.Row(NUI.Styles.ItemsBaseline & NUI.Styles.PX2 & NUI.Styles.GapX2,
            MUI.DOM.H2("Tandem checkout - Button setup".T()),
            MUI.DOM.Button(Translation.Add, MUI.DOM.ButtonType.Primary,
                () => CurrentForm = new TandemCheckoutButtonForm(default, null)),
            MUI.DOM.CheckBox(Tr.ShowDisabled, () => ShowDisabled, b => ShowDisabled = b)
        );
    }

    private VNode RenderCheckoutButtonOverview(TandemCheckoutButtonEntry entry)
    {
        string? displayTitle = null;
        // Example: Name "Photo" with DisplayName "Photo" shows no extra text, while DisplayName
        // "Photo package" shows "(Photo package)" after the name.
        if (entry.Info.Name.Trim() != entry.Info.DisplayName.ToString()
                ?.Trim()) // displayName may have leading and trailing linebreaks
            displayTitle = $"({entry.Info.DisplayName})";

        // Shared spacing for every icon and icon button in the row, so they line up without the
        // default left margin.
        var buttonOverride = NUI.Styles.ML0 & NUI.Styles.P1p5;

        // The register and receipt icons turn green when tandem checkout display or order form
        // display is enabled, and gray otherwise. The eye button sends Enable for a disabled entry
        // and Disable for an enabled one. Edit keeps the entry's ID so Apply changes that button.
        // Duplicate passes a default ID with the same info, so Apply opens a new, prefilled
        // button. Delete first collects a reason through the confirmation component.
        return MUI.DOM.Row(NUI.Styles.ItemsBaseline & NUI.Styles.Rounded & NUI.Styles.BgWhite &
            NUI.Styles.P1 &
            NUI.Styles.PL2 &
            NUI.Styles.MaxWXl &
            NUI.Styles.WFull &
            NUI.Styles.GapX1,
            MUI.DOM.Text(entry.Info.Name),
            MUI.DOM.Text(displayTitle, NUI.Styles.MRAuto),
            MUI.DOM.Icon("fas fa-cash-register",
                entry.Info.TandemCheckoutDisplay.IsEnabled ? NUI.Styles.TextGreen600 : NUI.Styles.TextGray400,
                buttonOverride),
            MUI.DOM.Icon("fas fa-receipt",
                entry.Info.OrderFormDisplay.IsEnabled ? NUI.Styles.TextGreen600 : NUI.Styles.TextGray400,
                buttonOverride),
            MUI.Components.DeletionConfirmationComponent.Use(
                reason => new RemoveTandemCheckoutButton(entry.TandemCheckoutButtonID, reason),
                open => MUI.DOM.IconButton(MUI.DOM.IconButtonType.Delete, open, buttonOverride)),
            entry.IsDisabled
                ? MUI.DOM.IconButton("fas fa-eye", () =>
                    new CommandAction(new EnableTandemCheckoutButton(entry.TandemCheckoutButtonID)),
                    buttonOverride & NUI.Styles.TextGray400).WithTooltip(MUI.T.Enable)
                : MUI.DOM.IconButton("fas fa-eye", () =>
                    new CommandAction(new DisableTandemCheckoutButton(entry.TandemCheckoutButtonID)),
                    buttonOverride).WithTooltip(MUI.T.Disable),
            MUI.DOM.IconButton(MUI.DOM.IconButtonType.Edit,
                () => CurrentForm = new TandemCheckoutButtonForm(entry.TandemCheckoutButtonID, entry.Info), buttonOverride),
            MUI.DOM.IconButton(MUI.DOM.IconButtonType.Duplicate,
                () => CurrentForm = new TandemCheckoutButtonForm(default, entry.Info),
                buttonOverride)
        );
    }

    /// <summary>
    /// Editor for a single button. Its fields take their initial values from the info passed in,
    /// and Apply turns their current values back into a command.
    /// </summary>
    private class TandemCheckoutButtonForm : Form
    {
        private readonly EditFieldList<EditField<AggregateID<Product>>> ProductsToSell;

        /// <summary>
        /// Default for create and duplicate, and the existing button's ID for edit. Apply uses this
        /// to choose between Open and Change.
        /// </summary>
        private readonly AggregateID<TandemCheckoutButton> ID;
        /// <summary>
        /// Shared with DisplayName so the picker selects which language of the localizable display
        /// name is being edited.
        /// </summary>
        private readonly LanguagePicker Language = new();
        private readonly EditField<string> Name;
        private readonly LocalizableStringEditField DisplayName;
        private readonly EditField<string> Notes;
        private readonly BoolEditField HidesOtherButtons;
        private readonly BoolEditField DisplayInTandemCheckout;
        private readonly BoolEditField DisplayInOrderForm;
        /// <summary>
        /// Holds zero or one root filter form. When it is empty, GetInfo stores a null
        /// ProductFilter.
        /// </summary>
        private readonly FormList<FilterForm> Filter;

        /// <summary>
        /// Message from the last failed command, shown after the validation errors. Apply resets it
        /// before each attempt.
        /// </summary>
        private string? CommandError;


        /// <summary>
        /// Each field gets a lambda over info rather than a value. With null info, the fallbacks
        /// apply: tandem checkout display on, order form display off, hides-other-buttons off, and
        /// no products or filter. Name and DisplayName are validated with NoWhiteSpaceString.
        /// </summary>
        public TandemCheckoutButtonForm(AggregateID<TandemCheckoutButton> id, TandemCheckoutButtonInfo? info)
        {
            ID = id;

            ProductsToSell = new(() => info?.ProductsToSell.Select(id => new EditField<AggregateID<Product>>(() => id)));
            Name = new(() => info?.Name, s => s, ErroneousState.NoWhiteSpaceString);
            DisplayName = new(() => info?.DisplayName, Language, ErroneousState.NoWhiteSpaceString);
            Notes = new(() => info?.Notes, s => s, null);
            HidesOtherButtons = new(() => info?.HidesOtherButtons ?? false);
            DisplayInTandemCheckout = new(() => info?.TandemCheckoutDisplay.IsEnabled ?? true);
            DisplayInOrderForm = new(() => info?.OrderFormDisplay.IsEnabled ?? false);

            // CreateForm returns null when there is no stored filter. In that case the list starts
            // empty and Render shows the filter type buttons instead.
            Filter = new(() => CreateForm(info?.ProductFilter).YieldToCollectionOrNull());

            // Registers the product list and the filter list as subforms of this form, alongside
            // its own fields.
            RegisterForms(ProductsToSell, Filter);
        }

        /// <summary>
        /// The filter area shows the root filter with a remove button that clears the whole list,
        /// or the type buttons when the list is empty. Apply is enabled only without errors and
        /// after a change. The CommandAction it creates records a failure message in CommandError
        /// and receives close as its last argument.
        /// </summary>
        public VNode Render(Action close)
        {
            return MUI.DOM.Div(NUI.Styles.Rounded & NUI.Styles.BgWhite & NUI.Styles.PR2 & NUI.Styles.PB2 & NUI.Styles.ML4,
                MUI.DOM.Row(NUI.Styles.ItemsBaseline,
                    Name.Render(Translation.Name, NUI.Styles.W80),
                    DisplayName.Render("Display name".T(), NUI.Styles.W80)),
                MUI.DOM.Row(
                    Notes.RenderTextArea(MUI.T.Notes, NUI.Styles.WFull)
                        .AndStyle(NUI.Styles.Grow),
                    MUI.DOM.Col(
                        DisplayInTandemCheckout.Render("Show in tandem checkout".T()),
                        DisplayInOrderForm.Render("Show in order edit".T()),
                        HidesOtherButtons.Render("Hides other buttons".T()))
                ),
                MUI.DOM.Row(NUI.Styles.ItemsCenter,
                    MUI.DOM.H3("Products to sell".T(), NUI.Styles.MT4 & NUI.Styles.PL2),
                    MUI.DOM.Div(NUI.Styles.MB2,
                        RenderProductSelection(id => ProductsToSell.Add(new EditField<AggregateID<Product>>(() => id))))),
                MUI.DOM.Div(NUI.Styles.WFit & NUI.Styles.MB2,
                    ProductsToSell.Select(f => RenderProductID(f, () => ProductsToSell.Remove(f)))),
                MUI.DOM.H3("Matching order items".T(), NUI.Styles.PL2),
                Filter.FirstOrDefault()
                    ?.Render(
                        MUI.DOM.IconButton(MUI.DOM.IconButtonType.Remove, () => Filter.Clear()))
                    .AndStyle(NUI.Styles.PR2 & NUI.Styles.ML2) ??
                RenderButtons(form => Filter.Add(form)),
                MUI.DOM.Row(NUI.Styles.ItemsBaseline & NUI.Styles.PL2 & NUI.Styles.PT2 & NUI.Styles.GapX2,
                    HideErrors
                        ? null
                        : MUI.DOM.Text(string.Join(", ", Errors.Append(CommandError).WhereNotNull()),
                            MUI.BasicStyles.DangerText & MUI.BasicStyles.TextOverflowMultiLine),
                    MUI.DOM.Button(MUI.T.Cancel, MUI.DOM.ButtonType.Normal, close, true, MUI.DOM.Size.Medium,
                        NUI.Styles.MLAuto),
                    MUI.DOM.Button(MUI.T.Apply, MUI.DOM.ButtonType.Primary,
                        () => new CommandAction(Apply(), e => CommandError = e.Message, close),
                        !HasErrors && HasChanged,
                        MUI.DOM.Size.Medium,
                        NUI.Styles.ML0)));
        }

        /// <summary>
        /// Returns null when the form is invalid or unchanged. Otherwise a default ID creates a new
        /// aggregate ID and opens a button, and any other ID changes the existing button.
        /// </summary>
        private ICommand? Apply()
        {
            CommandError = null;

            if (HasErrors || !HasChanged)
                return null;
            if (ID == default) return new OpenTandemCheckoutButton(AggregateID<TandemCheckoutButton>.Create(), GetInfo());

            return new ChangeTandemCheckoutButton(ID, GetInfo());
        }

        /// <summary>
        /// Product order follows the list order. An empty filter list yields a null ProductFilter,
        /// which Matches treats as matching every order item.
        /// </summary>
        private TandemCheckoutButtonInfo GetInfo()
        {
            return new TandemCheckoutButtonInfo(ProductsToSell.Select(f => f.Value).ToArray(), Name.Value, DisplayName.Value,
                Notes.Value,
                Filter.FirstOrDefault()?.GetInfo(),
                HidesOtherButtons.Value, new TandemCheckoutDisplay(DisplayInTandemCheckout.Value),
                new OrderOverviewDisplay(DisplayInOrderForm.Value));
        }


    }

    /// <summary>
    /// Looks up the title in the product catalog projection. For an ID the projection does not
    /// know, the title is null, but the row and its remove button are still shown.
    /// </summary>
    private static VNode RenderProductID(EditField<AggregateID<Product>> field, Action remove)
    {
        var product = Projection<ProductCatalogProjection>.Instance[field.Value];
        return MUI.DOM.Row(NUI.Styles.ItemsBaseline & NUI.Styles.P1 & NUI.Styles.Rounded & NUI.Styles.MB1 & NUI.Styles.ML1 &
            NUI.Styles.WFull,
            MUI.DOM.Text(product?.Product.ProductInfo?.Title),
            MUI.DOM.IconButton(MUI.DOM.IconButtonType.Remove, remove, NUI.Styles.MLAuto)
        ).WithCustomStyle("background-color: aliceblue;");
    }

    private static VNode RenderProductSelection(Action<AggregateID<Product>> selectProduct)
    {
        // Only products that are not disabled can be picked. A product disabled after being added
        // stays in existing lists.
        var products = Projection<ProductCatalogProjection>.Instance.GetAllProducts().Where(p => !p.IsDisabled);
        // Each keystroke is parsed by SearchQuery and matched against every product entry. Picking
        // one passes its ProductID to the caller, which appends a new field.
        return DropdownSearchComponent<ProductEntry>.Use(Translation.Add2(Translation.Product),
            products,
            (p, s) => SearchQuery.FromString(s).Matches(p), p => MUI.DOM.Text(p.Product.ProductInfo?.Title),
            p => selectProduct(p.ProductID));
    }

    /// <summary>
    /// Each button hands the caller an empty subform of one filter kind. The Level button is
    /// offered only when the manifest config enables tandem levels. Stored level filters are still
    /// editable, because CreateForm handles them regardless.
    /// </summary>
    private static VNode RenderButtons(Action<FilterForm> selectForm)
    {
        return MUI.DOM.Row(
            MUI.DOM.Button("And", MUI.DOM.ButtonType.Ternary,
                () => selectForm(new AndFilterForm(null))),
            MUI.DOM.Button("Or", MUI.DOM.ButtonType.Ternary,
                () => selectForm(new OrFilterForm(null))),
            MUI.DOM.Button("Not", MUI.DOM.ButtonType.Ternary,
                () => selectForm(new NegateFilterForm(null))),
            MUI.DOM.Button(Translation.Product, MUI.DOM.ButtonType.Primary,
                () => selectForm(new ProductIDFilterForm(null))),
            MUI.DOM.Button(Translation.Type, MUI.DOM.ButtonType.Primary,
                () => selectForm(new ProductTypeFilterForm(null))),
            MUI.DOM.Button(Tr.ProductCatalog, MUI.DOM.ButtonType.Primary,
                () => selectForm(new ProductCatalogFilterForm(null))),
            !Projection<ConfigProjection>.Instance.ManifestConfig.EnableTandemLevels ? null :
            MUI.DOM.Button(Tr.Level, MUI.DOM.ButtonType.Primary,
                () => selectForm(new TandemLevelFilterForm(null)))
        );
    }

    /// <summary>
    /// Maps each stored filter type to its editor form. The attribute tells the compiler that a
    /// non-null filter yields a non-null form. An unlisted filter type throws, so a new filter type
    /// needs a case here, in Matches and in RenderButtons.
    /// </summary>
    [return: NotNullIfNotNull(nameof(filter))]
    private static FilterForm? CreateForm(IProductFilter? filter)
    {
        return filter switch
        {
            null => null,
            AndFilter andFilter => new AndFilterForm(andFilter),
            OrFilter orFilter => new OrFilterForm(orFilter),
            NegateFilter negateFilter => new NegateFilterForm(negateFilter),
            ProductIDFilter idFilter => new ProductIDFilterForm(idFilter),
            ProductTypeFilter typeFilter => new ProductTypeFilterForm(typeFilter),
            ProductCatalogFilter catalogFilter => new ProductCatalogFilterForm(catalogFilter),
            TandemLevelFilter levelFilter => new TandemLevelFilterForm(levelFilter),
            _ => throw ThrowHelper.ProductFilterNotHandled(filter)
        };
    }



    /// <summary>
    /// Keeps the enabled entries that pass the caller's predicate and whose filter matches the
    /// item. If any kept entry hides other buttons, only the first such entry is returned. Example:
    /// if A, B (hides) and C (hides) all match, the result is [B]; if only A and C match, the
    /// result is [C].
    /// </summary>
    public static TandemCheckoutButtonEntry[] GetMatchingButtons(OrderItem orderItem, Func<TandemCheckoutButtonEntry, bool> showButton)
    {
        var results = Projection<TandemCheckoutButtonProjection>.Instance.GetEnabledEntries().Where(showButton)
            .Where(e => Matches(orderItem, e.Info.ProductFilter)).ToArray();

        var override_ = results.FirstOrDefault(b => b.Info.HidesOtherButtons);

        return override_ == null ? results : new[] {override_};
    }

    /// <summary>
    /// Recursive evaluation of the filter tree. A null filter matches everything. An AndFilter with
    /// no children matches, because All is true on an empty sequence. An OrFilter with no children
    /// never matches. A NegateFilter with a null inner filter never matches, because it negates the
    /// null case's true. A ProductIDFilter with no IDs never matches. A level filter matches only
    /// tandem order items with that exact level.
    /// </summary>
    private static bool Matches(OrderItem orderItem, IProductFilter filter)
    {
        return filter switch
        {
            null => true,
            AndFilter andFilter => andFilter.Filters.All(f => Matches(orderItem, f)),
            OrFilter orFilter => orFilter.Filters.Any(f => Matches(orderItem, f)),
            NegateFilter negateFilter => !Matches(orderItem, negateFilter.Filter),
            ProductIDFilter idFilter => idFilter.IDs.Contains(orderItem.ProductID),
            ProductTypeFilter typeFilter => MatchesType(orderItem, typeFilter.Type),
            ProductCatalogFilter catalogFilter =>
                Projection<ProductCatalogProjection>.Instance[orderItem.ProductID]?.ProductCatalogID ==
                catalogFilter.ID,
            TandemLevelFilter levelFilter => orderItem is BaseTandemOrderItem boi &&
                                             boi.TandemInfo.TandemLevel == levelFilter.Level,
            _ => throw ThrowHelper.ProductFilterNotHandled(filter)
        };
    }

    /// <summary>
    /// Tandem accepts any BaseTandemOrderItem, while the other types require their own order item
    /// classes. An enum value without a case throws rather than returning false.
    /// </summary>
    private static bool MatchesType(OrderItem orderItem, ProductType type)
    {
        return type switch
        {
            ProductType.Tandem => orderItem is BaseTandemOrderItem,
            ProductType.Ticket => orderItem is TandemTicketOrderItem,
            ProductType.Voucher => orderItem is TandemVoucherOrderItem,
            ProductType.AffJump => orderItem is AffJumpOrderItem,
            _ => throw ThrowHelper.ProductTypeNotHandled(type)
        };
    }


    #region Subcontrollers

    /// <summary>
    /// Base for every filter subform. Render takes the remove button from its parent, or null when
    /// the parent offers no removal. GetInfo rebuilds the corresponding filter from the form's
    /// current values.
    /// </summary>
    private abstract class FilterForm : Form
    {
        public abstract VNode Render(VNode? remove);

        public abstract IProductFilter GetInfo();

        /// <summary>
        /// A fixed-width, right-aligned label, so the AND, OR and NOT operators of nested filters
        /// line up in one column.
        /// </summary>
        protected VNode RenderOperator(string s)
        {
            return MUI.DOM.Text(s, NUI.Styles.W10 & NUI.Styles.TextRight);
        }
    }

    /// <summary>
    /// Shared by AndFilterForm and OrFilterForm. It holds any number of child filters, renders each
    /// child with its own remove button, and ends with the type buttons to append another child.
    /// </summary>
    private abstract class MultiFilterForm : FilterForm
    {
        protected readonly FormList<FilterForm> Filters;

        public MultiFilterForm(MultiFilter? filter)
        {
            // Builds one child form per stored child filter, in order. A null filter starts with
            // no children.
            Filters = new(() => filter?.Filters.Select(CreateForm));

            RegisterForms(Filters);
        }

        /// <summary>
        /// The remove button from the parent goes last and is pushed to the bottom of the bordered
        /// group.
        /// </summary>
        protected VNode Render(string @operator, VNode? remove)
        {
            return MUI.DOM.Row(NUI.Styles.GapX2 & NUI.Styles.ItemsBaseline & Styles.MainBackgroundColor,
                RenderOperator(@operator),
                MUI.DOM.Row(NUI.Styles.BorderL2 & NUI.Styles.BorderLBlack & NUI.Styles.BgWhite & NUI.Styles.MY2 &
                    NUI.Styles.WFit &
                    NUI.Styles.Grow,
                    MUI.DOM.Col(NUI.Styles.P2 & NUI.Styles.M2 & NUI.Styles.GapY2 & Styles.MainBackgroundColor,
                        MUI.DOM.Fragment(Filters.Select(form =>
                            MUI.DOM.Div(NUI.Styles.BgWhite,
                                form.Render(MUI.DOM.IconButton(MUI.DOM.IconButtonType.Remove,
                                    () => Filters.Remove(form), NUI.Styles.MLAuto))))),
                        RenderButtons(Filters.Add)),
                    remove?.AndStyle(NUI.Styles.MBAuto)
                ));
        }
    }

    private class AndFilterForm : MultiFilterForm
    {
        public AndFilterForm(AndFilter? filter) : base(filter)
        {
        }

        public override VNode Render(VNode? remove)
        {
            return Render("AND", remove);
        }

        public override AndFilter GetInfo()
        {
            // Children are converted in list order. An AND with no children matches every item in
            // Matches.
            return new AndFilter(Filters.Select(form => form.GetInfo()).ToArray());
        }
    }

    private class OrFilterForm : MultiFilterForm
    {
        public OrFilterForm(OrFilter? filter) : base(filter)
        {
        }

        public override VNode Render(VNode? remove)
        {
            return Render("OR", remove);
        }

        public override OrFilter GetInfo()
        {
            // An OR with no children never matches in Matches.
            return new OrFilter(Filters.Select(form => form.GetInfo()).ToArray());
        }
    }


    /// <summary>
    /// Holds at most one child filter. Once a child is chosen, it is rendered with a null remove
    /// button. It can only be dropped by removing the whole NOT group through its parent.
    /// </summary>
    private class NegateFilterForm : FilterForm
    {
        private readonly FormList<FilterForm> Filter;

        public NegateFilterForm(NegateFilter? filter)
        {
            Filter = new(() => CreateForm(filter?.Filter).YieldToCollectionOrNull());

            RegisterForms(Filter);
        }

        public override VNode Render(VNode? remove)
        {
            var filter = Filter.FirstOrDefault();
            return MUI.DOM.Row(NUI.Styles.GapX2 & NUI.Styles.ItemsBaseline & Styles.MainBackgroundColor,
                RenderOperator("NOT"),
                MUI.DOM.Row(NUI.Styles.BorderL2 & NUI.Styles.BorderLBlack & NUI.Styles.BgWhite & NUI.Styles.MY2 &
                    NUI.Styles.WFit & NUI.Styles.Grow,
                    MUI.DOM.Div(Styles.MainBackgroundColor & NUI.Styles.P2 & NUI.Styles.M2,
                        filter != null
                            ? MUI.DOM.Div(NUI.Styles.BgWhite, filter.Render(null))
                            : RenderButtons(form => Filter.Add(form))),
                    remove?.AndStyle(NUI.Styles.MBAuto)
                ));
        }

        public override NegateFilter GetInfo()
        {
            // With no child chosen, this yields a NegateFilter over null, which Matches evaluates
            // as matching nothing.
            return new NegateFilter(Filter.FirstOrDefault()?.GetInfo());
        }
    }

    private class ProductIDFilterForm : FilterForm
    {
        private readonly EditFieldList<EditField<AggregateID<Product>>> IDs;

        public ProductIDFilterForm(ProductIDFilter? filter)
        {
            // Each stored product ID becomes its own editable field, so entries can be removed one
            // at a time.
            IDs = new(() => filter?.IDs.Select(id => new EditField<AggregateID<Product>>(() => id)));

            RegisterForms(IDs);
        }

        public override VNode Render(VNode? remove)
        {
            return MUI.DOM.Row(NUI.Styles.BgWhite & NUI.Styles.PL2,
                MUI.DOM.Col(NUI.Styles.PB4,
                    MUI.DOM.Row(NUI.Styles.ItemsBaseline & NUI.Styles.MB2,
                        MUI.DOM.H4("Products".T(), NUI.Styles.PR2),
                        RenderProductSelection(id => IDs.Add(new EditField<AggregateID<Product>>(() => id)))),
                    MUI.DOM.Fragment(IDs.Select(f => RenderProductID(f, () => IDs.Remove(f))))),
                remove?.AndStyle(NUI.Styles.MLAuto));
        }

        public override ProductIDFilter GetInfo()
        {
            // An empty ID list produces a filter that matches no order item, since Contains is
            // always false.
            return new ProductIDFilter(IDs.Select(f => f.Value).ToArray());
        }
    }

    private class ProductTypeFilterForm : FilterForm
    {
        private readonly EditField<ProductType> ProductType;

        public ProductTypeFilterForm(ProductTypeFilter? filter)
        {
            // A new form starts at the enum's zero value and is saved with that value unless it is
            // changed.
            ProductType = new(() => filter?.Type ?? default(ProductType));
        }

        public override VNode Render(VNode? remove)
        {
            return MUI.DOM.Row(NUI.Styles.ItemsBaseline & NUI.Styles.PY1,
                MUI.DOM.H4("Product type".T(), NUI.Styles.PX2),
                MUI.DOM.EnumPicker(ProductType),
                remove);
        }

        public override ProductTypeFilter GetInfo()
        {
            return new ProductTypeFilter(ProductType.Value);
        }
    }

    private class ProductCatalogFilterForm : FilterForm
    {
        private readonly EditField<AggregateID<ProductCatalog>> ProductCatalogID;

        public ProductCatalogFilterForm(ProductCatalogFilter? filter)
        {
            // Stays at the default ID until a catalog is picked. The dropdown label then falls
            // back to the "select product catalog" prompt because the lookup finds no name.
            ProductCatalogID = new(() => filter?.ID ?? default);
        }

        public override VNode Render(VNode? remove)
        {
            return MUI.DOM.Row(NUI.Styles.ItemsBaseline & NUI.Styles.PY1,
                MUI.DOM.H4(Tr.ProductCatalog, NUI.Styles.PX2),
                DropdownPickerComponent<ProductCatalogEntry>.Use(Projection<ProductCatalogProjection>.Instance[ProductCatalogID.Value]
                                       ?.Info.Name ??
                                   MUI.T.Select2(Tr.ProductCatalog),
                    Projection<ProductCatalogProjection>.Instance,
                    c => MUI.DOM.Text(c.Info.Name),
                    c => ProductCatalogID.Value = c.ProductCatalogID),
                remove?.AndStyle(NUI.Styles.MLAuto));
        }

        public override ProductCatalogFilter GetInfo()
        {
            return new ProductCatalogFilter(ProductCatalogID.Value);
        }
    }

    private class TandemLevelFilterForm : FilterForm
    {
        private readonly EditField<TandemLevel> TandemLevel;

        public TandemLevelFilterForm(TandemLevelFilter? filter)
        {
            // A new form starts at the enum's zero value.
            TandemLevel = new(() => filter?.Level ?? default(TandemLevel));
        }

        public override VNode Render(VNode? remove)
        {
            return MUI.DOM.Row(NUI.Styles.ItemsBaseline & NUI.Styles.PY1,
                MUI.DOM.H4("Tandem level".T(), NUI.Styles.PX2),
                MUI.DOM.EnumPicker(TandemLevel, l => MainApp.Manifest.TranslationExtensions.JumperTypeTranslation.I(l)),
                remove);
        }

        public override TandemLevelFilter GetInfo()
        {
            return new TandemLevelFilter(TandemLevel.Value);
        }
    }

    #endregion
}
