/*
 * Turns WooCommerce order lines into billing order items, creating catalog products and persons
 * when no match exists. GetOrderItems classifies each line by its raw product name and camera
 * option through GetOrderItemType. It then builds camera package info with GetTandemInfo, finds or
 * creates catalog products with GetProductIDs, and emits order items for each purchased unit. Fees
 * and discounts become negative simple items through GetSimpleFeeItems and CreateSimpleOrderItem.
 * Products are looked up in, and added to, the catalog held in ImportedCatalogID, and new products
 * and persons are registered by sending commands on the application bus. The IDs of the items
 * produced for a line are recorded in the worker's VisitedOrderItems, keyed by the WooCommerce
 * line ID.
 */
using ACL.ES;
using ACL.Sys;
using ACL.UI;
using BC;
using BC.Billing.Invoice;
using BC.Billing.Modification;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using BC.Billing.ProductCatalog.Command;
using BC.Location;
using BC.Manifest.Person;
using BC.OrderItems;
using BC.Package;
using BC.Package.Package;
using BC.Package.PackageGroup;
using BC.Person;
using BC.Person.Command;
using BC.Products;
using BC.Webshop.Config;
using System.Diagnostics;
using System.Globalization;
using GarreMex.WooCommerceApi.Model;
using Order = GarreMex.WooCommerceApi.Model.Order;
using OrderItem = BC.Billing.Order.OrderItem;

namespace MainApp.Webshop
{
    internal static partial class WooCommerceHelper
    {

        /// <summary>
        /// Evaluated once, when the type initializes: the first catalog whose name contains
        /// "import", ignoring case. If no such catalog exists, the initializer throws, and that
        /// surfaces as a TypeInitializationException on the first access to any static member of
        /// this class.
        /// </summary>
        public static AggregateID<ProductCatalog> ImportedCatalogID = ProjectionBase<ProductCatalogProjection>.Instance.FirstOrDefault(entry => entry.Info.Name.Contains("import", StringComparison.OrdinalIgnoreCase))?.ProductCatalogID ?? throw new Exception("no imported products catalog exists");

        private static readonly decimal DefaultHandCamPrice = 137.71m;
        /// <summary>
        /// Passed as OutsidePrice by several product-name cases in GetOrderItemType. GetTandemInfo
        /// then prices the camera package with this value instead of the package group price.
        /// </summary>
        private static readonly decimal DefaultOutsideCamPrice = 191.08m;
        private static readonly decimal DefaultAllInOneCamPrice = 244.46m;

        /// <summary>
        /// Classification returned by GetOrderItemType. GetOrderItems and GetProductIDs switch on
        /// it to choose the order item class and the kind of catalog product to create. A value
        /// that neither switch handles throws NotImplementedException there.
        /// </summary>
        private enum OrderItemType
        {
            /// <summary>
            /// Ignore yields no order items. GetOrderItems stops before recording anything in
            /// VisitedOrderItems.
            /// </summary>
            Ignore,
            /// <summary>
            /// Each purchased unit becomes two tandem tickets, and the line subtotal is divided by
            /// 2 to give the price of each ticket.
            /// </summary>
            TwoForOne,
            Ticket,
            Voucher,
            Donation,
            /// <summary>
            /// Becomes a tandem ticket that passes its gross amount where other tickets pass 0. A
            /// product created for it gets the whole jump price as its deposit amount.
            /// </summary>
            Deposit,

            /// <summary>
            /// The Stp values produce no order items in GetOrderItems and no product in
            /// GetProductIDs. CreateAffProduct maps each of them to a title fragment and a default
            /// price.
            /// </summary>
            StpAInAWeek,
            StpTicket1To16,
            StpTicket2Pack,
            StpGroundSchool,

            /// <summary>
            /// Carries no import info, so it gets no tandem info and no camera price. Its order
            /// item takes the per-unit gross price directly.
            /// </summary>
            MoneyVoucher,
            Referral,
            Event,
            PhotoVideoPackage,
        }

        /// <summary>
        /// Default prices for the four Stp types. CreateAffProduct uses them only when the import
        /// info has no OverridePrice.
        /// </summary>
        private static readonly decimal DefaultAInAWeekPrice = 3199m;
        private static readonly decimal Default1To16 = 199m;
        private static readonly decimal Default2Pack = 185m;
        private static readonly decimal DefaultGroundSchool = 75m;

        /// <summary>
        /// Yields one simple item per order fee, plus one for a positive discount, all with
        /// negative amounts. As an iterator, it parses nothing until the result is enumerated, so a
        /// bad fee total throws at enumeration time, not at the call.
        /// </summary>
        public static IEnumerable<SimpleOrderItem> GetSimpleFeeItems(Order order)
        {
            foreach (var fee in order.Fees)
            {
                // Parsing uses the invariant culture, so a period is the decimal separator
                // whatever the machine locale. A fee total that cannot be parsed aborts the
                // enumeration.
                if (!decimal.TryParse(fee.Total, NumberStyles.Any, CultureInfo.InvariantCulture, out var feeAmount))
                    throw new Exception("cannot parse fee amount");

                // Math.Abs followed by * -1 forces every fee negative whatever its sign. The
                // totals "15.00" and "-15.00" both yield -15.
                yield return CreateSimpleOrderItem(fee.Name, Math.Abs(feeAmount) * -1);
            }

            // The discount becomes an item only when it parses and is above zero. A missing,
            // unparsable, zero or negative DiscountTotal is skipped without an exception.
            if (decimal.TryParse(order.DiscountTotal, NumberStyles.Any, CultureInfo.InvariantCulture, out var discountAmount) && discountAmount > 0)
                yield return CreateSimpleOrderItem("discount", Math.Abs(discountAmount) * -1);
        }

