using System.Collections.Generic;
using System.Linq;
using ACL.MUI;
using BC;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using BC.Manifest.Config;
using BC.Products;
using ACL.ES;
using ACL.Sys;
using ACL.MUI.Form;
using ACL.UI.React;
using ACL.MUI.Components;
using ACL.Units;
using BC.Manifest;

namespace MainApp.Manifest;

/// <summary>
/// Frontend helper for Manifest pricing
/// </summary>
internal class PriceHelper
{
	/// <summary>
	/// Array form of the overload below, so callers can pass a fixed list of lines.
	/// </summary>
	private static PriceItem[] PrunePrices(params PriceItem[] items) => PrunePrices((IEnumerable<PriceItem>)items);
	/// <summary>
	/// Drops every line whose gross amount is exactly zero, so a zero premium or free
	/// characteristic never shows as a price line.
	/// </summary>
	private static PriceItem[] PrunePrices(IEnumerable<PriceItem> items) => items.Where(p => p.PriceInfo.GrossAmount != 0m).ToArray();

	/// <summary>
	/// Takes the current price with no override, under the fixed "Base Price" title.
	/// </summary>
	private static PriceItem GetBasePrice(ProductPrice price)
		=> new(
			title: LocalizableString.T("Base Price", "Basispreis"),
			priceInfo: price.GetCurrentPrice(PriceDefinitionOverride.None)
		);

	private static PriceItem GetPremiumPrice(PremiumPrice premium)
		=> new(
			title: LocalizableString.T($"Premium { premium.Premium }", $"Aufpreis { premium.Premium }"),
			priceInfo: premium.Price.GetCurrentPrice(PriceDefinitionOverride.None)
		);

	/// <summary>
	/// Get price with altitude premium
	/// </summary>
	/// <param name="orderItemQuantity">The number of guests/quantity of items for which to calculate the price.</param>
	/// <param name="altitude">Altitude-based price</param>
	/// <param name="premium">Premium</param>
	public static IValueInfo GetValue(
		int orderItemQuantity,
		AltitudePrice altitude,
		PremiumPrice premium,
		AlterationItem[] alterationItems,
		out IntegerQuantityInfo quantityInfo
	)
	{
		// Base price first, then the premium; a zero premium is pruned, leaving the base line
		// alone.
		var value = BaseValueInfo.CreateInfo(PrunePrices([
			GetBasePrice(altitude.Price),
			GetPremiumPrice(premium)
		]), alterationItems);
		// The quantity is applied once to the combined value, and quantityInfo comes from that
		// step.
		return value.ApplyQuantity(orderItemQuantity, out quantityInfo);
	}

	/// <summary>
	/// Get price with characteristics and add-ons
	/// </summary>
	/// <param name="orderItemQuantity">The number of guests/quantity of items for which to calculate the price.</param>
	/// <param name="basePrice">The price without the characteristics and add-ons.</param>
	/// <param name="characteristics">Configuration selections that affect the price (e.g. video file downloads)</param>
	public static IValueInfo GetValue(
		int orderItemQuantity,
		ProductPrice basePrice,
		CharacteristicsInfo? characteristics,
		AlterationItem[] alterationItems,
		out IntegerQuantityInfo quantityInfo
	)
	{
		// A null info or a null list gives no extra lines; each line is titled "Title:
		// SurchargeTitle" with the characteristic's amount.
		var characteristicsPrices = characteristics?.Characteristics?.Select(c =>
			new PriceItem(
				c.Title.AppendText(": ").AppendLocalizableString(c.SurchargeTitle),
				c.Amount
			)
		) ?? [];

		// The base price always leads, followed by the characteristics in their given order,
		// before zero lines are dropped.
		var value = BaseValueInfo.CreateInfo(PrunePrices(
			ACL.MUI.Tools.Yield(GetBasePrice(basePrice))
			.Concat(characteristicsPrices)
		), alterationItems);
		return value.ApplyQuantity(orderItemQuantity, out quantityInfo);

	}
}
