/*
 * Represents one tandem jump in the Solbeno cart, either as a dated ticket or as an undated
 * voucher, and turns it into an order item at checkout. Title, price, deposit and tandem level are
 * read from the product catalog projection on each call. Translated fallbacks cover a missing
 * product. The package selection edited in RenderEdit feeds both GetPrice and the TandemInfo of
 * the order item, so the displayed subtotal and the ordered package come from the same state.
 */
using System;
using System.Linq;
using ACL.ES;
using ACL.ExcelGenerator;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.Sys;
using static ACL.Sys.Log;
using ACL.UI.Manager;
using ACL.UI.React;
using ACL.Units;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using BC.Location;
using BC.Package.PackageGroup;
using BC.Products;
using BC.Webshop;
using BC.Webshop.Config;
using BC.Webshop.Helpers;
using MainApp.Webshop.Controller.CustomFrontends.DaltaTra;
using static ACL.MUI.DOM;

namespace MainApp.Webshop.Controller.CustomFrontends.Solbeno;

public class Tandem : CartItemBase 
{
	private readonly AggregateID<Product>  ProductID;
	private readonly bool                  IsVoucher;
	private readonly PackageSelection      PackageSelection;

	/// <summary>
	/// The frontend config passed to the base is the voucher or the ticket variant, depending on
	/// isVoucher.
	/// </summary>
	public Tandem(AggregateID<Product> productID, bool isVoucher, LocalDateTime dateTime) : base(
		new FrontendForms.PriceAdjustingItemsForm(), isVoucher
			? Projection<ConfigProjection>.Instance.UiFrontendConfig.Voucher
			: Projection<ConfigProjection>.Instance.UiFrontendConfig.Ticket)
	{
		ProductID = productID;
		IsVoucher = isVoucher;
		DateTime = dateTime;
		
		// Starts from the product's default webshop package group; without one, a default ID is
		// used.
		PackageSelection = new PackageSelection(Projection<PackageGroupProjection>.Instance
			                                        .WebshopDefault(productID)?.PackageGroupID ?? default);
	}

	private string GetTitleString()
	{
		var product = Projection<ProductCatalogProjection>.Instance[ProductID];

		// A missing product yields the translated Tandem or TandemVoucher label, and so does a
		// product without a title.
		if (product == null)
			return IsVoucher ? BC.Webshop.Translation.TandemVoucher : BC.Webshop.Translation.Tandem;
		
		return (string)product.Product.ProductInfo?.Title ?? (IsVoucher ? BC.Webshop.Translation.TandemVoucher : BC.Webshop.Translation.Tandem);
	}

	public override VNode Render(Action<CartItemBase> removeCartItem, int index = 0,
		Func<OrderItem>  getOrderItem = null)
	{
		
		
		// Shows the full price with two decimals, including the selected package, and removes this
		// item through the caller's callback.
		return DOM.Row(SolbenoStyles.CartItemRow & SolbenoStyles.BoxWithShadow & Styles.ItemsBaseline, DOM.Text(GetTitleString(), SolbenoStyles.CartItemText),
			DOM.Text($"{GetPrice().Sum(s => s.PriceInfo.GrossAmount):N2}€", SolbenoStyles.CartItemPrice),
			DOM.IconButton(IconButtonType.Delete, () => removeCartItem(this), SolbenoStyles.CartItemDelete));
	}