        /// <summary>
        /// Builds the billing order items for one WooCommerce line. Because this is an iterator,
        /// all of its work runs only when the result is enumerated, and again on every
        /// re-enumeration. That work includes sending product and person commands on the bus and
        /// writing VisitedOrderItems. The items are first collected in a list, then recorded, then
        /// yielded.
        /// </summary>
        public static IEnumerable<OrderItem> GetOrderItems(WooCommerceWorker worker, Order order, GarreMex.WooCommerceApi.Model.OrderItem item)
        {
            // The title is HTML-decoded before it is localized, while GetOrderItemType matches on
            // the raw, undecoded name.
            var orderItemTitle = LocalizableString.T(ACL.Sys.HTMLEncoding.HTML2String(item.Name));

            var type = GetOrderItemType(item);
            // Null for lines whose import info is not a TandemImportInfo, such as money vouchers,
            // Stp lines and most ignored lines. Null tandem info makes camPrice 0 and leaves out
            // the camera price line.
            var tandemInfo = GetTandemInfo(type.importInfo, (string)orderItemTitle);
            var camPrice = tandemInfo?.CameraPackage.Price.GrossAmount ?? 0m;
            // A TwoForOne unit pays for two tickets, so the price of each ticket is half the unit
            // amount.
            var categoryMultiplier = type.orderItemType == OrderItemType.TwoForOne ? 2 : 1;

            // decimal.Parse throws on an unparsable subtotal, unlike the discount handling in
            // GetSimpleFeeItems.
            var amount = decimal.Parse(item.Subtotal, NumberStyles.Any, CultureInfo.InvariantCulture);

            AlterationItem? alterationItem = null;
            // Applies only to Ticket lines whose raw name contains the listed service group. These
            // take the first enabled modification whose title contains "Military". If none is
            // enabled, alterationItem stays null and the adjustment is 0.
            if (type.orderItemType == OrderItemType.Ticket && item.Name.Contains("Military, Police, Fire, EMS", StringComparison.OrdinalIgnoreCase))
                alterationItem = ProjectionBase<ModificationProjection>.Instance.EnabledModifications.FirstOrDefault(m => m.Info.Title.ToString().Contains("Military", StringComparison.OrdinalIgnoreCase))?.GetAlterationItem();
            var adjustment = alterationItem?.Alteration.AlterationValue ?? 0m;

            // The gross price of one ticket is the subtotal divided by quantity and by the
            // category multiplier, minus the camera price, plus the modification value. For
            // example, subtotal 391.08, quantity 1, camera 191.08 and no modification give 200. A
            // TwoForOne subtotal of 400 with quantity 1 and no camera gives 200 per ticket. A
            // quantity of zero throws DivideByZeroException.
            var itemPrice = PriceInfo.FromGross(amount / item.Quantity / categoryMultiplier - camPrice + adjustment, 0);

            (var productID, var packageID) = GetProductIDs(type.orderItemType, item, type.importInfo, tandemInfo, itemPrice.GrossAmount);

            var priceItems = Array.Empty<PriceItem>();

            // The camera package becomes its own price item only when it includes a hand or an
            // outside camera. Otherwise the whole per-ticket price is a single price item.
            if ((tandemInfo?.CameraPackage.HandCamera.HasAny() ?? false) || (tandemInfo?.CameraPackage.OutsideCamera.HasAny() ?? false))
            {
                priceItems = [
                    new PriceItem(orderItemTitle, itemPrice),
                    new PriceItem(LocalizableString.T("Camera package"), PriceInfo.FromGross(camPrice, decimal.Zero))
                ];
            }
            else
            {
                priceItems = [
                    new PriceItem(orderItemTitle, itemPrice)
                ];
            }
            // When a modification was found, the value info carries it as an alteration next to
            // the price items. Otherwise it is a plain ValueInfo.
            var valueInfo = alterationItem != null ? new ModifyableValueInfo(priceItems, [alterationItem]) : (IValueInfo)new ValueInfo(priceItems);

            // JumperName is split on single spaces. The first token becomes the first name, and a
            // last name is set only when there are exactly two tokens. Three words such as "A B C"
            // give first name "A" and no last name, and a null JumperName gives neither.
            var names = item.MetaData.JumperName?.Split(" ", StringSplitOptions.TrimEntries);

            var firstName = names?.FirstOrDefault();
            var lastName = names?.Length == 2 ? names[1] : null;

            var contactInfo = ContactInfo.FromLimitedInfo(firstName, lastName);

            var newItems = new List<OrderItem>();

            // One pass per purchased unit, each with a fresh order item ID. All units share the
            // same title, value info, contact and tandem info.
            for (int i = 1; i <= item.Quantity; i++)
            {
                OrderItem? newItem;

                switch (type.orderItemType)
                {
                    // Ignore and the Stp types produce no item. The null check below then ends the
                    // whole enumeration before VisitedOrderItems is touched.
                    case OrderItemType.Ignore:
                        newItem = default;
                        break;
                    case OrderItemType.TwoForOne:
                        // TwoForOne passes packageID, the single-tandem product, where other
                        // tickets pass their product. It passes the multiple-jumps product as the
                        // extra trailing argument.
                        newItem = new TandemTicketOrderItem(AggregateID<OrderItem>.Create(), orderItemTitle, packageID, valueInfo, CodeInfo.Default, default, contactInfo, 0, tandemInfo, productID);
                        break;
                    case OrderItemType.Ticket:
                    case OrderItemType.Donation:
                    case OrderItemType.Referral:
                        newItem = new TandemTicketOrderItem(AggregateID<OrderItem>.Create(), orderItemTitle, productID, valueInfo, CodeInfo.Default, default, contactInfo, 0, tandemInfo);
                        break;
                    case OrderItemType.Voucher:
                        newItem = new TandemVoucherOrderItem(AggregateID<OrderItem>.Create(), orderItemTitle, productID, valueInfo, new VoucherInfo(CodeInfo.Default, default, default, null, null), contactInfo, 0, tandemInfo);
                        break;
                    case OrderItemType.Deposit:
                        // Deposit passes the item's gross amount in the argument that the other
                        // tandem tickets set to 0.
                        newItem = new TandemTicketOrderItem(AggregateID<OrderItem>.Create(), orderItemTitle, productID, valueInfo, CodeInfo.Default, default, contactInfo, valueInfo.Amount.GrossAmount, tandemInfo);
                        break;
                    case OrderItemType.StpAInAWeek:
                    case OrderItemType.StpTicket1To16:
                    case OrderItemType.StpTicket2Pack:
                    case OrderItemType.StpGroundSchool:
                        newItem = default;
                        break;
                    case OrderItemType.MoneyVoucher:
                        // Money vouchers do not use valueInfo or the camera logic and take the
                        // per-unit gross price directly.
                        newItem = new MoneyVoucherOrderItem(AggregateID<OrderItem>.Create(), orderItemTitle, default, new VoucherInfo(CodeInfo.Default, default, default, null, null), itemPrice.GrossAmount);
                        break;
                    default:
                        // Reached for Event and PhotoVideoPackage.
                        throw new NotImplementedException($"{type.orderItemType} was not handled in order item creation");
                }

                // A null item ends the iterator for the whole line, not just for this unit. Every
                // unit of a line has the same type, so all of them are skipped.
                if (newItem is null)
                {
                    yield break;
                }

                // Every item records the WooCommerce line ID as ExtKey and the WooCommerce point
                // of sale as PointOfSaleForLastChange. Both are set through a non-destructive
                // with-copy.
                newItem = newItem with { ExtKey = item.ID.ToString(), PointOfSaleForLastChange = BC.Billing.Order.PointOfSale.WOOCOMMERCE };


                newItems.Add(newItem);

                if (type.orderItemType == OrderItemType.TwoForOne)
                {
                    // The second ticket of a pair copies the first, including ExtKey, price,
                    // contact and product IDs. Only the order item ID and the reset ticket code
                    // differ.
                    var subTicket = ((TandemTicketOrderItem)newItem) with { OrderItemID = AggregateID<OrderItem>.Create(), TicketCode = BC.Billing.Order.CodeInfo.Default };

                    newItems.Add(subTicket);
                }

            }

            // Only the first call for a given line ID records its order item IDs. Later calls for
            // the same line leave the stored array unchanged.
            if (!worker.VisitedOrderItems.ContainsKey(item.ID))
                worker.VisitedOrderItems.Add(item.ID, newItems.Select(orderItem => orderItem.OrderItemID).ToArray());

            // Recording happens on the first MoveNext, before the first item is yielded. A
            // consumer that stops early therefore still leaves the full set of IDs recorded.
            foreach (var orderItem in newItems)
                yield return orderItem;
        }

