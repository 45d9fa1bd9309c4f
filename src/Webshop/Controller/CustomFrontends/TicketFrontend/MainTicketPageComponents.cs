/*
 * Builds the cart entries of a ticket webshop frontend. Each entry reads a product identity from
 * the booking arguments, resolves the first catalog product valid today that matches it, and
 * renders a card with option pickers and a price preview. GetOrderItem turns the current field
 * values into an order item, or returns null while the product or a required option is missing.
 * Block tickets choose premium and altitude tiers, which can be preset by arguments. Training
 * tickets can carry a deposit flag and a course appointment, which later yields a scheduling
 * command for the same order item ID.
 */
using System;
using System.Linq;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.Sys;
using ACL.UI.React;
using BC;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using BC.OrderItems;
using BC.Person;
using BC.Products;
using BC.Webshop;
using BC.Webshop.Config;
using BC.Webshop.Course;
using BC.Webshop.Course.Command;
using MainApp.Manifest;
using static ACL.MUI.DOM;
using static ACL.NUI.Styles;

namespace MainApp.Webshop.Controller.CustomFrontends.TicketFrontend;

/// <summary>
/// Implemented by cart entries that may be tied to a course date and time; the calendar uses
/// EntryIsSelectable to offer dates and GetCartItem to create the entry for the chosen slot.
/// </summary>
public interface IAppointmentCartItem
{
    bool IsAppointmentBooking { get; }
    string CourseType { get; }
    LocalDateTime DateTime { get; }
    AggregateID<Course> CourseID { get; }
    TicketBase GetCartItem(LocalDateTime dateTime, AggregateID<Course> courseID);
    Func<DateOnly, bool> EntryIsSelectable(int quantity);

    AggregateID<OrderItem> OrderItemID { get; }
    /// <summary>
    /// Returns null for plain purchases. Otherwise it schedules this entry's OrderItemID on
    /// CourseID at DateTime, so it only matches the order item built from the same entry.
    /// </summary>
    public IAggregateCommand GetSchedulingCommand(AggregateID<BC.Billing.Order.Order> orderID)
        => !IsAppointmentBooking ? null : new ScheduleCourseOrderItem(CourseID, new ScheduledCourseItem(orderID, OrderItemID, DateTime));
}

public abstract class TicketBase : Form
{
    /// <summary>
    /// Generated once per entry and reused by every GetOrderItem call and by the scheduling
    /// command, so repeated price previews and the final order all refer to one item ID.
    /// </summary>
    public new AggregateID<OrderItem> OrderItemID { get; } = AggregateID<OrderItem>.Create();

    protected readonly EditField<int> Quantity;

    protected string ProductIdentity { get; }

    public ProductEntry Product { get; set; }

    public TicketBase() : base(true)
    {
        // Assigned before GetProduct runs because every override returns null without it.
        // GetProduct is a virtual call made here, before any derived constructor body runs, so
        // overrides must not depend on state those bodies set, such as Config.
        ProductIdentity = BaseBooking.GetArg("product");
        Product = GetProduct();
        // Starts at 1 and parses input with int.Parse; the error state passed here is the one
        // reported for invalid entries.
        Quantity = new EditField<int>(() => 1, int.Parse, ErroneousState.NoLower1Number);
    }

    protected virtual VNode AdditionalContent()
    {
        return null;
    }

    public bool AllowCustomerRemark => Config.AllowCustomerRemark;
    /// <summary>
    /// The order item is built with a default person ID only to preview the price. The title is the
    /// configured display name unless split prices are shown, in which case it is the order item's
    /// text, which is null while the item cannot be built.
    /// </summary>
    public virtual VNode Render(Action<TicketBase> remove)
    {
        var orderItem = GetOrderItem(default);
        LocalizableString title = (!Config.ShowSplitPrices) ? Config.DisplayName : orderItem?.Text;
        return Col(CartStyles.ProductBase & WFull & MB4 & TextBase,
                Row(ItemsBaseline,
                H4((string)title, MRAuto, null),
                IconButton(IconButtonType.Cross, () => remove(this))),
                AdditionalContent(),
                Fragment(FrontendForms.RenderPrice(orderItem, Config.ShowSplitPrices)));
    }

