/*
 * Builds the checkout parts of the webshop's custom frontend: price breakdowns, deposit and total
 * rows, and the forms for discount codes and money vouchers, contact or account details, terms
 * acceptance and payment method choice. The static render helpers return virtual DOM nodes, and a
 * null result means the row or block is left out. PriceAdjustingItemsForm collects discount
 * modifications and money vouchers from the booking arguments and from typed codes. Its voucher
 * entries feed RenderTotalAmount for display and GetMoneyVoucherPaymentCommands for payment.
 * ContactOrAccountForm keeps one sub-form active at a time, and the sub-forms switch between each
 * other through callbacks into SetCurrentForm.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ACL.ContextComponents.UserManagement.BC;
using ACL.ContextComponents.UserManagement.BC.User;
using ACL.ContextComponents.UserManagement.BC.User.Command;
using ACL.ContextComponents.UserManagement.UI.Controllers;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.Manager;
using ACL.UI.React;
using BC;
using BC.Billing.Invoice;
using BC.Billing.Modification;
using BC.Billing.Order;
using BC.Billing.Payment;
using BC.Billing.Payment.Command;
using BC.Manifest.Person;
using BC.OrderItems;
using BC.Person;
using BC.Person.Command;
using BC.Webshop;
using BC.Webshop.Config;
using static MainApp.Application;
using MainApp.Webshop.Controller.Backend.Orchestrator;
using ValueTuple = System.ValueTuple;
using static ACL.MUI.DOM;
using static ACL.MUI.Tools;
using static BC.Webshop.Translation;
using static BC.Billing.Payment.PaymentProjection;
using static ACL.NUI.Styles;
using static MainApp.Styles;
using Time = ACL.Sys.Time;
using static MainApp.Webshop.Controller.CustomFrontends.CartStyles;

namespace MainApp.Webshop.Controller.CustomFrontends;

public class FrontendForms
{
    /// <summary>
    /// Yields the deposit row, then a service fee row for one specific customer setting, then a
    /// divider and the bold total. RenderAmount returns null for zero, so a zero deposit or fee row
    /// simply disappears. Example: deposit 100 and fee 5 give a total of 105.
    /// </summary>
    public static IEnumerable<ACL.UI.React.VNode> RenderDeposit(INeedDeposit item)
    {
        yield return RenderAmount("Deposit", item.NeededDepositAmount);

        var serviceFeeAmount = 0m;
        if (Application.Instance.Customer == Customers.Telmerio)
        {
            serviceFeeAmount = ServiceFeeItem.FixedSinglePrice.GrossAmount;
            yield return RenderAmount("Service Fee", serviceFeeAmount);
        }

        yield return Div(Line);
        var totalAmount = item.NeededDepositAmount + serviceFeeAmount;
        yield return RenderAmount(T.Total, totalAmount, CartStyles.Bold);
    }

    /// <summary>
    /// Returns null when the collection is null, holds at most one entry, or show is false, so a
    /// single option is never offered as a choice. Otherwise each entry becomes a clickable text: a
    /// click passes the entry to setValue, entries for which isSelected is true get the primary
    /// background and white text, and a null name falls back to None.
    /// </summary>
    public static VNode? RenderCollection<T>(IEnumerable<T>? collection, bool show, Func<T, string?> getName, Action<T> setValue, Func<T, bool> isSelected, string title)
    {
        if (collection == null || !(collection.Count() > 1) || !show) return null;

        return Col(TextBase, H4(title), WrappingRow(GapX1 & GapY1 & MB4, Fragment(collection.Select(item =>
        {
            var selectedStyle = isSelected(item) ? BgPrimary & TextWhite : null;
            return Text(getName(item) ?? None, FrontendSelection & selectedStyle, onClick: () => setValue(item));
        }))));
    }

    /// <summary>
    /// A zero amount yields null so callers can list optional rows freely. Negative amounts, such
    /// as discount deltas, are still rendered.
    /// </summary>
    public static ACL.UI.React.VNode? RenderAmount(string title, decimal amount, ACL.UI.React.Style? style = null) => amount == 0
        ? null
        : Row(
            SpaceBetween & style & TextBase,
            Text(title),
            Text(amount.ToCurrencyString()));

    /// <summary>
    /// Yields the price lines for one order item, in four blocks: either the split sub-amounts or a
    /// single duration line with training levels, then one delta row per alteration, then a divider
    /// and the subtotal. Whether net or gross amounts are shown follows the tax usage config.
    /// </summary>
    public static IEnumerable<ACL.UI.React.VNode> RenderPrice(OrderItem item, bool showSplitPrices)
    {
        TaxUsageInfo conf = ES.Projection<ConfigProjection>.Instance.UiFrontendConfig.TaxUsageInfo;
        if (item is not IValueOrderItem { ValueInfo: { } value }) yield break; // This happens in case the AlterationItem is not in the order (only in case the discount is complete wrong)

        var itemText = (string)item.Text;
        PriceItem[] subAmounts = value.SubAmounts ?? Array.Empty<PriceItem>();

        // This condition and the one on block 1 are exact complements, so an item shows either its
        // sub-amount rows or its single duration line, never both.
        if (subAmounts.Length > 1 && showSplitPrices)
            foreach (var subAmount in subAmounts)
                yield return RenderAmount(subAmount.Title, GetAmount(subAmount.PriceInfo));

        // 1. Block: Duration
        if (!showSplitPrices || subAmounts.Length <= 1)
        {
            // Tandem items with split prices that are not shown split get one combined label made
            // from the first two sub-amount titles.
            if (item is BaseTandemOrderItem && subAmounts.Length > 1)
                itemText = $"{subAmounts[0].Title} {subAmounts[1].Title}";
            // 1a. In case the OrderItem is not modified by the customer he gets his original OrderItem as his value info.
            // In this case we need to get the value gross amount. In other case we've gotten our ModifyableValueInfo,
            // and we can assure us that its accumulated price will be rendered in the end of block 4.
            var modifiableValueInfo = value as ModifyableValueInfo;
            // Using OriginalAmount for modified items keeps the alteration deltas of block 3 out
            // of this line, so they are not counted twice.
            var oneTimePriceInfoForNumberAlteration = modifiableValueInfo == null ? value.Amount : modifiableValueInfo.OriginalAmount;
            yield return RenderAmount(itemText, GetAmount(oneTimePriceInfoForNumberAlteration));

            // 2. Block:Training Levels
            if (item is ITrainingLevelOrderItem trainingLevelOrderItem)
            {
                using var enumerator = trainingLevelOrderItem.Levels.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var level = enumerator.Current;
                    // A level bought more than once is labelled with its quantity, for example
                    // "Level A x 2". A single level shows its name only.
                    var levelText = level.Quantity > 1 ? $"{level.LevelName} x {level.Quantity}" : level.LevelName;
                    yield return Text(levelText, TextSm & ML4);
                }
            }
        }

        // 3. Block: Alterations
        var alterations = (value as ModifyableValueInfo)?.Modifiers ?? Array.Empty<AlterationItem>();
        // Only a ModifyableValueInfo carries modifiers, so plain value infos skip this block.
        if (value is ModifyableValueInfo modifyableValueInfo && alterations.Length > 0)
        {
            foreach (var alterationItem in alterations)
            {
                var originalAmount = modifyableValueInfo.OriginalAmount;
                // Each delta is measured against the unaltered original amount, not against the
                // previous alteration, so every alteration is shown as if applied alone. Example:
                // original gross 200 and an alteration giving 180 produce a row of -20.
                var deltaAmount = alterationItem.Alteration.UseAlteration(originalAmount).GrossAmount - originalAmount.GrossAmount;
                yield return RenderAmount(alterationItem.Title, deltaAmount);
            }
        }

        yield return Div(Line);
        // 4. Sub Amount
        var vatAmount = value.Amount.VatAmount;
        var summedSubAmounts = value.SubAmounts?.Sum((sa) => sa.PriceInfo.VatAmount) ?? 0m;
        // The larger of the whole-item VAT and the summed sub-amount VAT is used, so VAT that sits
        // only in the sub-amounts still counts. Example: gross 119 with VAT 19 gives a net
        // subtotal of 100.
        var totalVatAmount = Math.Max(vatAmount, summedSubAmounts);
        var amount = conf.UseNetPrices
            ? value.Amount.GrossAmount - totalVatAmount
            : value.Amount.GrossAmount;
        yield return RenderAmount(T.SubTotal, amount, CartStyles.Bold & TextBase);

        // Shared by blocks 1 and split rows so every line follows the same net or gross setting as
        // the subtotal.
        decimal GetAmount(PriceInfo priceInfo) => conf.UseNetPrices ? priceInfo.NetAmount : priceInfo.GrossAmount;
    }

    public static VNode? RenderLink(string? link, InternationalString LinkTitle, ACL.UI.React.Style? markerStyle)
    {
        // An unset link hides the whole row.
        if (String.IsNullOrEmpty(link)) return null;
        // Renders a three-part sentence whose middle part is the link title; clicking it sends the
        // session to the link.
        return Row(TosRow & markerStyle,
            Text(ShowTos1, PreserveWhiteSpace),
            Text((string)LinkTitle, TosLink, onClick: () => BaseSession<Session>.Instance.GotoUrl(link!)),
            Text(ShowTos3, PreserveWhiteSpace));
    }

    public static VNode? RenderTotalAmount(IEnumerable<OrderItem> orderItems, decimal totalAmount, ACL.UI.React.Style? markerStyle, IEnumerable<VoucherPaymentEntry> voucherPaymentEntries)
    {
        // A zero or negative total hides the whole block.
        if (totalAmount <= 0) return null;

        // VAT parts from all priced items are grouped by percent and ordered highest rate first,
        // for example 19% before 7%.
        var vatAmounts = orderItems.Where(item => item is IValueOrderItem).SelectMany(item => GetVatAmounts(item));
        var vatGroups = vatAmounts.GroupBy(tv => tv.Percent).OrderByDescending(group => group.Key);

        // The layout depends on whether any money voucher is applied.
        return !voucherPaymentEntries.Any()
            ? RenderTotalAmountNoMoneyVouchers(totalAmount, vatGroups, markerStyle)
            : RenderTotalAmountWithMoneyVouchers(totalAmount, vatGroups, markerStyle, voucherPaymentEntries);
    }

    /// <summary>
    /// Shows the full amount as the sub amount, then the optional VAT rows, then one negative row
    /// per voucher and finally the total still to pay, clamped at zero.
    /// </summary>
    private static VNode RenderTotalAmountWithMoneyVouchers(decimal totalAmount, IEnumerable<IGrouping<decimal, (decimal Amount, decimal Percent, string Title)>> grouping, ACL.UI.React.Style? markerStyle, IEnumerable<VoucherPaymentEntry> voucherPaymentEntries)
    {
        var currentAmount = totalAmount;
        // Example: total 80 with vouchers of 50 and 50 gives max(0, 80 - 100) = 0 still to pay.
        var remainingAmount = Math.Max(0m, totalAmount - voucherPaymentEntries.Sum(s => s.RemainingValue));

        // VAT rows print the rate with format 00.00 after multiplying by 100, so 0.19 reads
        // "19.00%" and 0.07 reads "07.00%".
        return Col(
            EvtaroSelectionContainer & markerStyle & TextLg,
            Div(Line),
            Row(PX4 & PT6,
                Text((string)InternationalString.T("Sub amount (incl. tax)", "Zwischensumme (inkl. Mwst.)")),
                Text(totalAmount.ToCurrencyString(), MLAuto)),
            ES.Projection<ConfigProjection>.Instance.UiFrontendConfig.MiscellaneousSettings.ShowVatAmountsInTotalAmountRender
                ? Fragment(grouping.Select(g => Row(PX4,
                    Text($"{g.Key * 100:00.00}%"),
                    Text(g.Sum(s => s.Amount).ToCurrencyString(), MLAuto))))
                : null,
            Fragment(voucherPaymentEntries.Select(vp =>
            {
                // currentAmount is a running value shared with the lambda, so each row depends on
                // the vouchers before it. In the 80 example the first row uses 50, leaving 30, and
                // the second uses min(30, 50) = 30, leaving -20. Any further voucher gets no row.
                if (currentAmount <= 0) return null;

                // The voucher row is labelled with the text of the order item that sold the
                // voucher.
                var voucherOrderItem = ES.Projection<OrderProjection>.Instance.GetOrderItemByVoucherCode(vp.Code);
                var usedAmount = Math.Min(currentAmount, vp.RemainingValue);
                currentAmount -= vp.RemainingValue;
                return Row(PX4,
                    Text((string)voucherOrderItem?.OrderItem.Text, MRAuto),
                    Text((-usedAmount).ToCurrencyString()));
            })),
            Row(PX4 & PT0 & FontBold,
                Text((string)InternationalString.T("Total amount (incl. tax)", "Gesamtbetrag (inkl. Mwst.)")),
                Text(remainingAmount.ToCurrencyString(), MLAuto)));
    }

    /// <summary>
    /// Without vouchers the total is the bold headline row, followed only by the optional VAT rows.
    /// </summary>
    private static VNode RenderTotalAmountNoMoneyVouchers(decimal totalAmount, IEnumerable<IGrouping<decimal, (decimal Amount, decimal Percent, string Title)>> grouping, ACL.UI.React.Style? markerStyle)
    {
        return Col(
            EvtaroSelectionContainer & markerStyle & FontBold & TextLg,
            Div(Line),
            Row(PX4 & PT6,
                Text((string)InternationalString.T("Total amount (incl. tax)", "Gesamtbetrag (inkl. Mwst.)")),
                Text(totalAmount.ToCurrencyString(), MLAuto)),
            ES.Projection<ConfigProjection>.Instance.UiFrontendConfig.MiscellaneousSettings.ShowVatAmountsInTotalAmountRender
                ? Fragment(grouping.Select(g => Row(PX4,
                    Text($"{g.Key * 100:00.00}%"),
                    Text(g.Sum(s => s.Amount).ToCurrencyString(), MLAuto))))
                : null);
    }

    /// <summary>
    /// Returns the VAT parts of one item as (amount, percent, title) tuples. Items that are not
    /// priced return nothing.
    /// </summary>
    private static IEnumerable<(decimal Amount, decimal Percent, string Title)> GetVatAmounts(OrderItem item)
    {
        if (item is not IValueOrderItem valueOrderItem) return Enumerable.Empty<(decimal, decimal, string)>();

        if ((valueOrderItem.ValueInfo.SubAmounts?.Length ?? 0) < 1 || valueOrderItem.ValueInfo is ModifyableValueInfo { SubAmounts: not null }) // a discounted value's parts keep their prices: its tax is that of what is charged
        {
            // Whole-item VAT is used here, and an item with zero VAT contributes nothing.
            var amount = valueOrderItem.ValueInfo.Amount;
            if (amount.VatAmount == 0) return Enumerable.Empty<(decimal, decimal, string)>();
            return Yield((amount.VatAmount, amount.VatPercent, item.Text.ToString()!));
        }

        // Otherwise each sub-amount with positive VAT is listed under its own title, so an item
        // can add parts at several rates.
        var taxedSubAmounts = valueOrderItem.ValueInfo.SubAmounts?.Where(sa => sa.PriceInfo.VatAmount > 0) ?? Enumerable.Empty<PriceItem>();
        return taxedSubAmounts.Select(v => (v.PriceInfo.VatAmount, v.PriceInfo.VatPercent, v.Title.ToString()!));
    }

    /// <summary>
    /// Holds the code entry field and the list of applied discounts and money vouchers. The
    /// constructor pre-fills the list from the booking arguments.
    /// </summary>
    public class PriceAdjustingItemsForm : Form
    {
        private readonly EditField<string?> Coupon;
        private readonly FormList<Item> Items;

        public PriceAdjustingItemsForm() : base(hideErrors: false)
        {
            Coupon = new(() => null, s => s);
            Items = new(() => Enumerable.Empty<Item>());

            AddInitialValues();
        }

        /// <summary>
        /// Entries come back in the order they were added, which is the order in which vouchers are
        /// spent.
        /// </summary>
        public IEnumerable<VoucherPaymentEntry> GetVoucherPaymentEntries() => Items.OfType<MoneyVoucherItem>().Select(s => s.VoucherPaymentEntry);

        public decimal GetMoneyVoucherMaxValues() => GetVoucherPaymentEntries().Sum(m => m.RemainingValue);

        /// <summary>
        /// Spreads totalAmount over the vouchers in list order and registers a voucher payment
        /// dated today for each share. Example: total 80 with vouchers of 50 and 50 yields payments
        /// of 50 and 30, and any later voucher yields nothing. The commands are built lazily while
        /// the result is enumerated.
        /// </summary>
        public IEnumerable<IAggregateCommand> GetMoneyVoucherPaymentCommands(decimal totalAmount, AggregateID<Order> orderID)
        {
            var moneyVouchers = Items.OfType<MoneyVoucherItem>();
            if (totalAmount <= 0 || !moneyVouchers.Any()) yield break;

            foreach (var moneyVoucher in moneyVouchers)
            {
                if (totalAmount <= 0) break;

                var amountToUse = Math.Min(totalAmount, moneyVoucher.VoucherPaymentEntry.RemainingValue);
                totalAmount = Math.Max(totalAmount - amountToUse, 0);

                var paymentInfo = new VoucherPaymentInfo(orderID, amountToUse, Time.Today, moneyVoucher.VoucherPaymentEntry.Code);
                yield return new RegisterPayment(AggregateID<Payment>.Create(), paymentInfo);
            }
        }

        /// <summary>
        /// Both arguments go through the same lookup, so either one may hold a discount code or a
        /// voucher code.
        /// </summary>
        private void AddInitialValues()
        {
            var couponCode = BaseBooking.GetArg("discount");
            AddCorrectForm(couponCode);

            var moneyVoucherCode = BaseBooking.GetArg("moneyvoucher");
            AddCorrectForm(moneyVoucherCode);
        }

        public void AddAutomaticAlteration(ModificationEntry modificationEntry)
        {
            // Null entries and modifications already in the list, matched by ModificationID, are
            // ignored.
            if (modificationEntry == null || Items.OfType<ModificationItem>().Any(m => m.Modification.ModificationID == modificationEntry.ModificationID)) return;
            Items.Add(new ModificationItem(modificationEntry));
        }

        /// <summary>
        /// Resolves one typed or passed code. Whitespace is stripped, then the code is checked both
        /// as a discount and as a money voucher, so a code matching both adds both.
        /// </summary>
        private void AddCorrectForm(string? value)
        {
            value = value?.StripWhitespace();

            // A discount matches when its coupon activation code equals the value ignoring case
            // and the discount is valid today.
            var discount = ES.Projection<ModificationProjection>.Instance.FirstOrDefault(f => f.Info is DiscountModificationInfo d && !String.IsNullOrEmpty(d.CouponInfo?.ActivationCode) &&
                                                                                              d.CouponInfo.ActivationCode.Equals(value, StringComparison.OrdinalIgnoreCase) &&
                                                                                              d.IsValid(Time.Today));
            if (discount != null && !Items.OfType<ModificationItem>().Any(i => i.Modification.ModificationID == discount.ModificationID)) Items.Add(new ModificationItem(discount));

            var moneyVoucher = ES.Projection<PaymentProjection>.Instance.GetVoucherEntry(value);
            var orderItem = ES.Projection<OrderProjection>.Instance.GetOrderItemByVoucherCode(value);

            // A voucher is accepted only with a positive remaining value, when the order item that
            // sold it is fully paid, and when its code is not in the list yet (exact comparison).
            if (moneyVoucher != null && moneyVoucher.RemainingValue > 0 && orderItem is {IsPaidFully: true} && !Items.OfType<MoneyVoucherItem>().Any(m => String.Equals(m.VoucherPaymentEntry.Code, moneyVoucher.Code)))
                Items.Add(new MoneyVoucherItem(moneyVoucher));
        }

        public VNode Render(bool hideDiscounts)
        {
            IEnumerable<Item> itemsToRender;
            // Hidden discounts stay in Items, so they still count in GetBestDiscount; only their
            // rows are left out.
            if (hideDiscounts) itemsToRender = Items.Where(i => !(i is ModificationItem));
            else
            {
                itemsToRender = Items;
            }

            // The Apply button feeds the field's current value through AddCorrectForm, and each
            // item row's remove button drops that item from the list.
            return Col(
                MT2 & WFit,
                Row(
                    ItemsBaseline & MB2,
                    Coupon.Render(ES.Projection<ConfigProjection>.Instance.UiFrontendConfig.Headlines.DiscountMoneyVoucher, MR2)
                        .WithCustomStyle("width: 23rem;"),
                    Button(Translation.Apply, onClick: () => AddCorrectForm(Coupon.Value))),
                Fragment(itemsToRender.Select(i => i.Render(() => Items.Remove(i)))));
        }

        /// <summary>
        /// Prices the item once with each applicable discount that is valid today and returns the
        /// discount giving the lowest gross amount. On equal prices the one added first wins, and
        /// when no discount qualifies the default tuple yields null.
        /// </summary>
        public ModificationEntry GetBestDiscount(BaseTandemOrderItem item)
        {
            return Items.OfType<ModificationItem>()
                .Select(m => m.Modification)
                .WhereNotNull()
                .Where(s => s.Info is DiscountModificationInfo discount &&
                            discount.Modifyable.IsModifiable(item) &&
                            discount.IsValid(Time.Today))
                .Select(discount => (discount, PriceHelper.GetValueInfo(item.ProductID, item.TandemInfo, new[] {discount.GetAlterationItem()}, item.OrderItemID)))
                .OrderBy(tuple => tuple.Item2.Amount.GrossAmount)
                .FirstOrDefault().Item1;
        }

        /// <summary>
        /// Each list entry renders itself and gets a callback that removes it from the owning list.
        /// </summary>
        private abstract class Item : Form
        {
            protected Item() : base(hideErrors: false) { }

            public abstract VNode Render(Action remove);
        }

        /// <summary>
        /// Shows the modification's title and its alteration text.
        /// </summary>
        private class ModificationItem : Item
        {
            private readonly ModificationEntry modificationEntry;

            public ModificationItem(ModificationEntry modification)
            {
                this.modificationEntry = modification;
                Modification = this.modificationEntry;
            }

            public ModificationEntry Modification { get; }

            public override VNode Render(Action remove)
            {
                return Row(
                    ItemsBaseline & P1 & PX2 & MB1 & Rounded & BgPrimaryMuted,
                    Text(modificationEntry.Info.Title, MRAuto),
                    Text(modificationEntry.Info.Alteration.ToString()!),
                    IconButton(IconButtonType.Remove, onClick: remove));
            }
        }

        /// <summary>
        /// Shows the voucher's remaining value, not the share actually spent on the order.
        /// </summary>
        private class MoneyVoucherItem : Item
        {
            public MoneyVoucherItem(VoucherPaymentEntry voucherPaymentEntry)
            {
                VoucherPaymentEntry = voucherPaymentEntry;
            }

            public VoucherPaymentEntry VoucherPaymentEntry { get; }

            public override VNode Render(Action remove)
            {
                return Row(
                    ItemsBaseline & P1 & PX2 & MB1 & Rounded & BgPrimaryMuted,
                    Text(Translation.MoneyVoucher, MRAuto),
                    Text(VoucherPaymentEntry.RemainingValue.ToCurrencyString()),
                    IconButton(IconButtonType.Remove, onClick: remove));
            }
        }
    }

    /// <summary>
    /// Switches between login, account creation, password reset and contact-only entry. Only the
    /// active sub-form sits in CurrentForms, which is the one list registered as a child form.
    /// </summary>
    public class ContactOrAccountForm : Form, IContactForm
    {
        private readonly CreateAccountForm CreateAccount;
        private FormType CurrentType;
        private IContactOrAccountForm? CurrentForm;
        private readonly LoginForm Login = new();
        private readonly ResetPasswordForm ResetPassword = new();
        private readonly ContactForm Contact = new();
        private readonly FormList<Form> CurrentForms = new(() => null);

        public ContactOrAccountForm(FormType initialType) : base(hideErrors: false)
        {
            // Account creation gets callbacks to jump to password reset with the entered email, or
            // to the login form with the new user ID.
            CreateAccount = new(SetResetPasswordValues, SetLoginValues);
            SetCurrentForm(initialType);
            RegisterForms(CurrentForms);
        }

        private void SetResetPasswordValues(string? email)
        {
            // Apply with a non-blank email submits the reset request right away, before the form
            // is shown.
            ResetPassword.Apply(email);
            SetCurrentForm(FormType.ResetPassword);
        }

        private void SetLoginValues(AggregateID<User> userID)
        {
            // Setting UserID marks the login form as logged in, so it shows the logged-in state
            // after an account is created.
            Login.UserID.Value = userID;
            SetCurrentForm(FormType.Login);
        }

        public void SetCurrentForm(FormType type)
        {
            // Any value outside the four known types throws. All four sub-forms implement
            // IContactOrAccountForm, so CurrentForm is set for every handled type.
            Form currentForm = type switch
            {
                FormType.Login => Login,
                FormType.Create => CreateAccount,
                FormType.ResetPassword => ResetPassword,
                FormType.ContactOnly => Contact,
                _ => throw new NotImplementedException($"Type {type} was not handled")
            };
            CurrentForms.Clear();
            CurrentForms.Add(currentForm);

            CurrentType = type;
            CurrentForm = currentForm as IContactOrAccountForm;
        }

        public VNode Render()
        {
            var typeIsInAccountPage = CurrentType is FormType.Login or FormType.Create;
            // The Login/Create toggle is shown only on those two pages and disappears once a login
            // has succeeded.
            var loginFormButtonsVisible = typeIsInAccountPage && !Login.LoginSuccessFull;

            return Div(
                BasicStyles.W30C,
                loginFormButtonsVisible ? Row(GapX1 & ML1, RenderFormTypeButton(FormType.Login), RenderFormTypeButton(FormType.Create)) : null,
                CurrentForm?.Render(SetCurrentForm));
        }

        /// <summary>
        /// Create and ResetPassword always count as not done; the user has to finish on the login
        /// or contact-only form.
        /// </summary>
        public bool IsLoginOrContactOK()
        {
            return CurrentType switch
            {
                FormType.Login => Login.LoginSuccessFull,
                FormType.ContactOnly => !Contact.HasErrors,
                _ => false
            };
        }

        /// <summary>
        /// Always read from the login form, whichever form is active.
        /// </summary>
        public AggregateID<Person> GetPersonID() => Login.GetPersonID();

        /// <summary>
        /// Falls back to a default contact in the session language when the active form gives none,
        /// as the reset form always does.
        /// </summary>
        public OrderContactInfo GetContact() => CurrentForm?.GetContactInfo() ?? OrderContactInfo.Default(BaseSession<Session>.Instance.Language);

        public enum FormType
        {
            Login,
            Create,
            ResetPassword,
            ContactOnly
        }

        /// <summary>
        /// Compares against every user name exactly and case-sensitively. Returns true and sets the
        /// error when the name is taken.
        /// </summary>
        public static bool UserExists(string userName, out InternationalString? error)
        {
            error = null;
            if (ES.Projection<UserProjection>.Instance.AllUsers.Any(user => String.Equals(user.Name, userName)))
                error = InternationalString.T("Username taken", "Benutzername vergeben");
            return error != null;
        }

        private VNode RenderFormTypeButton(FormType type)
        {
            // Only Login and Create have titles; other types get the missing-translation result.
            InternationalString title = type switch
            {
                FormType.Login => LoginNoun,
                FormType.Create => Translation.CreateAccount,
                _ => BC.Log.MissingTranslation()
            };
            var selectionStyle = CurrentType == type ? BgPrimary & TextWhite : BgGray200;
            return Div(Rounded & P2 & CursorPointer & selectionStyle, () => SetCurrentForm(type), new[] { Text((string)title) });
        }

        private interface IContactOrAccountForm
        {
            VNode Render(Action<FormType> setCurrentForm);
            OrderContactInfo? GetContactInfo();
        }

        /// <summary>
        /// A default UserID means not logged in. Errors stay hidden until the base form shows them.
        /// </summary>
        private class LoginForm : Form, IContactOrAccountForm
        {
            private readonly EditField<string?> Username;
            private readonly EditField<string?> Password;

            public EditField<AggregateID<User>> UserID { get; }

            public bool LoginSuccessFull => UserID.Value != default;

            public LoginForm() : base(hideErrors: true)
            {
                Username = new(() => null, s => s, GetStringErroneousState);
                Password = new(() => null, s => s);
                UserID = new(() => default, errorState: GetIDErroneousState);

                // If we have an already logged in user, we want to prefill the login form.
                if (LoginController<Session>.TryGetKeepLoggedInUser(BaseSession<Session>.Instance.ClientEnvironment?.MachineId, out var keepLoggedInUser))
                {
                    UserID.Value = keepLoggedInUser.UserID;
                    UserProjection.CurrentUser = keepLoggedInUser;
                }
            }

            private ErroneousState GetStringErroneousState(string? s)
            {
                // Once a user is logged in, the username field no longer reports errors.
                if (UserID.Value != default || HideErrors) return ErroneousState.False;
                return ErroneousState.NoWhiteSpaceString(s);
            }

            private ErroneousState GetIDErroneousState(AggregateID<User> id)
            {
                if (HideErrors) return ErroneousState.False;
                return id == default(AggregateID<User>) ?
                    new ErroneousState(true, (string)InternationalString.T("Not logged in", "Nicht eingeloggt")) :
                    ErroneousState.False;
            }

            public VNode Render(Action<FormType> setCurrentForm)
            {
                // A logged-in user sees their name and a logout button instead of the input
                // fields.
                var user = ES.Projection<UserProjection>.Instance[UserID.Value];
                if (UserID.Value != default) return Row(
                    MB4 & ItemsBaseline,
                    Text(InternationalString.T("Logged in as:", "Eingeloggt als:"), TextLg & P2),
                    H3(user?.Name, P2 & MR4),
                    Button(Translation.Logout, onClick: Logout)
                );
                return Col(
                    WFull & MB4,
                    Username.Render(Translation.Username, BasicStyles.W28C),
                    Password.Render(Translation.Password, BasicStyles.W28C).WithPassword(),
                    Row(
                        ItemsBaseline,
                        Button(LoginNoun, onClick: Login, enabled: true),
                        Button(Translation.ResetPassword, onClick: () => setCurrentForm(FormType.ResetPassword), enabled: true, type: ButtonType.Link),
                        Text(UserID.ErrorText, RedText)
                    )
                );
            }

            /// <summary>
            /// Maps the logged-in user to a person ID, or default when no matching person exists.
            /// </summary>
            public AggregateID<Person> GetPersonID() => ((SkydivingPerson?)ES.Projection<BC.Manifest.Person.PersonProjection>.Instance[UserID.Value])?.PersonID ?? default(AggregateID<Person>);

            public OrderContactInfo? GetContactInfo() => ES.Projection<BC.Manifest.Person.PersonProjection>.Instance[UserID.Value]?.GetWebshopContact();

            /// <summary>
            /// Looks up the first user with the entered login name. Without a matching person,
            /// including when no user was found, it returns no command. Otherwise it sends a
            /// LoginUser command; a failure clears the password field, and success sets the current
            /// user and UserID.
            /// </summary>
            private CommandAction? Login()
            {
                var user = ES.Projection<UserProjection>.Instance.GetUsersByLoginName(Username.Value).FirstOrDefault();

                ApplyForm();

                // Account is found but uses old project structure, so no login possibility exists
                if (ES.Projection<BC.Manifest.Person.PersonProjection>.Instance[user?.UserID ?? default] == null)
                    return null;

                return new CommandAction(
                    new LoginUser(user?.UserID ?? default, Password.Value),
                    e => Password.Reset(),
                    () => { UserProjection.CurrentUser = user; UserID.Value = user?.UserID ?? default;
                    });
            }

            private CommandAction? Logout()
            {
                // On success the current user is cleared and the form is reset.
                return new CommandAction(
                    new LogoutUser(UserProjection.CurrentUser?.UserID ?? default, BaseSession<Session>.Instance.ClientEnvironment.MachineId, BaseSession<Session>.Instance.Hash),
                    null,
                    () => { UserProjection.CurrentUser = null; Reset(); });
            }
        }

        /// <summary>
        /// The person and user IDs are created once per form instance, so a retried registration
        /// reuses the same IDs.
        /// </summary>
        private class CreateAccountForm : Form, IContactOrAccountForm
        {
            private readonly AggregateID<Person> NewlyGeneratedPersonID;
            private readonly AggregateID<User> NewlyGeneratedUserID;
            private readonly EditField<string?> Username;
            private readonly EditField<string?> Password;
            private readonly EditField<string?> RepeatPassword;
            private readonly Action<string> SetResetPasswordValues;
            private readonly Action<AggregateID<User>> SetLoginValues;
            private readonly MainApp.Webshop.Controller.Backend.Orchestrator.ContactForm Contact = MainApp.Webshop.Controller.Backend.Orchestrator.ContactForm.FrontendContact();

            private string? Error = null;
            private bool ShowResetPassword = false;
            private bool CreationSucceeded = false;

            public CreateAccountForm(Action<string> setResetPasswordValues, Action<AggregateID<User>> setLoginValues) : base(hideErrors: true)
            {
                NewlyGeneratedPersonID = AggregateID<Person>.Create();
                NewlyGeneratedUserID = AggregateID<User>.Create();

                Username = new(() => null, s => s, ErroneousState.NoWhiteSpaceString);
                Password = new(() => null, s => s, GetPasswordLengthErroneousState);
                RepeatPassword = new(() => null, s => s, GetSamePasswordErroneousSate);
                SetResetPasswordValues = setResetPasswordValues;
                SetLoginValues = setLoginValues;

                RegisterForms(Contact);
            }

            private ErroneousState GetPasswordLengthErroneousState(string? s)
            {
                const int passwordLowerLimit = 8;
                // Checks the stored password value rather than the argument: fewer than 8
                // characters, or none, is an error unless errors are hidden.
                if ((Password.Value != null && Password.Value.Length >= passwordLowerLimit) || HideErrors) return ErroneousState.False;
                return new ErroneousState(true, (string)InternationalString.T($"Password needs to be at least {passwordLowerLimit} characters long", $"Password muss mindestens {passwordLowerLimit} Zeichen lang sein"));
            }

            private ErroneousState GetSamePasswordErroneousSate(string? s)
            {
                // The repeated password must equal the first one exactly.
                if (String.Equals(s, Password.Value) || HideErrors) return ErroneousState.False;
                return new ErroneousState(true, (string)InternationalString.T("Passwords don't match", "Passwörter stimmen nicht überein"));
            }

            public VNode Render(Action<FormType> setCurrentForm)
            {
                var customerText = ES.Projection<ConfigProjection>.Instance.FrontEndTextConfig[FrontEndTextType.SuccessfullyRegisteredAccount];
                // After a successful registration only the configured success text is shown.
                if (CreationSucceeded) return H4(customerText, WFull & PL2 & PY2);

                return Div(
                    WFull & MB4,
                    Contact.LimitedFrontendRender(),
                    Username.Render(Translation.Username, BasicStyles.W28C),
                    Password.Render(Translation.Password, BasicStyles.W28C).WithPassword(),
                    RepeatPassword.Render(T.RepeatPassword, BasicStyles.W28C).WithPassword(),
                    Row(
                        GapX2,
                        ShowResetPassword
                            ? Button(Translation.ResetPassword, onClick: () => { SetResetPasswordValues(Contact.GetContact().EMail); ShowResetPassword = false; }, true)
                            : Button(Translation.CreateAccount, onClick: () => Apply(), true),
                        Text(Error, RedText & BasicStyles.TextOverflowMultiLine))
                );
            }

            /// <summary>
            /// Validates the fields, then refuses the registration when a person already has the
            /// email (ignoring case) or the username is taken. Otherwise it sends one batch that
            /// registers the person, the user and the link between them; on success it marks the
            /// creation done and switches to login with the new user ID.
            /// </summary>
            private CommandAction? Apply()
            {
                ApplyForm();
                if (HasErrors) return null;

                Error = null;
                var email = Contact.GetNewContactInfo().EMail;
                var account = ES.Projection<BC.Manifest.Person.PersonProjection>.Instance.Where(p => p.EmailAddresses.Any(e => String.Equals(e.Info.Address, email, StringComparison.OrdinalIgnoreCase)));
                if (account.Any())
                {
                    Error = (string)InternationalString.T("An account for this email address already exists", "Für diese E-Mail-Adresse existiert bereits ein Konto");
                    ShowResetPassword = true;
                }
                else if (UserExists(Username.Value, out var errorMessage))
                    Error = (string)errorMessage!;

                if (Error != null) return null;

                var contactCommand = new RegisterPersonFromContact(NewlyGeneratedPersonID, Contact.GetNewContactInfo());
                var userCommand = new SelfRegisterUser(NewlyGeneratedUserID, Username.Value, Password.Value, RepeatPassword.Value, null, null);
                var assignLogin = new SelfAssignLogin(NewlyGeneratedPersonID, NewlyGeneratedUserID);
                return new CommandAction(new BatchCommand(contactCommand, userCommand, assignLogin), null, () =>
                {
                    CreationSucceeded = true;
                    SetLoginValues(NewlyGeneratedUserID);
                });
            }

            public OrderContactInfo GetContactInfo() => Contact.GetContact();
        }

        private class ResetPasswordForm : Form, IContactOrAccountForm
        {
            /// <summary>
            /// The email field reports invalid addresses through its error state.
            /// </summary>
            private readonly EditField<string?> EmailAddress = new(() => null, s => s, mail => ErroneousState.NoInvalidEmail(mail));
            private bool ResetSucceeded = false;

            public ResetPasswordForm() : base(hideErrors: true) { }

            public VNode Render(Action<FormType> setCurrentForm)
            {
                if (ResetSucceeded)
                    return Div(
                        H4(ES.Projection<ConfigProjection>.Instance.FrontEndTextConfig[FrontEndTextType.PasswordReset], PL4),
                        LoginButton());

                return Div(
                    EmailAddress.Render(Email),
                    Row(
                        Button(Translation.ResetPassword, onClick: () => Apply(), true),
                        LoginButton()));

                // Local helper shared by both branches, returning the user to the login form.
                VNode LoginButton() => Button(
                    InternationalString.T("Back to login", "Zurück zum Login"),
                    onClick: () => setCurrentForm(FormType.Login),
                    enabled: true,
                    type: ButtonType.Link);
            }

            /// <summary>
            /// Takes an optional prefill email and validates. The reset event is published, and
            /// success shown, only when a person with that address exists; otherwise it returns
            /// silently with the form unchanged.
            /// </summary>
            public void Apply(string? email = null)
            {
                if (!String.IsNullOrWhiteSpace(email)) EmailAddress.Value = email;
                ApplyForm();
                if (HasErrors) return;
                var account = ES.Projection<BC.Manifest.Person.PersonProjection>.Instance.Where(p => p.EmailAddresses.Any(e => String.Equals(e.Info.Address, EmailAddress.Value, StringComparison.OrdinalIgnoreCase)));
                if (String.IsNullOrWhiteSpace(EmailAddress.Value) || !account.Any()) return;
                Application.Bus.Publish(new ACL.ContextComponents.UserManagement.BC.User.Event.PasswordResetRequested(default, EmailAddress.Value));
                ResetSucceeded = true;
            }

            public OrderContactInfo? GetContactInfo() => null;
        }

        /// <summary>
        /// Collects contact details without any account.
        /// </summary>
        private class ContactForm : Form, IContactOrAccountForm
        {
            private readonly MainApp.Webshop.Controller.Backend.Orchestrator.ContactForm Contact = MainApp.Webshop.Controller.Backend.Orchestrator.ContactForm.FrontendContact();

            public ContactForm() : base(hideErrors: true) { }

            public VNode Render(Action<FormType> setCurrentForm) => Contact.LimitedFrontendRender();

            public OrderContactInfo GetContactInfo() => Contact.GetContact();
        }
    }

    public class TosForm : Form
    {
        /// <summary>
        /// Unchecked terms count as an error.
        /// </summary>
        public BoolEditField TosAccepted { get; } = new(() => false, b => b ? ErroneousState.False : ErroneousState.True);

        public TosForm() : base(hideErrors: true) { }

        /// <summary>
        /// Returns null when hidden. Once errors are shown, the checkbox text turns red, and the
        /// terms and withdrawal links appear only when configured.
        /// </summary>
        public VNode? Render(bool showRender, ACL.UI.React.Style? markerStyle)
        {
            if (!showRender) return null;

            SelfSchedulingConfigInfo configInfo = ES.Projection<ConfigProjection>.Instance.SelfSchedulingConfig;
            var tosLink = configInfo.Tos;
            var rightOfWithdrawalLink = configInfo.RightOfWithdrawalLink;

            var errorStyle = HasErrors ? RedText : null;

            return Div(
                EvtaroSelectionContainer & markerStyle,
                Div(Line),
                Col(
                   TosColumn,
                   TosAccepted.Render(IReadAndAcceptedTos, M0, errorStyle),
                   RenderLink(tosLink, ShowTos2, markerStyle),
                   RenderLink(rightOfWithdrawalLink, Translation.RightOfWithdrawal, markerStyle)
                    ),
                Div(Line)
             );
        }
    }

    public class PaymentSelectionForm : Form
    {
        public EditField<EnginePaymentHandlingType> PaymentHandling { get; }
        private readonly EnginePaymentHandlingType[] AllowedPaymentMethods;

        /// <summary>
        /// Defaults to the payment types enabled in the payment config.
        /// </summary>
        public PaymentSelectionForm() : this(ES.Projection<ConfigProjection>.Instance.PaymentConfig.GetEnabledEnginePaymentHandlingTypes()) { }

        public PaymentSelectionForm(EnginePaymentHandlingType[] allowedPaymentMethods) : base(hideErrors: false)
        {
            AllowedPaymentMethods = allowedPaymentMethods;
            // The first allowed method is preselected, or the enum default when none is allowed.
            PaymentHandling = new(() => allowedPaymentMethods.FirstOrDefault());
        }

        public virtual VNode? Render(ACL.UI.React.Style? markerStyle, bool hide)
        {
            // A single allowed method needs no choice, so the block is hidden, as it is when hide
            // is set.
            if (AllowedPaymentMethods.Length == 1 | hide) return null;

            // Each method is a checkbox checked when it is the current value; clicking one makes
            // it the only selected method.
            return Div(EvtaroSelectionContainer & markerStyle,
                Div(Line),
                Row(EvtaroSelectionRow,
                    Col(EvtaroPaymentSelectionText,
                        Text(Translation.PaymentMethod)),
                    Col(EvtaroPaymentSelectionMethods,
                        Fragment(AllowedPaymentMethods.Select(type => CheckBox(type.PaymentTranslation(), () => PaymentHandling.Value == type, _ => PaymentHandling.Value = type, null, MarginZero)))))
                );
        }
    }
}