        /// <summary>
        /// Builds an AFF jump order item with quantity 1 at jumpPrice. It is linked to the person
        /// found or created from the order's billing address. The product ID must resolve in the
        /// catalog projection to an AffJumpProduct; if it is missing or of another kind, the method
        /// throws ArgumentNullException.
        /// </summary>
        private static AffJumpOrderItem GetAffItem(LocalizableString name, AggregateID<BC.Billing.ProductCatalog.Product> productID, BC.Billing.Order.IValueInfo valueInfo, decimal jumpPrice, Order order)
        {
            var product = Projection<ProductCatalogProjection>.Instance[productID]?.Product as AffJumpProduct;

            if (product == default)
            {
                throw new ArgumentNullException($"{name} can't find aff product when creatig an aff jump order item");
            }

            var linePrice = PriceInfo.FromGross(jumpPrice, 0m);

            // Training levels come from the product, with default values for the other three
            // inputs.
            var levels = TrainingLevelOrderItemPart.GetLevels(product, default, default, default, out var priceInfo);
            return new AffJumpOrderItem(AggregateID<OrderItem>.Create(), name, productID, valueInfo, 0m, new IntegerQuantityInfo(1, linePrice), levels, GetOrCreatePerson(order), default, CodeInfo.Default, default);

        }
        /// <summary>
        /// Resolves the billing customer to a person. It matches on email first, then on street
        /// address and last name together. Only an entry that is a SkydivingPerson supplies an ID;
        /// anything else counts as not found, and a new person is registered.
        /// </summary>
        private static AggregateID<BC.Person.Person> GetOrCreatePerson(Order order)
        {
            var address = order.Billing;

            // Blank fields never match. The fallback needs a non-empty Address1 and a non-empty
            // LastName, and both must match the same entry. The cast to a nullable entry type lets
            // the two lookups combine with ??.
            var queryEntry = ProjectionBase<PersonProjection>.Instance.FirstOrDefault(p => !string.IsNullOrEmpty(address.Email) && p.Matches(address.Email)) ?? (PersonProjection.PersonEntry?)ProjectionBase<PersonProjection>.Instance.FirstOrDefault(p =>!string.IsNullOrEmpty(address.Address1) &&  p.Matches(address.Address1) && !string.IsNullOrEmpty(address.LastName) && p.Matches(address.LastName));
            var personID = (queryEntry as SkydivingPerson)?.PersonID ?? default;

            if (personID == default)
            {
                // The current user is set to a DebugAdminEntry before the registration commands
                // are sent.
                ACL.ContextComponents.UserManagement.BC.User.UserProjection.CurrentUser = new ACL.ContextComponents.UserManagement.BC.User.UserProjection.DebugAdminEntry();

                // The new ID is generated here, so it can be returned right after sending without
                // reading anything back from the person projection.
                personID = AggregateID<BC.Person.Person>.Create();

                // The WooCommerce order ID is stored as ExternalReference. Missing first and last
                // names become empty strings, and the gender is Undisclosed.
                var registerPerson = new RegisterPerson(personID, new PersonInfo(ExternalReference: order.ID.ToString(), null, address.FirstName ?? string.Empty, null, address.LastName ?? string.Empty, null, null, Gender.Undisclosed, default, null, null), false);
                // The address gets zero for both decimal values and empty strings for a missing
                // street, postcode, city and country. Company and state may stay null.
                var addAddress = new AddAddress(personID, new AddressInfo(AggregateID<BC.Person.AddressInfo>.Create(), AddressKind.Postal, address.Address1 ?? string.Empty, address.Company, address.Postcode ?? string.Empty, address.City ?? string.Empty, address.State, address.Country ?? string.Empty, null, decimal.Zero, decimal.Zero));
                // Without an email, the batch carries null in place of the email command.
                var addEmailAddress = address.Email == null ? null : new AddEmailAddress(personID, new EmailAddressInfo(AggregateID<BC.Person.EmailAddressInfo>.Create(), EmailAddressKind.Private, address.Email));

                ACL.UI.Manager.Application.Bus.Send(new BatchCommand(true, registerPerson, addAddress, addEmailAddress));
            }

            return personID;
        }