    public abstract OrderItem GetOrderItem(AggregateID<BC.Person.Person> personID);

    protected abstract ProductEntry GetProduct();

    protected abstract BasicFrontendOrderItemInfo Config { get; }
}

/// <summary>
/// Shared base for jump tickets priced by premium and altitude tiers; T restricts product lookup to
/// one product type.
/// </summary>
public abstract class BlockTicketCartItem<T> : TicketBase where T: BlockTicketProduct, IIdentityProduct
{
    protected readonly bool ShowPremiumOptions, ShowAltitudeOptions;

    protected readonly EditField<PremiumPrice?> PremiumPrice;
    protected readonly EditField<AltitudePrice?> AltitudePrice;
    protected override BasicFrontendOrderItemInfo Config { get; }

    public BlockTicketCartItem(BasicFrontendOrderItemInfo config)
    {
        // A picker is shown only when its argument is absent; a preset argument hides the choice
        // and fixes the tier through the initializers below.
        ShowPremiumOptions = BaseBooking.GetArg("premium") == null;
        ShowAltitudeOptions = BaseBooking.GetArg("altitude") == null;
        PremiumPrice = new EditField<PremiumPrice?>(GetInitialPremiumPrice);
        AltitudePrice = new EditField<AltitudePrice?>(GetInitialAltitudePrice);
        Config = config;
    }

    public override VNode Render(Action<TicketBase> remove)
    {
        var orderItem = GetOrderItem(default);
        LocalizableString title = (!Config.ShowSplitPrices) ? Config.DisplayName : orderItem?.Text;
        return Col(CartStyles.ProductBase & WFull & MB4 & TextBase,
                Row(ItemsBaseline,
                H4((string)title, MRAuto, null),
                IconButton(IconButtonType.Cross, () => remove(this))),
                Quantity.Render(Translation.Quantity, W20 & MB2),
                FrontendForms.RenderCollection(
                        (Product?.Product as BlockTicketProduct)?.PremiumPrices, ShowPremiumOptions,
                        p => p.Premium, p => PremiumPrice.Value = p, p => PremiumPrice.Value?.Premium == p.Premium,
                        Tr.Premium),
                FrontendForms.RenderCollection(
                        (Product?.Product as BlockTicketProduct)?.AltitudePrices, ShowAltitudeOptions,
                        a => ((int)a.Altitude.Value).ToString(), a => AltitudePrice.Value = a, a => AltitudePrice.Value?.Altitude.Value == a.Altitude.Value,
                        Translation.Altitude),
                Fragment(FrontendForms.RenderPrice(orderItem, Config.ShowSplitPrices)));
    }

    /// <summary>
    /// Example with tiers Basic and Plus: argument "plus" matches Plus (case-insensitive); no
    /// argument or "default" gives the first tier, Basic; "gold" gives null, which makes
    /// GetOrderItem return null. A product without tiers also gives null.
    /// </summary>
    private PremiumPrice? GetInitialPremiumPrice()
    {
        string premium = null;
        premium = BaseBooking.GetArg("premium");
        PremiumPrice[] premiumPrices = (Product?.Product as T)?.PremiumPrices;
        if (premiumPrices == null)
            return null;
        PremiumPrice? premiumPrice = null;
        if (premiumPrices.Any())
            premiumPrice = premiumPrices.First();
        PremiumPrice? matched = null;
        PremiumPrice matchingPrice = premiumPrices.FirstOrDefault(p => string.Equals(p.Premium, premium, StringComparison.OrdinalIgnoreCase));
        // PremiumPrice is a value type, so FirstOrDefault reports "no match" as the default value
        // instead of null.
        if (matchingPrice != default)
            matched = matchingPrice;
        if ((premium != null && !matched.HasValue) && !string.Equals(premium, "default", StringComparison.OrdinalIgnoreCase))
            return null;
        return matched.HasValue ? matched : premiumPrice;
    }

