/*
 * Runs the back-office checkout for the manifest desk. The operator picks a person, and optionally
 * one of that person's teams. That choice decides which account, contact details and extra order
 * info the base checkout uses, and which cart items can be built. ProductToCartItem turns a
 * catalog product into a cart item by its runtime type. Each cart item renders its own editor and
 * later yields order items from whatever options are selected at that moment. Person tickets share
 * a manual-price form and a modification form through TicketCartItem. Team tickets and block
 * tickets share altitude and premium selection through BlockTicketOptions.
 */
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Components;
using static ACL.MUI.DOM;
using static ACL.MUI.Components.PopperComponent;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.Sys;
using ACL.UI.React;
using ACL.Units;
using BC;
using BC.Billing.Account;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.Payment;
using BC.Billing.ProductCatalog;
using BC.Config;
using BC.Manifest.Config;
using BC.Manifest.Person;
using BC.Manifest.Ticket;
using BC.OrderItems;
using BC.Person;
using BC.Products;
using BC.SpecialEvent;
using BC.Team;
using MainApp.Billing.Controller;
using MainApp.Components;
using MainApp.Controller;
using MainApp.Manifest.Controller.Backend.PersonView;
using MainApp.Webshop.Controller.Backend.Orchestrator;
using MainApp.Webshop.Controller.CustomFrontends.Sysavia;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MainApp.Manifest.Controller.Backend;

internal partial class CheckoutController : BaseCheckoutController
{
   /// <summary>
   /// Maps each person who was selected to the UTC time of their latest selection. It feeds the
   /// "last selected" column, which shows the ten newest entries. Entries are never removed, and
   /// OnReset does not clear them, so the list lasts for the life of this controller.
   /// </summary>
   private readonly Dictionary<AggregateID<Person>, DateTimeOffset> MostRecentPeople = new();

   private AggregateID<Person> _PersonID;

   /// <summary>
   /// Every person selection should go through this property, including clicks in the recent list,
   /// so that the team reset and the timestamp happen together.
   /// </summary>
   public AggregateID<Person> PersonID
   {
      get => _PersonID;
      set
      {
         // Selecting the same person again returns here. The chosen team is kept and the
         // recent-list timestamp is not refreshed.
         if (_PersonID == value) return;
         _PersonID = value;
         // The team picker only offers teams of the current person, so a team chosen for the
         // previous person is dropped on every change.
         TeamID = default;
         // Clearing the selection to default records nothing, so the recent list holds only real
         // people.
         if (_PersonID != default) MostRecentPeople[_PersonID] = DateTimeOffset.UtcNow;
      }
   }

   private readonly PersonController PersonController = new();
   private AggregateID<Team> TeamID;
   /// <summary>
   /// Allows one special-event item per checkout. Once it is set, the event picker is hidden and
   /// its callback refuses further additions until OnReset clears it.
   /// </summary>
   private bool EventAdded;

   /// <summary>
   /// Clears the selection for a fresh checkout. Assigning PersonID goes through the setter, which
   /// also clears TeamID.
   /// </summary>
   protected override void OnReset()
   {
      PersonID = default;
      TeamID = default;
      EventAdded = false;
   }

   /// <summary>
   /// Looks up the account owned by the selected person. The result is null when the projection has
   /// no such entry. AccountID then falls back to default, which hides the deposit button and makes
   /// AddAccountDepositCartItem do nothing.
   /// </summary>
   private AccountProjection.AccountEntry? Account => Projection<AccountProjection>.Instance[new PersonAccountOwner(PersonID)];

   public override AggregateID<BC.Billing.Account.Account> AccountID => Account?.AccountID ?? default;

   protected override CashRegisterModule CashRegisterSelection => RootController.CashRegisterSelection;

   protected override PointOfSale OrderPointOfSale => PointOfSale.Manifest;

