/*
 * Works out which root mode the app runs in from startup arguments, container arguments or a
 * setting. It then drives the matching controller for that mode and customer. The constructor
 * reads the mode once and builds the controllers. RunApp reads the mode again and creates or
 * reruns the controllers that depend on a link id. Render sends the view to one controller, picked
 * by mode and often by customer. The login controller's reset callback and the shared user/logout
 * sidebar entry tie the backend, mobile backend and frontend controllers together. AppName,
 * TryGetTheme and GetRemPixel change the page's name, theme and sizing by mode and customer.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using BC.Webshop.Config;
using BC.Webshop.SelfBooking;
using BC.Billing.Order;
using MainApp.Billing.Controller;
using MainApp.Controller;
using MainApp.Manifest.Controller;
using ACL.ES;
using ACL.Sys;
using ACL.UI;
using ACL.UI.React;
using ACL.UI.Manager;
using ACL.ContextComponents.UserManagement.UI.Controllers;
using ACL.MUI.Components.SidebarModule;
using ACL.ContextComponents.UserManagement.BC.Role;
using ACL.ContextComponents.UserManagement.BC.User;
using MainApp.Webshop.Controller;
using MainApp.Webshop.Controller.CustomFrontends;
using MainApp.Webshop.Controller.CustomFrontends.DaltaTra;
using MainApp.Webshop.Controller.CustomFrontends.Solbeno;
using MainApp.Webshop.Controller.CustomFrontends.Hurricane;
using MainApp.Webshop.Controller.CustomFrontends.SelfScheduling;
using MainApp.Webshop.Controller.CustomFrontends.Sysavia;
using MainApp.Webshop.Controller.CustomFrontends.ValviTro;
using MainApp.Webshop.Controller.CustomFrontends.TakeOff;
using MainApp.Webshop.Controller.CustomFrontends.TandemSkyDive;
using MainApp.Webshop.Controller.CustomFrontends.TicketFrontend;

namespace MainApp
{
    class RootController
    {
        /// <summary>
        /// Set in the constructor by a lookup with no setting name, then set again on every RunApp
        /// call using "Mode" as the setting name.
        /// </summary>
        private RootMode Mode;
        /// <summary>
        /// The raw string found next to the mode's argument key; it is null when the mode came from
        /// a setting. Only IDPayment reads it, passing it to PaymentReturnController.
        /// </summary>
        private string ModeValue;
        private readonly Session Session;
        public enum RootMode
        {
            /// <summary>
            /// First member, so it is default(RootMode); the lookup returns it when nothing
            /// matches, and Render then returns null.
            /// </summary>
            None,
            Backend,
            ManifestFrontend,
            LoadView,
            PilotView,
            StaffLoadView,
            TandemLoadView,
            Agenda,
            WebshopMobile,
            Booking,
            VoucherBooking,
            MultipleJumpsBooking,
            MultipleJumpsVoucherBooking,
            MoneyVoucherBooking,
            TicketBooking,
            RedeemVoucher,
            RequestLink,
            SelfBooking,

            SelfPayment,
            ValueVoucher,
            IDPayment,
            Event,
            ResetPassword,
        }

        /// <summary>
        /// Lazy, so the login controller is built only when a backend-style mode renders or the
        /// sidebar logout entry fires. After login or logout it calls ResetLoggedInStates, and the
        /// "login" argument/setting flag is passed into it.
        /// </summary>
        private readonly Lazy<LoginController<Session>> LoginController;
        private readonly LoggedInUserController UserController = new LoggedInUserController(true);

        /// <summary>
        /// ThreadStatic gives each thread its own cached module, built on that thread's first
        /// access from the BaseSession instance current at that moment.
        /// </summary>
        [ThreadStatic]
        static CashRegisterModule? _CashRegisterSelection;
        public static CashRegisterModule CashRegisterSelection => _CashRegisterSelection ?? (_CashRegisterSelection = new CashRegisterModule(ACL.UI.Manager.BaseSession<Session>.Instance));

        private FrontendController FrontendController;
        public BackendController BackendController { get; private set; }

        /// <summary>
        /// The four load view controllers differ only in the mode passed in; Render picks one by
        /// RootMode.
        /// </summary>
        private readonly LoadViewController LoadViewController = new LoadViewController(LoadViewControllerMode.Default);
        private readonly LoadViewController PilotViewController = new LoadViewController(LoadViewControllerMode.Pilot);
        private readonly LoadViewController StaffLoadViewController = new LoadViewController(LoadViewControllerMode.Staff);
        private readonly LoadViewController TandemLoadViewController = new LoadViewController(LoadViewControllerMode.Tandem);
        private readonly TandemAffAgendaController TandemAffAgendaController = new TandemAffAgendaController();

        private readonly PaymentReturnController PaymentReturnController;
        private readonly BookingPlacementController BookingPlacementController;
        private readonly TelmerioBooking TelmerioAppointmentBooking;
        private readonly TelmerioBooking TelmerioVoucherBooking;
        private readonly Webshop.Controller.CustomFrontends.Hurricane.Cart HurricaneShopController;
        private readonly BookingPage SolbenoShopController;
        private readonly BookingPage BookingPage = new BookingPage();
        private readonly EvtaroBooking EvtaroAppointmentBooking;
        private readonly EvtaroBooking EvtaroVoucherBooking;
        /// <summary>
        /// Sysavia shops combine a voucher type with a shop type: Tandem appointment/voucher,
        /// TwoForOne ticket/voucher, and a money voucher.
        /// </summary>
        private readonly SysaviaBooking SysaviaVoucherBooking = new(BC.Products.VoucherType.Voucher, BaseBooking.ShopType.Tandem);
        private readonly SysaviaBooking SysaviaAppointmentBooking = new(BC.Products.VoucherType.Appointment, BaseBooking.ShopType.Tandem);
        private readonly SysaviaBooking SysaviaMultipleJumpsTicketBooking = new(BC.Products.VoucherType.Appointment, BaseBooking.ShopType.TwoForOne);
        private readonly SysaviaBooking SysaviaMultipleJumpsVoucherBooking = new(BC.Products.VoucherType.Voucher, BaseBooking.ShopType.TwoForOne);
        private readonly SysaviaBooking SysaviaMoneyVoucherBooking = new(BC.Products.VoucherType.Voucher, BaseBooking.ShopType.MoneyVoucher);
        private readonly TakeOffBooking TakeOffVoucherBooking = new TakeOffBooking(BaseBooking.ShopType.Tandem,
            BC.Products.VoucherType.Voucher);
        private readonly TakeOffBooking TakeOffAppointmentBooking = new TakeOffBooking(BaseBooking.ShopType.Tandem,
            BC.Products.VoucherType.Appointment);
        private readonly TakeOffBooking TakeOffMoneyVoucherBooking = new TakeOffBooking(BaseBooking.ShopType.MoneyVoucher,
            BC.Products.VoucherType.Voucher);

        private readonly DaltaTraBooking DaltaTraAppointmentBooking = new DaltaTraBooking(BaseBooking.ShopType.Tandem, BC.Products.VoucherType.Appointment);
        private readonly DaltaTraBooking DaltaTraVoucherBooking = new DaltaTraBooking(BaseBooking.ShopType.Tandem, BC.Products.VoucherType.Voucher);

        /// <summary>
        /// Both stay null until RunApp runs in SelfBooking or SelfPayment mode, and until then
        /// Render shows nothing for those modes. Each is replaced whenever the link id changes.
        /// </summary>
        private SelfSchedulingController? SelfScheduling;
        private SelfSchedulingController? SelfPayment;

        private RedeemVoucherController? RedeemVoucherController;
        private RequestLinkController? RequestLinkController;
        /// <summary>
        /// Lazy, so the event frontend is built only when Event mode first renders.
        /// </summary>
        private readonly Lazy<SysaviaSpecialEventFrontend> SysaviaSpecialEventFrontend = new(() => new SysaviaSpecialEventFrontend());
        private BackendController MobileBackendController;
        private readonly Lazy<TicketFrontend> TicketFrontend = new(() => new TicketFrontend());

        /// <summary>
        /// Built only for a reset token that passes validation. Otherwise it is set back to null,
        /// and Render shows nothing.
        /// </summary>
        private ResetPasswordController? ResetPasswordController = null;

        private static Customers CurrentCustomer => Application.Instance.Customer;

        /// <summary>
        /// An explicit "appname" argument or setting wins. Otherwise the backend-style modes get
        /// "Manifest", or "Booking FunJump" for TakeOff, and every other mode uses its enum name,
        /// e.g. "LoadView".
        /// </summary>
        public string AppName => ACL.UI.Manager.Application.ArgumentOrSetting("appname") ?? Mode switch
        {
            RootMode.Backend or RootMode.ManifestFrontend or RootMode.WebshopMobile => CurrentCustomer == Customers.TakeOff ? "Booking FunJump" : "Manifest",
            _ => Mode.ToString(),
        };

        /// <summary>
        /// Mode is read before the controllers are built. The one sidebar entry is shared by the
        /// frontend controller and both backend controllers. Its logout action goes through the
        /// lazy login controller, so the login controller is created on demand.
        /// </summary>
        public RootController(Session session)
        {
            Session = session;
            LoginController = new Lazy<LoginController<Session>>(() => new LoginController<Session>(session, ResetLoggedInStates, ACL.UI.Manager.Application.HasArgumentOrSetting("login")));

            ACL.MUI.Components.SidebarModule.UserAndLogoutEntry userAndLogoutEntry;
            (Mode, _) = this.GetValueFromCommandLineOrParameters<RootMode>();
            (PaymentReturnController, BookingPlacementController, TelmerioAppointmentBooking, TelmerioVoucherBooking, HurricaneShopController, SolbenoShopController, userAndLogoutEntry) =
                (new PaymentReturnController(session), new BookingPlacementController(session), new TelmerioBooking(BC.Products.VoucherType.Appointment),
                    new TelmerioBooking(BC.Products.VoucherType.Voucher), new Webshop.Controller.CustomFrontends.Hurricane.Cart(session), new BookingPage(),
                    new ACL.MUI.Components.SidebarModule.UserAndLogoutEntry(() => UserProjection.CurrentUser?.Name ?? "user", "fas fa-sign-out-alt", () => UserController.Render(), () => LoginController.Value.Logout()));
            FrontendController = new FrontendController(userAndLogoutEntry);
            BackendController = new BackendController(userAndLogoutEntry, BackendController.BackendMode.Desktop);
            MobileBackendController = new BackendController(userAndLogoutEntry, BackendController.BackendMode.Mobile);
            (EvtaroAppointmentBooking, EvtaroVoucherBooking) = (new EvtaroBooking(BC.Products.VoucherType.Appointment), new EvtaroBooking(BC.Products.VoucherType.Voucher));
        }

        /// <summary>
        /// Runs again for each request or startup. It first re-reads the mode with the "Mode"
        /// setting name, so the mode can differ from the one set in the constructor.
        /// </summary>
        internal void RunApp()
        {
            (Mode, ModeValue) = this.GetValueFromCommandLineOrParameters<RootMode>(nameof(Mode));

            // Only Hurricane and Solbeno booking controllers need RunApp here; every other
            // customer's booking page is only rendered.
            if (Mode == RootMode.Booking)
            {
                if (CurrentCustomer == Customers.Hurricane)
                    HurricaneShopController.RunApp();

                if(CurrentCustomer == Customers.Solbeno)
                    SolbenoShopController.RunApp();
            }

            if (Mode == RootMode.SelfBooking)
            {
                // The "id" argument is required in this mode; the null-forgiving operator hides
                // its absence, so a missing id reaches IsTheSameLink and the projection lookup as
                // null.
                var id = BaseSession<Session>.Instance.StartupInfo.Arguments["id"]!;
                var orderItemIDBase64 = BaseSession<Session>.Instance.StartupInfo.Arguments["orderitemid"];
                // The optional "orderitemid" argument holds the order item's Guid bytes in Base64.
                // Input that is not valid Base64, or that does not decode to 16 bytes, throws
                // here.
                var orderItemID = orderItemIDBase64 != null ? new AggregateID<OrderItem>(new Guid(Convert.FromBase64String(orderItemIDBase64))) : (AggregateID<OrderItem>?)null;
                // A new link builds a fresh controller and does not call RunApp on it. The same
                // link reruns the existing one. The order item id comes first from the argument,
                // then from the self-booking projection for the id, then default.
                if (SelfScheduling == null || !SelfScheduling.IsTheSameLink(id))
                    SelfScheduling = new(orderItemID ?? SelfBookingProjection.Instance[id]?.Info.OrderItemID ?? default, SelfSchedulingType.ChangeAppointment);
                else SelfScheduling.RunApp();
            }

            if (Mode == RootMode.SelfPayment)
            {
                var id = BaseSession<Session>.Instance.StartupInfo.Arguments["id"]!;
                // Same pattern as SelfBooking, but payment-only, and the order item id comes only
                // from the projection lookup.
                if (SelfPayment == null || !SelfPayment.IsTheSameLink(id))
                    SelfPayment = new(SelfBookingProjection.Instance[id]?.Info.OrderItemID ?? default, SelfSchedulingType.PaymentOnly);
                else SelfPayment.RunApp();
            }

            // Only runs when the config permits voucher redemption. The controller is built on the
            // first call and rerun after that; Render shows whatever instance exists.
            if (Mode == RootMode.RedeemVoucher && ConfigProjection.Instance.SelfSchedulingConfig.IsAllowed(SchedulePermitType.RedeemVoucher))
            {
                if (RedeemVoucherController == null)
                    RedeemVoucherController = new RedeemVoucherController();
                else RedeemVoucherController.RunApp();
            }

            // Any allowed self-scheduling permit is enough to enable the request-link page. It
            // follows the same build-once, rerun-later pattern.
            if (Mode == RootMode.RequestLink && ConfigProjection.Instance.SelfSchedulingConfig.Permits.Any(p => p.IsAllowed))
            {
                if (RequestLinkController == null)
                    RequestLinkController = new RequestLinkController();
                else RequestLinkController.RunApp();
            }

            // The token in "id" must be valid within one hour. On success the ref parameter
            // returns the user, and a new controller is built on every run.
            if (Mode == RootMode.ResetPassword)
            {
                var id = BaseSession<Session>.Instance.StartupInfo.Arguments["id"]!;
                string? user = default;
                if (TokenHelper.IsValidToken(id, TimeSpan.FromHours(1), ref user))
                    ResetPasswordController = new(user, id);
                else ResetPasswordController = null;
            }
        }

        /// <summary>
        /// The debug admin entry always passes. Otherwise the user needs at least one role that
        /// resolves in the role projection and is neither disabled nor closed. A null user, null
        /// RoleIDs or unknown role ids give false.
        /// </summary>
        private static bool CanSeeBackend()
        {
            var user = UserProjection.CurrentUser;
            if (user is UserProjection.DebugAdminEntry)
                return true;

            return user?.RoleIDs is { } ? user.RoleIDs.Select(r => Projection<RoleProjection>.Instance[r]).Any(r => r is { IsDisabled: false, IsClosed: false }) : false;
        }

        /// <summary>
        /// Backend-style modes show the login view while LoginController.Render returns non-null;
        /// after that, the user's roles choose between backend and frontend. Shop modes then switch
        /// on customer, and a pairing with no case passes a message and a null VNode to
        /// BC.Log.Error. Link-based modes render nothing until RunApp has built their controller.
        /// </summary>
        public VNode? Render()
        {
            return Mode switch
            {
                RootMode.None => null,
                RootMode.Backend => LoginController.Value.Render() ?? (CanSeeBackend() ? BackendController.RenderFullHeightSidebar().WithStyle(Styles.MainBackgroundColor) : FrontendController.RenderFullHeightSidebar()),
                RootMode.ManifestFrontend => LoginController.Value.Render() ?? FrontendController.RenderFullHeightSidebar(),
                RootMode.LoadView => LoadViewController.Render(),
                RootMode.PilotView => PilotViewController.Render(),
                RootMode.StaffLoadView => StaffLoadViewController.Render(),
                RootMode.TandemLoadView => TandemLoadViewController.Render(),
                RootMode.Agenda => TandemAffAgendaController.Render(),
                RootMode.WebshopMobile => LoginController.Value.Render() ?? (CanSeeBackend() ? MobileBackendController.Render().WithStyle(Styles.MainBackgroundColor) : FrontendController.RenderFullHeightSidebar()),
                RootMode.Booking => CurrentCustomer switch
                {
                    Customers.None => BookingPlacementController.Render(),
                    Customers.Telmerio => TelmerioAppointmentBooking.Render().WithStyle(Styles.TelmerioShopContainer),
                    Customers.TakeOff => TakeOffAppointmentBooking.Render().WithStyle(Styles.ShopContainer),
                    Customers.Hurricane => HurricaneShopController.Render(),
                    Customers.AlvaTro => EvtaroAppointmentBooking.Render().WithStyle(Styles.ShopContainer),
                    Customers.Solbeno => SolbenoShopController.Render(),
                    Customers.Sysavia => SysaviaAppointmentBooking.Render().WithStyle(Styles.ShopContainer),
                    Customers.DaltaTra => DaltaTraAppointmentBooking.Render().WithStyle(Styles.ShopContainer),
                    _ => BC.Log.Error($"RootMode {Mode} not implemented for Customer {CurrentCustomer}", default(VNode)!),
                },
                RootMode.MultipleJumpsBooking => CurrentCustomer switch
                {
                    Customers.Sysavia => SysaviaMultipleJumpsTicketBooking.Render().WithStyle(Styles.ShopContainer),
                    _ => BC.Log.Error($"RootMode {Mode} not implemented for Customer {CurrentCustomer}", default(VNode)!),
                },
                RootMode.MultipleJumpsVoucherBooking => CurrentCustomer switch
                {
                    Customers.Sysavia => SysaviaMultipleJumpsVoucherBooking.Render().WithStyle(Styles.ShopContainer),
                    _ => BC.Log.Error($"RootMode {Mode} not implemented for Customer {CurrentCustomer}", default(VNode)!),
                },
                RootMode.MoneyVoucherBooking => CurrentCustomer switch
                {
                    Customers.TakeOff => TakeOffMoneyVoucherBooking.Render().WithStyle(Styles.ShopContainer),
                    Customers.Sysavia => SysaviaMoneyVoucherBooking.Render().WithStyle(Styles.ShopContainer),
                    _ => BC.Log.Error($"RootMode {Mode} not implemented for Customer {CurrentCustomer}", default(VNode)!),
                },
                RootMode.TicketBooking => CurrentCustomer switch
                {
                    Customers.TakeOff or Customers.Sysavia => TicketFrontend.Value.Render().WithStyle(Styles.ShopContainer),
                    _ => BC.Log.Error($"RootMode {Mode} not implemented for Customer {CurrentCustomer}", default(VNode)!),
                },
                RootMode.VoucherBooking => CurrentCustomer switch
                {
                    Customers.AlvaTro => EvtaroVoucherBooking.Render().WithStyle(Styles.ShopContainer),
                    Customers.TakeOff => TakeOffVoucherBooking.Render().WithStyle(Styles.ShopContainer),
                    Customers.Sysavia => SysaviaVoucherBooking.Render().WithStyle(Styles.ShopContainer),
                    Customers.Telmerio => TelmerioVoucherBooking.Render().WithStyle(Styles.ShopContainer),
                    Customers.DaltaTra => DaltaTraVoucherBooking.Render().WithStyle(Styles.ShopContainer),
                    _ => BC.Log.Error($"RootMode {Mode} not implemented for Customer {CurrentCustomer}", default(VNode)!),
                },
                RootMode.IDPayment => PaymentReturnController.Render(ModeValue!),
                RootMode.Event => SysaviaSpecialEventFrontend.Value.Render(),
                RootMode.SelfBooking => SelfScheduling?.Render().WithStyle(Styles.ShopContainer),
                RootMode.SelfPayment => SelfPayment?.Render().WithStyle(Styles.ShopContainer),
                RootMode.RedeemVoucher => RedeemVoucherController?.Render().WithStyle(Styles.ShopContainer),
                RootMode.RequestLink => RequestLinkController?.Render().WithStyle(Styles.ShopContainer),
                RootMode.ResetPassword => ResetPasswordController?.Render().WithStyle(Styles.ShopContainer),
                _ => BC.Log.Error($"RootMode {Mode} not implemented", default(VNode)!),
            };
        }

        /// <summary>
        /// Returns the root font size in pixels, or null to leave it unchanged. That applies to
        /// Backend mode and to any mode when no customer is set.
        /// </summary>
        internal float? GetRemPixel(Rectangle rect)
        {
            if (Mode == RootMode.Backend || Application.Instance.Customer == Customers.None)
                return null;

            // In load views the size scales with screen height. With height 1080 and modifier 40
            // the result is 27. The int height is divided as a decimal and then cast to float.
            if (new RootMode[] { RootMode.LoadView, RootMode.PilotView, RootMode.StaffLoadView, RootMode.TandemLoadView, }.Contains(Mode))
            {
                var mod = BC.Manifest.Config.ConfigProjection.Instance.LoadViewerConfig.RemPixelModifier;
                decimal loadViewRemPixel = rect.Height / mod;
                System.Diagnostics.Debug.WriteLine($"get rem pixel for loadview {rect} / [mod:{mod}] => {loadViewRemPixel}");
                return (float?)loadViewRemPixel;
            }

            // Other views use the width only up to 639 px; anything wider counts as 480. Width 375
            // gives 11.72, and width 1024 gives 480 / 32 = 15.
            return (rect.Width < 640 ? rect.Width : 480) / 32.0f;
        }

        /// <summary>
        /// Handed to the login controller as its callback. It replaces the three controllers with
        /// the instances their Reset returns, so later Render calls use the new instances.
        /// </summary>
        protected void ResetLoggedInStates()
        {
            BackendController = BackendController.Reset();
            MobileBackendController = MobileBackendController.Reset();
            FrontendController = FrontendController.Reset();
        }

        /// <summary>
        /// Each check that matches overwrites theme, but the customer is a single value, so at most
        /// one check matches. TakeOff, DaltaTra and Telmerio get a theme only outside Backend mode.
        /// AlvaTro, Sysavia and Solbeno get one in every mode.
        /// </summary>
        public bool TryGetTheme([NotNullWhen(true)] out string? theme)
        {
            theme = null;

            if (Mode != RootMode.Backend)
            {
                if (CurrentCustomer == Customers.TakeOff)
                    theme = Application.TAKEOFF_SHOP_THEME;

                if (CurrentCustomer == Customers.DaltaTra)
                    theme = Application.TALLALOR_SHOP_THEME;

                if (CurrentCustomer == Customers.Telmerio)
                    theme = Application.TELMERIO_SHOP_THEME;
            }

            if (CurrentCustomer == Customers.AlvaTro)
                theme = Application.EVTARO_SHOP_THEME;

            if (CurrentCustomer == Customers.Sysavia)
                theme = "sysavia-shop";

            if (CurrentCustomer == Customers.Solbeno)
                theme = Application.SOLBENO_SHOP_THEME;

            return theme != null;
        }

        /// <summary>
        /// Instance helper that binds this controller's session to the static lookup.
        /// </summary>
        protected (T mode, string? value) GetValueFromCommandLineOrParameters<T>(string? name = null) where T : struct, Enum
        {
            return GetValueFromCommandLineOrParameters<T>(Session, name);
        }

        /// <summary>
        /// Searches in this order: startup arguments, then container arguments, then the named
        /// argument or setting. In each argument set, keys are the lowercase enum names tried in
        /// value order, so if both "loadview" and "booking" are present, LoadView wins.
        /// </summary>
        private static (T mode, string? value) GetValueFromCommandLineOrParameters<T>(Session session, string? name = null)
            where T : struct, Enum
        {
            var arguments = session.StartupInfo.Arguments;
            var appargs = session.StartupInfo.AppContainerArguments;

            //Args from App-Container e.g. Embedded Pages or full-screen mode
            foreach (var v in Enum.GetValues<T>())
                if (arguments[v.ToString()!.ToLower()] is { } value)
                    return (v, value);

            //Args from prepared requests
            foreach (var v in Enum.GetValues<T>())
                if (appargs[v.ToString()!.ToLower()] is { } value)
                {
                    Debug.WriteLine($"embedargs {name} => {v} = {value}");
                    return (v, value);
                }

            // Neither argument set had a mode key, so the lookup falls back to the named argument
            // or setting. That result carries no value string.
            Debug.WriteLine($"embedargs {name} not found from embed request " + session.StartupInfo.Request.FullRequestLine);
            var arg = ACL.UI.Manager.Application.ArgumentOrSetting(name);
            // Parsing ignores case, so "tandemloadview" matches TandemLoadView. A null or unknown
            // setting fails and falls through.
            if (Enum.TryParse(arg, true, out T mode))
            {
                Debug.WriteLine($"get mode arg/setting {name} for {typeof(T).Name} as {mode}");
                return (mode, null);
            }
            else
            {
                Debug.WriteLine("no value found for " + typeof(T).Name + " " + arg);
                // The default tuple gives default(T), which is None for RootMode, and a null
                // value.
                return default;
            }
        }
    }
}