    /// <summary>
    /// A missing or non-numeric argument falls back to the first tier (null if there are none). A
    /// numeric argument such as "4000" must equal a tier's altitude exactly, otherwise the result
    /// is null.
    /// </summary>
    private AltitudePrice? GetInitialAltitudePrice()
    {
        string altitudeArg = BaseBooking.GetArg("altitude");
        AltitudePrice[] altitudePrices = (Product?.Product as BlockTicketProduct)?.AltitudePrices;
        if (altitudePrices == null)
            return null;
        AltitudePrice? altitudePrice = null;
        if (altitudePrices.Any())
            altitudePrice = altitudePrices.First();
        if (!int.TryParse(altitudeArg, out int altitudeValue))
            return altitudePrice;
        return !(altitudePrices).Any(a => a.Altitude.Value == altitudeValue)
            ? null
            : altitudePrices.First(a => a.Altitude.Value == altitudeValue);
    }

    /// <summary>
    /// Picks the first product valid today of type T whose identity matches case-insensitively; if
    /// several match, the catalog's ordering decides.
    /// </summary>
    protected override ProductEntry GetProduct()
    {
        if(ProductIdentity == null)
            return null;
        var validProducts = Projection<ProductCatalogProjection>.Instance.GetAllValidProducts(Time.Today)
                                                                .Where(MatchesProductIdentity);
        return validProducts.FirstOrDefault();
    }

    /// <summary>
    /// Matches only products of type T, so a product of another block-ticket type with the same
    /// identity is ignored.
    /// </summary>
    private bool MatchesProductIdentity(ProductEntry entry)
    {
        return entry.Product is T tbp && string.Equals(tbp.ProductIdentity, ProductIdentity, StringComparison.OrdinalIgnoreCase);
    }
}

public class SportJumpCartItem : BlockTicketCartItem<SportJumpProduct>
{
    public SportJumpCartItem() : base(Projection<ConfigProjection>.Instance.UiFrontendConfig.SportJump)
    {
    }

    /// <summary>
    /// Returns null until the product and both tiers are resolved. PriceHelper combines quantity
    /// and both tiers into the value and reports the quantity passed on; the title falls back to
    /// the configured display name.
    /// </summary>
    public override OrderItem GetOrderItem(AggregateID<BC.Person.Person> personID)
    {
        if (Product == null || AltitudePrice.Value == null || PremiumPrice.Value == null ||
            Product?.Product is not SportJumpProduct sportJumpProduct)
            return null;
        IValueInfo value = Manifest.PriceHelper.GetValue(Quantity.Value, AltitudePrice.Value.Value, PremiumPrice.Value.Value, null, out var quantity);
        return new SportJumpOrderItem(OrderItemID, Product.Product.ProductInfo?.Title ?? Config.DisplayName, Product?.ProductID ?? default(AggregateID<BC.Billing.ProductCatalog.Product>), value, quantity, AltitudePrice.Value.Value.Altitude,
                                      null, personID, sportJumpProduct.Quantity);
    }
}

public class SpecialtyJumpCartItem : BlockTicketCartItem<SpecialtyJumpProduct>
{

    public SpecialtyJumpCartItem() : base(Projection<ConfigProjection>.Instance.UiFrontendConfig.SpecialtyJump)
    {
    }

    /// <summary>
    /// Same checks and pricing as sport jumps, but the order item also records the product's
    /// specialty jump.
    /// </summary>
    public override OrderItem GetOrderItem(AggregateID<BC.Person.Person> personID)
    {
        if (Product == null || AltitudePrice.Value == null || PremiumPrice.Value == null ||
            Product?.Product is not SpecialtyJumpProduct specialtyJump)
            return null;
        IValueInfo value = Manifest.PriceHelper.GetValue(Quantity.Value, AltitudePrice.Value.Value, PremiumPrice.Value.Value, null, out var quantity);
        return new SpecialJumpOrderItem(OrderItemID, Product.Product.ProductInfo?.Title ?? Config.DisplayName, Product?.ProductID ?? default(AggregateID<BC.Billing.ProductCatalog.Product>), value, quantity, specialtyJump.SpecialtyJump, AltitudePrice.Value.Value.Altitude,
                                      null, personID, specialtyJump.Quantity);

    }
}

