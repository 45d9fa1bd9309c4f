/*
 * Shared base for tandem order item forms that handles both vouchers and tickets. It holds edit
 * fields for location, allowed locations, altitude, weight, remark, deposit and expiry. The
 * constructor seeds these fields from the existing item and wires their change events to product
 * revalidation and deposit handling. Subclasses supply the TandemInfo, the package-specific views
 * and the price-failure check. CalculatePrice, GetNewTandemItem and GetAllowedLocationsCommand
 * then combine these pieces into a price, a new order item and a command that sets the item's
 * allowed locations.
 */
using System;
using System.Linq;
using System.Text;
using ACL.ES;
using ACL.MQ;
using ACL.NUI;
using ACL.Units;
using BC;
using BC.Billing.ProductCatalog;
using BC.Location;
using BC.Location.Command;
using BC.OrderItems;
using BC.Products;
using ACL.MUI;
using static ACL.MUI.DOM;
using ACL.MUI.Form;
using ACL.MUI.Form.Base;
using ACL.Sys;
using ACL.UI.React;
using BC.Billing.Order;
using BC.Webshop;
using BC.Webshop.Config;
using BC.Webshop.Helpers;

namespace MainApp.Webshop.Controller.Backend.Orchestrator
{
    public abstract class TandemItemFormBase : SchedulableOrderItemForm, INeedDepositOrderItemForm
    {
        /// <summary>
        /// The initializers here are replaced in the constructor with values taken from the item.
        /// They only guarantee a field exists before that happens.
        /// </summary>
        public override EditField<AggregateID<BC.Location.Location>> LocationID { get; } = new();
        protected readonly EditField<string> Remark = new();
        protected readonly LocationSelectionModule AllowedLocations = new(ScheduleType.Jump);
        protected readonly BoolEditField ShowFreeLocationSelection = new(false);
        protected readonly VoucherType VoucherType;
        /// <summary>
        /// The validator rejects altitudes of zero or below.
        /// </summary>
        protected readonly ACL.MUI.Form.AltitudeEditField Altitude = new(
            new Altitude(0),
            a => ErroneousState.NoLowerOrEqual0Number(a.Value));

        protected readonly ACL.MUI.Form.WeightEditField WeightEditField = new(
            new ACL.Units.Weight(0),
            new UnitEditField<Weight, WeightUnit>.Option(0.01, 3),
            null);

        /// <summary>
        /// Assigned in the constructor, because its initial expiry depends on the item and the
        /// product.
        /// </summary>
        protected ExpirationDateForm Expiry = null!;

        public bool IsSubItem { get; }

        public BaseTandemOrderItem TandemOrderItem;
        public EditField<decimal> DepositAmount { get; } = new(0, _ => ErroneousState.NoError);
        public BoolEditField INeedDeposit { get; } = new(false, IdNames.NeedsDeposit.ToID(), IdNames.Deposit.ToID(), s => s, () => false);

        public abstract bool OptionsChanged { get; }

        /// <summary>
        /// True only when the current product implements IDepositProduct with a DepositAmount above
        /// zero. A missing product gives false.
        /// </summary>
        public bool SelectableForDeposit
        {
            get
            {
                var product = Projection<ProductCatalogProjection>.Instance[ValueInfoForm.ProductID.Value];
                return product?.Product is IDepositProduct { DepositAmount: > 0 };
            }
        }


