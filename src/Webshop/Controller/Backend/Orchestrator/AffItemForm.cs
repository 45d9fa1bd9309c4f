/*
 * Edits an order item that wraps an AFF jump or AFF voucher order item. The constructor fixes
 * VoucherType from the concrete item type and seeds the remark, deposit and expiry fields from the
 * existing item. Products come from the product catalog projection, restricted to AffJumpProduct
 * entries that list that voucher type. CalculatePrice and GetManualValueInfo rebuild the shared
 * Levels array together with the value info, and GetNewOrderItemWithoutMetadata later reads Levels
 * when it builds the replacement item. Changing Date re-runs product validation.
 */
using System.Diagnostics.CodeAnalysis;

using ACL;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.React;
using ACL.Units;
using BC;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using BC.Location;
using BC.OrderItems;
using BC.Person;
using BC.Products;
using BC.Webshop;
using BC.Webshop.Config;
using BC.Webshop.Helpers;
using static ACL.MUI.DOM;
using static MainApp.Webshop.Controller.Backend.Orchestrator.OrderForm;
using OrderItemType = BC.Webshop.Config.OrderItemType;

namespace MainApp.Webshop.Controller.Backend.Orchestrator;

public class AffItemForm : SchedulableOrderItemForm, INeedDepositOrderItemForm, ICourseItemForm, ITicketItemForm
{
	/// <summary>
	/// Holds a logged default AffJumpOrderItem when Entry is not an IAffOrderItem, so later members
	/// can still read it.
	/// </summary>
	readonly IAffOrderItem AffOrderItem;
	readonly EditField<string> Remark;
	/// <summary>
	/// Not readonly because CalculatePrice and GetManualValueInfo replace it with levels computed
	/// from the current product.
	/// </summary>
	TrainingLevelOrderItemPart[] Levels;
	readonly VoucherType VoucherType;
	readonly ExpirationDateForm Expiry;

	/// <summary>
	/// Each access creates a new field whose value is always the default location ID.
	/// </summary>
	public override EditField<AggregateID<Location>> LocationID => new(() => default, null!);
	public BoolEditField INeedDeposit { get; }
	public EditField<decimal> DepositAmount { get; }

	public bool SelectableForDeposit
	{
		get
		{
			ProductEntry? selectedProduct = Projection<ProductCatalogProjection>.Instance[ValueInfoForm.ProductID.Value];
			// Is false when no product is selected or the product's deposit amount is zero or
			// negative.
			return selectedProduct?.Product is IDepositProduct deposit && deposit.DepositAmount > 0;
		}
	}

	/// <summary>
	/// Reads the levels of the wrapped order item, not the recalculated Levels field.
	/// </summary>
	public bool IsCourseItem => ((ITrainingLevelOrderItem)AffOrderItem).Levels.Any(l => l.TrainingLevelType == TrainingLevelType.Course);

	/// <summary>
	/// Any voucher type other than these two is logged and treated as not a ticket.
	/// </summary>
	public bool IsTicketItem => VoucherType switch
	{
		VoucherType.AFF => true,
		VoucherType.VoucherCourse => false,
		_ => Log.Error($"{VoucherType} not handled", false)
	};

	public AffItemForm(OrderItemEntry entry, OrderForm orderForm, LocalDateTime currentDate, OrchestratorState state, bool isNewItem = false)
		: base(entry, currentDate, orderForm, state)
	{
		if (Entry is IAffOrderItem affOrderItem)
			AffOrderItem = affOrderItem;
		else
			AffOrderItem = Log.Error($"{Entry.GetType().FullName} is not implemented", AffJumpOrderItem.Default());
		// The parameter can only switch IsNewItem on; it never clears a value already set to true.
		if (!IsNewItem)
			IsNewItem = isNewItem;
		Remark = new(() => Entry.Remarks, s => s);
		Date.ValueChanged += (_, _) => RevalidateProduct();
		// The checkbox starts checked only when the wrapped item already needs a positive deposit.
		INeedDeposit = new(() => AffOrderItem.NeededDepositAmount > 0);
		DepositAmount = new(() => AffOrderItem.NeededDepositAmount, decimal.Parse);
		Levels = AffOrderItem.Levels;
		VoucherType = AffOrderItem switch
		{
			AffJumpOrderItem => VoucherType.AFF,
			AffVoucherOrderItem => VoucherType.VoucherCourse,
			_ => Log.Error($"{AffOrderItem.GetType().FullName} not handled", VoucherType.VoucherCourse)
		};
		Expiry = new(() => ExpirationDateHelper.GetInitialExpiry(AffOrderItem, VoucherType, IsNewItem, ValueInfoForm.ProductID.Value, AffOrderItem.Expiry));
		INeedDeposit.ValueChanged += (_, value) => (this as INeedDepositOrderItemForm)?.OnINeedDepositChange(value.NewValue!, AffOrderItem.NeededDepositAmount, ValueInfoForm.ProductID.Value, OrderForm.Entry);
		// Items that resulted from a voucher redemption keep their product without revalidation.
		if (IsNewItem && !State.IsVoucherRedemptionResult(entry.OrderItem.OrderItemID))
			RevalidateProduct();
		// Registers Expiry as a sub-form of this form.
		RegisterForms(Expiry);
	}

	protected override void OnProductSet()
	{
		// Existing items keep their stored expiry when the product changes.
		if (IsNewItem)
			Expiry.UpdateDefaultExpiration();
	}

	protected override bool InvalidProduct(ProductEntry product)
	{
		// Vouchers and items with an unset date are validated against today, while other items use
		// their own date.
		DateOnly dateToCheck = !IsVoucher && Date.Value != default ? Date.Value : Sys.Time.Today;
		return !product.IsValid(dateToCheck, out _);
	}

