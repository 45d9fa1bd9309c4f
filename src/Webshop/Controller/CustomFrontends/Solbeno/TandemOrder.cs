/*
 * Lets a customer pick between one and five tandems of one product, edit each one, and add them
 * all to the cart in one step. SetQuantity keeps Quantity and the Tandems list the same length. It
 * also clears the chosen Date and Time whenever the default location cannot seat the chosen
 * number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ACL.ES;
using ACL.MUI;
using ACL.Sys;
using static ACL.Sys.Log;
using ACL.UI.Manager;
using ACL.UI.React;
using BC.Location;
using BC.Products;
using BC.Webshop;
using BC.Webshop.Config;
using MainApp.Webshop.Controller.CustomFrontends.DaltaTra;
using static MainApp.Webshop.Controller.CustomFrontends.DaltaTra.DaltaTraBooking;
using BC.Billing.ProductCatalog;
using static ACL.MUI.DOM;

namespace MainApp.Webshop.Controller.CustomFrontends.Solbeno;

public class TandemOrder 
{
	private int                Quantity = 0;
	private DateOnly           Date;
	private TimeOnly           Time;
	private readonly bool IsVoucher;
	private readonly List<Tandem> Tandems = new();
	private readonly AggregateID<Product> ProductID;


	private readonly Action<CartItemBase> AddItemToCart;
	private readonly Action ShowCart;
	private readonly Action ResetView;
	
	public TandemOrder(Action<CartItemBase> addItemToCart, Action showCart, Action resetView, AggregateID<Product> productID, bool isVoucher = false)
	{
		AddItemToCart = addItemToCart;
		ShowCart      = showCart;
		ResetView     = resetView;
		ProductID = productID;
		IsVoucher = isVoucher;
		
		ResetTandems();
	}
	
	private void ResetTandems()
	{
		// Quantity is zeroed first so that SetQuantity(1) is not skipped by its equality check and
		// adds exactly one tandem.
		Tandems.Clear();
		Quantity = 0;
		SetQuantity(1);
	}
	
	public VNode? Render()
	{
		return Div(DOM.Icon("fas fa-arrow-left", SolbenoStyles.BlueIcon, SolbenoStyles.BlueIconWrapper).WithOnClick(() => ResetView()),
			Row(DOM.Text(Translation.ChooseCount, SolbenoStyles.CardDescription & SolbenoStyles.ButtonMargin)),
			Row(SolbenoStyles.QuantitySelectionWrapper,
				Fragment(Enumerable.Range(1, 5).Select(RenderQuantity))
			),
			!IsVoucher && (Date == default || Time == default)
				? null
				: Fragment(
					Tandems.Select(s => s.RenderEdit())
				),
			DOM.Button(Translation.Continue, ButtonType.Primary, () =>
			{
				foreach (var t in Tandems)
				{
					t.ApplyForm();
				}

				// Nothing is added unless every tandem's form is free of errors, so a partly valid
				// order never reaches the cart.
				if (!Tandems.Any(a => a.HasErrors))
				{
					foreach (var t in Tandems)
					{
						AddItemToCart(t);
					}
					ShowCart();
				}


			}, true).WithStyle(SolbenoStyles.ButtonBlueMarker & SolbenoStyles.ButtonMargin)
		);
	}

	private VNode RenderQuantity(int quantity)
	{
		Style style = Quantity == quantity ? SolbenoStyles.Selected : null;
		
		
		return DOM.Text(quantity.ToString(), style & SolbenoStyles.Quantity, () => SetQuantity(quantity));
	}

	private void SetQuantity(int quantity)
	{
		if (Quantity == quantity)
			return;

		// Capacity is looked up at the default location for the current Date and Time. A missing
		// entry, or fewer free places than requested, clears both.
		var capacity = Projection<LocationProjection>.Instance[Location.DefaultLocation]?[Date]?[Time];

		if (capacity == null || capacity.AvailableCapacity < quantity)
		{
			Date = default;
			Time = default;
		}

		// Shrinking drops tandems from the end, so going from 3 to 1 removes two starting at index
		// 1. Growing appends new tandems with the current Date and Time, while existing ones keep
		// the date and time they were created with.
		if (Quantity > quantity)
			Tandems.RemoveRange(quantity, Quantity - quantity);
		else if (Quantity < quantity)
		{
			for (int i = 0; i < quantity - Quantity; i++)
				Tandems.Add(new Tandem(ProductID, IsVoucher, new LocalDateTime(Date, Time)));
		}

		Quantity = quantity;
	}
}