        protected TandemItemFormBase(OrderItemEntry entry, OrderForm orderForm, LocalDateTime currentDateTime, OrchestratorState state, AggregateID<BC.Location.Location> locationID, bool isNew)
            : base(entry, currentDateTime, orderForm, state)
        {
            // The parameter can only mark an item as new; it never clears a flag the base already
            // set.
            if (!IsNewItem)
                IsNewItem = isNew;
            // When Entry is not a tandem item, the Log.Error expression, built around a default
            // tandem ticket, supplies the value instead.
            TandemOrderItem = Entry as BaseTandemOrderItem
                ?? Log.Error($"{Entry.GetType().FullName} is not implemented", TandemTicketOrderItem.Default(new TandemInfo(CameraPackageInfo.Default, default)));
            VoucherType = TandemOrderItem is TandemVoucherOrderItem ? VoucherType.Voucher : VoucherType.Ticket;
            // A set MultipleJumpProductID means this jump belongs to a multiple-jump product,
            // which CalculatePrice prices as a sub-item.
            IsSubItem = TandemOrderItem.MultipleJumpProductID != default;

            var tandemInfo = TandemOrderItem.TandemInfo;
            // An explicitly passed location wins; otherwise the item's most recently used location
            // is used.
            var initialLocation = locationID != default ? locationID : Projection<LocationProjection>.Instance.GetMostRecentLocation(OrderItemID);
            LocationID = new(() => initialLocation);
            Remark = new(() => TandemOrderItem.Remarks);
            Altitude = new(tandemInfo?.Altitude ?? new Altitude(0), a => ErroneousState.NoLowerOrEqual0Number(a.Value));
            WeightEditField = new(tandemInfo?.Weight ?? new Weight(0), new UnitEditField<Weight, WeightUnit>.Option(0.01, 3), null);
            DepositAmount = new(TandemOrderItem.NeededDepositAmount, _ => ErroneousState.NoError);
            INeedDeposit = new(TandemOrderItem.NeededDepositAmount > 0, IdNames.NeedsDeposit.ToID(), IdNames.Deposit.ToID(), s => s, () => false);
            AllowedLocations = new(ScheduleType.Jump, () => Projection<LocationProjection>.Instance.GetAllowedLocations(OrderItemID));
            Expiry = new(GetInitialExpiry);

            // A new date or altitude can make the chosen product unavailable, so the product is
            // validated again.
            Date.ValueChanged += (_, _) => RevalidateProduct();
            Altitude.ValueChanged += (_, _) => RevalidateProduct();
            LocationID.ValueChanged += (_, _) => RevalidateLocationProduct();
            // Toggling the deposit passes the item's needed amount, the product and the order
            // entry on to the deposit handling of INeedDepositOrderItemForm.
            INeedDeposit.ValueChanged += (_, value) => (this as INeedDepositOrderItemForm)?.OnINeedDepositChange(value.NewValue!, TandemOrderItem.NeededDepositAmount, ValueInfoForm.ProductID.Value, OrderForm.Entry);
            RegisterForms(Expiry, AllowedLocations);
        }

        protected DateOnly GetInitialExpiry() => ExpirationDateHelper.GetInitialExpiry(TandemOrderItem, VoucherType, IsNewItem, ValueInfoForm.ProductID.Value, TandemOrderItem.GetExpiry());

        protected abstract TandemInfo GetTandemInfo();

        /// <summary>
        /// Builds the order item from the form's current values together with the supplied
        /// TandemInfo.
        /// </summary>
        protected BaseTandemOrderItem GetNewTandemItem(TandemInfo tandemInfo)
        {
            LocalizableString title = GetTitle();

            var product = Projection<ProductCatalogProjection>.Instance[ValueInfoForm.ProductID.Value]?.Product;
            // Restrictions come from the jump product first. For a product that is not a jump they
            // start as default and fall to the next step.
            RestrictionInfo restrictions = product is JumpProductInfo jumpProductInfo
                ? jumpProductInfo.Restrictions.ToInfo()
                : default;

            if (restrictions == null)
            {
                // Otherwise the entry's own restrictions are kept if it is restrictable, or else a
                // newly constructed ProductRestrictions is used.
                restrictions = Entry is IRestrictable restrictable
                    ? restrictable.RestrictionInfo
                    : new Product.ProductRestrictions().ToInfo();
            }

            // A voucher wraps the expiry in its voucher info, while a ticket keeps the existing
            // item's code info and stores the expiry directly. Any other VoucherType throws.
            return VoucherType switch
            {
                VoucherType.Voucher => new TandemVoucherOrderItem(OrderItemID, title, ValueInfoForm.ProductID.Value,
                    ValueInfoForm.GetNewValueInfo(), GetVoucherInfo(Expiry.GetExpiry()), Contact.GetNewContactInfo(),
                    DepositAmount.Value, tandemInfo, TandemOrderItem.MultipleJumpProductID, restrictions)
                {
                    Remarks = Remark.Value
                },
                VoucherType.Ticket => new TandemTicketOrderItem(OrderItemID, title, ValueInfoForm.ProductID.Value,
                    ValueInfoForm.GetNewValueInfo(), TandemOrderItem.GetCodeInfo(), Expiry.GetExpiry(),
                    Contact.GetNewContactInfo(), DepositAmount.Value, tandemInfo, TandemOrderItem.MultipleJumpProductID, restrictions)
                {
                    Remarks = Remark.Value
                },
                _ => throw new NotImplementedException($"VoucherType {VoucherType} is not implemented")
            };
        }

