/*
 * Adapts one order item into display-ready values for printing. The constructor snapshots the
 * submission date, the original and final amounts, each price modification's difference, the unit
 * price and the quantity. The remaining properties compute recipient, message, code, appointment,
 * location and package details on each access, from the item and from the order, location and
 * package projections. Recipient falls back through several contact sources, and Is lets a
 * template test the item's kind by a condition name.
 */
using BC;
using BC.Billing.Order;
using BC.Location;
using BC.OrderItems;
using BC.Webshop;
using ACL.ES;
using ACL.Sys;

namespace MainApp;

public record PrintableItemWrapper : IPrintableItemWrapper
{
   public OrderItem Item { get; }
   public string InvoiceNumber { get; }
   public string Text { get; }
   public string? Created { get; }

   public PrintableItemWrapper( OrderItem item, string invoiceNumber, string title )
   {
      Item = item;
      InvoiceNumber = invoiceNumber;
      Text = title;

      // A missing projection or submission time falls back to default, and a default result leaves
      // Created null rather than formatting a placeholder date.
      var created = Time.ToTimeZoneLocal( Projection<OrderProjection>.Instance[ item.OrderItemID ]?.Submitted ?? default, null );
      Created = created == default ? null : created.ToShortDatePattern( );

      // Items that carry no value keep OriginalAmount, Amount and Modifications null. Items with
      // plain value info keep Modifications null and get equal original and final amounts.
      if( item is IValueOrderItem valueItem )
      {
         if( valueItem.ValueInfo is ModifyableValueInfo modifyableInfo )
         {
            var amount = modifyableInfo.OriginalAmount;
            OriginalAmount = new AmountWrapper( amount );
            Modifications = new ModificationWrapper[ modifyableInfo.Modifiers.Length ];
            for( int i = 0; i < Modifications.Length; i++ )
            {
               var modifier = modifyableInfo.Modifiers[ i ];
               // Each modifier is applied to the running result of the previous ones. Difference
               // is before minus after, so a modifier taking 100 down to 80 is listed as 20 gross,
               // and Amount ends as the fully modified value.
               var previousAmount = amount;
               amount = modifier.Alteration.UseAlteration( amount );
               var difference = previousAmount - amount;
               Modifications[ i ] = new ModificationWrapper( modifier.Title, difference.GrossAmount.ToCurrencyString( ) );
            }
            Amount = new AmountWrapper( amount );
         }
         else
            Amount = OriginalAmount = new AmountWrapper( valueItem.ValueInfo.Amount );
      }

      if( Item is IQuantityOrderItem quantityItem )
      {
         SingleAmount = new AmountWrapper( quantityItem.QuantityInfo.SingleItemAmount );
         // Formats up to two decimals without trailing zeros, e.g. 3 as "3" and 2.5 as "2.5".
         Quantity = quantityItem.QuantityInfo.Quantity.ToString( "0.##" );
      }
      else
      {
         // Items without a quantity count as one unit priced at the final amount, which is null
         // for items without a value.
         SingleAmount = Amount;
         Quantity = "1";
      }
   }

   public string Recipient 
   { 
      get 
      { 
         // Recomputed on every access, trying in order the item's own contact, the item's contact
         // info, the voucher recipient, then the order's contact. It skips any candidate whose
         // first and last names are both empty.
         var entry = ( Item as ISingleContactItem)?.Contact;
         if( entry is null || IsEmpty( entry ) )
         {
            // Fall back to order contact
            var InnerEntry = ( Item as IContactInfoOrderItem)?.Contact;
            var voucherEntry = (Item as IVoucherOrderItem)?.VoucherInfo.Recipient;
            if( InnerEntry is not null && !IsEmpty( InnerEntry ) )
               entry = InnerEntry;
            else if( voucherEntry is not null && !IsEmpty( voucherEntry ) )
               entry = voucherEntry;
            else
               entry = Projection<OrderProjection>.Instance[ Item.OrderItemID ]?.GetOrderEntry()?.Order.Contact;
         }
            
         // With no contact found this yields an empty string, and a missing first or last name
         // leaves no stray space.
         return ( entry?.FirstName + " " + entry?.LastName ).Trim( ); 
      }
   }
   public bool HasRecipient => !string.IsNullOrWhiteSpace( Recipient );
   public string Title => Item.Text;
   /// <summary>
   /// Items that cannot expire give default(DateOnly), which ShowExpiration treats as having no
   /// expiry.
   /// </summary>
   public DateOnly ExpirationDate => ( Item as IExpirable )?.Expiry ?? default;
   public bool ShowExpiration => ExpirationDate != default;

