/*
 * Resolves the settings of one sub-product inside a multiple-jumps package: its voucher type,
 * altitude and expiration date. It then builds a tandem order item from them. Each getter checks
 * the package override first, then the sub-product override, then the catalog's jump product data,
 * and finally a default. GetNewSubProductOrderItem resolves the voucher type before the
 * expiration, because the expiration lookup depends on that type.
 */
using System;
using System.Linq;
using BC.Billing.ProductCatalog;
using BC.Products;
using BC.Webshop.Config;
using BC.Webshop.Helpers;
using ACL.ES;
using ACL.Units;
using BC.OrderItems;
using BC.Billing.Order;
using ACL.Sys;
using BC.Webshop;
using BC;
using BC.Billing.ExpirationDate;

namespace MainApp.Webshop;

public static class MultipleJumpsHelper
{
    /// <summary>
    /// VoucherType.Default counts as "no override" at both override levels.
    /// </summary>
    public static VoucherType GetSubProductVoucherType(VoucherType currentVoucherType, SubTandemProduct subProduct, MultipleJumpsProductInfo multiple)
    {
        if (multiple.OverrideVoucherType is not VoucherType.Default)
            return multiple.OverrideVoucherType;
        
        if (subProduct.OverrideVoucherType is not VoucherType.Default)
            return subProduct.OverrideVoucherType;

        // If the catalog has no entry for the sub-product, or it is not a jump product, the
        // caller's current type is kept.
        if (Projection<ProductCatalogProjection>.Instance[subProduct.ProductID]?.Product is not JumpProductInfo jumpProduct)
            return currentVoucherType;

        // A current type the product does not offer gives way to the product's first listed type.
        // For example, current Default with VoucherTypes [Ticket, Voucher] yields Ticket.
        return jumpProduct.VoucherTypes.Contains(currentVoucherType) ? currentVoucherType : jumpProduct.VoucherTypes.First();
    }

    public static Altitude GetSubProductAltitude(SubTandemProduct subProduct, MultipleJumpsProductInfo multiple)
    {
        if (multiple.OverrideAltitude is Altitude overrideAltitude)
            return overrideAltitude;
        
        if (subProduct.OverrideAltitude is Altitude subOverrideAltitude)
            return subOverrideAltitude;
        
        // Uses the configured default altitude when there is no jump product or it lists no
        // altitudes.
        if (Projection<ProductCatalogProjection>.Instance[subProduct.ProductID]?.Product is not JumpProductInfo jumpProduct || jumpProduct.Altitudes.Length == 0)
            return Projection<ConfigProjection>.Instance.GeneralConfig.DefaultAltitudeWithUnit;

        return jumpProduct.Altitudes.First().Altitude;
    }

    public static DateOnly GetSubProductExpiration(VoucherType voucherType, Product product, SubTandemProduct subTandemProduct, MultipleJumpsProductInfo multipleJumps)
    {
        // Starts from the general default expiration for tickets or vouchers, if one is
        // configured. Any other voucher type starts at default(DateOnly).
        DateOnly newExpiration = voucherType switch
        {
            VoucherType.Ticket => Projection<ExpirationDateProjection>.Instance.TicketDefault is var f and not null
                ? ExpirationDateHelper.GetNewExpiration(f.ExpirationDateID, default, default)
                : default,
            VoucherType.Voucher => Projection<ExpirationDateProjection>.Instance.VoucherDefault is var f and not null
                ? ExpirationDateHelper.GetNewExpiration(f.ExpirationDateID, default, default)
                : default,
            _ => default,
        };

        // A non-default expiration ID wins in this order: package, then sub-product, then product.
        // If none is set, the general default from above stands.
        var multipleExpiration = GetExpiration(multipleJumps.ExpirationDates);
        if (multipleExpiration != default)
        {
            newExpiration = ExpirationDateHelper.GetNewExpiration(multipleExpiration, default, default);
        }
        else if (subTandemProduct is not null && GetExpiration(subTandemProduct.ExpirationDates) is var subExpiration && subExpiration != default)
        {
            newExpiration = ExpirationDateHelper.GetNewExpiration(subExpiration, default, default);
        }
        else if (product is JumpProductInfo jumpProduct && GetExpiration(jumpProduct.ExpirationDates) is var productExpiration && productExpiration != default)
        {
            newExpiration = ExpirationDateHelper.GetNewExpiration(productExpiration, default, default);            
        }

        return newExpiration;

        // Picks the ticket or voucher expiration ID. Other types give default, which the checks
        // above treat as "not set".
        AggregateID<ExpirationDate> GetExpiration(ExpirationDates dates)
        {
            return voucherType switch
            {
                VoucherType.Ticket => dates.TicketExpiration,
                VoucherType.Voucher => dates.VoucherExpiration,
                _ => default,
            };
        }
    }

    public static BaseTandemOrderItem GetNewSubProductOrderItem(SubTandemProduct subTandemProduct, AggregateID<Product> multipleProductID, MultipleJumpsProductInfo multiple)
    {
        var product = Projection<ProductCatalogProjection>.Instance[subTandemProduct.ProductID]?.Product;
        // Passing Default means Default survives only when no override exists and the catalog
        // product is missing, not a jump product, or lists Default. A Default result reaches the
        // throwing arm below.
        var voucherType= GetSubProductVoucherType(VoucherType.Default, subTandemProduct, multiple);
        var altitude = GetSubProductAltitude(subTandemProduct, multiple);
        var expiration = GetSubProductExpiration(voucherType, product, subTandemProduct, multiple);

        // The resolved altitude goes into the TandemInfo that is also used for pricing. The level
        // starts as NotVerified.
        var tandemInfo = new TandemInfo(CameraPackageInfo.Default, altitude, TandemLevel.NotVerified, default);

        var valueInfo = PriceHelper.GetSinglePriceForSubItem(subTandemProduct.ProductID, multiple, tandemInfo, []);

        // The title comes from the package first, then the product, then the generic tandem
        // translation.
        ACL.Sys.LocalizableString title = multiple.ProductInfo?.Title ?? product?.ProductInfo?.Title ?? Translation.Tandem.ToLocalizableString();
        
        // A ticket item takes the code and expiration directly. A voucher item wraps them in a
        // nested info record.
        return voucherType switch
        {
            VoucherType.Ticket => new TandemTicketOrderItem(
                default,
                title,
                subTandemProduct.ProductID,
                valueInfo,
                CodeInfo.Default,
                expiration,
                default,
                decimal.Zero,
                tandemInfo,
                multipleProductID,
                multiple.Restrictions.ToInfo()
            ),
            VoucherType.Voucher => new TandemVoucherOrderItem(
                default,
                title,
                subTandemProduct.ProductID,
                valueInfo,
                new(CodeInfo.Default, expiration, default, default, default),
                default,
                decimal.Zero,
                tandemInfo,
                multipleProductID,
                multiple.Restrictions.ToInfo()
            ),
            _ => throw new NotImplementedException($"Cannot generate new OrderItem for {voucherType}"),
            
        };
    }
}