        /// <summary>
        /// Returns the product and package IDs for a line. It reuses imported-catalog products
        /// whose title equals the HTML-decoded line name and otherwise creates new ones. For
        /// TwoForOne, productID is the multiple-jumps product and packageID is the single-tandem
        /// product inside it. For other types, packageID is the first matching JumpProductInfo when
        /// a product is found.
        /// </summary>
        private static (AggregateID<BC.Billing.ProductCatalog.Product> productID, AggregateID<BC.Billing.ProductCatalog.Product> packageID) GetProductIDs(OrderItemType type, GarreMex.WooCommerceApi.Model.OrderItem item, IImport? importInfo, TandemInfo? tandemInfo, decimal jumpPrice)
        {
            Debug.WriteLine(item.Name);
            // Throws when ImportedCatalogID has no entry in the projection.
            var productCatalogEntry = ProjectionBase<ProductCatalogProjection>.Instance[ImportedCatalogID];
            if (productCatalogEntry == null)
                throw new Exception("no import catalog exists");
            var packageID = default(AggregateID<BC.Billing.ProductCatalog.Product>);
            var productID = default(AggregateID<BC.Billing.ProductCatalog.Product>);

            var decodedItemName = ACL.Sys.HTMLEncoding.HTML2String(item.Name);
            // The title match is exact and case-sensitive, so any change in spelling or case
            // creates a new product. The query is lazy and runs again for each FirstOrDefault
            // below.
            var productEntries = productCatalogEntry.Products.Values.Where(entry => string.Equals((string)entry.Product.ProductInfo?.Title, decodedItemName));

            ProductEntry? productEntry = null;

            var jumpProduct = productEntries.FirstOrDefault(entry => entry.Product is JumpProductInfo);

            // TwoForOne needs a multiple-jumps product with this title. If only a single-jump
            // product has it, a new pair of products is created. Other types take the first title
            // match of any kind.
            if (type == OrderItemType.TwoForOne)
                productEntry = productEntries.FirstOrDefault(entry => entry.Product is MultipleJumpsProductInfo);
            else
                productEntry = productEntries.FirstOrDefault();


            if (productEntry is not null)
            {
                productID = productEntry.ProductID;
                packageID = jumpProduct?.ProductID ?? default;
            }
            else
            {
                // New products get the decoded line name as title, no further references and a
                // fixed validity range.
                var productInfo = new BC.Billing.ProductCatalog.ProductInfo(LocalizableString.T(ACL.Sys.HTMLEncoding.HTML2String(item.Name)), null, Array.Empty<AggregateID<BC.Billing.ProductCatalog.Product>>(), new DateOnly(2000, 1, 1), new DateOnly(2100, 1, 1), false);
                // Both IDs are fresh even when only one product is created. For non-TwoForOne
                // types the new packageID therefore refers to no product.
                productID = AggregateID<BC.Billing.ProductCatalog.Product>.Create();
                packageID = AggregateID<BC.Billing.ProductCatalog.Product>.Create();
                // Tandem-style types get a single JumpProductInfo. TwoForOne gets a multiple-jumps
                // product whose sub product is added under packageID during this call. Ignore, the
                // Stp types and MoneyVoucher create nothing.
                var product = type switch
                {
                    OrderItemType.Ticket or OrderItemType.Voucher or OrderItemType.Donation or OrderItemType.Deposit or OrderItemType.Referral => CreateTandemProduct(importInfo as TandemImportInfo, tandemInfo, jumpPrice, productInfo, isDeposit: type == OrderItemType.Deposit),
                    OrderItemType.TwoForOne => CreateMultipleJumpsProduct(productCatalogEntry.ProductCatalogID, packageID, productInfo, importInfo as TandemImportInfo, tandemInfo, jumpPrice),
                    OrderItemType.Ignore or OrderItemType.StpAInAWeek or OrderItemType.StpTicket1To16 or OrderItemType.StpTicket2Pack or OrderItemType.StpGroundSchool or OrderItemType.MoneyVoucher => (BC.Billing.ProductCatalog.Product?)null,
                    _ => throw new NotImplementedException($"{item.Name} was not handled in product creation"),
                };

                // Only a created product is sent; the IDs are returned either way.
                if (product is not null)
                    ACL.UI.Manager.Application.Bus.Send(new AddProduct(productCatalogEntry.ProductCatalogID, productID, product));
            }

            return (productID, packageID);
        }

        /// <summary>
        /// Builds a tax-inclusive tandem jump product priced at jumpPrice at the configured default
        /// altitude and location, accepting ticket and donation vouchers. jumpPrice is the
        /// per-ticket price from GetOrderItems, so a line of 391.08 with a 191.08 camera creates a
        /// product priced at 200. For a deposit, the deposit amount equals the whole jumpPrice;
        /// otherwise it is 0.
        /// </summary>
        private static JumpProductInfo CreateTandemProduct(TandemImportInfo? importInfo, TandemInfo? tandemInfo, decimal jumpPrice, BC.Billing.ProductCatalog.ProductInfo productInfo, bool isDeposit)
        {
            var linePrices = new ProductPrice(ProductPriceDefinition.Tax_Inclusive, default, jumpPrice, jumpPrice);

            var altitudePrices = new[]
            {
                new BC.Products.AltitudePrice(ProjectionBase<ConfigProjection>.Instance.GeneralConfig.DefaultAltitudeWithUnit, linePrices)
            };

            var location = new[] { BC.Location.Location.DefaultLocation };

            var voucherTypes = new[] { VoucherType.Ticket, VoucherType.Donation };

            var depositAmount = isDeposit ? jumpPrice : 0;

            // The package group comes from the tandem info's camera package and the tandem level
            // from the import info. Each falls back to default when its source is null.
            return new JumpProductInfo(productInfo, null, altitudePrices, tandemInfo?.CameraPackage.PackageGroupID ?? default, depositAmount, location, voucherTypes, new ExpirationDates(), importInfo?.TandemLevel ?? default, null);
        }