   /// <summary>
   /// Builds three columns. The first holds person search, account balance, team picker and event
   /// picker. The second lists unpaid jumps. The third lists recently selected people and is
   /// omitted while that list is empty.
   /// </summary>
   protected override VNode RenderExtraSelections()
   {
      // Unpaid usages come from the person's ticket entries that are service users, followed by
      // the entries of the selected team. The two sources are concatenated, not merged.
      var serviceUserEntries = Projection<TicketProjection>.Instance
                                                       .GetPersonEntries(PersonID).OfType<TicketProjection.IServiceUserEntry>()
                                                       .Concat(Projection<TicketProjection>.Instance.GetTeamEntries(TeamID));

      return Div.W100.CardChild(
                    // selections
                    PersonController.RenderOnlyModal(),
                    Row.W100.PT4(
                          Col.W1_3(
                                Row.ItemsCenter(DropdownSearchComponent<PersonProjection.PersonEntry>
                                                   .Use(Tr.SelectPerson, Projection<PersonProjection>.Instance.GetEnabledPersonsUnordered(),
                                                        e => PersonID = e?.PersonID ?? default,
                                                        () =>
                                                        {
                                                           // Label shown for the current selection. It is the
                                                           // person's name in bold, or null when the projection
                                                           // has no entry for PersonID.
                                                           var entry = Projection<PersonProjection>.Instance[PersonID];
                                                           return entry != null ? Text(entry.NickLastNameOrganization, Styles.FontBold) : null;
                                                        }, RenderHelper.RenderPersonSearchCard,
                                                        Placement.Right,
                                                        Styles.W1.Grow),
                                              PersonID == default ? null : PersonController.RenderOnlyModalOpenButton(PersonID).MR2()),
                                // account balance
                                Row.H2C.AlignItemsBaseline(
                                      Text($"{Tr.AccountBalance}: {Account?.Balance.ToCurrencyString()}"),
                                      AccountID == default
                                         ? null
                                         : IconButton(IconButtonType.Add, AddAccountDepositCartItem)),
                                // team and event selection
                                PersonID == default
                                   ? null
                                   : Row(Projection<TeamProjection>.Instance[PersonID].Any()
                                            ? DropdownPickerComponent<TeamProjection.TeamEntry>.Use(Projection<TeamProjection>.Instance[TeamID]?.NameAndSize ?? Tr.Team,
                                                                                                   Projection<TeamProjection>.Instance[PersonID],
                                                                                                   e => Text(e.NameAndSize),
                                                                                                   e => TeamID = e.TeamID,
                                                                                                   Placement.Right)
                                            : null,
                                         !EventAdded && Projection<SpecialEventProjection>.Instance.Any(e => !e.IsDisabled)
                                            ? DropdownPickerSearchComponent<SpecialEventEntry>.Use(T.Add2(Tr.Event),
                                                                                                   Projection<SpecialEventProjection>.Instance.Where(p => !p.IsDisabled),
                                                                                                   entry => Text(entry.Info.Title),
                                                                                                   entry =>
                                                                                                   {
                                                                                                      // Checked again inside the callback, not only when
                                                                                                      // rendering, so a second pick before the next render
                                                                                                      // cannot add a second event item. An event item also
                                                                                                      // needs a person to attach to.
                                                                                                      if (PersonID == default || EventAdded) return;
                                                                                                      EventAdded = true;
                                                                                                      AddToCart(new SpecialEventCartItem(PersonID, entry.SpecialEventID));
                                                                                                   })
                                            : null)
                               ),
                          // unpaid jumps
                          Col.W1_3(Div.CardSubChild(H2(Tr.UnpaidJumps),
                                                    Fragment(serviceUserEntries.SelectMany(e => e.UnpaidServiceUsages).GroupBy(j => (j.NeededTicket, j.IsRepeatService))
                                                                           .Select(PersonUnpaidJumpsController.RenderJumpEntry)))),

                          // most recent people
                          MostRecentPeople.Count == 0
                             ? null
                             : Col.W1_3(Div.Section(H4(Tr.LastSelected),
                                                    Fragment(MostRecentPeople.OrderByDescending(kvp => kvp.Value).Take(10)
                                                                             .Select(kvp => Text(Projection<PersonProjection>.Instance[kvp.Key]?.NickLastNameOrganization,
                                                                                                 Styles.Clickable, () => PersonID = kvp.Key)))))));
   }

   /// <summary>
   /// Reads AccountID once so the check and the item use the same value. With no account, nothing
   /// is added to the cart.
   /// </summary>
   protected void AddAccountDepositCartItem()
   {
      var accountID = AccountID;
      if (accountID != default) AddToCart(new AccountDepositCartItem(accountID));
   }

   public override string ToCurrencyString(decimal value) => value.ToCurrencyString();

