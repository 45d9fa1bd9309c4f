/*
 * Runs the program's host. The constructor reads the start day, which roles to serve (manifest
 * and/or webshop) and the root URL. OnRun then picks the customer from the "customer" setting; the
 * exit order, default language, invoice number provider and tandem, course or tunnel features all
 * follow from it. It also starts up to two endless background loops: a waiver import and a
 * load-clock feed. OnRunning registers the HTTP handlers for payments, printing, SMS, images and
 * the JR customer upload. The payment and SMS callbacks turn outside status reports into bus
 * commands.
 */
extern alias PaymentEngine;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ACL.CSS;
using ACL.ES;
using ACL.ES.Converters;
using ACL.MUI;
using ACL.Net;
using ACL.UI.Manager;
using ACL.Sys;
using ACL.ContextComponents.UserManagement.BC.User;
using GarreMex.Waiver.Api;
using GarreMex.SMS;
using BC;
using BC.Billing.Invoice;
using BC.Billing.Payment;
using BC.Location;
using BC.Manifest.Aircraft;
using BC.Manifest.LoadSheet;
using BC.Message.Attachment.File;
using BC.Webshop.Shop;
using MainApp.Manifest.Helpers;
using PrintServer;
using GarreMex.SpacelandClock;
using Mode = GarreMex.Waiver.Api.WaiverMode;
using PaymentEngine::Payment;
using TransactionInfo = PaymentEngine::Payment.TransactionInfo;
using SchoolTandem = BC.Manifest.SchoolTandem;
using Webshop = BC.Webshop;

namespace MainApp;

internal class Application : Application<Application>
{
	/// <summary>
	/// GetCSSRules matches these names against the requested file name without its extension, so a
	/// request for "evtaro-shop.css" gets the Evtaro colours.
	/// </summary>
	public   const string SOLBENO_SHOP_THEME      = "solbeno-shop";
	public   const string EVTARO_SHOP_THEME        = "evtaro-shop";
	public   const string TAKEOFF_SHOP_THEME    = "takeoff-shop";
	public   const string SPACELAND_SHOP_THEME  = "spaceland-shop";
	public   const string TALLALOR_SHOP_THEME   = "tallalor-shop";
	public   const string TELMERIO_SHOP_THEME     = "telmerio-shop";

	/// <summary>
	/// Static and set once by the constructor from the StartDay argument or setting; it is today
	/// when neither is given.
	/// </summary>
	public static DateOnly      StartDay;

	public GarreMex.SMS.SmsEngine          Sms;

	public bool IsManifestCustomer { get; }
	public bool IsWebshopCustomer  { get; }

	public Customers Customer { get; private set; }
                     
	public IExitOrderCalculationStrategy CustomerExitOrder { get; private set; }
	
	/// <summary>
	/// Set in OnRun only when the JR data file exists at startup; the upload handler overwrites
	/// that same file.
	/// </summary>
	static string           JRCustomerFilePath;

	public ImageRepository ImageRepository { get; private set; }
	
	public string           RootUrl { get; }

	public Application(string[] args) : base(args)
	{
		StartDay          = DateOnly.FromDateTime(ArgumentOrSetting("StartDay", DateTime.Today));
		IsManifestCustomer = HasArgumentOrSetting("ManifestCustomer");
		IsWebshopCustomer  = HasArgumentOrSetting("WebshopCustomer");
		// Giving neither flag means both roles; giving only one restricts the program to that
		// role.
		if(!IsManifestCustomer && !IsWebshopCustomer) IsManifestCustomer = IsWebshopCustomer = true;
		RootUrl            = ArgumentOrSetting("RootUrl");
		// The root URL always ends with a slash, so a root of "x/app" becomes "x/app/" and
		// relative paths can be appended to it.
		if(!RootUrl.EndsWith('/')) RootUrl += "/";
	}

	public override ISimpleSession CreateSession(SessionStartupInfo info) => new Session(info);

