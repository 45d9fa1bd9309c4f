/*
 * Validation helpers that return an ErroneousState for identity fields. One hands the
 * product-identity check to ProductIdentityHelperBC. The other rejects null or empty values, then
 * scans the special-event projection for a different event whose site identity matches, ignoring
 * case. A value that passes yields ErroneousState.False.
 */
using ACL.ES;
using ACL.MUI.Form;
using BC;
using BC.Billing.ProductCatalog;
using BC.SpecialEvent;
using BC.Webshop;
using System;
using System.Linq;
using WebshopTranslation = BC.Webshop.Translation;

namespace MainApp.Controller.ProductView.Webshop;

public static class ProductIdentityHelper
{
    public static ErroneousState IsUnique(string productIdentity, AggregateID<Product> productID)
    {
        if (ProductIdentityHelperBC.IsProductIdentityTaken(productID, productIdentity))
            return new ErroneousState(true, WebshopTranslation.IdHasBeenUsedBefore);

        return ErroneousState.False;
    }

    public static ErroneousState IsUniqueAndNoWhiteSpace(string value, AggregateID<SpecialEvent> specialEventID)
    {
        if (string.IsNullOrEmpty(value))
            return new ErroneousState(true, WebshopTranslation.NoWhiteSpaceString);

        var siteToBeUpdated = Projection<SpecialEventProjection>.Instance[specialEventID];

        // The event being edited is excluded, so saving its own identity again is not reported as
        // a duplicate. For example, "Abc" clashes with another event's "ABC".
        var othersWithSameIdentity = Projection<SpecialEventProjection>.Instance.Where(w => w.SpecialEventID != specialEventID
                && w.Info.SiteIdentity.Equals(value, StringComparison.OrdinalIgnoreCase));

        if (othersWithSameIdentity.Any())
            return new ErroneousState(true, WebshopTranslation.IdHasBeenUsedBefore);

        return ErroneousState.False;
    }
}