public class UnlimitedSportJumpCartItem : TicketBase, IDepositCartItem
{
    public bool IsDepositBooking { get; }


    protected override BasicFrontendOrderItemInfo Config { get; }

    /// <summary>
    /// Product is already resolved by the base constructor, so the deposit check sees it. A deposit
    /// booking needs both the "deposit" argument and a product deposit above zero.
    /// </summary>
    public UnlimitedSportJumpCartItem()
    {
        Config = Projection<ConfigProjection>.Instance.UiFrontendConfig.UnlimitedSportJump;
        var unlimitedSportJumpsProduct = Product?.Product as UnlimitedSportJumpsProduct;
        IsDepositBooking = BaseBooking.GetArg("deposit") != null && unlimitedSportJumpsProduct is { DepositAmount: > 0 };
    }

    protected override VNode AdditionalContent() => Quantity.Render(Translation.Quantity);

    public override OrderItem GetOrderItem(AggregateID<BC.Person.Person> personID)
    {
        if (Product == null || Product.Product is not UnlimitedSportJumpsProduct usjp)
            return null;
        var today = Time.Today;
        var validFrom = today;
        // Valid from today through the last day of the current calendar year, whatever day the
        // purchase happens.
        var validTo = new DateOnly(today.Year, 12, 31);
        // The base product price is multiplied by the entered quantity, which is also reported
        // back for the order item.
        var value = new ValueInfo(PriceInfo.FromProductPrice(usjp.Price)).ApplyQuantity(Quantity.Value, out var quantity);
        return new UnlimitedSportJumpsOrderItem(OrderItemID, Product.Product.ProductInfo?.Title ?? Config.DisplayName, Product.ProductID, value, quantity,
                                                validFrom, validTo, personID);
    }

    protected override ProductEntry GetProduct()
    {
        if(ProductIdentity == null)
            return null;
        var now = Time.Today;
        var validProducts = Projection<ProductCatalogProjection>.Instance.GetAllValidProducts(now)
                                                                .Where(entry => entry.Product is UnlimitedSportJumpsProduct usjp &&
                                                                string.Equals(usjp.ProductIdentity, ProductIdentity, StringComparison.OrdinalIgnoreCase));
        return validProducts.FirstOrDefault();
    }
}

/// <summary>
/// Base for course-based trainings; the protected constructor binds an entry to a course slot,
/// while the public one creates an unbound entry.
/// </summary>
public abstract class TrainingJumpCartItem : TicketBase, IAppointmentCartItem, IDepositCartItem
{
    public bool IsDepositBooking { get; }


    public bool IsAppointmentBooking { get; }
    public string CourseType { get; }

    protected override BasicFrontendOrderItemInfo Config { get; }
    public LocalDateTime DateTime { get; }
    public AggregateID<Course> CourseID { get; }

    public TrainingJumpCartItem(WebshopFrontendOrderItemInfo config) : this(default, default, config)
    {
    }

    protected TrainingJumpCartItem(LocalDateTime dateTime, AggregateID<Course> courseID, BasicFrontendOrderItemInfo config)
    {
        Config = config;
        CourseID = courseID;
        DateTime = dateTime;
        var trainingJumpProduct = Product?.Product as TrainingJumpProduct;
        // The course type is the full name of the product's level A jump price; it stays null when
        // no training product was resolved.
        CourseType = trainingJumpProduct != null ? trainingJumpProduct.JumpPrices.FirstOrDefault(p => p.TrainingLevelType == TrainingLevelType.A).FullName : null;
        // An appointment is booked only when the "appointment" argument is present and a course
        // type was found.
        IsAppointmentBooking = BaseBooking.GetArg("appointment") != null && CourseType != null;
        IsDepositBooking = BaseBooking.GetArg("deposit") != null && trainingJumpProduct is { DepositAmount: > 0 };
    }

