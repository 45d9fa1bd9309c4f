/*
 * Base class for order item forms whose item gets a date, time and location. The constructor seeds
 * the Date and Time fields from the current time for new items, or from the course and location
 * projections for existing ones. It also picks the contact to edit from the item type.
 * GetScheduledOrderItem compares the edited values with the stored schedule and returns a
 * scheduling item only when something changed. The remaining helpers render the location picker,
 * set the location from a product and build voucher info.
 */
using System;
using System.Linq;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.Sys;
using ACL.UI.React;
using BC;
using BC.Billing.Order;
using BC.Location;
using BC.OrderItems;
using BC.Person;
using BC.Products;
using BC.Webshop.Course;
using static System.DateOnly;
using static System.TimeOnly;
using static ACL.MUI.DOM;
using static BC.Billing.Order.ContactInfo;

namespace MainApp.Webshop.Controller.Backend.Orchestrator;

public abstract class SchedulableOrderItemForm : ValueOrderItemForm {
   protected readonly ContactForm Contact;
   protected readonly LocalDateTime CurrentDateTime;
   protected readonly OrchestratorState State;

   public abstract EditField<AggregateID<Location>> LocationID { get; }
   public DateEditField Date { get; }
   public TimeEditField Time { get; }
   public BoolEditField SetDateManually { get; }

   /// <summary>
   /// Vouchers have no date unless SetDateManually is ticked, and without it the value is default.
   /// GetScheduledOrderItem compares against that default when deciding whether an item is
   /// unscheduled.
   /// </summary>
   public LocalDateTime DateAndTime => SetDateManually.Value || !IsVoucher ? new LocalDateTime(Date.Value, Time.Value) : default;
   public bool DateAndTimeChanged => Date.HasChanged || Time.HasChanged;
   public bool IsVoucher { get; }

   protected VoucherType VoucherType => IsVoucher ? VoucherType.Print : VoucherType.Voucher;

   /// <summary>
   /// True only for a service voucher that has already produced a ticket.
   /// </summary>
   protected bool IsUsedVoucher => Projection<OrderProjection>.Instance[Entry.OrderItemID] is ServiceVoucherOrderItemEntry voucher && voucher.ResultingTicket != default;

   public bool HasBeenScheduled { get; }

   /// <summary>
   /// A null currentDateTime becomes the default LocalDateTime, which then seeds the date and time
   /// of a new item.
   /// </summary>
   public SchedulableOrderItemForm(OrderItemEntry entry, LocalDateTime? currentDateTime, OrderForm orderForm, OrchestratorState state) : base(entry, orderForm, true) {
      CurrentDateTime = currentDateTime.GetValueOrDefault();
      State = state;

      var date = IsNewItem ? CurrentDateTime : GetDateTime();
      SetDateManually = new BoolEditField(() => false);
      Date = new DateEditField(() => date.Date);
      Time = new TimeEditField(() => date.Time);
      IsVoucher = Entry is TandemVoucherOrderItem or AffVoucherOrderItem;

      // True when a location projection entry exists for the item. GetScheduledOrderItem uses it
      // to record the first scheduling as Created, whatever type the caller asks for.
      HasBeenScheduled = Location.Projection[entry.OrderItem.OrderItemID] != null;
      // Edits the tandem contact or the AFF voucher recipient. For any other item, or when that
      // value is null, it falls back to a default contact in the session language.
      Contact = ContactForm.BackendConstructor(entry.OrderItem switch {
         BaseTandemOrderItem t         => t.Contact,
         AffVoucherOrderItem av        => av.VoucherInfo.Recipient,
         _                             => null
      } ?? Default(Session.Instance.Language), IsNewOrder, () => false);
   }

   public void Unschedule() {
      Date.Value = default;
      Time.Value = default;
   }

