/*
 * Drives a single-page booking flow by swapping which render function the page calls. Render
 * invokes the current delegate. Item cards replace it on click, and the cart and tandem order
 * receive callbacks that set it back to the start page or to the cart view. The start page lists
 * jump products of enabled locations, money voucher amounts from the frontend config and course
 * products, and hides the voucher and course cards when they have nothing to offer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ACL.ES;
using ACL.MUI;
using ACL.Sys;
using ACL.UI.React;
using BC.Billing.ProductCatalog;
using BC.Location;
using BC.Person;
using BC.Products;
using BC.Webshop;
using BC.Webshop.Config;
using static ACL.MUI.DOM;

namespace MainApp.Webshop.Controller.CustomFrontends.Solbeno;

public class BookingPage
{
	private Func<VNode> CurrentContent;
	/// <summary>
	/// Created when a tandem card is clicked and read only when that card's content delegate runs,
	/// so the render sees the order created by the same click.
	/// </summary>
	private TandemOrder CurrentTandemOrder;
	private readonly Cart Cart;

	public BookingPage()
	{
		CurrentContent = RenderShopStartPage;
		// The callback lets the cart send the page back to the start view.
		Cart = new Cart(() => CurrentContent = RenderShopStartPage);
	}

	public VNode Render()
	{
		// Returns null when no content delegate is set.
		return CurrentContent?.Invoke();
	}

	private VNode ItemCard(string title, string description, Func<VNode> content, Action onclick = null, bool hideRender = false)
	{
		return ItemCard(title, description, () =>
		{
			// Content is swapped before onclick runs; the new content is only drawn on the next
			// Render.
			CurrentContent = content; 
			onclick?.Invoke();
		}, hideRender);
	}

	public static VNode ItemCard(string title, string description = null, Action onclick = null, bool hideRender = false)
	{
		// Callers pass hideRender to drop a card entirely, such as the voucher card when the
		// config lists no allowed values.
		if(hideRender)
			return null;

		return Row(SolbenoStyles.CardContainer, () =>
		{
			onclick?.Invoke();
		},
		Col(Icon("fas fa-chevron-right", null, SolbenoStyles.CardIcon)),
		Col(
			H2(title, SolbenoStyles.CardHeading),
			H3(description, SolbenoStyles.CardDescription)
		)
		);
	}
	
	/// <summary>
	/// Shown only when the cart holds at least one item; clicking it opens the cart view.
	/// </summary>
	private VNode RenderBackToCartIcon() => Cart.CartItems.Count < 1 ? null : Icon("fas fa-shopping-cart", SolbenoStyles.BlueIcon, SolbenoStyles.BlueIconWrapper & SolbenoStyles.MarginLeftAuto)
			.WithOnClick(() => CurrentContent = Cart.Render);


	private VNode RenderShopStartPage()
	{
		// Config is read on each render, so a change shows on the next redraw.
		UIFrontendConfigInfo config = Projection<ConfigProjection>.Instance.UiFrontendConfig;

		return Col(SolbenoStyles.ShopStartPage,
			RenderBackToCartIcon(),
			RenderTandems(),
			ItemCard(Translation.MoneyVoucher, Translation.MoneyVoucherDesc, RenderMoneyVoucherCreation, hideRender: config.MoneyVoucher.AllowedValues.Length == 0),
			ItemCard(Translation.Education, Translation.EducationDesc, RenderEducation, hideRender: !GetAffProducts().Any())
		);
	}

	public void RunApp()
	{
	}

	private VNode RenderTandems()
	{
		IEnumerable<LocationEntry> locations = Projection<LocationProjection>.Instance.Where(l => !l.IsDisabled);
		return Fragment(locations.Select(l =>
		{
			// Null when a location has no DefaultProducts, and Fragment then gets null. Ids
			// without a catalog entry, products not valid today and non-jump products are dropped.
			// A product listed by two locations yields two cards.
			IEnumerable<ProductEntry> allowedProducts = l.Info.DefaultProducts
				?.Select(id => Projection<ProductCatalogProjection>.Instance[id])
				.WhereNotNull()
				.Where(p => p.IsValid(Time.Today, out _) && p.Product is JumpProductInfo);

			return Fragment(allowedProducts?.Select(p =>
			{
				JumpProductInfo jumpProductInfo = p.Product as JumpProductInfo;
				return ItemCard(jumpProductInfo?.ProductInfo?.Title, jumpProductInfo?.ProductInfo?.Description, () => CurrentTandemOrder?.Render(),
					() => CurrentTandemOrder = new TandemOrder(c => Cart.CartItems.Add(c), () => CurrentContent = Cart.Render, () => CurrentContent = RenderShopStartPage, p.ProductID, true)
				);
			}));
		}));
	}

	private VNode RenderMoneyVoucherCreation()
	{
		FrontendMoneyVoucherOrderItemInfo config = Projection<ConfigProjection>.Instance.UiFrontendConfig.MoneyVoucher;
		return Fragment(config.AllowedValues.Select(a => ItemCard(Translation.MoneyVoucherWithValue(a), null, () => AddMoneyVoucherToCart(a))));
	}

	private VNode RenderEducation()
	{
		// The person ID is passed as a function, so it is read from the cart when needed rather
		// than when the card is built.
		return Fragment(GetAffProducts().Select(p => new CourseCartItem(p, () => Cart.PersonID)
				.RenderCard(ci =>
				{
					Cart.CartItems.Add(ci);
					CurrentContent = Cart.Render;
					// After adding a course the page opens the cart and switches its contact form
					// to the login form.
					Cart.ContactOrAccountForm.SetCurrentForm(FrontendForms.ContactOrAccountForm.FormType.Login);
				})
			)
		);
	}

	private IEnumerable<ProductEntry> GetAffProducts()
	{
		IEnumerable<LocationEntry> locations = Projection<LocationProjection>.Instance.Where(l => !l.IsDisabled);

		return locations
			.SelectMany(l => l.Info.DefaultProducts ?? Array.Empty<AggregateID<Product>>())
			.Select(id => Projection<ProductCatalogProjection>.Instance[id])
			.WhereNotNull()
			.Where(p => p.IsValid(Time.Today, out _) && (p.Product as AffJumpProduct is not null));
	}

	private void AddMoneyVoucherToCart(decimal amount)
	{
		// Every click adds a new voucher item, even for an amount already in the cart.
		Cart.CartItems.Add(new MoneyVoucher(amount));
		CurrentContent = Cart.Render;
	}
}
