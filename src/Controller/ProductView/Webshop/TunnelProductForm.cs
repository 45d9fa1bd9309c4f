/*
 * Edits a tunnel product made of a round count, a round duration, selected locations and one price
 * per TunnelMinuteType. GetPriceForms builds exactly one price row per enum value, reusing the
 * stored price for that type or starting at zero. GetCurrentProduct maps each row back by its
 * type. TunnelTypePriceForm wraps a single typed price and its PriceForm.
 */
using static BC.Webshop.Translation;
using System;
using System.Collections.Generic;
using System.Linq;
using ACL;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Form;
using BC;
using BC.Location;
using BC.OrderItems;
using BC.Products;
using BC.Webshop;
using BC.Billing.ProductCatalog;
using static MainApp.Billing.Controller.BaseProductController;
using MainApp.Webshop.Controller.Backend;
using ACL.UI.React;

namespace MainApp.Controller.ProductView.Webshop;

class TunnelProductForm : ConfiguredLanguagesProductForm<TunnelProductInfo>
{
   private readonly EditField<int> NumberOfEntries;
   private readonly TimeEditField DurationPerRound;
   private readonly FormList<TunnelTypePriceForm> TunnelTypePrices;
   protected readonly LocationSelectionModule Locations;

   protected override string TypeTranslation => TunnelProduct;

   public TunnelProductForm(AggregateID<ProductCatalog> productCatalogID)
      : this(default, productCatalogID, new TunnelProductInfo())
   {
   }

   public TunnelProductForm(AggregateID<Product> productID, AggregateID<ProductCatalog> productCatalogID, TunnelProductInfo entry)
      : base(productID, productCatalogID, entry)
   {
      // Edits Entry.NumberOfRounds; the NoLower1Number check flags values below 1.
      NumberOfEntries = new EditField<int>(() => Entry.NumberOfRounds,
                                                 int.Parse,
                                                 ErroneousState.NoLower1Number);

      // The duration is edited as a time of day and converted back to a TimeSpan.
      // TimeOnly.FromTimeSpan only accepts spans within one day, and the check flags zero or
      // negative durations.
      DurationPerRound = new TimeEditField(() => TimeOnly.FromTimeSpan(Entry.RoundDuration),
         time => ErroneousState.NotZeroOrNegativeTimeSpan(time.ToTimeSpan()));

      this.TunnelTypePrices = new FormList<TunnelTypePriceForm>(GetPriceForms);

      Locations = new LocationSelectionModule(ScheduleType.Jumps, null, null);

      foreach (AggregateID<Location> location in Entry.Locations)
         Locations.ToggleLocation(location);

      RegisterForms([TunnelTypePrices]);
   }

   /// <summary>
   /// Walks the enum in declaration order. A type with several stored prices uses the first one,
   /// and a type with none gets a zero price. Stored prices whose type is not an enum value get no
   /// row and are lost on save.
   /// </summary>
   IEnumerable<TunnelTypePriceForm> GetPriceForms()
   {
      foreach (TunnelMinuteType type in Enum.GetValues<TunnelMinuteType>())
      {
         if (Entry.Prices.Any(a => a.Type == type))
            yield return new TunnelTypePriceForm(Entry.Prices.FirstOrDefault(f => f.Type == type));
         else
            yield return new TunnelTypePriceForm(new TunnelTypePrice(type, ProductPrice.Zero));
      }
   }

   /// <summary>
   /// Prices are written in the row order, which is enum order, with one entry per
   /// TunnelMinuteType.
   /// </summary>
   protected override TunnelProductInfo GetCurrentProduct() =>
      new(GetProductInfo(), ProductIdentity.Value, NumberOfEntries.Value, DurationPerRound.Value.ToTimeSpan(),
         Locations.GetSelectedLocations().ToArray(), TunnelTypePrices.Select(s => new TunnelTypePrice(s.Entry.Type, s.Price.GetNewPrice())).ToArray());

   protected override VNode RenderSpecificFields()
   {
      return DOM.Fragment(ProductIdentity.Render(WebsiteProductIdentity),
         ACL.UI.React.DOM.Row(
            NumberOfEntries.Render(NumberOfFlights),
            DurationPerRound.Render(DurationPerFlight)),
         Locations.RenderProductVersion(),
         DOM.Fragment(TunnelTypePrices.Select(s => s.Render())));
   }
}

/// <summary>
/// Holds one tunnel price; only the price is editable, and the type is fixed by the entry it was
/// built from.
/// </summary>
class TunnelTypePriceForm : Form<TunnelTypePrice>
{
   public MainApp.Billing.Controller.BaseProductController.PriceForm Price { get; init; }

   public TunnelTypePriceForm(TunnelTypePrice item) : base(item, false, true)
   {
      Price = new(item.Price);
      // Registers the price editor as a child form of this row.
      RegisterForms(Price);
   }

   /// <summary>
   /// The enum name of the type is used as the row title.
   /// </summary>
   public VNode Render() => ACL.UI.React.DOM.Row(ProductStyles.TunnelMinuteTypePriceForm,
      ACL.UI.React.DOM.Text(Entry.Type.ToString(), ProductStyles.TunnelMinuteTypeTitle),
      Price.Render());
}