	bool TryGetAffProductInfo([NotNullWhen(true)] out AffJumpProduct? aff)
	{
		ProductEntry? product = Projection<ProductCatalogProjection>.Instance[ValueInfoForm.ProductID.Value];
		aff = product?.Product as AffJumpProduct;
		return aff is not null;
	}

	public override void CalculatePrice()
	{
		// Items that come from an original voucher entry keep their price, so nothing is
		// recalculated.
		if (State.GetOriginalVoucherEntry(OrderItemID) is not null)
			return;
		if (!TryGetAffProductInfo(out AffJumpProduct? aff))
			return;
		// Passes zero and a null manual price, so the levels and value info come from the product
		// and the current alteration items.
		Levels = TrainingLevelOrderItemPart.GetLevels(aff, 0, null, ValueInfoForm.GetAlterationItems(), out IValueInfo newValueInfo);
		ValueInfoForm.SetValueInfo(newValueInfo);
		// The deposit is refreshed only when the deposit checkbox is ticked.
		if (INeedDeposit.Value)
			(this as INeedDepositOrderItemForm)?.SetNewDepositValue(true, AffOrderItem.NeededDepositAmount, ValueInfoForm.ProductID.Value, OrderForm.Entry);
	}

	public override IValueInfo GetManualValueInfo(PriceInfo? manualPrice, AlterationItem[] modifications)
	{
		// Products that are not AffJumpProduct use the base pricing and leave Levels unchanged.
		if (!TryGetAffProductInfo(out AffJumpProduct? aff))
			return base.GetManualValueInfo(manualPrice, modifications);
		Levels = TrainingLevelOrderItemPart.GetLevels(aff, 0, manualPrice, modifications, out IValueInfo info);
		return info;
	}

	protected override OrderItemCardRenderObject GetCurrentRenderObject()
	{
		string background = Projection<ConfigProjection>.Instance.UiConfig.GetOrderItemColor(IsVoucher ? OrderItemType.Voucher : OrderItemType.AFF);
		InternationalString paymentString = Entry.OrderItemID.PaymentTranslation();
		DateOnly submitted = DateOnly.FromDateTime(OrderItemEntry.Submitted.DateTime);
		// A used voucher shows no expiry.
		DateOnly expiry = IsUsedVoucher ? default : Expiry.GetExpiry();
		return new OrderItemCardRenderObject(Contact, ValueInfoForm.ProductID.Value, background, paymentString, null, null, AffOrderItem.Code.Code, ValueInfoForm.Amount.GrossAmount.ToCurrencyString(), null, null,
			CurrentDateTime, DateAndTime, DateAndTimeChanged, expiry, submitted, null, Remark.Value);
	}

	protected override VNode? RenderEdit()
	{
		// The edit view is rendered only for new orders.
		if (!IsNewOrder)
			return null;
		ProductEntry[] products = GetProducts();
		return Div(OrderStyles.TandemEdit, null, [
			RenderProductFlyout(),
			Row(OrderStyles.ResetProductContainer, [
				products.Length <= 1 ? null :
				Button(Translation.ChangeProduct, onClick: () => { ValueInfoForm.ProductID.Value = default; ShowProductFlyout = true; }).WithStyle(OrderStyles.ResetProductButton)
			]),
			Row([
				ValueInfoForm.RenderPrice()
			]),
			Contact.RenderOrderItemEdit(),
			Remark.Render(Translation.Comment, BasicStyles.W18C),
			Expiry.Render()
		]);
	}

	protected override ProductEntry[] GetProducts()
	{
		if (State.GetOriginalVoucherEntry(OrderItemID) is not null)
		{
			ProductEntry? originalProduct = Projection<ProductCatalogProjection>.Instance[ValueInfoForm.ProductID.Value];
			// A voucher-derived item can only keep its original product, or gets an empty list if
			// that product is missing from the catalog.
			return originalProduct is not null ? [originalProduct] : [];
		}
		// Vouchers are checked against the current time and other items against their scheduled
		// date and time.
		LocalDateTime dateToCheck = IsVoucher ? Sys.Time.NowLocal : DateAndTime;
		return Projection<ProductCatalogProjection>.Instance.GetAllProducts()
			.Where(productEntry => productEntry.Product is AffJumpProduct affProduct &&
				affProduct.VoucherTypes.Contains(VoucherType) && productEntry.IsNotRestrictedAndValid(dateToCheck))
			.ToArray();
	}

	protected override OrderItem GetNewOrderItemWithoutMetadata()
	{
		IValueInfo info = ValueInfoForm.GetNewValueInfo();
		// A jump item is fixed to a quantity of 1, a voucher course item carries voucher info
		// built from the expiry, and any other type is logged and yields null.
		return VoucherType switch
		{
			VoucherType.AFF => new AffJumpOrderItem(OrderItemID, GetTitle(), ValueInfoForm.ProductID.Value, info.ApplyQuantity(1, out IntegerQuantityInfo quantityInfo), DepositAmount.Value, quantityInfo, Levels,
				OrderForm.PersonIdField.Value, Remark.Value, AffOrderItem.Code, Expiry.GetExpiry()) { Remarks = Remark.Value },
			VoucherType.VoucherCourse => new AffVoucherOrderItem(OrderItemID, GetTitle(), ValueInfoForm.ProductID.Value, info, DepositAmount.Value, Levels,
				GetVoucherInfo(Expiry.GetExpiry())) { Remarks = Remark.Value },
			_ => Log.Error<OrderItem?>($"{VoucherType} not handled", null)
		};
	}

	protected override LocalizableString AlternateTitleString()
		=> !IsVoucher ? Translation.Course.ToLocalizableString() : Translation.CourseVoucher.ToLocalizableString();
}
