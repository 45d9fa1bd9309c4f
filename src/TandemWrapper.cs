/*
 * Groups tandem order items for one location and time into one display line, taking title,
 * recipient and unit prices from the first item while counting and summing over all items.
 */
using BC;
using BC.Billing.Order;
using BC.Location;
using BC.OrderItems;
using ACL.ES;
using ACL.Sys;

namespace MainApp;

public record TandemWrapper(AggregateID<Location> LocationID, IEnumerable<BaseTandemOrderItem> Items, LocalDateTime DateTime, Func<OrderItem, string> GetTitle) : ITandemWrapper
{
   /// <summary>
   /// The first item stands for the whole group; with no items it is null, so GetTitle receives
   /// null and the casts yield null.
   /// </summary>
   private OrderItem SingleItem => Items.FirstOrDefault( );

   public int Quantity => Items.Count();
   public string Text => GetTitle( SingleItem );
   public string Recipient => ( SingleItem as TandemVoucherOrderItem )?.VoucherInfo?.Recipient?.FirstName;
   public string LocationText => $@"{BC.Webshop.Translation.Location} {Projection<LocationProjection>.Instance[ LocationID ]?.Info.Title}";

   /// <summary>
   /// Sums gross amounts over every item, e.g. two items at 120 gross give 240.
   /// </summary>
   public string TotalAmount => Items.Sum( s => s.ValueInfo.Amount.GrossAmount ).ToCurrencyString(); 

   public string? SingleAmount  => (SingleItem as IValueOrderItem)?.ValueInfo.Amount.GrossAmount.ToCurrencyString();
   public string? SingleAmountNet => (SingleItem as IValueOrderItem)?.ValueInfo.Amount.NetAmount.ToCurrencyString();

   /// <summary>
   /// A default DateTime means no date was set, so Date, Time and Appointment all become null.
   /// </summary>
   public DateOnly? Date => DateTime == default ? null : DateTime.Date;
   public TimeOnly? Time => DateTime == default ? null : DateTime.Time;

   public bool IsTicket => SingleItem is TandemTicketOrderItem;

   public string? Appointment => !Date.HasValue ? null : $@"{Date} {Time}";
}