   /// <summary>
   /// Chooses the cart item from the runtime type of the catalog product. Arms are tested top to
   /// bottom, so a more specific product type must come before any base type it derives from. A
   /// team ticket gives null while no team is selected. All three gear-rental types share
   /// GearRentalCartItem. A product missing from the catalog reaches the last arm with p null, so
   /// the logged message is just " not implemented".
   /// </summary>
   protected override BaseCartItem? ProductToCartItem(AggregateID<BC.Billing.ProductCatalog.Product> productID) =>
      Projection<ProductCatalogProjection>.Instance[productID]?.Product switch
      {
         UnlimitedSportJumpsProduct p           => new UnlimitedSportJumpsCartItem(PersonID, productID, p),
         UnlimitedJumpsProduct p                => new UnlimitedJumpsCartItem(PersonID, productID, p),
         SportJumpProduct p                     => new SportJumpCartItem(PersonID, productID, p),
         ObserverProduct p                      => new ObserverCartItem(PersonID, productID, p),
         SpecialtyJumpProduct p                 => new SpecialtyJumpCartItem(PersonID, productID, p),
         AffJumpProduct p                       => new AffJumpCartItem(PersonID, productID, p),
         TandemInstructorTrainingJumpProduct p  => new TandemInstructorTrainingCartItem(PersonID, productID, p),
         PersonalTeamTicketProduct p            => new PersonalTeamTicketCartItem(PersonID, productID, p),
         TeamTicketProduct p                    => TeamID == default ? null : new TeamTicketCartItem(TeamID, productID, p),
         PerJumpGearRentalProduct p             => new GearRentalCartItem(PersonID, productID, p),
         DailyGearRentalProduct p               => new GearRentalCartItem(PersonID, productID, p),
         DailyGearRentalPackingProduct p        => new GearRentalCartItem(PersonID, productID, p),
         SimpleProductInfo p                    => new SimpleCartItem(productID, p),
         SimpleCodeProductInfo p                => new SimpleCodeCartItem(productID, p),
         var p                                  => BC.Log.Error<BaseCartItem>(p?.GetType().FullName + " not implemented", null)
      };

   /// <summary>
   /// Each property reads the payment config from the projection on every access, so callers always
   /// see the current config rather than a snapshot.
   /// </summary>
   public class PaymentSettingsProvider : IPaymentSettingsProvider
   {
      private PaymentConfigInfo Config => Projection<ConfigProjection>.Instance.PaymentConfig;
      public PaymentFee[] PaymentFees => Config.PaymentFees;
      public ManualPaymentHandlingType[] DisabledManualTypes => Config.DisabledManualTypes;
      public EnginePaymentHandlingType[] DisabledEngineTypes => Config.DisabledEngineTypes;
      public decimal TipTax => Config.TipTax;
      public decimal PaymentFeeTax => Config.PaymentFeeTax;
   }

   protected override IPaymentSettingsProvider GetPaymentSettingsProvider() => new PaymentSettingsProvider();

   protected override OrderContactInfo GetOrderContact() => GetContactInfo(PersonID);

   /// <summary>
   /// Builds order contact data from the first address, first email address and first phone number
   /// on record. If the person is unknown, every field derived from the person is null and the date
   /// of birth is default. The language is always Undefined, and the SMS opt-out comes from the
   /// webshop email config, not from the person.
   /// </summary>
   public static OrderContactInfo GetContactInfo(AggregateID<Person> personID)
   {
      var person   = Projection<PersonProjection>.Instance[personID];
      var address  = person?.Addresses.FirstOrDefault()?.Info;
      return new OrderContactInfo(person?.Info.FirstName, person?.Info.LastName,
                                  address?.Company, person?.EmailAddresses.FirstOrDefault()?.Info.Address,
                                  person?.PhoneNumbers.FirstOrDefault()?.Info.Number, null, address?.StreetAddress, null, person?.Info.DateOfBirth ?? default,
                                  address?.ZipCode, address?.City, address?.Country, address?.Region,
                                  Languages.Undefined, Projection<BC.Webshop.Config.ConfigProjection>.Instance.EmailConfig.OptOutOfSms(), null);
   }

   protected override IExtraOrderInfo GetExtraInfo() => new RegisteredPersonExtraOrderInfo(PersonID);

   /// <summary>
   /// Submitting and choosing products both require a selected person. Until then the checkout
   /// cannot produce an order.
   /// </summary>
   protected override bool IsSubmittable => PersonID != default;
   protected override bool IsProductSelectable => PersonID != default;

   /// <summary>
   /// Cart item for putting money into the selected account. The amount is typed in by the
   /// operator, starts at zero and is not tied to a catalog price.
   /// </summary>
   private class AccountDepositCartItem : BaseCartItem
   {
      public AccountDepositCartItem(AggregateID<BC.Billing.Account.Account> accountID) : base(AccountDepositOrderItem.AccountDepositProductID)
      {
         this.accountID   = accountID;
         // an order item id carries no arguments; the deposit's product id goes to the base constructor above
         // OrderItemID.Args = new[] { (nameof(ProductID), AccountDepositOrderItem.AccountDepositProductID.ToString()) };
      }

