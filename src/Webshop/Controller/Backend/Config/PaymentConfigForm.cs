/*
 * Edits the webshop's payment settings: fee entries, which manual and online payment handling
 * types are enabled, the order of online types (kept separately for business invoices), and the
 * tip and payment fee tax rates. Each sub-form list is built from the current config through
 * GetConfig, and the constructor registers the lists with the base form. Render draws all fields.
 * GetNewConfig reads the edited values back into a new PaymentConfigInfo. Tax rates are shown
 * multiplied by 100 and divided by 100 again on save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.Sys;
using ACL.UI.React;
using BC.Billing.Invoice;
using BC.Billing.Payment;
using BC.Config;
using MainApp.Billing.ConfigForms;
using static ACL.MUI.DOM;
using Translation = BC.Webshop.Translation;

namespace MainApp.Webshop.Controller.Backend.Config;

internal class PaymentConfigForm : ConfigForm<PaymentConfigInfo>
{
    private readonly FormList<PaymentFeeConfigForm> PaymentFees;
    private readonly FormList<TypeForm<ManualPaymentHandlingType>> ManualTypes;
    private readonly FormList<TypeForm<EnginePaymentHandlingType>> EngineTypes;
    private readonly FormList<TypeForm<EnginePaymentHandlingType>> EngineTypesForBusinessInvoices;
    private readonly PriceEditField TipTax;
    private readonly PriceEditField PaymentFeeTax;
    private IPaymentType SelectedNewPaymentType;
    private readonly IPaymentType[] PaymentTypes;

    public PaymentConfigForm(Func<PaymentConfigInfo> getConfig) : base(getConfig)
    {
        // Each list gets a factory that builds its items from the current config rather than a
        // fixed set of items.
        PaymentFees = new FormList<PaymentFeeConfigForm>(() =>
            GetConfig().PaymentFees.Select(f => new PaymentFeeConfigForm(f)));

        // Every non-default manual type gets a row. A type counts as enabled unless
        // DisabledManualTypes contains it. A null list leaves every type enabled, because
        // `?.Contains` yields null and null is not equal to true.
        ManualTypes = new FormList<TypeForm<ManualPaymentHandlingType>>(() =>
            ManualPaymentHandlingType.None.GetValuesWithoutDefault()
                .Select(t => new TypeForm<ManualPaymentHandlingType>(t,
                    GetConfig().DisabledManualTypes?.Contains(t) != true)));

        // Rows follow the order that PaymentConfigInfo.InOrder derives from the stored
        // EngineTypeOrder. The enabled flag is worked out as for manual types.
        EngineTypes = new FormList<TypeForm<EnginePaymentHandlingType>>(() =>
            PaymentConfigInfo.InOrder(GetConfig().EngineTypeOrder)
                .Select(t => new TypeForm<EnginePaymentHandlingType>(t,
                    GetConfig().DisabledEngineTypes?.Contains(t) != true)));
        
        // Business invoices keep their own order and disabled set, so they can differ from the
        // general online types.
        EngineTypesForBusinessInvoices = new FormList<TypeForm<EnginePaymentHandlingType>>(() =>
            PaymentConfigInfo.InOrder(GetConfig().EngineTypeOrderForBusinessInvoices)
                .Select(t => new TypeForm<EnginePaymentHandlingType>(t,
                    GetConfig().DisabledEngineTypesForBusinessInvoices?.Contains(t) != true)));

        // Stored rates are fractions, so 0.19 displays as 19. NoNegativeNumber flags negative
        // input.
        TipTax = new PriceEditField(() => GetConfig().TipTax * 100, PriceInfo.MoneyRoundingFromString, ErroneousState.NoNegativeNumber);
        PaymentFeeTax = new PriceEditField(() => GetConfig().PaymentFeeTax * 100, PriceInfo.MoneyRoundingFromString, ErroneousState.NoNegativeNumber);
        
        // These are the choices for a new fee: all non-default manual types, followed by all
        // non-default online types.
        PaymentTypes = ManualPaymentHandlingType.None.GetValuesWithoutDefault().Select(t => new ManualPaymentType(t) as IPaymentType)
            .Concat(EnginePaymentHandlingType.None.GetValuesWithoutDefault().Select(t => new EnginePaymentType(t)))
            .ToArray();
        // Indexing [0] throws IndexOutOfRangeException if neither enum has a non-default value.
        SelectedNewPaymentType = PaymentTypes[0];
        
        RegisterForms(PaymentFees, ManualTypes, EngineTypes, EngineTypesForBusinessInvoices);
    }

    public override VNode Render()
    {
        // Each fee row gets a remove callback and currency formatting. The dropdown only stores
        // the choice in SelectedNewPaymentType; the Add button then appends a fee form for that
        // type. The business invoice section is replaced by null unless BusinessInvoiceSetting is
        // enabled.
        return Div(Styles.ML2,
                   Div(PaymentFees.Select(f => f.Render(() => PaymentFees.Remove(f), d => d.ToCurrencyString()))),
                   Row(DropdownPickerComponent<IPaymentType>.Use(Localize(SelectedNewPaymentType),
                           PaymentTypes,
                           t => Text(Localize(t)),
                           t => SelectedNewPaymentType = t,
                           PopperComponent.Placement.bottom_end),
                       Button(ACL.MUI.T.Add2(ACL.MUI.T.Fee),
                           ButtonType.Primary,
                           () => PaymentFees.Add(new PaymentFeeConfigForm(SelectedNewPaymentType)))),
                   H4(InternationalString.T("Manual payment types", "Manuelle Zahlungsmethoden"), Styles.MT4),
                   Fragment(ManualTypes.Select(t => t.IsEnabled.Render(
                       PaymentHandlingTypeTranslations.T(t.Type)))),
                   H4(InternationalString.T("Online payment types", "Erlaubte Frontend Zahlungsmethoden"), Styles.MT4),
                   Col(Styles.WFit, 
                       Fragment(EngineTypes.Select(t => Row(Styles.ItemsBaseline,
                           t.IsEnabled.Render(
                               PaymentHandlingTypeTranslations.T(t.Type),
                               Styles.MRAuto),
                           EngineTypes.RenderUpDownHorizontal(t))))),
                   !ACL.ES.Projection<BC.Webshop.Config.ConfigProjection>.Instance.GeneralConfig.BusinessInvoiceSetting.IsEnabled
                       ? null
                       : Fragment(H4(InternationalString.T("Online payment types for business invoices", "Erlaubte Frontend Zahlungsmethoden für Geschäftsrechnungen"), Styles.MT4),
                                  Col(Styles.WFit,
                                       Fragment(EngineTypesForBusinessInvoices.Select(t => Row(Styles.ItemsBaseline,
                                           t.IsEnabled.Render(
                                               PaymentHandlingTypeTranslations.T(t.Type),
                                               Styles.MRAuto),
                                           EngineTypesForBusinessInvoices.RenderUpDownHorizontal(t)))))),
                   TipTax.Render(ACL.MUI.T.TipTax + " %", null, "N2"), 
                   PaymentFeeTax.Render(ACL.MUI.T.PaymentFeeTax + " %", null, "N2"));
    }

    /// <summary>
    /// Any other IPaymentType implementation falls back to BC.Log.MissingTranslation.
    /// </summary>
    private static string Localize(IPaymentType payment)
    {
        return payment switch
        {
            ManualPaymentType manualPaymentType => PaymentHandlingTypeTranslations.T(manualPaymentType.Type),
            EnginePaymentType enginePaymentType => PaymentHandlingTypeTranslations.T(enginePaymentType.Type),
            _ => BC.Log.MissingTranslation(),
        };
    }

    protected override PaymentConfigInfo GetNewConfig()
    {
        // Returns null instead of an empty array when nothing is disabled. The constructor's
        // `?.Contains` reads treat null as all types enabled.
        static T[]? GetDisabledTypes<T>(IEnumerable<TypeForm<T>> forms)
        {
            var disabled = forms.Where(f => f.IsEnabled.Value == false).Select(f => f.Type).ToArray();
            if (disabled.Length == 0) return null;
            return disabled;
        }

        // Each order array is taken from the list's current row order, so moves made with
        // RenderUpDownHorizontal are saved. Entered rates are divided by 100, so 19 is stored as
        // 0.19.
        return new PaymentConfigInfo(
            PaymentFees.Select(f => f.GetInfo()).ToArray(),
            GetDisabledTypes(ManualTypes),
            GetDisabledTypes(EngineTypes),
            GetDisabledTypes(EngineTypesForBusinessInvoices),
            TipTax.Value / 100,
            PaymentFeeTax.Value / 100,
            EngineTypes.Select(t => t.Type).ToArray(),
            EngineTypesForBusinessInvoices.Select(t => t.Type).ToArray());
    }

    /// <summary>
    /// Pairs one payment handling type with an editable enabled flag. This is used for both manual
    /// and online types.
    /// </summary>
    private class TypeForm<T> : Form
    {
        public T Type { get; }
        
        public BoolEditField IsEnabled { get; }
        
        public TypeForm(T type, bool isEnabled) : base(false)
        {
            Type = type;
            // The field's initial value is the isEnabled argument captured by the lambda.
            IsEnabled = new BoolEditField(() => isEnabled);
        }
    }
}