	public override Rule[] GetCSSRules(string path)
	{
		// Only the bare file name counts, so "css/takeoff-shop.css" becomes "takeoff-shop". Any
		// name not listed is passed on to Styles as it stands.
		path = Path.GetFileNameWithoutExtension(path);
		return path switch
		{
			EVTARO_SHOP_THEME => new Styles(Theme.LightTheme with
			{
				CheckboxColor = "#ae1c28", PrimaryColor = "#ae1c28", DangerColor = "#00246d",
				NavSBBackgroundColor = "#ae1c28", NavSBDropdownBackgroundColor = "#ae1c28", NavSBActiveBackgroundColor = "#06236f",
				NavSBLinkHoverColor = "#ffffff52",
				ModalHeaderBackgroundColor = "#ae1c28"
			}).GetRules(),
			TAKEOFF_SHOP_THEME => new Styles(Theme.LightTheme with { CheckboxColor = "rgb(73,105,121)", PrimaryColor = "rgb(73,105,121)" }).GetRules(),
			SPACELAND_SHOP_THEME => new Styles(Theme.LightTheme with { CheckboxColor = "#0069ae", PrimaryColor = "#0069ae" }).GetRules(),
			SOLBENO_SHOP_THEME => new Styles(Theme.LightTheme with { CheckboxColor = "#0069ae", PrimaryColor = "#0069ae" }).GetRules(),
			TALLALOR_SHOP_THEME => new Styles(Theme.LightTheme with { CheckboxColor = "#dc3545", PrimaryColor = "#dc3545" }).GetRules(),
			TELMERIO_SHOP_THEME => new Styles(Theme.LightTheme with { CheckboxColor = "#57cbcc", PrimaryColor = "#57cbcc" }).GetRules(),
			_ => new Styles(path).GetRules()
		};
	}

	public bool IsTandemCustomer => TandemCustomers.Contains(Customer);
	/// <summary>
	/// These lists overlap. TakeOff, for example, is a tandem, course and voucher-printing customer
	/// all at once.
	/// </summary>
	public static readonly Customers[] TandemCustomers = [Customers.TakeOff, Customers.Telmerio, Customers.Solbeno, Customers.AlvaTro, Customers.Sysavia,Customers.DaltaTra];
	public bool IsCourseCustomer => CourseCustomers.Contains(Customer);
	public static readonly Customers[] CourseCustomers = [Customers.TakeOff, Customers.Solbeno, Customers.Hurricane, Customers.Sysavia];
	public bool IsTunnelCustomer => TunnelCustomers.Contains(Customer);
	public static readonly Customers[] TunnelCustomers = [Customers.Hurricane];
	public bool IsEventCustomer => EventCustomers.Contains(Customer);
	public static readonly Customers[] CustomersPrintingVouchers = [Customers.TakeOff];
	public static readonly Customers[] EventCustomers = [Customers.Sysavia];

	public bool IsPrintingVoucherCustomer => CustomersPrintingVouchers.Contains(Customer);

	public override bool OnRun()
	{
		
		// The setting is matched case-insensitively against the enum names. With no match,
		// FirstOrDefault yields the default value of Customers.
		Customer = Enum.GetValues<Customers>().FirstOrDefault(c => c.ToString().Equals(ArgumentOrSetting("customer"), StringComparison.OrdinalIgnoreCase));

		// Only TakeOff gets its own calculation. Sysavia and every other customer use the
		// Spaceland one.
		CustomerExitOrder = Customer switch
		{
			Customers.Sysavia => new SpacelandExitOrderCalculation(),
			Customers.TakeOff => new TakeOffExitOrderCalculation(),
			_ => new SpacelandExitOrderCalculation()
		};

		// This must come after Customer is set, because DefaultLanguage is derived from it.
		Local.DefaultLanguage = DefaultLanguage;

		var tz = ArgumentOrSetting("timeZone");
		if(tz != null) Time.TimeZone = Time.FindTimeZoneByIdOrName(tz);

		var (messageBus, store, pathStore) = InfrastructureFactory.Init();
		 
		Bus                     = messageBus;
		// AlvaTro uses the Evtaro number ranges; every other customer uses the monthly ranges.
		InvoiceProcessManager.StaticNumberProvider = (Customer == Customers.AlvaTro)? Projection<EvtaroInvoiceNumberRangeProvider>.Instance :Projection<MonthInvoiceNumberRangeProvider>.Instance;

		// The attachments folder sits beside the store file. A store at "data/store.db" gives
		// "data/attachments".
		var attachmentsFolder = Path.Combine(Path.GetDirectoryName(pathStore), "attachments");
		AttachmentFile.AttachmentsFolder = attachmentsFolder;
		
		ImageRepository = new ImageRepository(Path.GetFullPath(attachmentsFolder), "attachments");

		try
		{
			// A failure here is only logged, and startup continues.
			GpsCountries.Init();
		}
		catch(Exception ex)
		{
			Log.Error(ex);
		}

		var waiverUrl = ArgumentOrSetting("waiverUrl");
		// This loop is started without being awaited and never ends. Its errors are caught and
		// logged inside it.
		if(waiverUrl != null) _ = GetWaivers(waiverUrl);

		var loadClockUrl    = ArgumentOrSetting("loadClockUrl");
		var loadClockSecret = ArgumentOrSetting("loadClockSecret");
		// The load clock needs both a URL and a secret; with either missing, no updates are sent.
		if(loadClockUrl != null && loadClockSecret != null) _ = SendLoadUpdatesAsync(loadClockUrl, loadClockSecret);

		var jrdata = ArgumentOrSetting("jrdata") ?? Path.Combine(ExeDirectory, "..", "jrdata", "Customers.gz");
		if(File.Exists(jrdata))
		{
			JRCustomerFilePath      = jrdata;
			// The list is emptied before the file is read in.
			JRImport.Customer.List  = Array.Empty<JRImport.Customer>();            
			JRImport.Customer.UpdateFromFile(jrdata);
		}

		PhoneNumberHelper.Init();
	 
		// This must run after Bus is assigned, because Initialize sends commands on it.
		Initialize();

		return base.OnRun();
	}