        /// <summary>
        /// Sends AddProduct for the single-tandem product under subProductID, then returns a
        /// multiple-jumps product that references it. The caller sends AddProduct for the returned
        /// product, so the sub product is always sent first. Both products share the same
        /// ProductInfo, and so the same title.
        /// </summary>
        private static MultipleJumpsProductInfo CreateMultipleJumpsProduct(AggregateID<BC.Billing.ProductCatalog.ProductCatalog> productCatalogID, AggregateID<BC.Billing.ProductCatalog.Product> subProductID, BC.Billing.ProductCatalog.ProductInfo productInfo, TandemImportInfo? importInfo, TandemInfo? tandemInfo, decimal jumpPrice)
        {

            var tandemProductInfo = CreateTandemProduct(importInfo, tandemInfo, jumpPrice, productInfo, isDeposit: false);

            ACL.UI.Manager.Application.Bus.Send(new AddProduct(productCatalogID, subProductID, tandemProductInfo));

            // The only sub product entry points at subProductID and is constructed with 2.
            return new MultipleJumpsProductInfo(productInfo, null, default, 0, [BC.Location.Location.DefaultLocation], new ExpirationDates(), default, [
                new SubTandemProduct(subProductID, 2, default, default, default, new ExpirationDates())
                ], default);
        }

        /// <summary>
        /// Finds an existing AffJumpProduct in any catalog whose title contains the fragment for
        /// the Stp type, ignoring case. It returns a copy of that product with ReducedPrice
        /// replaced and throws when nothing matches. The price is OverridePrice when present,
        /// otherwise the type's default.
        /// </summary>
        private static AffJumpProduct CreateAffProduct(OrderItemType type, GarreMex.WooCommerceApi.Model.OrderItem item, AggregateID<BC.Billing.ProductCatalog.ProductCatalog> productCatalogID, decimal jumpPrice, StpImportInfo? importInfo)
        {
            var allProducts = ProjectionBase<ProductCatalogProjection>.Instance.GetAllProducts().Where(entry => entry.Product is AffJumpProduct);

            var matchingEntry = allProducts.FirstOrDefault(entry =>
            {
                // The fragment depends only on type but is computed again for each candidate
                // entry. Non-Stp types search for the literal text "does not fit".
                var titleToMatch = type switch
                {
                    OrderItemType.StpAInAWeek => "a in a week",
                    OrderItemType.StpTicket1To16 => "1-16 retail",
                    OrderItemType.StpTicket2Pack => "2 jump package",
                    OrderItemType.StpGroundSchool => "ground school",
                    _ => "does not fit"
                };

                return entry.Product.ProductInfo?.Title?.ToString().Contains(titleToMatch, StringComparison.OrdinalIgnoreCase) ?? false;
            }
            );
            var product = matchingEntry?.Product as AffJumpProduct;

            // Only null falls back to the default, so StpImportInfo(0) prices at 0. For example,
            // StpTicket1To16 with StpImportInfo(175) gives 175, and with null import info it gives
            // Default1To16. Non-Stp types fall back to jumpPrice.
            var correctPrice = importInfo?.OverridePrice ?? type switch
            {
                OrderItemType.StpAInAWeek => DefaultAInAWeekPrice,
                OrderItemType.StpTicket1To16 => Default1To16,
                OrderItemType.StpTicket2Pack => Default2Pack,
                OrderItemType.StpGroundSchool => DefaultGroundSchool,
                _ => jumpPrice
            };

            if (product is null)
            {
                throw new Exception($"{item.Name} was not handled in aff product  creation");
            }

            // The with expression yields a modified copy. The product in the projection is left as
            // it is.
            product = product with
            {
                ReducedPrice = new ProductPrice(ProductPriceDefinition.Tax_Inclusive, default, correctPrice, correctPrice)
            };

            return product;
        }

        /// <summary>
        /// Builds camera package info for tandem lines only. It takes the first package whose hand
        /// and outside camera settings equal the import info's, priced from the first package group
        /// in the projection. First throws InvalidOperationException when no package or no group
        /// exists, so each camera pair produced by GetOrderItemType needs a matching package.
        /// </summary>
        private static TandemInfo? GetTandemInfo(IImport? importInfo, string productName)
        {
            if (importInfo is not TandemImportInfo tandemImportInfo)
                return null;

            var package = ProjectionBase<PackageProjection>.Instance.AllPackages.First(f => f.PackageInfo.HandCam == tandemImportInfo.HandCam && f.PackageInfo.OutsideCam == tandemImportInfo.OutsideCam);
            var packageGroup = ProjectionBase<PackageGroupProjection>.Instance.First();
            var packageGroupID = packageGroup.PackageGroupID;
            var price = BC.Billing.Invoice.PriceInfo.FromProductPrice(packageGroup.GetPriceForID(package.PackageID).Price);

            // An explicit OutsidePrice replaces the group price even when it is 0, as for the
            // free-video gift case. Its FromGross call uses a fixed second argument, where the
            // other FromGross calls in this class pass 0.
            if (tandemImportInfo.OutsidePrice.HasValue)
                price = PriceInfo.FromGross(tandemImportInfo.OutsidePrice.Value, 6.75m);

            var packageInfo = new CameraPackageInfo(tandemImportInfo.OutsideCam, tandemImportInfo.HandCam, packageGroupID, package.PackageID, package.PackageInfo.Name, price);

            // The altitude is the configured default, and the tandem level comes from the import
            // info.
            return new TandemInfo(packageInfo, ProjectionBase<ConfigProjection>.Instance.GeneralConfig.DefaultAltitudeWithUnit, tandemImportInfo.TandemLevel);
        }