        /// <summary>
        /// Produces the command that sets the allowed locations, or null when nothing changed.
        /// </summary>
        public ICommand GetAllowedLocationsCommand()
        {
            System.Collections.Generic.IEnumerable<AggregateID<BC.Location.Location>> originalLocations = Projection<LocationProjection>.Instance.GetAllowedLocations(OrderItemID);
            System.Collections.Generic.IEnumerable<AggregateID<BC.Location.Location>> selectedLocations = AllowedLocations.GetSelectedLocationsEvenWhenDisabled();
            var defaultAllowedLocations = (Projection<ProductCatalogProjection>.Instance[ValueInfoForm.ProductID.Value]?.Product as JumpProductInfo)?.Locations ?? Array.Empty<AggregateID<BC.Location.Location>>();
            // For a new item whose selection was never touched, the product's own locations are
            // used. A product that is not a jump gives an empty list.
            if (IsNewItem && !AllowedLocations.HasChanged)
                return new SetAllowedLocations(OrderItemID, defaultAllowedLocations);

            // The comparison depends on order. For example, stored [A, B] with selection [B, A]
            // still produces a command.
            return originalLocations.SequenceEqual(selectedLocations)
                ? null
                : new SetAllowedLocations(OrderItemID, selectedLocations.ToArray());
        }

        #region RenderEdit

        protected override void OnReset()
        {
            // For an existing item in an existing order, the item is reloaded from the order
            // projection. If it cannot be found there, the cast leaves null.
            if(!IsNewOrder && !IsNewItem)
                TandemOrderItem = Projection<BC.Billing.Order.OrderProjection>.Instance[OrderItemEntry.OrderID]?[Entry.OrderItemID]?.OrderItem as BaseTandemOrderItem;
        }

        protected override OrderItemCardRenderObject GetCurrentRenderObject()
        {
            var sb = new StringBuilder();
            // Alteration titles are joined with a trailing space each; for example, two
            // alterations named "Photo" and "Video" give "Photo Video ".
            foreach (var at in ValueInfoForm.GetAlterationItems())
                sb.Append($"{at.Title} ");
            var alterationsSummary = sb.ToString();

            var productID = ValueInfoForm.ProductID.Value;
            var color = Projection<ConfigProjection>.Instance.UiConfig.GetOrderItemColor(VoucherType == VoucherType.Voucher
                ? OrderItemType.Voucher
                : OrderItemType.Jump);
            var payment = Entry.OrderItemID.PaymentTranslation();
            var productName = Projection<ProductCatalogProjection>.Instance[ValueInfoForm.ProductID.Value]
                ?.Product.ProductInfo?.Title;
            // A used voucher shows its redemption instead of an expiry, so exactly one of the two
            // holds a value.
            var expiration = !IsUsedVoucher
                ? Expiry.GetExpiry()
                : default;
            var redemption = IsUsedVoucher
                ? (TandemOrderItem as TandemVoucherOrderItem)?.VoucherInfo.Redemption ?? default
                : default;
            var productNameAndPackage = $"{productName} {TandemOrderItem.TandemInfo.CameraPackage.PackageName}";
            var depositAmountText = !INeedDeposit.Value
                ? null
                : DepositAmount.Value.ToCurrencyString();
            // The changed flag is set when either the date and time or the location changed.
            return new OrderItemCardRenderObject(Contact, productID, color, payment, alterationsSummary, GetLocationText(), TandemOrderItem.GetCode(), ValueInfoForm.Amount.GrossAmount.ToCurrencyString(), depositAmountText, Altitude.Value, CurrentDateTime,
                DateAndTime, DateAndTimeChanged || LocationID.HasChanged, expiration, redemption, AdditionalOptionsCardRender(), Remark.Value, productNameAndPackage, null);
        }