	private static async Task GetWaivers(string url)
	{
		var waiverClient = new WaiverApiClient<AggregateID<SchoolTandem.SchoolTandem>>(url, new AggregateIDConverter<SchoolTandem.SchoolTandem>());
		while(true)
		{
			try
			{
				// Every 25 seconds it fetches the waivers from one year and one day ago onward and
				// sends each one as an ImportWaiver keyed by the waiver's ID. This includes
				// waivers sent on earlier rounds.
				foreach(var waiver in await waiverClient.GetDateRangeAsync(Time.Today.AddYears(-1).AddDays(-1), Mode.Google))
				{
					Bus.Send(new SchoolTandem.Command.ImportWaiver(waiver.ID, waiver));
				}
			}
			catch(Exception ex)
			{
				Log.Error(ex.Message);
			}
			await Task.Delay(TimeSpan.FromSeconds(25));
		}
	}

	private static async Task SendLoadUpdatesAsync(string url, string secret)
	{
		var spacelandClockClient = new SpacelandClockClient(url, secret);

		while(true)
		{
			try
			{
				var today     = Time.Today;
				var now = Time.NowTime;
			    // This is the local wall-clock time counted in seconds from the Unix epoch, with
			    // no offset conversion.
			    var now_unix = (long)(today.ToDateTime(now) - DateTime.UnixEpoch).TotalSeconds;
			    var loadSheets = Projection<LoadSheetProjection>.Instance.GetLoadSheetsForDay2(today).ToArray();
                
				// Counts, across all load sheets, the loads whose projected start has already
				// passed.
				int preceeding = 0;
				
				List<Load> loads = new List<Load>();
				foreach (var d in loadSheets)
				{
					// Within one sheet, loads that have already started are counted and skipped.
					// The first load not yet started is added and the break leaves that sheet. So
					// each sheet yields at most one upcoming load, and the loads after it are not
					// counted at all.
					foreach (var load in d.Item3)
					{
						if (load.ProjectedStartTime < now)
						{
							preceeding++;
							continue;
						}

						// The load number is the second part of the effective code; if that part
						// is not an integer, loadNr stays 0.
						int.TryParse(load.EffectiveCodeParts.Item2, out int loadNr); 
						var plane = Projection<AircraftProjection>.Instance[d.Item1];
						loads.Add(new Load(LoadState(), loadNr, load.RemainingSlots, today.ToDateTime(load.ProjectedStartTime), plane == null ? null : plane.Info.Name + "-" + plane.Info.Registration));
							
						break;

						// The checks run from latest to earliest. With a start at 10:00 and a
						// boarding call offset of 20 minutes, 9:45 gives 3 and 9:30 gives 2. After
						// the start the state is 4, and after the start plus the cycle time it is
						// 5.
						int LoadState()
						{
							var time = load.ProjectedStartTime;

							if(now > time.Add(load.Info.CycleTime)) return 5;
							if(now > time)                          return 4;
							if(now > time.Add(-(plane?.Info.BoardingCallOffset ?? default)))
								return 3;

							return 2;
						}
					}
				}

				// Uses the first location with the Main schedule, else the default location. If
				// neither exists, the abbreviation sent is null.
				var mainLocation  = Projection<LocationProjection>.Instance[ScheduleType.Main].FirstOrDefault() ?? Projection<LocationProjection>.Instance[Location.DefaultLocation];
				await spacelandClockClient.SendLoadAnnouncementAsync(new LoadAnnouncement(mainLocation?.Info.Abbreviation,
				                                                                          today.ToDateTime(now), preceeding,
				                                                                          loads.ToArray(),now_unix));
			}
			catch(Exception ex)
			{
				Log.Error(ex);
			}

			// The next round comes 10 seconds later whether or not this one failed.
			await Task.Delay(TimeSpan.FromSeconds(10));
		}
	}