      private AggregateID<BC.Billing.Account.Account> accountID;
      /// <summary>
      /// Written only by the input field in Render. It is parsed through MoneyRoundingFromString,
      /// so stored amounts are already rounded the way money is.
      /// </summary>
      private decimal Amount;

      /// <summary>
      /// An iterator, so Amount is read when the caller enumerates. Edits made after the item was
      /// added are included.
      /// </summary>
      public override IEnumerable<OrderItem> GetOrderItems()
      {
         yield return new AccountDepositOrderItem(OrderItemID,
                                                  LocalizableString.T("Account Deposit", "Account Einzahlung"),
                                                  ProductID, accountID, Amount);
      }

      /// <summary>
      /// Shown with "N2", so 12.5 appears as 12.50, with grouping and separators following the
      /// current culture.
      /// </summary>
      public override VNode Render() =>
         InputField(T.Deposit, Amount.ToString("N2"), s => Amount = PriceInfo.MoneyRoundingFromString(s));
   }

   /// <summary>
   /// Generic product with an integer quantity and optional characteristics. Characteristics and
   /// quantity together decide the price.
   /// </summary>
   private class SimpleCartItem(AggregateID<BC.Billing.ProductCatalog.Product> productID, SimpleProductInfo product)
      : IntegerQuantityCartItem(productID)
   {
      private SimpleProductInfo product = product;

      /// <summary>
      /// Created once per cart item, so characteristic choices persist across re-renders until the
      /// item is removed.
      /// </summary>
      private readonly CharacteristicsSelection Characteristics = new(product.CharacteristicsInfo);

      public override IEnumerable<OrderItem> GetOrderItems()
      {
         var cInfo = Characteristics.GetInfo();
         // PriceHelper combines quantity, base price and chosen characteristics. It returns the
         // total value and reports the quantity info through its out parameter, which is stored on
         // the order item.
         var value = PriceHelper.GetValue(Quantity.Value, product.Price, cInfo, null,
                                          out var quantity);
         yield return new SimpleOrderItem(OrderItemID,
                                          product.ProductInfo.Title, ProductID,
                                          cInfo, value, quantity);
      }

      public override VNode Render() => Col(Text(product.ProductInfo.Title), Characteristics.Render());
   }

   private class SimpleCodeCartItem(AggregateID<BC.Billing.ProductCatalog.Product> productID, SimpleCodeProductInfo product)
      : BaseCartItem(productID)
   {
      private SimpleCodeProductInfo product = product;

      private readonly CharacteristicsSelection Characteristics = new(product.CharacteristicsInfo);

      public override IEnumerable<OrderItem> GetOrderItems()
      {
         var cInfo = Characteristics.GetInfo();
         // Code products are always priced for a quantity of one, and the order item carries
         // CodeInfo.Default.
         var value = PriceHelper.GetValue(1, product.Price, cInfo, null,
                                          out var quantity);
         yield return new SimpleCodeOrderItem(OrderItemID,
                                              product.ProductInfo.Title, ProductID,
                                              cInfo, value, CodeInfo.Default);
      }

      public override VNode Render() => Col(Text(product.ProductInfo.Title), Characteristics.Render());
   }

   /// <summary>
   /// One cart item type for three gear-rental products. ProductToCartItem only builds it with
   /// PerJumpGearRentalProduct, DailyGearRentalProduct or DailyGearRentalPackingProduct. Any other
   /// FixedPriceProduct would make the switch expression below throw.
   /// </summary>
   private class GearRentalCartItem(AggregateID<Person> personID, AggregateID<BC.Billing.ProductCatalog.Product> productID, FixedPriceProduct product)
      : IntegerQuantityCartItem(productID)
   {
      private AggregateID<Person> personID   = personID;
      private FixedPriceProduct   product = product;

      public override IEnumerable<OrderItem> GetOrderItems()
      {
         // Uses the product's current price and multiplies it by the chosen quantity.
         // ApplyQuantity returns the total and the quantity info that goes into the order item.
         var price = new ValueInfo(product.Price.GetCurrentPrice(), false).ApplyQuantity(Quantity.Value, out var quantityInfo);
         yield return product switch
         {
            PerJumpGearRentalProduct p     => new PerJumpGearRentalOrderItem(OrderItemID,
                                                                             p.ProductInfo.Title, ProductID,
                                                                             price, quantityInfo, personID, 1, null),
            DailyGearRentalProduct p       => new DailyGearRentalOrderItem(OrderItemID,
                                                                           p.ProductInfo.Title, ProductID,
                                                                           price, quantityInfo, personID, 1, null),
            DailyGearRentalPackingProduct p => new DailyGearRentalPackingOrderItem(OrderItemID,
                                                                                   p.ProductInfo.Title, ProductID,
                                                                                   price, quantityInfo, personID, 1, null)
         };
      }

      public override VNode Render() =>
         Row(Styles.MultiTextRow, Text(Projection<PersonProjection>.Instance[personID]?.NickLastNameOrganization), Text(product.ProductInfo.Title));
   }

