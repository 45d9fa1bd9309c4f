/*
 * Builds an editable form for ticket settings: three rental flags, an optional cap on free ride
 * downs and a list of ride-down reimbursement rows. Each field starts from a lambda that reads the
 * current config through GetConfig, so values are taken from whatever config the supplied function
 * returns. Render draws the fields and the rows, and the plus and minus buttons add or drop nested
 * RideDownReimbursementForm entries in Reimbursements. GetNewConfig then reads the field values
 * back into a new TicketConfigInfo, turning UI state into the -1 "no limit" sentinel where needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Form;
using ACL.Sys;
using BC;
using BC.Manifest;
using BC.Manifest.Config;
using ACL.UI.React;
using static ACL.MUI.BasicStyles;
using MainApp.Manifest.TranslationExtensions;
using static ACL.MUI.DOM;

namespace MainApp.Manifest.Controller.Backend.ConfigView;

class TicketConfigForm : ConfigForm<TicketConfigInfo>
{
    private readonly BoolEditField NeverChargeAffStudentsForRental;
    private readonly BoolEditField AlwaysShowAffStudentsAsRenting;
    private readonly BoolEditField ConvertSingleDailyRentalToPerJump;
    
    private readonly BoolEditField RestrictTotalRideDownCount;
    private readonly EditField<int> MaximumTotalRideDownCount;

    private readonly FormList<RideDownReimbursementForm> Reimbursements;

    public TicketConfigForm(Func<TicketConfigInfo> getConfig) : base(getConfig)
    {
        NeverChargeAffStudentsForRental = new BoolEditField(() => GetConfig().NeverChargeAffStudentsForRental);
        AlwaysShowAffStudentsAsRenting = new BoolEditField(() => GetConfig().AlwaysShowAffStudentsAsRenting);
        ConvertSingleDailyRentalToPerJump = new BoolEditField(() => GetConfig().ConvertSingleDailyRentalToPerJump);
        
        // In MaximumFreeRideDowns, -1 means "no cap", so any other value, including 0, turns the
        // restriction checkbox on.
        RestrictTotalRideDownCount = new BoolEditField(() => GetConfig().MaximumFreeRideDowns != -1);
        // Math.Max stops the -1 sentinel from showing as a number: for -1 the field shows 0, and
        // for 3 it shows 3.
        MaximumTotalRideDownCount = new EditField<int>(() => Math.Max(0, GetConfig().MaximumFreeRideDowns),
            int.Parse, ErroneousState.NoNegativeNumber);

        // A null RideDownReimbursement array gives FormList a null sequence through the
        // null-conditional operator, not an empty one.
        Reimbursements = new FormList<RideDownReimbursementForm>(
            () => GetConfig().RideDownReimbursement
                ?.Select(r => new RideDownReimbursementForm(r))
        );

        // Registers the reimbursement list with the base form so the nested row forms belong to
        // this form.
        RegisterForms(Reimbursements);
    }

    /// <summary>
    /// The maximum field is rendered only while the restriction checkbox is ticked. A value typed
    /// earlier stays in the field but is not saved when the box is off.
    /// </summary>
    public override VNode Render() => Div(
        Row(
            NeverChargeAffStudentsForRental.Render(T($"Never charge {Tr.Aff} students for rental",
                $"{Tr.Aff}schüler zahlen niemals Miete für Leihausrüstung")),
            AlwaysShowAffStudentsAsRenting.Render(T($"Always show {Tr.Aff} students as renting", 
                $"{Tr.Aff}schüler immer als Mieter von Leihausrüstung anzeigen"))),
        ConvertSingleDailyRentalToPerJump.Render(
            T("Convert single daily rental to per jump rental",
                "Einzelne pro Tag Miete von Leihausrüstung zu pro Sprung Miete konvertieren")),

        Row(AlignItemsBaseline,
            RestrictTotalRideDownCount.Render(Tr.RestrictTotalRideDownCount),
            RestrictTotalRideDownCount.Value
                ? MaximumTotalRideDownCount.Render(Tr.Maximum, W10C)
                : null),

        Row(
            H2(Tr.RideDown),
            IconButton(IconButtonType.Plus, () => Reimbursements.Add(
                new RideDownReimbursementForm(new RideDownReimbursement(LoadSheet.JumpType.NoRental,
                    LoadSheet.RideDownType.NoRideDowns, 0))))),

        DOM.Fragment(Reimbursements.Select(r => r.Render(() => Reimbursements.Remove(r))))
    );

    /// <summary>
    /// Sentinels are restored here: an unticked restriction saves -1 whatever maximum was typed,
    /// and an empty list saves null instead of an empty array.
    /// </summary>
    protected override TicketConfigInfo GetNewConfig() => new(
        RestrictTotalRideDownCount.Value ? MaximumTotalRideDownCount.Value : -1,
        Reimbursements.Count == 0 ? null : Reimbursements.Select(r => r.GetInfo()).ToArray(),
        AlwaysShowAffStudentsAsRenting.Value,
        NeverChargeAffStudentsForRental.Value,
        ConvertSingleDailyRentalToPerJump.Value
    );

    /// <summary>
    /// Edits one RideDownReimbursement, using the same -1 convention for unlimited ride downs as
    /// the outer form.
    /// </summary>
    private class RideDownReimbursementForm : ACL.MUI.Form.Form
    {
        private readonly EditField<LoadSheet.JumpType> JumpType;
        private readonly EditField<LoadSheet.RideDownType> RideDownType;
        private readonly BoolEditField UnlimitedRideDowns;
        private readonly EditField<int> MaximumRideDownCount;
        
        public RideDownReimbursementForm(RideDownReimbursement reimbursement) : base(false)
        {
            JumpType = new EditField<LoadSheet.JumpType>(() => reimbursement.JumpType);
            RideDownType = new EditField<LoadSheet.RideDownType>(() => reimbursement.RideDownType);
            UnlimitedRideDowns = new BoolEditField(() => reimbursement.NumberOfAllowedRideDowns == -1);
            MaximumRideDownCount = new EditField<int>(() => Math.Max(0, reimbursement.NumberOfAllowedRideDowns),
                int.Parse, ErroneousState.NoNegativeNumber);
        }

        /// <summary>
        /// The maximum field is hidden while UnlimitedRideDowns is ticked. The remove callback
        /// comes from the parent so that the row can drop itself from Reimbursements.
        /// </summary>
        public VNode Render(Action remove) => Row(CardChild & AlignItemsBaseline,
            Row(AlignItemsBaseline & W15C,
                Text(Tr.Jump), EnumPicker(JumpType, e => JumpTypeTranslation.T(e), placement: PopperComponent.Placement.TopStart)),
            Row(AlignItemsBaseline & W20C,
                Text(Tr.RideDown),
                EnumPicker(RideDownType, e => RideDownTypeTranslation.T(e), Tools.Yield(LoadSheet.RideDownType.NoRideDowns),
                    PopperComponent.Placement.TopStart)),
            UnlimitedRideDowns.Value ? null : MaximumRideDownCount.Render(Tr.MaximumRideDownCount, W10C),
            UnlimitedRideDowns.Render(Tr.UnlimitedRideDowns),
            IconButton(IconButtonType.Minus, remove));

        /// <summary>
        /// Ticking unlimited saves -1. Otherwise the entered maximum is saved, so a row saved with
        /// 2 reloads with the box unticked and 2 in the field.
        /// </summary>
        public RideDownReimbursement GetInfo() => new(JumpType.Value, RideDownType.Value,
            UnlimitedRideDowns.Value ? -1 : MaximumRideDownCount.Value);
        
    }
}
