/*
 * Collects the automatic price alterations for one product at a given time and point of sale. It
 * builds an order item matching the voucher type, then filters the enabled modifications down to
 * those whose time restrictions allow that moment and channel and which accept the item. From the
 * matching discounts, the one yielding the lowest gross price is passed to the form, while the
 * returned array holds the discount chosen by getBestDiscount followed by every matching fee.
 */
using System;
using System.Linq;
using ACL.Sys;
using ACL.ES;
using BC.Billing.Modification;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using BC.Products;
using BC.OrderItems;
using static MainApp.Webshop.Controller.CustomFrontends.FrontendForms;

namespace MainApp.Webshop.Controller.Backend
{
    public static class AutomaticAlterationHelper
    {
        /// <summary>
        /// Returns the automatic alterations, related to the given time. If dateTime is DefaultValue
        /// the current local time is assumed.
        /// </summary>
        public static AlterationItem[] GetAutomaticAlterations(LocalDateTime dateTime, AggregateID<Product> productID, TandemInfo tandemInfo, AggregateID<OrderItem> orderItemID, VoucherType voucherType, PriceAdjustingItemsForm priceAdjustingItemsForm, Func<ModificationEntry> getBestDiscount, PointOfSale pointOfSale, bool isDeposit)
        {
            // A default date means "now", so callers can omit the time.
            if (dateTime == default(LocalDateTime)) dateTime = Time.NowLocal;

            var title = LocalizableString.T(string.Empty);
            // The item only exists so each modification's Modifyable rule can be tested against
            // the right item kind; voucher types other than ServiceVoucher, Voucher and Ticket
            // throw NotImplementedException.
            BaseTandemOrderItem item = voucherType switch
            {
                VoucherType.ServiceVoucher or VoucherType.Voucher => new TandemVoucherOrderItem(orderItemID, title, productID, ValueInfo.Default, new VoucherInfo(CodeInfo.Default, default, default, null, null), ContactInfo.Default(), 0M, tandemInfo, default(AggregateID<Product>), null),
                VoucherType.Ticket => new TandemTicketOrderItem(orderItemID, title, productID, ValueInfo.Default, CodeInfo.Default, default, ContactInfo.Default(), 0M, tandemInfo, default(AggregateID<Product>), null),
                _ => throw new NotImplementedException($"Cannot generate new {nameof(OrderItem)} for {voucherType}"),
            };
            // Starts empty so the fee concatenation below works when no discount is chosen.
            var result = Array.Empty<AlterationItem>();

            // The query is deferred, so it is re-evaluated once for discounts and once for fees.
            var modifications = Projection<BC.Billing.Modification.ModificationProjection>.Instance.EnabledModifications
                .Where(entry =>
                {
                    // Deposits get no automatic discounts or fees at all.
                    if (isDeposit) return false;
                    // Null restrictions give null, which is not true, so an entry needs at least
                    // one time restriction matching both time and channel; any point of sale other
                    // than Frontend counts as backend.
                    if (entry.Info.AutoApplicationRestrictions?.Any(auto => auto is BC.Billing.Modification.AutoApplicationTimeRestriction atime
                        && atime.IsModifiable(dateTime) && (pointOfSale is PointOfSale.Frontend ? atime.AllowedInFrontend : atime.AllowedInBackend)) == true
                        && entry.Info.IsValid(dateTime.Date))
                    {
                        return entry.Info.Modifyable.IsModifiable(item);
                    }

                    return false;
                });

            // Check for always-on discounts (adjusting items and don't discount the discounts)
            var product = Projection<ProductCatalogProjection>.Instance[productID];
            // Unknown or undiscountable products skip both discount steps, including
            // getBestDiscount.
            if (product != null && product.Product.ProductInfo?.UnDiscountable != true)
            {
                var allDiscounts = modifications.Where(w => w.Info is DiscountModificationInfo);
                // Each discount is priced alone; discounts giving gross 90 and 85 put the 85 one
                // first.
                var validDiscounts = allDiscounts.Select(discount => (discount, PriceHelper.GetValueInfo(productID, tandemInfo, new[] { discount.GetAlterationItem() }, orderItemID)))
                .OrderBy(tuple => tuple.Item2.Amount.GrossAmount);
                if (validDiscounts.Any()) priceAdjustingItemsForm.AddAutomaticAlteration(validDiscounts.First().Item1);

                // Add only the _single_ best discount (as configured by backend)
                // ie. the best discount is not always the discount with the lowest price
                var singleDiscount = getBestDiscount();
                // When null, the result holds fees only.
                if (singleDiscount != null)
                    result = new[] { singleDiscount.GetAlterationItem() };
            }

            // Check for fees
            var fees = modifications.Where(w => w.Info is FeeModificationInfo);
            // Fees are priced one at a time and appended cheapest resulting gross first, after the
            // discount.
            var sortedFees = fees.Select(fee => (fee.GetAlterationItem(), PriceHelper.GetValueInfo(productID, tandemInfo, new[] { fee.GetAlterationItem() }, orderItemID)))
                .OrderBy(tuple => tuple.Item2.Amount.GrossAmount);
            result = result.Concat(sortedFees.Select(f => f.Item1)).ToArray();

            return result;
        }
    }
}