   /// <summary>
   /// Ticket owned by a team rather than a person. It uses the same altitude and premium options as
   /// block tickets. It has no manual-price or modification form, so its value always comes from
   /// those options.
   /// </summary>
   private class TeamTicketCartItem : IntegerQuantityCartItem
   {
      private AggregateID<Team> teamID;
      private TeamTicketProduct product;
      private readonly BlockTicketOptions      Block;

      private string? Comment;

      public TeamTicketCartItem(AggregateID<Team> teamID, AggregateID<BC.Billing.ProductCatalog.Product> productID, TeamTicketProduct product) : base(productID)
      {
         this.teamID  = teamID;
         this.product = product;
         // Built after product is assigned, because BlockTicketOptions needs the product's
         // altitude and premium lists.
         Block        = new BlockTicketOptions(this.product);
      }

      public override IEnumerable<OrderItem> GetOrderItems()
      {
         // Passes null for both manual price and modifications, so BlockTicketOptions always
         // prices from the selected altitude and premium.
         var value = Block.GetValue(Quantity.Value, null, null, out var quantity);
         yield return new TeamTicketOrderItem(OrderItemID, product.ProductInfo.Title,
                                              ProductID,
                                              value,
                                              quantity,
                                              product.TeamSize,
                                              Block.Altitude.Value.Altitude,
                                              Block.Premium.Value.Premium,
                                              teamID,
                                              product.Quantity,
                                              Comment);
      }

      public override VNode Render()
      {
         var team = Projection<TeamProjection>.Instance[teamID];

         return Div(Row(Styles.MultiTextRow, Text(team?.NameAndSize), Text(product.ProductInfo?.Title)),
                    Block.Render(),
                    InputArea(Tr.Comment, Comment, s => Comment = s));
      }
   }

   /// <summary>
   /// Base for person-bound tickets. It adds a comment, a manual-price form and a modification
   /// form. Render and GetOrderItems are sealed. Subclasses only supply GetOrderItem and,
   /// optionally, RenderExtraOptions, and each ticket yields exactly one order item.
   /// </summary>
   protected abstract class TicketCartItem : IntegerQuantityCartItem, IManualPriceCartItem, IDiscountableCartItem
   {
      protected readonly AggregateID<Person> PersonID;
      private readonly BC.Billing.ProductCatalog.Product Product;
      protected string?                  Comment;

      protected TicketCartItem(AggregateID<Person> personID, AggregateID<BC.Billing.ProductCatalog.Product> productID, BC.Billing.ProductCatalog.Product product) : base(productID)
      {
         Product   = product;
         PersonID  = personID;
         // Receives GetOrderItem as a delegate, so the form works with the subclass's order item
         // built from its current options.
         ModificationForm = new ModificationForm(GetOrderItem);
      }

      protected abstract OrderItem GetOrderItem();

      #region Price

      public ManualPriceForm ManualPriceForm { get; } = new();

      public ModificationForm ModificationForm { get; }

      /// <summary>
      /// A manual single price replaces the regular price entirely. The modification alterations
      /// are still applied on top of it, and the third argument marks the value as manual.
      /// </summary>
      protected IValueInfo? GetManualPrice() =>
         ManualPriceForm.ManualSinglePrice is { } priceInfo
            ? BaseValueInfo.CreateInfo(priceInfo, ModificationForm.GetAlterations(), true)
            : null;

      /// <summary>
      /// Falls back to the regular price with alterations only when no manual price is entered. The
      /// next overload does the same for prices given as a PriceItem array.
      /// </summary>
      protected IValueInfo GetModifiedPrice(PriceInfo regularPrice) =>
         GetManualPrice() ?? BaseValueInfo.CreateInfo(regularPrice, ModificationForm.GetAlterations());