        /// <summary>
        /// Import info for Stp lines. A null OverridePrice makes CreateAffProduct use the type's
        /// default price.
        /// </summary>
        private record StpImportInfo(decimal? OverridePrice) : IImport;
        /// <summary>
        /// Import info for tandem lines. The camera settings default to default(PhotoVideoInfo) and
        /// OutsidePrice to null, which keeps the package group price in GetTandemInfo.
        /// </summary>
        private record TandemImportInfo(TandemLevel TandemLevel, PhotoVideoInfo HandCam = default, PhotoVideoInfo OutsideCam = default, decimal? OutsidePrice = default) : IImport
        {
            public bool HasCam()
            {
                return true;
            }
        }

        /// <summary>
        /// Classifies a line in two steps. First the camera option string is mapped to a
        /// hand-camera and outside-camera pair, then the exact raw product name picks the type and
        /// import info. An unknown camera string throws NotImplementedException even for a line
        /// that the name switch would ignore, while an unknown name falls through to Ignore.
        /// </summary>
        private static (OrderItemType orderItemType, IImport? importInfo) GetOrderItemType(GarreMex.WooCommerceApi.Model.OrderItem item)
        {
            PhotoVideoInfo handCam, outsideCam;
            // Null and empty camera strings mean no cameras, the same as the explicit no-video
            // option.
            switch (item.MetaData.CamString)
            {
                case "SELFIE video by instructor: $129+tax":
                    (handCam, outsideCam) = (new PhotoVideoInfo(false, true), new PhotoVideoInfo(false, false));
                    break;
                case "PRO video by videographer: $179+tax":
                case "Premium (HD 1080p/Flash drive)":
                case "Standard (480p/DVD)":
                case "$191.08 pd on 4/21/22":
                case "High-definition (1080p) video/photos (Flash drive) $179+tax":
                    (handCam, outsideCam) = (new PhotoVideoInfo(false, false), new PhotoVideoInfo(true, true));
                    break;
                case "ULTIMATE video (by instructor AND videographer): $229+tax":
                    (handCam, outsideCam) = (new PhotoVideoInfo(false, true), new PhotoVideoInfo(true, true));
                    break;
                case "No video/photos now (may add later)":
                case "":
                case null:
                    (handCam, outsideCam) = (new PhotoVideoInfo(false, false), new PhotoVideoInfo(false, false));
                    break;
                default:
                    throw new NotImplementedException($"{item.MetaData.CamString} not handled");
            }

            // Names are compared exactly, case-sensitively and without HTML decoding. Variants
            // with curly or straight apostrophes, or with an encoded dash, each need their own
            // case. Cases naming a specific video package set their own camera pair and may set
            // OutsidePrice, overriding the pair from CamString. The other tandem cases pass
            // handCam and outsideCam through. Second-jump names get TandemLevel.Category2, and Stp
            // names carry their listed price as OverridePrice.
            return item.Name switch
            {
                "First Jump: Tandem Skydive Deposits (individuals or groups)" => (OrderItemType.Deposit, new TandemImportInfo(default, handCam, outsideCam)),
                "Tandem Skydive Donation - Skydive with ULTIMATE Video+Photos" => (OrderItemType.Donation, new TandemImportInfo(default, new PhotoVideoInfo(false, true), new PhotoVideoInfo(true, true))),

                "Tandem Skydive Donation" or "Tandem Skydive Donation - No video/photos" or "Donate to the Sysavia Houston drive to support local food pantries"
                    => (OrderItemType.Donation, new TandemImportInfo(default, handCam, outsideCam)),

                "Second Jump: Tandem Skydive" or "$99 Special Tandem Reservation" or "$99 Same-Day Second Tandem Special (Returning Customers Only)"
                    => (OrderItemType.Ticket, new TandemImportInfo(TandemLevel.Category2, handCam, outsideCam)),
                "Back to School Friday Special!" or "Double Dip Tandem Special" or "Double Dare Tandem Thursdays!" or "Tandem 2-Fer/BOGO Tuesdays!" or "Tandem 2-Fer Tuesdays!" or
                    "Valentine's Day 2-Fer Special" or "Valentine’s Day 2-Fer Special - Skydives only" or "Valentine's Day 2-Fer Special - Skydives only"
                    => (OrderItemType.TwoForOne, new TandemImportInfo(default, handCam, outsideCam)),
                "Valentine’s Day 2-Fer Special - Skydives with two HD video+photo packages (+$382.16)" or
                    "Valentine's Day 2-Fer Special - Skydives with two HD video+photo packages (+$382.16)"
                    => (OrderItemType.TwoForOne, new TandemImportInfo(default, OutsideCam: new PhotoVideoInfo(true, true), OutsidePrice: DefaultOutsideCamPrice)),
                "Valentine's Day 2-Fer Special - Skydives with two HD video+photo packages (+$296.76)"
                    => (OrderItemType.TwoForOne, new TandemImportInfo(default, OutsideCam: new PhotoVideoInfo(true, true), OutsidePrice: 148.38m)),

                "Gift Certificate: Custom Amount"
                    => (OrderItemType.MoneyVoucher, null),

                // Aff
                "Skydiver Training Program Skydives - \"A\" License in a Week: $3199" or
                    "Programa de Entranamiento de Paracaidista: Saltos - \"A\" License in a Week: $3199" or
                    "Skydiver Training Program Gifts - \"A\" License in a Week: $3199"
                    => (OrderItemType.StpAInAWeek, new StpImportInfo(3199)),
                "Skydiving “A” License in a Week" or "Skydiving \"A\" License in a Week"
                    => (OrderItemType.StpAInAWeek, default),
                "Skydiver Training Program Skydives - \"A\" License in a Week: $2,900"
                    => (OrderItemType.StpAInAWeek, new StpImportInfo(2900)),
                "Skydiver Training Program Jump Reservations"
                    => (OrderItemType.StpTicket1To16, new StpImportInfo(0)),
                "Skydiver Training Program Gifts - STP Levels 1-16: $199 ea" or "Skydiver Training Program Skydives - STP Levels 1-16: $199 ea"
                    => (OrderItemType.StpTicket1To16, new StpImportInfo(199)),
                "Skydiver Training Program Skydives - STP Levels 1-16: $175 ea"
                    or "Skydiver Training Program Gifts - STP Levels 1-16: $175 ea"
                    => (OrderItemType.StpTicket1To16, new StpImportInfo(175)),
                "Black Friday Special: Skydiver Training Program 2-Pack"
                    => (OrderItemType.StpTicket2Pack, default),
                "Skydiver Training Program Skydives - STP 2-Pack: $370" =>
                    (OrderItemType.StpTicket2Pack, new StpImportInfo(370)),
                "Skydiver Training Program Skydives - STP 2-Pack: $325" or
                 "Skydiver Training Program Gifts - STP 2-Pack: $325"
                 => (OrderItemType.StpTicket2Pack, new StpImportInfo(325)),
                "Skydiver Training Program Class" or "Skydiver Training Program Gifts - STP Ground School: $75"
                    => (OrderItemType.StpGroundSchool, new StpImportInfo(75)),

                // Tandem
                "$99 Prepaid Special/Raincheck Tandem Reservation" or "Rain Check Tandem Reservation" or
                    "Primer salto: reservas de paracaidismo en tándem (Houston)" or "First Jump: Tandem Skydive Bookings (Houston)" or
                    "Jump for the Rose Tandem Skydive - No video/photos" or "First Jump: Tandem Skydive for U.S. Military, Police, Fire, EMS, Healthcare Workers" or
                    "ADMIN Tandem Skydive Reservations" or "RESERVATIONS: Redeem First Tandem Skydive Gifts" or "First Jump: Tandem Skydive Bookings" or
                    "Father’s Day Special - Skydive only" or "Mother’s Day Special - No video/photos" or "First Jump: March Special! - Skydive only" or
                    "Father's Day Special - Skydive only (save $40!)" or "Mother's Day Special - Skydive only (save $40!)" or
                    "First Jump: Tandem Skydive Bookings (Houston) (Extra Weekday Times)" or "Father's Day Special - No video/photos" or "Mother's Day Special - No video/photos" or "ADMIN Tandem Reservations"
                    => (OrderItemType.Ticket, new TandemImportInfo(default, handCam, outsideCam)),
                "Father’s Day Special - Skydive with ULTIMATE Video+Photos"
                    => (OrderItemType.Ticket, new TandemImportInfo(default, new PhotoVideoInfo(false, true), new PhotoVideoInfo(true, true))),
                "Father’s Day Special - Skydive with Selfie Video"
                    => (OrderItemType.Ticket, new TandemImportInfo(default, new PhotoVideoInfo(false, true))),
                "Mother’s Day Special - With video/photos" or "Father’s Day Special - Skydive with PRO Video+Photos"
                    => (OrderItemType.Ticket, new TandemImportInfo(default, OutsideCam: new PhotoVideoInfo(true, true))),
                "Father's Day Special - Skydive + high-definition video/photo package (save $60!)" or
                    "Mother's Day Special - Skydive + high-definition video/photo package (save $60!)"
                    => (OrderItemType.Ticket, new TandemImportInfo(default, OutsideCam: new PhotoVideoInfo(true, true))),
                "First Jump: March Special! - Skydive with HD video+photo package (+$191.08)"
                    => (OrderItemType.Ticket, new TandemImportInfo(default, OutsideCam: new PhotoVideoInfo(true, true), OutsidePrice: DefaultOutsideCamPrice)),
                "Jump for the Rose Tandem Skydive - High-resolution 1080p video on Flash/USB drive ($179+tax)" or
                    "Father's Day Special - High-resolution 1080p video on Flash/USB drive ($179+tax)"
                    => (OrderItemType.Ticket, new TandemImportInfo(default, OutsideCam: new PhotoVideoInfo(true, true), OutsidePrice: DefaultOutsideCamPrice)),
                "Father's Day Special - Premium 1080p HD on Flash drive ($159+tax)" or
                    "Mother's Day Special - Premium 1080p HD on Flash drive ($159+tax)"
                    => (OrderItemType.Ticket, new TandemImportInfo(default, OutsideCam: new PhotoVideoInfo(true, true), OutsidePrice: 169.73m)),
                "First Jump: March Special! - Skydive with HD video+photo package (+$148.38)"
                    => (OrderItemType.Ticket, new TandemImportInfo(default, OutsideCam: new PhotoVideoInfo(true, true), OutsidePrice: 148.38m)),



                "First Jump: Tandem Skydive Bookings (by referral)" or "Third-Party Tandem Reservations" or "First Jump: Tandem Skydive Bookings by Referral"
                    => (OrderItemType.Referral, new TandemImportInfo(default, handCam, outsideCam)),
                "Black Friday First Skydive Gift Special! - Skydive only ($80 off)" or "First Tandem Skydive Gift - No video/photos" or "First Tandem Skydive Gift Certificate - No video/photos" or
                    "First Tandem Skydive Gift Certificate" or "Black Friday First Skydive Gift Special! - No video/photos"
                    => (OrderItemType.Voucher, new TandemImportInfo(default, handCam, outsideCam)),
                "First Tandem Skydive Gift - Skydive with Selfie Video"
                    => (OrderItemType.Voucher, new TandemImportInfo(default, HandCam: new PhotoVideoInfo(false, true))),
                "First Tandem Skydive Gift - Skydive with ULTIMATE Video+Photos"
                    => (OrderItemType.Voucher, new TandemImportInfo(default, HandCam: new PhotoVideoInfo(false, true), OutsideCam: new PhotoVideoInfo(true, true))),
                "Black Friday First Skydive Gift Special! - Skydive with FREE video/photos ($179 off)"
                    => (OrderItemType.Voucher, new TandemImportInfo(default, OutsideCam: new PhotoVideoInfo(true, true), OutsidePrice: 0)),
                "First Tandem Skydive Gift Certificate - High-resolution 1080p video on Flash/USB drive ($179+tax)"
                    or "Black Friday First Skydive Gift Special! - High-resolution 1080p video on Flash/USB drive ($179+tax)"
                    or "First Tandem Skydive Gift - Skydive with PRO Video+Photos"
                    or "First Tandem Skydive Gift - With video/photos"
                    or "First Tandem Skydive Gift Certificate - With video/photos"
                    => (OrderItemType.Voucher, new TandemImportInfo(default, OutsideCam: new PhotoVideoInfo(true, true), OutsidePrice: DefaultOutsideCamPrice)),
                "First Tandem Skydive Gift Certificate - Standard 480p on DVD ($139+tax)"
                    => (OrderItemType.Voucher, new TandemImportInfo(default, OutsideCam: new PhotoVideoInfo(true, true), OutsidePrice: 148.38m)),
                "First Tandem Skydive Gift Certificate - Premium 1080p HD on Flash drive ($159+tax)" or
                    "Black Friday First Skydive Gift Special! - Premium 1080p HD on Flash drive ($159+tax)"
                    => (OrderItemType.Voucher, new TandemImportInfo(default, OutsideCam: new PhotoVideoInfo(true, true), OutsidePrice: 169.73m)),

                "Video and Photos Package for Tandem Skydiving" or "Video and Photos Package for Tandem Skydiving - Premium 1080p HD on Flash drive ($159+tax)"
                or "Video and Photos Package for Tandem Skydiving - Standard 480p on DVD ($139+tax)"
                    => (OrderItemType.Ignore, new TandemImportInfo(default, OutsideCam: new PhotoVideoInfo(true, true), OutsidePrice: null)),

                "Bunkhouse Beds" or "Rating Course Deposit - Coach" or "Rating Course Deposit - Tandem Instructor" or
                    "Canopy Course Deposit" or "Rating Course Deposit - AFF Instructor" => (OrderItemType.Ignore, null),
                // Ignore events
                "2023 Sysavia Houston preNationals Registration – ON SITE Competitors" or
                    "2023 Sysavia Houston preNationals Registration – REMOTE Teams - AE Freestyle Open" or
                    "2023 Sysavia Houston preNationals Registration – REMOTE Teams - AE Freestyle Intermediate" or
                    "Sysavia Houston Labor Day Boogie Registration 2023" or
                    "Early Bird load – Labor Day Boogie Day 1" or
                    "TeXXas 20-Way – Houston – 2023" or
                    "Texas TBS State Record" or
                    "Tropical Space Camp 2022!" or
                    "2022 Sysavia Houston preNationals - 4-Way Formation Skydiving" or
                    "Project 19 Training Camp!!!" or
                    "2022 Sysavia Houston preNationals – REMOTE - 4-Way FS" or
                    "2022 Sysavia Houston preNationals – REMOTE - 4-way VFS" or
                    "2022 Sysavia Houston preNationals &#8211; REMOTE - 4-Way FS" or
                    "2022 Sysavia Houston preNationals - REMOTE - 4-Way FS" or
                    "Sysavia Houston Labor Day Boogie Registration 2021" or
                    "TeXXas 20-Way - Houston - 2022" or
                    "Women's Texas TBS record" or
                    "Live Bigz 2022!" or
                    "42way Tailgate Party" or
                    "Sysavia Big-Way Fundamentals (SBWF)/TBS - Mar 5-6, 2022 Single" or
                    "Sysavia Big-Way Fundamentals (SBWF)/TBS - Mar 5-6, 2022" or
                    "Sysavia Big-Way Fundamentals (SBWF)/TBS - Feb, 2022" or
                    "Night Jumps - Nov, 2021" or
                    "2021 TeXas Speedway 10way meet" or
                    "Bigass Skydive Adventure" or
                    "Sysavia Big-Way Fundamentals (SBWF) - August camp" or
                    "Tropical Space Camp 2021!" or
                    "2021 Sysavia Houston preNationals - 4-Way Formation Skydiving" or
                    "Sysavia Big-Way Fundamentals (SBWF) - Feb camp" or
                    "Sysavia Big-Way Fundamentals (SBWF) - April camp" or
                    "TeXXas 20-Way 2021" =>
                    (OrderItemType.Ignore, null),
                // Ignore sky card tickets
                "Lift Tickets" or "Fund Your Account" or "Experienced Skydiver Gifts" or "100-Jump Block" or
                "Unlimited Jump Package: Sysavia Houston 2023" or "Unlimited Jump Package: Sysavia Houston 2021" or "High-Altitude Jumps"
                => (OrderItemType.Ignore, null),
                _ => (OrderItemType.Ignore, default),
            };
        }

        /// <summary>
        /// Decodes HTML entities in the name and wraps the gross amount into a simple order item
        /// with a fresh ID and quantity 1. The same price info serves as both the value and the
        /// unit price, with 0 as the second FromGross argument. GetSimpleFeeItems calls it with
        /// negative amounts.
        /// </summary>
        internal static BC.OrderItems.SimpleOrderItem CreateSimpleOrderItem(string name, decimal amount)
        {
            name = ACL.Sys.HTMLEncoding.HTML2String(name);
            var amountInfo = PriceInfo.FromGross(amount, 0m);
            return new SimpleOrderItem(AggregateID<OrderItem>.Create(), LocalizableString.T(name), default, new CharacteristicsInfo(null), new ValueInfo(amountInfo), new IntegerQuantityInfo(1, amountInfo));
        }
    }
}
