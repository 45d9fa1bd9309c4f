/*
 * Gathers what a message template needs about one order into read-only, preformatted values. The
 * constructor reads the order, invoice, payment, location, special-event and self-booking
 * projections once and stores the results, so templates only read properties. Tandem items are
 * grouped by their most recent location, then by camera package, appointment and gross price,
 * giving one TandemWrapper per group. Links depend on Kind: a link found or built at construction
 * is reused, and otherwise a GenerateMessageLink command is sent and the link is read back by its
 * hash. AmountWrapper formats a PriceInfo as currency and percent strings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ACL.ContextComponents.UserManagement.BC.Identity.Users;
using ACL.ContextComponents.UserManagement.BC.User;
using ACL.ES;
using ACL.MUI;
using ACL.Sys;
using ACL.UI.Manager;
using BC.Billing.Invoice;
using BC.Billing.Order;
using static BC.Billing.Payment.PaymentProjection;
using BC.Location;
using BC.Message.Template;
using BC.OrderItems;
using BC.Package.Package;
using BC.SpecialEvent;
using BC.Webshop.Config;
using BC.Webshop.SelfBooking;
using BC.Webshop.SelfBooking.Command;

namespace MainApp;
///  <summary>
///  Der MessageWrapper ist die Klasse welche dem MailSender / der Vorlage übergeben wird.
///  Sie basiert auf wie üblich auf Projektionen um alle gewünschten Informationen sammeln zu können.
///  </summary>
public class MessageWrapper : IMessageWrapper
{
	/// <summary>
	/// Null when the projection has no entry for the order ID; the derived properties then fall
	/// back to defaults.
	/// </summary>
	protected readonly OrderEntry? Order;
	/// <summary>
	/// The order's totals, or PriceInfo.Zero without an order, so the amount strings below never
	/// dereference null.
	/// </summary>
	protected readonly PriceInfo _Amount;

	public MessageKind Kind { get; }

	public string Subject { get; }
	public IEnumerable<IGrouping<AggregateID<Location>, BaseTandemOrderItem>> LocationGrouping { get; }

	public ContactInfo? Contact { get; }
	IInvoiceWrapper IMessageWrapper.Invoice => Invoice;
	public InvoiceInfoWrapper Invoice { get; }
	ITandemWrapper[] IMessageWrapper.Tandems => Tandems;
	public TandemWrapper[] Tandems { get; }
	IPrintableItemWrapper[] IMessageWrapper.PrintableItems => PrintableItems;
	public PrintableItemWrapper[] PrintableItems { get; }
	IPaymentWrapper IMessageWrapper.Payment => Payment;
	public PaymentWrapper Payment { get; }

	IPaymentWrapper[] IMessageWrapper.Payments => Payments;
	public PaymentWrapper[] Payments { get; }

	public LocalDateTime[] Appointments { get; }

	public OrderItem[] OrderItems { get; }

	/// <summary>
	/// Liefert den Ort..
	/// </summary>
	public string? Location { get; }

	/// <summary>
	/// Der noch auszugleichende Betrag.
	/// </summary>
	public string? UnpaidAmount => Order?.UnpaidAmount.ToCurrencyString();

	/// <summary>
	/// Der schon bezahlte Betrag.
	/// </summary>
	public string? PaidAmount => Order?.PaidAmount.ToCurrencyString();

	/// <summary>
	/// Die gesamte Steuersumme.
	/// </summary>
	public string VatAmount => _Amount.VatAmount.ToCurrencyString();

	/// <summary>
	/// Die gesamte Bruttosumme.
	/// </summary>
	public string TotalAmount => _Amount.GrossAmount.ToCurrencyString();

	/// <summary>
	/// Die gesamte Nettosumme.
	/// </summary>
	public string TotalAmountNet => _Amount.NetAmount.ToCurrencyString();

	///  <summary>
	///  Einen Linkt zum Buchen von Tandems.
	///  </summary>
	public string? LinkAddress { get; }

	///  <summary>
	///  Gibt an, ob noch ein Betrag offen ist.
	///  </summary>
	public bool IsNotFullyPaid { get; }

	/// <summary>
	///  Die Nachricht eines Events an den Kunden.
	/// </summary>
	public string? EventMessageToCustomer { get; }

	///  <summary>
	///  Die Anzahl der bereits gebuchten Positionen eines Events.
	///  </summary>
	public string? UsedEventQuantity { get; }
	public string? AllowedEventQuantity { get; }
	public string? EventName { get; }

	public bool IsSingleItemEmail { get; }

	/// <summary>
	/// Ein permanenter Link dass man bearbeiten kann,
	/// wenn sich Kontaktdaten ändern oder so.
	/// </summary>
	public string? PermanentSchedulingLinkArguments { get; }

	/// <summary>
	/// A remark to be displayed.
	/// </summary>
	public string? Remark { get; }

	/// <summary>
	/// Assignments run in dependency order. Invoice must exist before PrintableItems reads its
	/// number. LocationGrouping must exist before Location and Tandems. Kind must be set before
	/// GetLink and the forced enumeration of GetItems, both of which read it.
	/// </summary>
	public MessageWrapper(AggregateID<Order> orderID, AggregateID<OrderItem>[] orderItemIDs, InvoiceInfo? invoiceInfo, Languages fallbackLanguage, MessageKind kind = MessageKind.ViewYourInvoice, string subject = null, string email = null)
	{
		Order = Projection<OrderProjection>.Instance[orderID];
		// An empty array means every item of the order; with no order it stays empty.
		if(orderItemIDs.Length == 0) orderItemIDs = Order?.OrderItems.Select(entry => entry.OrderItem.OrderItemID).ToArray() ?? Array.Empty<AggregateID<OrderItem>>();
		Contact = Order?.Order.Contact ?? ContactInfo.Default(fallbackLanguage);
		_Amount = Order?.TotalAmount ?? PriceInfo.Zero;
		// Precedence is the passed invoiceInfo, then the order's latest invoice entry, then an
		// empty InvoiceInfo.
		Invoice = new(invoiceInfo ?? Projection<BC.Billing.Invoice.InvoiceProjection>.Instance[orderID]?.LatestEntry.Info ?? new());
		Kind = kind;
		Subject = subject;
		// IDs unknown to the projection are dropped, so OrderItems can be shorter than
		// orderItemIDs.
		OrderItems = orderItemIDs.Select(id => Projection<OrderProjection>.Instance[id]?.OrderItem).WhereNotNull().ToArray()!;
		// Wraps the most recent payment; with no payments or no order the wrapper receives null.
		Payment = new(Order?.Payments.LastOrDefault());
		Payments = Order?.Payments.Select(p => new PaymentWrapper(p)).ToArray() ?? Array.Empty<PaymentWrapper>();
		LocationGrouping = OrderItems.OfType<BaseTandemOrderItem>().GroupBy(g => Projection<LocationProjection>.Instance.GetMostRecentLocation(g.OrderItemID)) ?? [];
		// Takes the title of the group with the most tandem items. OrderBy is stable, so on a tie
		// the group that came later wins; groups A(2) and B(2) yield B.
		Location = Projection<LocationProjection>.Instance[LocationGrouping.OrderBy(o => o.Count()).LastOrDefault()?.Key ?? default]?.Info.Title;
		// Uses the raw orderItemIDs rather than the filtered OrderItems, and skips items without
		// an appointment.
		Appointments = orderItemIDs.Select(id => Projection<LocationProjection>.Instance[id]?.Info.Appointment).WhereNotNull().ToArray()!;
		Tandems = LocationGrouping.Select(GetItems).SelectMany<IEnumerable<TandemWrapper>, TandemWrapper>(sm => sm).ToArray() ?? [];
		PrintableItems = OrderItems.Select(item => new PrintableItemWrapper(item, Invoice.InvoiceNumber, GetOrderItemText(item))).ToArray();
		LinkAddress = GetLink(orderItemIDs, email);
		// A null UnpaidAmount (no order) compares as false, so an order that is missing counts as
		// fully paid.
		IsNotFullyPaid = Order?.UnpaidAmount > 0;

		// Only the first special-event item of the whole order decides the event, not just the
		// selected items.
		var theEvent = Projection<SpecialEventProjection>.Instance[Order?.OrderItems.Select(entry => entry.OrderItem).OfType<SpecialEventOrderItem>().FirstOrDefault()?.SpecialEventID ?? default];
		EventMessageToCustomer = theEvent?.Info.EventMessageToCustomer;
		UsedEventQuantity = theEvent?.OrderItems.Count().ToString();
		// An allowed quantity of 0 means unlimited and is shown as "∞"; without an event the value
		// is null.
		AllowedEventQuantity = theEvent != null && theEvent.Info.AllowedQuantity == 0 ? "∞" : theEvent?.Info.AllowedQuantity.ToString();
		EventName = theEvent?.Info.Title;
		IsSingleItemEmail = OrderItems.Length == 1;
		// The argument is the first tandem ticket's ID, Base64-encoded from its byte form.
		PermanentSchedulingLinkArguments = "orderitemid=" +
											Convert.ToBase64String((OrderItems.OfType<TandemTicketOrderItem>().FirstOrDefault()
											?.OrderItemID ?? default).ID.ToByteArray());
		Remark = Order?.Order.Remarks;
	}

	public bool Is(string typeString) => PrintableItems.Any(p => p.Is(typeString));

	/// <summary>
	/// For tandem items, the application's customer setting picks the text, and the camera package
	/// name is appended to it. One customer gets a fixed label; the others get the item text. Any
	/// other item yields its own text, and a null item yields null.
	/// </summary>
	protected static string? GetOrderItemText(OrderItem OrderItem) => OrderItem switch
	{
		BaseTandemOrderItem item => Application.Instance.Customer switch
		{
			Customers.AlvaTro => $"Tandem-Skydive {item.TandemInfo.CameraPackage.PackageName}",
			_ => $"{item.Text} {item.TandemInfo.CameraPackage.PackageName}",
		},
		AffJumpOrderItem affJump => $"{affJump.Text}",
		_ => OrderItem?.Text
	};

	/// <summary>
	/// A lazy iterator in which each yielded wrapper holds items that share a location, package,
	/// appointment and gross price. Three tandems with one package and appointment priced 200, 200
	/// and 250 give two wrappers. For TandemVouchersForCraftmarket only items with a service
	/// voucher are kept, and groups without any are skipped.
	/// </summary>
	protected IEnumerable<TandemWrapper> GetItems(IGrouping<AggregateID<Location>, BaseTandemOrderItem> airfieldGrouping)
	{
		var packageGrouping = airfieldGrouping.GroupBy(g => g.TandemInfo.CameraPackage.PackageID);
		foreach(var packageGroup in packageGrouping)
		{
			// Items without a location entry are grouped under the default appointment.
			var dateTimeGrouping = packageGroup.GroupBy(g => Projection<LocationProjection>.Instance[g.OrderItemID]?.Info.Appointment ?? default);
			foreach(var dateTimeGroup in dateTimeGrouping)
			{
				var priceGrouping = dateTimeGroup.GroupBy(g => g.ValueInfo.Amount.GrossAmount);
				foreach(var priceGroup in priceGrouping)
				{
					if (Kind == MessageKind.TandemVouchersForCraftmarket)
					{
						if (priceGroup.Any(HasServiceVoucher))
							yield return new(airfieldGrouping.Key, priceGroup.Where(HasServiceVoucher), dateTimeGroup.Key, GetOrderItemText);
					}
					else yield return new(airfieldGrouping.Key, priceGroup, dateTimeGroup.Key, GetOrderItemText);
				}
			}
		}
	}

	/// <summary>
	/// A tandem has a service voucher when the order projection finds a voucher whose used ticket
	/// is this item.
	/// </summary>
	private static bool HasServiceVoucher(BaseTandemOrderItem tandem) => Projection<OrderProjection>.Instance.GetServiceVoucherByUsedTicket(tandem.OrderItemID) is not null;

	private string? GetLink(AggregateID<OrderItem>[] orderItems, string email)
	{
		// Uses the last self-booking entry of the first item that has any.
		var selfBookingEntry = orderItems
			.Select(id => Projection<SelfBookingProjection>.Instance[id]?.LastOrDefault())
			.WhereNotNull().FirstOrDefault();

		// Each link-bearing kind reads a different link from the entry; other kinds get no link.
		return Kind switch
		{
			MessageKind.TandemVoucher => selfBookingEntry?.GetPaymentLink(),
			MessageKind.FlightVoucher or MessageKind.SchedulingLink => selfBookingEntry?.GetBookingLink(),
			MessageKind.ViewYourInvoice => selfBookingEntry?.GetGeneratedLink(),
			MessageKind.ForgotPassword => GetTokenLink(email),
			_ => null,
		};
	}
	/// <summary>
	/// A blank email gives no link; otherwise a token for the email is appended to the configured
	/// base URL as the reset page's id.
	/// </summary>
	private static string? GetTokenLink(string email)
	{
		if(string.IsNullOrWhiteSpace(email)) return null;
		var token = TokenHelper.CreateToken(email);
		return Projection<ConfigProjection>.Instance.GeneralConfig.BaseURL + "/resetPassword?id=" + token;
	}
	public string GetAttachmentUrl(string name)
	{
		return AttachementHelper.GetAttachmentUrl(name);
	}
	public string GetSchedulingLink() => GetAndCreateMessageLink(LinkType.SchedulingLink);
	public string GetPaymentLink() => GetAndCreateMessageLink(LinkType.PaymentLink);

	/// <summary>
	/// For kinds that get a link at construction, that link is reused when it exists. Otherwise a
	/// new self-booking link is generated for the first item with a non-default ID. The hash is
	/// computed first so the link can be looked up again under the same hash and link type.
	/// </summary>
	private string? GetAndCreateMessageLink(LinkType linkType)
	{
		if((Kind is MessageKind.FlightVoucher or MessageKind.TandemVoucher or MessageKind.ViewYourInvoice or MessageKind.SchedulingLink) && LinkAddress is not null) return LinkAddress;
		var orderItemID = OrderItems.FirstOrDefault(f => f.OrderItemID != default)?.OrderItemID ?? default;
		var now = Time.Now;
		var hash = SelfBooking.GetHash(orderItemID, now, Projection<SelfBookingProjection>.Instance);

		// The time-to-live comes from the self-scheduling config per link type; any other link
		// type throws.
		var linkTimeSpan = linkType switch
		{
			LinkType.SchedulingLink => Projection<ConfigProjection>.Instance.SelfSchedulingConfig.EmailLinkTTL,
			LinkType.PaymentLink => Projection<ConfigProjection>.Instance.SelfSchedulingConfig.PaymentLinkTTL,
			_ => throw new ArgumentOutOfRangeException(nameof(linkType))
		};
		// With a payment-link TTL of 3 days, the link expires 3 days after the moment the hash was
		// computed.
		var expirationTime = now + linkTimeSpan;
		var baseUrl = Projection<ConfigProjection>.Instance.GeneralConfig.BaseURL;
		Application.Bus.Send(new GenerateMessageLink(AggregateID<SelfBooking>.Create(), new SelfBookingInfo(orderItemID, expirationTime, baseUrl, linkType), hash));

		return Projection<SelfBookingProjection>.Instance.GetMessageLink(hash, linkType, baseUrl);
	}
}

/// <summary>
/// Turns a PriceInfo into display strings once, at construction.
/// </summary>
public class AmountWrapper
{
	public AmountWrapper(PriceInfo priceInfo)
	{
		Gross = priceInfo.GrossAmount.ToCurrencyString();
		Net = priceInfo.NetAmount.ToCurrencyString();
		Vat = priceInfo.VatAmount.ToCurrencyString();
		// "P2" scales by 100 with two decimals, so 0.19 becomes about "19.00 %", with spacing and
		// symbol depending on the current culture.
		VatPercent = priceInfo.VatPercent.ToString("P2");
	}
	[Description("Gross amount", "Bruttobetrag")]
	public string Gross { get; }

	[Description("Net amount", "Nettobetrag")]
	public string Net { get; }

	[Description("Vat amount", "Steuerbetrag")]
	public string Vat { get; }

	[Description("Vat percent", "Steuersatz")]
	public string VatPercent { get; }
}