	private void Initialize()
	{
		// The seeding commands are sent with a debug admin as the current user, who is cleared
		// again afterwards.
		UserProjection.CurrentUser = new UserProjection.DebugAdminEntry();
		// Only an empty location projection gets seeded, with one main location and one tunnel
		// location.
		if(!Projection<LocationProjection>.Instance.Any())
		{
			Bus.Send(new BC.Location.Command.OpenLocation(Location.DefaultLocation, new LocationInfo("DefaultLocation", "DA", null, "#FFFFFF", null, default), ScheduleType.Main));
			Bus.Send(new BC.Location.Command.OpenLocation(Location.DefaultTunnel, new LocationInfo("DefaultTunnel", "DT", null, "#FFFFFF", null, default), ScheduleType.Tunnel));
		}
		UserProjection.CurrentUser = null;
	}

	protected override void OnRunning()
	{
		base.OnRunning();

		Engine.Init(PaymentCallback, HasArgumentOrSetting("paymentsimulation"));
		AddHandler(Engine.HandlerPrefix, Engine.Handler);

		// The handler is built from the running web server's primary listener, so it can only be
		// created once the server runs.
		AddHandler(Server.HandlerPrefix, Server.GetHandler(GetRunningWebServer().PrimaryListener));

		Sms = new SmsEngine(SmsCallback);
		AddHandler(SmsEngine.HandlerPrefix, Sms.Handler);
 
		AddHandler(ImageRepository.CommandName, ImageRepository.HandleRequest);

		AddHandler("jrcustomer", JRCustomerUploadData);
	}

	/// <summary>
	/// Always returns true, since the request is answered in every case. Bad credentials get 401,
	/// and an empty body writes nothing but still answers "ok". Writing to a temporary file and
	/// then moving it over the old one replaces the file in a single step. The method throws when
	/// the JR file path does not exist, for example when no file was present at startup.
	/// </summary>
	private bool JRCustomerUploadData(HttpHandlerArgs args)
	{
		var req  = args.Request;
		if(!MayUploadJRCustomers(req))
		{
			args.Response = new HttpResponse("unauthorized") { StatusCode = 401 };
			return true;
		}
		var data = req.ContentBytes;
		if(data != null)
		{
			Debug.WriteLine($"got jrcustomer upload with {data.Length} bytes from {req.RemoteIP}");
			if(!File.Exists(JRCustomerFilePath)) throw new Exception("missing jrcustomer file path " + JRCustomerFilePath);
			var tmp = JRCustomerFilePath + ".tmp";
			File.WriteAllBytes(tmp, data);
			File.Move(tmp, JRCustomerFilePath, true);
			Debug.WriteLine("wrote jrcustomer to " + JRCustomerFilePath);
		}

		args.Response = new HttpResponse("ok");
		return true;
	}