	public override OrderItem GetOrderItem()
	{
		var product = Projection<ProductCatalogProjection>.Instance[ProductID];
		
		LocalizableString productTitle = LocalizableString.T(GetTitleString());

		// Contact info is only created when at least one of the two name fields has a value.
		ContactInfo contactInfo = FirstName.Value == null && LastName.Value == null
			? null
			: ContactInfo.FromLimitedInfo(FirstName.Value, LastName.Value, null, null,
				BaseSession<Session>.Instance.Language);

		// A missing product gives a deposit of 0; otherwise the product is read as a
		// JumpProductInfo.
		decimal depositAmount = product == null ? 0 : ((JumpProductInfo)product.Product).DepositAmount;
		
		// The order item kind follows DateTime, not the IsVoucher flag. A default DateTime
		// produces a voucher order item, and any other value produces a ticket.
		var voucherType = DateTime == default ? VoucherType.Voucher : VoucherType.Ticket;

		DateOnly expiryDate = ExpirationDateHelper.GetNewExpiry(voucherType, ProductID);
		
		Altitude                   altitude = Projection<ConfigProjection>.Instance.GeneralConfig.DefaultAltitudeWithUnit;
		BC.OrderItems.TandemInfo   tandemInfo = new BC.OrderItems.TandemInfo(PackageSelection.GetNewInfo(null), altitude,
			Projection<ProductCatalogProjection>.Instance[GetProductID()].GetTandemLevel(), new Weight());
		
		return voucherType switch
		{
			VoucherType.Ticket =>
			new BC.OrderItems.TandemTicketOrderItem(AggregateID<OrderItem>.Create(), productTitle, ProductID,
				new ValueInfo(GetPrice()), CodeInfo.Default, expiryDate, contactInfo, depositAmount, tandemInfo),
			VoucherType.Voucher =>
			new BC.OrderItems.TandemVoucherOrderItem(AggregateID<OrderItem>.Create(), productTitle, ProductID,
				new ValueInfo(GetPrice()),
				new VoucherInfo(CodeInfo.Default, expiryDate, new DateOnly(), null, null), contactInfo, depositAmount,
				tandemInfo),
			_ => throw new NotImplementedException($"Type {voucherType} is not implemented")
		};
	}

	internal VNode RenderEdit()
	{
		var config = Projection<ConfigProjection>.Instance.UiFrontendConfig.Voucher;
		
		
		// The first amount is the base price only, without the package, rounded to whole euros.
		// The subtotal at the end includes the package choice.
		return Div(SolbenoStyles.EditContainer, DOM.Text($"{GetTitleString()}: {GetPrice(true).Sum(s => s.PriceInfo.GrossAmount):N0}€", SolbenoStyles.SingleAmount),
			Row(
				config.RecipientFirstName.ShowRender ? FirstName.Render(BC.Webshop.Translation.FirstName, BasicStyles.W10C) : null,
				config.RecipientLastName.ShowRender ? LastName.Render(BC.Webshop.Translation.LastName, BasicStyles.W10C)  : null
			),
			DOM.Text(Translation.OptionalName, SolbenoStyles.OptionalNameText),
			Row(SolbenoStyles.CamSelectionWrapper, PackageSelection.RenderSelection(false)),
			DOM.Text($"{Translation.Subtotal}: {GetPrice().Sum(s => s.PriceInfo.GrossAmount):N0}€", SolbenoStyles.SingleAmount)

		);

	}


	public PriceItem[] GetPrice(bool getBasePriceOnly = false)
	{
		var productEntry = Projection<ProductCatalogProjection>.Instance[ProductID];

		LocalizableString name = LocalizableString.T(GetTitleString());

		Altitude altitude = Projection<ConfigProjection>.Instance.GeneralConfig.DefaultAltitudeWithUnit;
		
		// With no catalog entry, the price is a single zero item that carries the title.
		PriceItem[] items = new[] { new PriceItem(name, PriceInfo.Zero) };

		if (productEntry == null)
			return items;

		// Passing null package info when getBasePriceOnly is set leaves package costs out. The
		// result is whatever TryGetPrices writes to items.
		PriceHelperBC.TryGetPrices((JumpProductInfo)productEntry.Product, altitude, getBasePriceOnly ? null : PackageSelection.GetNewInfo(null), default, productEntry.ProductID,
			out items);


		return items;
	}


	public override AggregateID<Product> GetProductID() => ProductID;

	public override int UsedTimeOrQuantity() => 1;
}