   public AmountWrapper OriginalAmount { get; }
   public AmountWrapper Amount { get; }
   public ModificationWrapper[] Modifications { get; }

   /// <summary>
   /// Uses the same test as DepositBooking in Is: only a positive needed deposit yields text.
   /// </summary>
   public string? DepositAmount => Item is INeedDeposit { NeededDepositAmount: > 0 } item
      ? item.NeededDepositAmount.ToCurrencyString()
      : null;

   public AmountWrapper SingleAmount { get; }
   public string Quantity { get; }

   public string? Message => ( Item as IVoucherOrderItem )?.VoucherInfo.VoucherMessage;
   public bool HasMessage => !string.IsNullOrWhiteSpace( Message );
   public string? Code => Item.GetCode( );

   /// <summary>
   /// Null when no location entry exists for the item; otherwise the appointment in the culture's
   /// general short date and time pattern.
   /// </summary>
   public string? Appointment => Projection<LocationProjection>.Instance[ Item.OrderItemID ]?.Info.Appointment.ToString( "g" );
   public bool HasAppointment => Appointment != null;
   /// <summary>
   /// Resolves the item's most recent location id first, then reads that location's title.
   /// </summary>
   public string Location => Projection<LocationProjection>.Instance[ Projection<LocationProjection>.Instance.GetMostRecentLocation( Item.OrderItemID ) ]?.Info.Title;

   public string PackageName => ( Item as BaseTandemOrderItem )?.TandemInfo.CameraPackage.PackageName;
   public string PackageDescription => Projection<BC.Package.Package.PackageProjection>.Instance[ ( Item as BaseTandemOrderItem )?.TandemInfo.CameraPackage.PackageID ?? default ]?.PackageInfo.Description;

   /// <summary>
   /// Encodes the raw bytes of the item id as Base64 inside a query-style argument.
   /// </summary>
   public string PermanentSchedulingLinkArguments => $"orderitemid={Convert.ToBase64String( Item.OrderItemID.ID.ToByteArray() )}";
   public string GetAttachmentUrl( string name ) => AttachementHelper.GetAttachmentUrl( name );

   public bool Is( string typeString )
   {
      // Condition names match case-insensitively; unknown names give false instead of throwing.
      if( !Enum.TryParse<OrderItemTypeCondition>( typeString, ignoreCase: true, out var condition ) )
         return false;

      return condition switch
      {
          OrderItemTypeCondition.TandemBooking      => Item is BaseTandemOrderItem,
          OrderItemTypeCondition.TandemTicket       => Item is TandemTicketOrderItem,
          OrderItemTypeCondition.TandemVoucher      => Item is TandemVoucherOrderItem,
          OrderItemTypeCondition.AccountBooking     => Item is TicketOrderItem,
          OrderItemTypeCondition.Aff                => Item is IAffOrderItem,
          OrderItemTypeCondition.AffTicket          => Item is AffJumpOrderItem,
          OrderItemTypeCondition.AffVoucher         => Item is AffVoucherOrderItem,
          OrderItemTypeCondition.CourseBooking      => Item is TandemInstructorTrainingOrderItem,
          OrderItemTypeCondition.DepositBooking     => Item is INeedDeposit { NeededDepositAmount: > 0 },
          OrderItemTypeCondition.FunJumpBooking     => Item is SportJumpOrderItem,
          OrderItemTypeCondition.EventBooking       => Item is SpecialEventOrderItem,
          OrderItemTypeCondition.MoneyVoucher       => Item is MoneyVoucherOrderItem,
          _ => false
      };
   }

   /// <summary>
   /// A contact counts as empty only if both names are null or empty, so whitespace-only names
   /// count as present.
   /// </summary>
   internal static bool IsEmpty( ContactInfo contact ) => string.IsNullOrEmpty( contact.FirstName ) && string.IsNullOrEmpty( contact.LastName );
}