	/// <summary>The upload carries the HTTP Basic credentials of a stored user who may manage persons.</summary>
	static bool MayUploadJRCustomers(HttpRequest req)
	{
		var auth   = req.Headers["Authorization"];
		// Base64 text decodes to fewer bytes than it has characters, so a buffer as long as the
		// header is large enough.
		var buffer = new byte[auth?.Length ?? 0];
		if(auth == null || !auth.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase) || !Convert.TryFromBase64String(auth[6..], buffer, out var length)) return false;
		// Splitting into at most two parts keeps colons in the password, so "user:pa:ss" gives the
		// login "user" and the password "pa:ss".
		var credentials = System.Text.Encoding.UTF8.GetString(buffer, 0, length).Split(':', 2);
		// Any user with that login name will do, as long as they have ManagePersons and the
		// password matches.
		return credentials.Length == 2 && UserProjection.Instance.GetUsersByLoginName(credentials[0])
			.Any(u => u.HasPermission(Permission.ManagePersons) && UserProjection.Instance.CheckPassword(u.UserID, credentials[1]));
	}

	/// <summary>
	/// Customers not listed fall back to German (D).
	/// </summary>
	public Languages DefaultLanguage => Customer switch
	{
		Customers.Solbeno            => Languages.D,
		Customers.AlvaTro          => Languages.D,
		Customers.TakeOff          => Languages.D,
		Customers.Hurricane        => Languages.D,
		Customers.Telmerio           => Languages.E,
		Customers.Sysavia          => Languages.E,
		Customers.DaltaTra  => Languages.E,
		_                          => Languages.D
	};

	void SmsCallback(SmsStatusInfo smsStatus)
	{
		AggregateID<BC.Webshop.Sms.Sms> ID = new AggregateID<BC.Webshop.Sms.Sms>(smsStatus.MessageID);
		var newState = GetSmsMessageState(smsStatus.Status);

		var entry = Projection<BC.Webshop.Sms.SmsProjection>.Instance[ID];
		// A command is sent only for a known SMS whose state actually changes; otherwise only a
		// debug line is written.
		if(entry != null && entry.MessageState != newState)
		{
			Bus.Send(new BC.Webshop.Sms.Command.SetMessageState(ID, newState));
		}
		else
		{
			Debug.WriteLine($"SmsID:{ID} Entry was not changed to {smsStatus.Status}");
		}
	}

	/// <summary>
	/// Any status not listed maps to Unknown.
	/// </summary>
	static BC.Webshop.Sms.MessageState GetSmsMessageState(SmsStatus status) => status switch
	{
		SmsStatus.Transmitting            => BC.Webshop.Sms.MessageState.Transmitting,
		SmsStatus.TransmissionImpossible  => BC.Webshop.Sms.MessageState.TransmissionImpossible,
		SmsStatus.TransmissionFailed      => BC.Webshop.Sms.MessageState.TransmissionFailed,
		SmsStatus.TransmissionUnconfirmed => BC.Webshop.Sms.MessageState.TransmissionUnconfirmed,
		SmsStatus.Transmitted             => BC.Webshop.Sms.MessageState.Transmitted,
		_                                 => BC.Webshop.Sms.MessageState.Unknown
	};


	void PaymentCallback(TransactionInfo transaction)
	{
	    Debug.WriteLine($"transaction info {transaction.ID} {transaction.TransactionID} {transaction.Paid} {transaction.State} {transaction.Timestamp}");
        var entry = Projection<PaymentProjection>.Instance[transaction.ID];
		if(entry != null)
		{

			var order = Projection<BC.Billing.Order.OrderProjection>.Instance[entry.PaymentInfo.OrderID];
			// A paid transaction of a reservation first sends ConfirmReservation, so the
			// reservation becomes a normal order. The payment state is sent after that.
			if(order != null && order.Order.OrderType == BC.Billing.Order.OrderType.Reservation && transaction.State == TransactionInfo.States.Paid)
				Bus.Send(new BC.Billing.Order.Command.ConfirmReservation(order.OrderID));

			// The four known transaction states map to payment states, and any other state throws.
			// The card details go along with every state.
			Bus.Send(new BC.Billing.Payment.Command.SetPaymentState(entry.PaymentID, transaction.State switch
														   {
															   TransactionInfo.States.Info      => PaymentState.Pending,
															   TransactionInfo.States.Failed    => PaymentState.Failed,
															   TransactionInfo.States.Cancelled => PaymentState.Cancelled,
															   TransactionInfo.States.Paid      => PaymentState.Success,
															   _                                => throw new ArgumentOutOfRangeException(nameof(transaction.State), transaction.State, null)
														   },
														   new CreditCardInfo(transaction.CardNumberLastDigits, transaction.CardHolder, transaction.CardCompany, transaction.CardExpiry)));
		}
		else
		{
			Debug.WriteLine("transaction.ID not matching any entities: " + transaction.ID);
		}
	}
	
}