    protected sealed override ProductEntry GetProduct()
    {
        if(ProductIdentity == null)
            return null;
        var now = Time.Today;
        var validProducts = Projection<ProductCatalogProjection>.Instance.GetAllValidProducts(now)
                                                                .Where(entry => entry.Product is TrainingJumpProduct tjp &&
                                                                string.Equals(tjp.ProductIdentity, ProductIdentity, StringComparison.OrdinalIgnoreCase));
        return validProducts.FirstOrDefault();
    }


    /// <summary>
    /// A date is selectable when the course list for that date has a course with room for the
    /// quantity, the same course type name (exact match), and a first date and time that passes
    /// every product restriction; a product without restrictions allows any. A missing course list
    /// or a non-training product makes every date unselectable.
    /// </summary>
    public Func<DateOnly, bool> EntryIsSelectable(int quantity)
        {
            var product = Product?.Product;
            if (product is not TrainingJumpProduct tjp)
                return date => false;
            return date =>
                       Projection<CourseProjection>.Instance[date]?.Any(c => c.HasSpace(quantity) &&
                                                                   string.Equals(c.CourseInfo.CourseType.FullName, CourseType) &&
                                                                    (tjp.Restrictions?.All(r => r.IsValid(c.FirstLocalDateTime)) ?? true)) == true;
        }

    /// <summary>
    /// Creates a new entry of the same concrete type bound to the chosen slot; its constructor
    /// reads the arguments and resolves the product again. Any other subclass throws.
    /// </summary>
    public TicketBase GetCartItem(LocalDateTime dateTime, AggregateID<Course> courseID)
        => this switch
           {
               TandemInstructorTrainingCartItem => new TandemInstructorTrainingCartItem(dateTime, courseID),
               AffCourseCartItem => new AffCourseCartItem(dateTime, courseID),
               _ => throw new NotImplementedException("Ticket type not handled")
           };
}

public class TandemInstructorTrainingCartItem : TrainingJumpCartItem
{
    public TandemInstructorTrainingCartItem(LocalDateTime dateTime, AggregateID<Course> courseID) : base(dateTime, courseID, Projection<ConfigProjection>.Instance.UiFrontendConfig.TandemInstructorTraining)
    {
    }

    public TandemInstructorTrainingCartItem() : this(default, default)
    {
    }

    public override OrderItem GetOrderItem(AggregateID<BC.Person.Person> personID)
    {
        if(Product == null || Product.Product is not TandemInstructorTrainingJumpProduct tandemProduct)
            return null;
        // The deposit is charged only for deposit bookings; otherwise zero is recorded.
        decimal depositAmount = IsDepositBooking ? tandemProduct.DepositAmount : decimal.Zero;

        // GetLevels derives the level parts and their combined value with price overrides off; the
        // value is then applied for a quantity of one regardless of the Quantity field, which this
        // entry does not render.
        var levels = TrainingLevelOrderItemPart.GetLevels(tandemProduct, PriceDefinitionOverride.Off, null, null, out var value);
        var valueInfo = value.ApplyQuantity(1, out var quantity);
        return new TandemInstructorTrainingOrderItem(OrderItemID, Product.Product.ProductInfo?.Title ?? Config.DisplayName, Product.ProductID, valueInfo, depositAmount, quantity,
                                                     levels, personID, TicketComment.Value, CodeInfo.Default, default)
               {
                   Remarks = TicketComment.Value
               };
    }

    /// <summary>
    /// Free-text comment, empty until entered and stored unchanged; its value is sent as the order
    /// item's comment and as its remarks.
    /// </summary>
    readonly EditField<string> TicketComment = new(() => null, s => s);

    protected override VNode AdditionalContent()
    {
        // The comment field is offered only for one customer configuration; for every other
        // customer the card shows no extra content.
        if (Application.Instance.Customer != Customers.Sysavia)
            return null;
        return TicketComment.Render(InternationalString.T("Ticket comment",
                                                        "Ticketkommentar"), WFull & MB2);
    }
}