        private VNode GetLocationText()
        {
            var allowedLocations = Projection<LocationProjection>.Instance.GetAllowedLocations(Entry.OrderItemID);
            var mostRecentLocation = Projection<LocationProjection>.Instance.GetMostRecentLocation(Entry.OrderItemID);

            var singleLocationText = Projection<LocationProjection>.Instance[mostRecentLocation]?.Info.Title;
            // A voucher with several allowed locations shows one pill per location. A voucher with
            // a single location, and every ticket, shows only the most recent location.
            return Entry is TandemVoucherOrderItem
                ? allowedLocations.Count() == 1
                    ? mostRecentLocation.RenderLocationPill(true)
                    : Row(Fragment(allowedLocations.Select(id => id.RenderLocationPill(false))))
                : mostRecentLocation.RenderLocationPill(true);
        }

        protected abstract VNode AdditionalOptionsCardRender();

        protected override VNode RenderEdit()
        {
            var products = GetProducts();
            return Col(OrderStyles.TandemEdit,
                RenderProductFlyout(AdditionalFlyoutOnclick),
                Row(OrderStyles.ResetProductContainer,
                    !(products.Length <= 1 && (!ValueInfoForm.IsManualPrice.Value || products.Length < 1))
                        ? Button(Translation.ChangeProduct, DOM.ButtonType.Secondary, () => ShowProductFlyout = true)
                            .WithStyle(OrderStyles.ResetProductButton)
                        : null),
                AdditionalOptionsEditRender(),
                RenderAdditionalLocations(),
                ValueInfoForm.RenderPrice(),
                Row(Altitude.RenderWithoutUnit(ACL.MUI.T.JumpAltitude, ACL.MUI.BasicStyles.W10C),
                    WeightEditField.RenderWithoutUnit(Translation.Weight, ACL.MUI.BasicStyles.W10C)),
                Contact.RenderOrderItemEdit(),
                Remark.Render(Translation.Comment, ACL.MUI.BasicStyles.W20C),
                Expiry.Render());
        }

        private VNode RenderAdditionalLocations()
        {
            // Nothing is shown when only one jump location exists.
            if (Projection<LocationProjection>.Instance[ScheduleType.Jump].Count() == 1)
                return null;

            // The full selector appears once the user asks for it, or while no product is chosen
            // yet.
            return Col(Styles.ML2,
                ShowFreeLocationSelection.Value || ValueInfoForm.ProductID.Value == default
                    ? AllowedLocations.Render().WithStyle(Styles.MT1)
                    : Button(Translation.ShowFreeLocationSelection, onClick: () => ShowFreeLocationSelection.Value = true, variant: DOM.Size.small).WithCustomStyle("margin-left: 0;"));
        }

        protected abstract VNode AdditionalOptionsEditRender();

        #endregion

        protected abstract bool PriceCalculationFailed();

        public override void CalculatePrice()
        {
            // A manual price on an existing item is left untouched; new items are always
            // recalculated.
            if (ValueInfoForm.IsManualPrice.Value && !IsNewItem) return;

            if (PriceCalculationFailed())
            {
                ValueInfoForm.ResetPrice();
            }
            else
            {
                // A sub-item of a multiple-jump product gets its single price from the parent
                // product. Every other item is priced normally, with the original voucher entry
                // passed along.
                var valueInfo = TandemOrderItem.MultipleJumpProductID is { } id && Projection<ProductCatalogProjection>.Instance[id]?.Product is MultipleJumpsProductInfo mj
                    ? PriceHelper.GetSinglePriceForSubItem(TandemOrderItem.ProductID, mj, GetTandemInfo(), ValueInfoForm.GetAlterationItems())
                    : PriceHelper.GetValueInfo(ValueInfoForm.ProductID.Value, GetTandemInfo(), ValueInfoForm.GetAlterationItems(), OrderItemID, State.GetOriginalVoucherEntry(OrderItemID));

                ValueInfoForm.SetValueInfo(valueInfo);
                // The deposit is refreshed after the price, using the item's needed amount and the
                // current product.
                if (INeedDeposit.Value)
                    (this as INeedDepositOrderItemForm)?.SetNewDepositValue(true, TandemOrderItem.NeededDepositAmount, ValueInfoForm.ProductID.Value, OrderForm.Entry);
            }
        }
    }
}
