/*
 * Pulls orders and bookings from a WooCommerce shop and turns them into local orders, payments and
 * schedulings by sending commands on the application bus. A timer calls the state-taking
 * ImportFromWooCommerce every minute. That method blocks overlapping runs, picks the start date
 * and calls the date-taking overload. The overload pages through orders and then bookings, makes
 * sure an import product catalog exists, submits orders not yet known and schedules booked items.
 * Three dictionaries keep state between runs: WooCommerce order IDs mapped to local order IDs,
 * WooCommerce order item IDs mapped to local item IDs, and the last creation time seen for each
 * booking.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using BC;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using BC.Billing.Order.Command;
using ACL.ES;
using ACL.MUI;
using ACL.Sys;
using BC.Billing.Invoice;
using BC.Billing.Payment;
using BC.Billing.Payment.Command;
using BC.Location;
using BC.Location.Command;
using BC.OrderItems;
using GarreMex.WooCommerceApi;
using GarreMex.WooCommerceApi.Model;
using BC.Billing.ProductCatalog.Command;
using BC.Webshop.Config;
using BC.Webshop.Course;
using BC.Webshop.Course.Command;
using Order = BC.Billing.Order.Order;
using OrderItem = BC.Billing.Order.OrderItem;
// ReSharper disable AssignNullToNotNullAttribute

namespace MainApp.Webshop
{
    internal class WooCommerceWorker : Worker
    {
        /// <summary>
        /// Null when the woocUrl setting is blank or missing; the import then does nothing.
        /// </summary>
        private readonly WooCommerceApiClient? ApiClient;
        private readonly ConfigProjection Config;
        private readonly OrderProjection Orders;
        private readonly VoucherCodeProvider VoucherCodeProvider;
        /// <summary>
        /// Maps WooCommerce order ID to local order ID. It is refilled from local orders on each
        /// run and extended as orders are submitted, so an order already in the map is skipped.
        /// </summary>
        private readonly Dictionary<int, AggregateID<Order>> VisitedOrders = new();
        /// <summary>
        /// Keyed by WooCommerce order item ID, which bookings carry as OrderItemID. A booking whose
        /// item ID is absent here is skipped.
        /// </summary>
        public Dictionary<int, AggregateID<OrderItem>[]> VisitedOrderItems { get; } = new();
        /// <summary>
        /// Creation time of the last handled state of each booking, keyed by booking ID. It lives
        /// only in memory, so after a restart every fetched booking is handled again.
        /// </summary>
        private readonly Dictionary<int, LocalDateTime> LastScheduling = new();

        /// <summary>
        /// User and password are read only when a URL is given.
        /// </summary>
        public WooCommerceWorker(ConfigProjection config, OrderProjection orders, VoucherCodeProvider voucherCodeProvider)
        {
            var apiUrl = WooCommerceWorker.GetSetting("woocUrl");
            if (!string.IsNullOrWhiteSpace(apiUrl))
                this.ApiClient = new WooCommerceApiClient(apiUrl, WooCommerceWorker.GetSetting("woocUser"),
                    WooCommerceWorker.GetSetting("woocPass"));
            this.Config = config;
            this.Orders = orders;
            this.VoucherCodeProvider = voucherCodeProvider;
        }

        private class TimerState
        {
            /// <summary>
            /// True if the first run is the very first one since the application start
            /// </summary>
            public bool IsFirstRun { get; set; } = true;
            /// <summary>
            /// True is the first run was once finished
            /// </summary>
            public bool IsFirstRunDone { get; set; }
            /// <summary>
            /// 1 while an import is in progress, otherwise 0
            /// </summary>
            public int Running;
        }

        /// <summary>
        /// Timer callback. It ignores any state that is not a TimerState and never lets two imports
        /// run at the same time.
        /// </summary>
        private void ImportFromWooCommerce(object? state)
        {
            if(state is not TimerState timerState)
                return;
            
            // After the first run has started (IsFirstRun cleared) and until it finishes, every
            // tick returns here, so the long first import is not overlapped.
            if (!timerState.IsFirstRun && !timerState.IsFirstRunDone)
                return;

            // Atomically sets Running to 1. If it was already 1, another tick is importing and
            // this one leaves.
            if (Interlocked.Exchange(ref timerState.Running, 1) == 1)
                return;

            // The first run looks back one month, later runs look back one day. The overlap is
            // harmless because known orders and unchanged bookings are skipped.
            var startDate = (timerState.IsFirstRun ? Time.Today.AddMonths(-1) : Time.Today.AddDays(-1));
            timerState.IsFirstRun = false;

            try
            {
                this.ImportFromWooCommerce(startDate);
            }
            catch (Exception exception)
            {
                // The exception is logged and not rethrown, so the flags below are still reset and
                // the timer keeps working.
                Log.Error(exception);
            }

            timerState.IsFirstRunDone = true;
            Interlocked.Exchange(ref timerState.Running, 0);
        }

        /// <summary>
        /// Returns at once when no API client was configured. Otherwise it blocks on each API call
        /// through .Result.
        /// </summary>
        public void ImportFromWooCommerce(DateOnly startDate)
        {
            if (null == this.ApiClient)
                return;
            var errors = new HashSet<string>();

            // Fetches items created after midnight of startDate, 50 per page, for both orders and
            // bookings.
            var filter = new FilterProperties
            {
                After = new LocalDateTime(startDate, TimeOnly.MinValue),
                PerPage = 50
            };

            int currentPage = 0;

            GarreMex.WooCommerceApi.Model.Order[] orders;
            var allOrders = new List<GarreMex.WooCommerceApi.Model.Order>();
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            // Pages are requested from 0 upward until an empty page comes back. With 120 orders,
            // pages 0–2 hold 50, 50 and 20, and page 3 is empty and ends the loop.
            do
            {
                orders = this.ApiClient.GetOrdersAsync(filter with { Page = currentPage }).Result!;
                allOrders.AddRange(orders);
                currentPage++;
                Console.WriteLine($"Elapsed: {stopwatch.Elapsed}, Order: {currentPage}");
            } while (orders.Length > 0);

            currentPage = 0;

            Booking[] bookings;
            var allBookings = new List<Booking>();
            do
            {
                bookings = this.ApiClient.GetBookingsAsync(filter with { Page = currentPage }).Result!;
                allBookings.AddRange(bookings);
                currentPage++;
                Console.WriteLine($"Elapsed: {stopwatch.Elapsed}, Booking: {currentPage}");
            } while (bookings.Length > 0);


            // Takes the first catalog whose name contains "import" in any letter case. If none
            // exists, a fresh ID is created.
            var catalogId = Projection<ProductCatalogProjection>.Instance
                .FirstOrDefault(catalog => catalog.Info.Name.Contains("import", StringComparison.OrdinalIgnoreCase))
                ?.ProductCatalogID ?? AggregateID<ProductCatalog>.Create();

            // Only a freshly created ID is missing from the projection, so the Import catalog is
            // added just once, with a wide validity range.
            if (null == Projection<ProductCatalogProjection>.Instance[catalogId])
                Application.Bus.Send(
                    new AddProductCatalog(catalogId, new ProductCatalogInfo("Import", new DateOnly(2000, 1, 1), new DateOnly(2100, 1, 1))));

            // Rebuilds the map from every local order whose external reference parses as an
            // integer, so orders imported before a restart are not submitted again.
            foreach (var order in this.Orders)
            {
                if (int.TryParse(order.Order.ExternalReference, out var id))
                    VisitedOrders[id] = order.OrderID;
            }

            foreach (var order in allOrders)
            {
                if(VisitedOrders.ContainsKey(order.ID))
                    continue;


                var wcontact = order.Billing;
                var contactInfo = new OrderContactInfo(wcontact.FirstName, wcontact.LastName, wcontact.Company, wcontact.Email, wcontact.Phone
                    , null, wcontact.Address1, wcontact.Address2, default, wcontact.Postcode, wcontact.City, wcontact.Country, wcontact.State
                    );

                // Stores the WooCommerce order ID as the external reference; this is what the loop
                // above parses back.
                var orderInfo = new OrderInfo(contactInfo) { ExternalReference = order.ID.ToString(), PointOfSale = PointOfSale.Webshop };

                // One WooCommerce line can yield several items, fee items are appended and nulls
                // are dropped. An order with no items is not recorded in VisitedOrders, so it is
                // tried again on the next run.
                var items = order.OrderItems.SelectMany(s => WooCommerceHelper.GetOrderItems(this, order, s))
                    .Concat(WooCommerceHelper.GetSimpleFeeItems(order)).WhereNotNull().ToArray();
                if (!items.Any())
                {
                    continue;
                }

                var aggregateId = AggregateID<Order>.Create();
                var createdAt = order.CreatedAt.ToOffset();

                // Submitted as Paid, timestamped with the WooCommerce creation time. The ID is
                // recorded before the command is sent.
                var command = new SubmitOrder(aggregateId, orderInfo, items, OrderState.Paid, this.VoucherCodeProvider) { Timestamp = createdAt };
                VisitedOrders.Add(order.ID, aggregateId);
                Application.Bus.Send(command);

                // Sums the gross amounts of items that carry a value; any other item counts as 0.
                var total = items.Sum(item => (item as IValueOrderItem)?.ValueInfo.Amount.GrossAmount ?? 0.0m);

                // The status pattern binds before &&. A manual payment for all items, transferred
                // to the cash register, is registered only for paid or completed orders with a
                // positive total. For example, items of 50 and 30 gross give one payment of 80.
                if (order.Status is OrderStatus.Paid or OrderStatus.Completed && total > 0)
                {
                    var itemIds = items.Select(item => item.OrderItemID).ToArray();
                    var payment = new ManualPaymentInfo(aggregateId, total,
                        ManualPaymentHandlingType.TransferToCashRegister, DateOnly.FromDateTime(createdAt.Date), 0.0m, null, null,
                        itemIds, default);

                    Application.Bus.Send(new RegisterPayment(AggregateID<BC.Billing.Payment.Payment>.Create(), payment));
                }
            }

            foreach (var b in allBookings)
            {
                // A booking whose order is not in the map, for example because that order had no
                // items, is skipped with a debug message.
                if (!this.VisitedOrders.TryGetValue(b.OrderID, out var orderId))
                {
                    Debug.WriteLine($"Booking with bookingID: {b.OrderItemID} and orderID: {b.OrderID} is missing the affiliated order");
                    continue;
                }

                if (!VisitedOrderItems.TryGetValue(b.OrderItemID, out var orderItemIds))
                {
                    Debug.WriteLine($"Booking with bookingID: {b.OrderItemID} and orderID: {b.OrderID} is missing the affiliated orderitemID");
                    continue;
                }

                // The first time a booking is seen, its creation time is stored. Later it is
                // handled again only if DateCreated is newer. A booking fetched every minute with
                // an unchanged DateCreated is therefore scheduled once per process.
                if (!this.LastScheduling.TryGetValue(b.ID, out var lastScheduling))
                    LastScheduling.Add(b.ID, b.DateCreated);
                else if (lastScheduling < b.DateCreated)
                    LastScheduling[b.ID] = b.DateCreated;
                else
                    continue;

                foreach (var itemId in orderItemIds)
                {
                    // The item type picks the command: tandem items are scheduled at the default
                    // location, AFF jump items get a course scheduling under a new course ID, and
                    // other types or items not found get none.
                    var item = Projection<OrderProjection>.Instance[itemId]?.OrderItem;
                    IAggregateCommand? command = null;

                    if (item is BaseTandemOrderItem)
                    {
                        var scheduling = new ScheduledOrderItem(itemId, orderId, b.Start, SchedulingType.TandemAppointment,
                            Location.DefaultLocation);
                        command = new ScheduleOrderItems(Location.DefaultLocation, new[] { scheduling });
                    }
                    else if (item is AffJumpOrderItem)
                    {
                        var scheduling = new ScheduledCourseItem(orderId, itemId, b.Start);
                        command = new ScheduleCourseOrderItem(AggregateID<Course>.Create(), scheduling);
                    }

                    if (command != null)
                        Application.Bus.Send(command);
                }
            }



            stopwatch.Stop();
            foreach (var error in errors.Distinct())
                Debug.WriteLine(error);
        }

        /// <summary>
        /// Fires immediately and then every minute. Every tick gets the same TimerState, so its
        /// flags persist between ticks.
        /// </summary>
        public override Timer InitTimer() => new(ImportFromWooCommerce, new TimerState(), TimeSpan.Zero, TimeSpan.FromMinutes(1));

        /// <summary>
        /// Looks up a value by name as a command-line argument or setting.
        /// </summary>
        internal static string GetSetting(string name) => Application.ArgumentOrSetting(name);

    }

}