      protected IValueInfo GetModifiedPrice(PriceItem[] regularPrice) =>
         GetManualPrice() ?? BaseValueInfo.CreateInfo(regularPrice, ModificationForm.GetAlterations());

      #endregion

      public sealed override VNode Render()
      {
         var person = Projection<PersonProjection>.Instance[PersonID];

         return Div(Row(Styles.MultiTextRow, Text(person?.NickLastNameOrganization), Text(Product.ProductInfo?.Title)),
                    RenderExtraOptions(),
                    InputArea(Tr.Comment, Comment, s => Comment = s));
      }

      protected virtual VNode? RenderExtraOptions() => null;

      /// <summary>
      /// Sealed iterator that yields exactly one item, built from the options current at
      /// enumeration time.
      /// </summary>
      public sealed override IEnumerable<OrderItem> GetOrderItems()
      {
         yield return GetOrderItem();
      }
   }

   private class UnlimitedJumpsCartItem : UnlimitedCartItem
   {
      public UnlimitedJumpsCartItem(AggregateID<Person> personID, AggregateID<BC.Billing.ProductCatalog.Product> productID, UnlimitedJumpsProduct product) : base(personID,
                                                                                                                                                              productID,
                                                                                                                                                              product)
      {
      }

      /// <summary>
      /// Price is the current product price, or the manual price, with alterations, multiplied by
      /// the quantity. The validity range comes from the two date fields.
      /// </summary>
      protected override OrderItem GetOrderItem() =>
         new UnlimitedJumpsOrderItem(OrderItemID, Product.ProductInfo?.Title, ProductID,
                                     GetModifiedPrice(Product.Price.GetCurrentPrice()).ApplyQuantity(Quantity.Value, out var quantityInfo), quantityInfo,
                                     StartDate.Value, EndDate.Value, PersonID, Comment);
   }

   private class UnlimitedSportJumpsCartItem : UnlimitedCartItem
   {
      public UnlimitedSportJumpsCartItem(AggregateID<Person> personID, AggregateID<BC.Billing.ProductCatalog.Product> productID, UnlimitedSportJumpsProduct product) : base(personID, productID, product)
      {
      }

      protected override OrderItem GetOrderItem() =>
         new UnlimitedSportJumpsOrderItem(OrderItemID, Product.ProductInfo?.Title, ProductID,
                                          GetModifiedPrice(Product.Price.GetCurrentPrice()).ApplyQuantity(Quantity.Value, out var quantityInfo), quantityInfo,
                                          StartDate.Value, EndDate.Value, PersonID, Comment);
   }

   /// <summary>
   /// Base for unlimited-jump passes. It adds an editable start and end date next to the ticket
   /// fields.
   /// </summary>
   private abstract class UnlimitedCartItem : TicketCartItem
   {
      protected readonly FixedPriceProduct Product;
      protected readonly DateEditField     StartDate;
      protected readonly DateEditField     EndDate;

      protected UnlimitedCartItem(AggregateID<Person> personID, AggregateID<BC.Billing.ProductCatalog.Product> productID, FixedPriceProduct product) :
         base(personID, productID, product)
      {
         Product   = product;
         // Today is captured once at construction. The start defaults to the day the item was
         // created, and the end defaults to the last day of that year, even if the item is
         // rendered later.
         var today = Time.Today;
         StartDate = new DateEditField(() => today);
         EndDate   = new DateEditField(() => new DateOnly(today.Year, 12, 31));
      }

      protected override VNode? RenderExtraOptions()
      {
         return Row(StartDate.Render(T.Start), EndDate.Render(T.End));
      }
   }

   private partial class SportJumpCartItem : BlockTicketCartItem
   {
      private SportJumpProduct product;

      /// <summary>
      /// The manual price, if one is entered, takes precedence inside Block.GetValue. Otherwise the
      /// selected altitude and premium are priced with the modification alterations.
      /// </summary>
      protected override OrderItem GetOrderItem() =>
         new SportJumpOrderItem(OrderItemID, product.ProductInfo.Title, ProductID,
                                Block.GetValue(Quantity.Value, GetManualPrice(), ModificationForm.GetAlterations(), out var quantityInfo), quantityInfo,
                                Block.Altitude.Value.Altitude, Block.Premium.Value.Premium, PersonID, product.Quantity, Comment);
   }

   private partial class ObserverCartItem : TicketCartItem
   {
      private ObserverProduct product;
      public EditField<PremiumPrice> Premium;

