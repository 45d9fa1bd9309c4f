/*
 * Builds the backend form for editing the self-scheduling configuration. Each field reads its
 * starting value from the current config through a lambda, Render lays all fields out in one card,
 * and GetNewConfig builds a new SelfSchedulingConfigInfo from the edited values. Permit settings
 * are edited in nested sub-forms, one per distinct SchedulePermitType value. These sub-forms are
 * registered with the base form. The deadline message field receives the shared language picker.
 */
using static ACL.MUI.BasicStyles;
using ACL.MUI.Components;
using static ACL.MUI.DOM;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.ES;
using ACL.Sys;
using static ACL.Sys.InternationalString;
using BC.Webshop;
using BC.Webshop.Config;
using static BC.Webshop.Config.MyEnumTranslation;
using ACL.UI.React;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MainApp.Webshop.Controller.Backend.Config;

class SelfSchedulingConfigForm : ConfigForm<SelfSchedulingConfigInfo>
{
    readonly TimeSpanEditField EmailLinkTTL;
    readonly TimeSpanEditField PaymentLinkTTL;

    readonly EditField<string> Tos;
    readonly EditField<string> RightOfWithdrawalLink;
    readonly EditField<string> VoucherRedemptionLink;
    readonly BoolEditField ShowOnlyAllowedLocationsForVouchers;
    readonly BoolEditField ShowOnlyAllowedLocationsForTickets;
    readonly FormList<SelfSchedulingPermitForm> SelfSchedulingPermits;
    readonly EditField<SelfSchedulingPaymentType> SelfSchedulingPaymentType;

    /// <summary>
    /// Its options come from the general config's picker languages. The same instance is passed to
    /// MessageDeadlineCrossed and rendered above it.
    /// </summary>
    readonly LanguagePicker Language = new(Projection<ConfigProjection>.Instance.GeneralConfig.LanguagePickerLanguages);
    readonly LocalizableStringEditField MessageDeadlineCrossed;

    public SelfSchedulingConfigForm(Func<SelfSchedulingConfigInfo> getConfig) : base(getConfig)
    {
        EmailLinkTTL = new(() => GetConfig().EmailLinkTTL);
        PaymentLinkTTL = new(() => GetConfig().PaymentLinkTTL);
        ShowOnlyAllowedLocationsForVouchers = new(() => GetConfig().ShowOnlyAllowedLocationsForVouchers);
        ShowOnlyAllowedLocationsForTickets = new(() => GetConfig().ShowOnlyAllowedLocationsForTickets);
        SelfSchedulingPermits = new(GetSelfSchedulingPermits);
        SelfSchedulingPaymentType = new(() => GetConfig().SelfSchedulingPaymentType);
        // The second argument maps the string value unchanged.
        Tos = new(() => getConfig().Tos, s => s);
        RightOfWithdrawalLink = new(() => getConfig().RightOfWithdrawalLink, s => s);
        VoucherRedemptionLink = new(() => getConfig().VoucherRedemptionLink, s => s);
        MessageDeadlineCrossed = new(() => getConfig().MessageDeadlineCrossed, Language);

        // Only the permit sub-form list is registered with the base form. The single edit fields
        // are not passed here.
        RegisterForms(SelfSchedulingPermits);
    }

    /// <summary>
    /// Yields one sub-form for each distinct enum value, in enum order. If the config has no permit
    /// of that type, a new permit is built from the type alone, so the form still covers every
    /// type. Distinct collapses enum names that share one value into a single form. When the config
    /// holds several permits of one type, only the first is used.
    /// </summary>
    IEnumerable<SelfSchedulingPermitForm> GetSelfSchedulingPermits()
    {
        foreach (var enumValue in Enum.GetValues<SchedulePermitType>().Distinct())
        {
            yield return new SelfSchedulingPermitForm(GetConfig().Permits.FirstOrDefault(p => p.Type == enumValue) ?? new(enumValue));
        }
    }

    public override VNode Render()
    {
        return Div(CardChild & Styles.M2 & Styles.P2 & Styles.ShadowMd,
            H3(Translation.PermitsForSelfScheduling),
            EmailLinkTTL.RenderFormattedTimeSpan(Translation.EmailLinkTTL, W10C),
            PaymentLinkTTL.RenderFormattedTimeSpan(Translation.PaymentLinkTTL, W10C),
            Tos.Render(Translation.ToS, Styles.WFull),
            RightOfWithdrawalLink.RenderWithOldValue(Translation.RightOfWithdrawalLink, Styles.WFull),
            VoucherRedemptionLink.Render(Translation.VoucherRedemptionLink, Styles.WFull),
            ShowOnlyAllowedLocationsForVouchers.Render(Translation.ShowOnlyAllowedLocationsForVouchers),
            ShowOnlyAllowedLocationsForTickets.Render(Translation.ShowOnlyAllowedLocationsForTickets),
            Fragment(Col(Styles.ML2,SelfSchedulingPermits.Select(form => form.Render()))),
            Language.Render(),
            MessageDeadlineCrossed.RenderTextArea(T("Error message shown when deadline crossed", "Fehlermeldung bei Fristüberschreitung")),
            Row(Styles.ItemsBaseline & Styles.ML2,
                H4(Translation.SelfSchedulingPaymentType),
                EnumPicker(SelfSchedulingPaymentType))
        );
    }

    /// <summary>
    /// The permit array comes from the sub-forms, so it holds one permit per type in enum order.
    /// Any further stored permits of a type already seen are not carried into the new config. The
    /// arguments are positional and must follow the constructor's parameter order.
    /// </summary>
    protected override SelfSchedulingConfigInfo GetNewConfig() => new(SelfSchedulingPermits.Select(form => form.GetSchedulingPermit()).ToArray(),
        MessageDeadlineCrossed.Value,
        EmailLinkTTL.Value,
        PaymentLinkTTL.Value,
        ShowOnlyAllowedLocationsForVouchers.Value,
        ShowOnlyAllowedLocationsForTickets.Value,
        SelfSchedulingPaymentType.Value,
        Tos.Value,
        VoucherRedemptionLink.Value,
        RightOfWithdrawalLink.Value);

    /// <summary>
    /// Edits one permit. Only IsAllowed and Deadline can be changed, while the permit type is read
    /// from Entry.
    /// </summary>
    class SelfSchedulingPermitForm : Form<SelfSchedulingPermit>
    {
        readonly BoolEditField IsAllowed;
        readonly TimeSpanEditField Deadline;

        public SelfSchedulingPermitForm(SelfSchedulingPermit entry) : base(entry)
        {
            IsAllowed = new(() => Entry.IsAllowed);
            Deadline = new(() => Entry.Deadline);
        }

        public VNode Render()
        {
            return Row(CardSubChild & Styles.WFull & Styles.PX2 & Styles.Shadow & Styles.ItemsBaseline,
                Text(MyEnumTranslation.T(Entry.Type)),
                IsAllowed.Render(Translation.Allowed, Styles.FloatRight),
                Deadline.RenderFormattedTimeSpan(Translation.Deadline));
        }

        /// <summary>
        /// Builds a new permit that keeps the entry's type and takes the edited allowed flag and
        /// deadline.
        /// </summary>
        public SelfSchedulingPermit GetSchedulingPermit() => new(Entry.Type, IsAllowed.Value, Deadline.Value);
    }
}