   /// <summary>
   /// Reads the stored schedule. AffJump items take the course's first date-time, and tandem and
   /// tunnel items take the appointment at their location. AFF vouchers have none, and any other
   /// type logs an error and returns default.
   /// </summary>
   private LocalDateTime GetDateTime() => Entry switch {
      AffJumpOrderItem item   => Course.Projection[item.OrderItemID]?.FirstLocalDateTime ?? default,
      AffVoucherOrderItem     => default,
      BaseTandemOrderItem or
         TunnelOrderItem      => Location.Projection[OrderItemID]?.Info.Appointment ?? default,
      _                       => Log.Error($"{Entry.GetType().FullName} not implemented", default(LocalDateTime))
   };

   /// <summary>
   /// Returns null when there is nothing to record: the item is unscheduled and no date is set, or
   /// it stays at the same location with an unchanged date-time. For AffJump items an existing
   /// course counts as both scheduled and same location. Example: a tandem stored at location A for
   /// 10:00 and edited to A at 11:00 yields a ScheduledOrderItem. Left at 10:00, it yields null.
   /// </summary>
   public IScheduledOrderItem GetScheduledOrderItem(SchedulingType schedulingType, string reason, AggregateID<Order> orderID) {
      var course = Course.Projection[OrderItemID];
      var existing = Location.Projection[Entry.OrderItemID];

      var isNotScheduled = Entry is AffJumpOrderItem ? course == null : existing == null;
      var locationIsSame = Entry is AffJumpOrderItem ? course != null : existing?.Info.LocationID == LocationID.Value;

      if (isNotScheduled && DateAndTime == default) return null;
      if (locationIsSame && GetDateTime() == DateAndTime) return null;

      if (Entry is AffJumpOrderItem) return new ScheduledCourseItem(orderID, OrderItemID, DateAndTime);
      // The first scheduling of an item is always recorded as Created.
      schedulingType = HasBeenScheduled ? schedulingType : SchedulingType.Created;
      return new ScheduledOrderItem(OrderItemID, orderID, DateAndTime, schedulingType, LocationID.Value, reason);
   }

   /// <summary>
   /// The dropdown appears only while no date is set and the schedule type does not have exactly
   /// one location. Otherwise null is rendered. The caption falls back to a generic location label
   /// when none is chosen.
   /// </summary>
   protected VNode RenderLocationSelection(ScheduleType type) {
      var possibleLocations = Location.Projection[type].ToArray();
      return Date.Value == default && possibleLocations.Length != 1
         ? DropdownPickerComponent<LocationEntry>.Use(GetCurrentLocationName(), possibleLocations, entry => Text(Location.Projection[entry.LocationID]?.Info.Title), entry => LocationID.Value = entry.LocationID)
         : null;

      string GetCurrentLocationName() => Location.Projection[LocationID.Value]?.Info.Title ?? BC.Webshop.Translation.Location;
   }

   /// <summary>
   /// KeepPrices is true only while LocationID is assigned, so anything reacting to this location
   /// change sees it set. The location is the product's first listed location, or default if the
   /// product is unknown or lists none.
   /// </summary>
   protected void AdditionalFlyoutOnclick(AggregateID<BC.Billing.ProductCatalog.Product> productID) {
      OrderForm.KeepPrices.Value = true;
      var location = BC.Billing.ProductCatalog.ProductCatalogProjection.Instance[productID]?.Product is JumpProductInfo { Locations.Length: >= 1 } jump ? jump.Locations[0] : default;
      LocationID.Value = location;
      OrderForm.KeepPrices.Value = false;
   }

   /// <summary>
   /// Throws for entries that are not voucher items. New items get a new VoucherInfo that reuses
   /// the code and redemption. Existing items keep all other fields and replace only the expiry and
   /// recipient.
   /// </summary>
   protected VoucherInfo GetVoucherInfo(DateOnly expiry) {
      if (Entry is not IVoucherOrderItem voucherItem) throw new ArgumentException("TandemOrderItemForm voucher type is voucher, but OrderItemEntry does not have a VoucherOrderItem");

      var voucherInfo = voucherItem.VoucherInfo;
      var contact = Contact.GetNewContactInfo();

      return IsNewItem ? new VoucherInfo(voucherInfo.Code, expiry, voucherInfo.Redemption, contact, null) : voucherInfo with { Expiry = expiry, Recipient = contact };
   }
}