      /// <summary>
      /// A manual price wins. Otherwise the altitude part is a zero price with no altitude, so the
      /// regular value rests on the selected premium and the alterations.
      /// </summary>
      private IValueInfo GetValue(int orderItemQuantity, out IntegerQuantityInfo? quantityInfo) =>
         GetManualPrice()?.ApplyQuantity(orderItemQuantity, out quantityInfo)
         ?? PriceHelper.GetValue(orderItemQuantity, new AltitudePrice(default, ProductPrice.Zero), Premium.Value, ModificationForm.GetAlterations(), out quantityInfo);

      /// <summary>
      /// Premium choices are shown only when the product offers more than one. With a single
      /// premium there is nothing to choose.
      /// </summary>
      protected override VNode RenderExtraOptions()
      {
         return Fragment(
                         product.PremiumPrices.Length > 1
                            ? Row(product.PremiumPrices.Select(p => CheckBox(p.Premium ?? Tr.None, () => Premium.Value.Equals(p),
                                                                             b => Premium.Value = p)))
                            : null);
      }

      protected override OrderItem GetOrderItem() =>
         new ObserverOrderItem(OrderItemID, product.ProductInfo.Title, ProductID, GetValue(Quantity.Value, out var quantityInfo), quantityInfo,
                               product.ObserverType, Premium.Value.Premium, PersonID, product.Quantity, Comment);
   }

   private partial class SpecialtyJumpCartItem : BlockTicketCartItem
   {
      private SpecialtyJumpProduct product;

      protected override OrderItem GetOrderItem() =>
         new SpecialJumpOrderItem(OrderItemID, product.ProductInfo.Title, ProductID,
                                  Block.GetValue(Quantity.Value, GetManualPrice(), ModificationForm.GetAlterations(), out var quantityInfo), quantityInfo,
                                  product.SpecialtyJump, Block.Altitude.Value.Altitude, Block.Premium.Value.Premium, PersonID, product.Quantity, Comment);
   }

   private partial class PersonalTeamTicketCartItem : BlockTicketCartItem
   {
      private PersonalTeamTicketProduct product;

      protected override OrderItem GetOrderItem() =>
         new PersonalTeamTicketOrderItem(OrderItemID, product.ProductInfo.Title, ProductID,
                                         Block.GetValue(Quantity.Value, GetManualPrice(), ModificationForm.GetAlterations(), out var quantityInfo), quantityInfo,
                                         Block.Altitude.Value.Altitude, Block.Premium.Value.Premium, PersonID, product.Quantity, Comment);
   }

   /// <summary>
   /// Holds the altitude and premium choice for a block-ticket product. It is shared by
   /// TeamTicketCartItem and every BlockTicketCartItem, and prices the ticket from that choice.
   /// </summary>
   public class BlockTicketOptions
   {
      private readonly BlockTicketProduct Product;
      public EditField<AltitudePrice> Altitude;
      public EditField<PremiumPrice>  Premium;

      public BlockTicketOptions(BlockTicketProduct product)
      {
         Product  = product;
         // Each choice defaults to the first listed price. First throws if the product lists no
         // altitude or no premium prices.
         Altitude = new EditField<AltitudePrice>(() => Product.AltitudePrices.First());
         Premium  = new EditField<PremiumPrice>(() => Product.PremiumPrices.First());
      }

      public IValueInfo GetValue(int orderItemQuantity, IValueInfo? manualPrice, AlterationItem[] modifications, out IntegerQuantityInfo? quantityInfo)
      {
         // A manual price bypasses altitude and premium completely. Only the quantity is applied
         // to it.
         if (manualPrice != null) return manualPrice.ApplyQuantity(orderItemQuantity, out quantityInfo);

         return PriceHelper.GetValue(orderItemQuantity, Altitude.Value, Premium.Value, modifications, out quantityInfo);
      }

      public VNode Render() => Render(Product, Altitude, Premium);

      /// <summary>
      /// Static so the same picker can render edit fields that are not owned by an instance. A row
      /// is drawn only when there are at least two choices. Each checkbox ignores its boolean and
      /// assigns its own option, so the rows behave as single-choice pickers.
      /// </summary>
      public static VNode Render(BlockTicketProduct product, EditField<AltitudePrice> altitude, EditField<PremiumPrice> premium)
      {
         // Altitudes are labelled in the manifest's default altitude unit. The number and the
         // translated unit name are joined by a space.
         var altitudeUnit = Projection<ConfigProjection>.Instance.ManifestConfig.DefaultAltitudeUnit;
         string FormatAltitude(Altitude altitude) => $"{altitude.ToString(altitudeUnit)} {UnitTranslations.I(altitudeUnit)}";
         return Fragment(product.AltitudePrices.Length > 1
                            ? Row(product.AltitudePrices.Select(a => CheckBox(FormatAltitude(a.Altitude), () => altitude.Value.Equals(a),
                                                                              b => altitude.Value = a)))
                            : null,
                         product.PremiumPrices.Length > 1
                            ? Row(product.PremiumPrices.Select(p => CheckBox(p.Premium ?? Tr.None, () => premium.Value.Equals(p),
                                                                             b => premium.Value = p)))
                            : null);
      }
   }

   /// <summary>
   /// Person ticket whose extra options are the altitude and premium pickers of its
   /// BlockTicketOptions.
   /// </summary>
   private abstract class BlockTicketCartItem : TicketCartItem
   {
      protected readonly BlockTicketOptions Block;

      protected BlockTicketCartItem(AggregateID<Person> personID, AggregateID<BC.Billing.ProductCatalog.Product> productID,
                                    BlockTicketProduct product) : base(personID, productID, product)
      {
         Block = new BlockTicketOptions(product);
      }

      protected override VNode RenderExtraOptions()
      {
         return Block.Render();
      }
   }

   private partial class AffJumpCartItem : TrainingCartItem
   {
      private AffJumpProduct product;

      protected override OrderItem GetOrderItem()
      {
         // GetLevels builds the training levels from the product, the manual price and the
         // alterations. Through manualValue it returns the value that is then multiplied by the
         // quantity. The regular price is therefore derived inside GetLevels, not here.
         var levels = TrainingLevelOrderItemPart.GetLevels(product, 0, ManualPriceForm.ManualSinglePrice, ModificationForm.GetAlterations(), out var manualValue);

         return new AffJumpOrderItem(OrderItemID, product.ProductInfo.Title, ProductID,
                                     manualValue.ApplyQuantity(Quantity.Value, out var quantityInfo), 0,
                                     quantityInfo, levels, PersonID, Comment, CodeInfo.Default, default);
      }
   }

   private partial class TandemInstructorTrainingCartItem : TrainingCartItem
   {
      private TandemInstructorTrainingJumpProduct product;

      protected override OrderItem GetOrderItem()
      {
         // Priced the same way as the AFF item. Levels and value come from GetLevels, and then the
         // quantity is applied.
         var levels = TrainingLevelOrderItemPart.GetLevels(product, 0, ManualPriceForm.ManualSinglePrice, ModificationForm.GetAlterations(), out var manualValue);

         return new TandemInstructorTrainingOrderItem(OrderItemID, product.ProductInfo.Title, ProductID,
                                                      manualValue.ApplyQuantity(Quantity.Value, out var quantityInfo), 0,
                                                      quantityInfo, levels, PersonID, Comment, CodeInfo.Default, default);
      }
   }

   /// <summary>
   /// Narrows the product to a training-jump product for its subclasses and adds no behaviour of
   /// its own.
   /// </summary>
   private abstract class TrainingCartItem : TicketCartItem
   {
      protected TrainingCartItem(AggregateID<Person> personID,
                                 AggregateID<BC.Billing.ProductCatalog.Product> productID,
                                 TrainingJumpProduct product) : base(personID,
                                                                     productID, product)
      {
      }
   }

   private partial class SpecialEventCartItem : BaseCartItem
   {
      /// <summary>
      /// Delegates the editor, the resulting order items and error state to a special-event
      /// frontend. The cart item itself only adds the person and event title header.
      /// </summary>
      private readonly SysaviaSpecialEventFrontend Frontend;
      private AggregateID<Person> personID;

      public override VNode Render() =>
         Div(Row(Styles.MultiTextRow, Text(Projection<PersonProjection>.Instance[personID]?.NickLastNameOrganization),
                 Text(Frontend.SpecialEventEntry?.Info.Title, Styles.FontBold)), Frontend.RenderBackend());

      /// <summary>
      /// Order items come directly from the frontend's current forms, so the item's content is
      /// whatever the operator filled in there.
      /// </summary>
      public override IEnumerable<OrderItem> GetOrderItems() => Frontend.GetResultingItems();

      /// <summary>
      /// The item counts as erroneous when the base check fails or any of the frontend's product
      /// forms are erroneous.
      /// </summary>
      public override bool HasErrors => base.HasErrors || Frontend.ProductFormsErroneous;
   }
}
