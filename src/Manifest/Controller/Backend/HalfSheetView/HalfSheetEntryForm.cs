/*
 * Edits one tandem half sheet for a signed waiver. Each field is seeded from a HalfsheetInfo
 * snapshot, validated through ErroneousState callbacks, drawn as a card by Render, and read back
 * into a new HalfsheetInfo by GetInfo. Subclasses supply the booking, product, discount and credit
 * card parts, the package selection and the walk-in and rain check flags. The tandem level drives
 * much of the behaviour: an observer gets the default camera package, no requested instructor and
 * no package or request row. Requested people are checked against their permits, the chosen camera
 * package and each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BC;
using BC.Manifest.Config;
using BC.Manifest.HalfSheet;
using BC.Manifest.Person;
using BC.Manifest.SchoolTandem;
using static BC.Permit.PermitProjection;
using ACL;
using ACL.ES;
using ACL.MQ;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.React;
using ACL.Units;
using ACL.MUI;
using ACL.MUI.Components;
using BC.OrderItems;
using BC.Permit;
using MainApp.Webshop.Controller.CustomFrontends;

namespace MainApp.Manifest.Controller.Backend.HalfSheetView
{
    /// <summary>
    /// Shared base for half sheet entries bound to a waiver; the abstract members let subclasses
    /// vary the booking and product parts while validation and saving stay here.
    /// </summary>
    internal abstract class HalfSheetEntryForm : BaseHalfSheetEntryForm
    {
        protected readonly ACL.MUI.Form.EditField<AggregateID<BC.Billing.Modification.Modification>> DiscountID;
        protected readonly ACL.MUI.Form.EditField<TandemLevel> Level;
        protected readonly WeightEditField Weight;
        protected readonly ACL.MUI.Form.EditField<AggregateID<BC.Person.Person>> RequestedInstructor;
        protected readonly ACL.MUI.Form.EditField<AggregateID<BC.Person.Person>> RequestedVideographer;
        protected readonly ACL.MUI.Form.EditField<string> Remark;

        public SchoolTandemEntry Waiver { get; private set; }
        public override AggregateID<SchoolTandem> WaiverID => Waiver.SchoolTandemID;

        /// <summary>
        /// Starts unticked; it reports an error only while the ID check is enabled in config and
        /// the box is still unticked.
        /// </summary>
        protected readonly ACL.MUI.Form.BoolEditField CheckedID = new(() => false,
            b => !HalfSheetConfig.EnableIDCheck | b ? ErroneousState.False
                : new ErroneousState(true, Tr.CheckID));
        /// <summary>
        /// Built in the constructor, not here, because its validator reads the instance property
        /// NeedsCreditCardCheck, which a field initializer cannot reference.
        /// </summary>
        protected readonly ACL.MUI.Form.BoolEditField CheckedCreditCard;

        protected BC.OrderItems.CameraPackageInfo OriginalPackage;

        /// <summary>
        /// Creating a walk-in skips the card check even when config enables it.
        /// </summary>
        protected virtual bool NeedsCreditCardCheck => HalfSheetConfig.EnableCreditCardCheck && !CreatingWalkIn;

        protected abstract bool CreatingWalkIn { get; }
        protected abstract bool WasRainChecked { get; }
        /// <summary>
        /// Observers always get the default package; otherwise the current selection is applied on
        /// top of OriginalPackage.
        /// </summary>
        protected BC.OrderItems.CameraPackageInfo EffectiveSelectedPackage => IsObserver ? BC.OrderItems.CameraPackageInfo.Default : PackageSelection.GetNewInfo(OriginalPackage);

        protected abstract PackageSelection PackageSelection { get; }
        /// <summary>
        /// Fetched from the config projection on every access, so a config change shows up on the
        /// next render or validation.
        /// </summary>
        protected static HalfSheetConfig HalfSheetConfig => ACL.ES.Projection<BC.Manifest.Config.ConfigProjection>.Instance.ProgramConfig.Halfsheet;
        protected bool IsObserver => Level.Value == TandemLevel.Observer;

        protected abstract VNode RenderBooking(VNode bookingSelection);
        protected abstract VNode RenderCreditCardCheck();
        protected abstract VNode RenderProductSelection();
        protected abstract VNode RenderDiscountSelection();

        /// <summary>
        /// Starts an unsaved half sheet: the default ID leaves the ID and card boxes unticked,
        /// weight comes from the waiver, altitude from the manifest default, the package is the
        /// default one and rain check is off.
        /// </summary>
        public HalfSheetEntryForm(SchoolTandemEntry waiver) : this(default,
            new HalfsheetInfo(
                waiver.SchoolTandemID,
                null,
                default,
                default,
                waiver.WaiverEntry.Weight,
                ConfigProjection.Instance.ManifestConfig.DefaultAltitude,
                default,
                CameraPackageInfo.Default,
                default,
                default,
                null,
                false))
        {
        }

        /// <summary>
        /// Reports the booking as taken when a different half sheet already holds the same order
        /// link; the sheet being edited may keep its own link.
        /// </summary>
        protected readonly FormStateChecker AlreadyUsedBooking;

        public HalfSheetEntryForm(AggregateID<HalfSheet> halfSheetID, HalfsheetInfo halfSheet) : base(halfSheetID, halfSheet)
        {
            // Render and GetInfo read the waiver's personal data and ID from this entry.
            Waiver = SchoolTandemProjection.Instance[halfSheet.WaiverID];
            Level = new EditField<TandemLevel>(() => halfSheet.TandemLevel);
            DiscountID = new EditField<AggregateID<BC.Billing.Modification.Modification>>(() => halfSheet.DiscountID);
            Weight = new WeightEditField(() => halfSheet.Weight, ConfigProjection.Instance.ManifestConfig.DefaultWeightUnit);

            // CheckVideographer reads RequestedInstructor, so changing the instructor can change
            // whether the videographer field is in error.
            RequestedInstructor = new EditField<AggregateID<BC.Person.Person>>(() => halfSheet.RequestedInstructor, null, CheckTandemInstructor);
            RequestedVideographer = new EditField<AggregateID<BC.Person.Person>>(() => halfSheet.RequestedVideographer, null, CheckVideographer);

            Remark = new EditField<string>(() => halfSheet.Remark, s => s);

            CheckedCreditCard = new BoolEditField(() => false,
                b => !NeedsCreditCardCheck | b ? ErroneousState.False
                    : new ErroneousState(true, Tr.CheckCreditCard));


            AlreadyUsedBooking = new FormStateChecker(() => {
                var usedHalfSheet = HalfSheetProjection.Instance[GetOrderLink()];
                if (usedHalfSheet != null && usedHalfSheet.HalfSheetID != halfSheetID)
                    return new ErroneousState(true, Tr.BookingAlreadyUsed);
                return ErroneousState.False;
            });

            // A saved half sheet has already passed both checks, so its boxes start ticked.
            if (halfSheetID != default)
            {
                CheckedID.Value = true;
                CheckedCreditCard.Value = true;
            }
        }

        /// <summary>
        /// The videographer counts only while the effective package includes an outside camera; an
        /// empty instructor or videographer is skipped.
        /// </summary>
        public override IEnumerable<AggregateID<BC.Person.Person>> GetPersonIDs()
        {
            if (RequestedInstructor.Value != default) yield return RequestedInstructor.Value;
            if (EffectiveSelectedPackage.OutsideCamera.HasAny() && RequestedVideographer.Value != default) yield return RequestedVideographer.Value;
        }

        /// <summary>
        /// An empty choice is allowed. Otherwise the person needs a tandem instructor permit, and
        /// if the selected package includes a hand camera, permit info of type TandemInstructorInfo
        /// must mark them hand cam certified.
        /// </summary>
        private ErroneousState CheckTandemInstructor(AggregateID<BC.Person.Person> personID)
        {
            if (personID == default) return ErroneousState.False;
            var personEntry = PermitProjection.Instance[personID];
            var permitEntry = personEntry?.GetPermit(PermitType.TandemInstructor);
            if (permitEntry == null) return new ErroneousState(true, InternationalString.T("Instructor does not have tandem permit", "Instruktor hat keine Tandem-Erlaubnis"));
            if (permitEntry.PermitInfo.AdditionalInfo is TandemInstructorInfo info)
            {
                if (PackageSelection.GetNewInfo(null).HandCamera.HasAny() && !info.HandycamCertified)
                    return new ErroneousState(true, InternationalString.T("Instructor does not have hand cam permit", "Instruktor hat keine Handkamera-Erlaubnis"));
            }
            return ErroneousState.False;
        }

        /// <summary>
        /// Only rejects picking the instructor as videographer; an empty videographer never
        /// conflicts.
        /// </summary>
        private ErroneousState CheckVideographer(AggregateID<BC.Person.Person> personID)
        {
            if (personID != default && personID == RequestedInstructor.Value) return new ErroneousState(true, InternationalString.T("Instructor and videographer cannot be the same", "Instruktor und Videomann können nicht die selben sein"));
            return ErroneousState.False;
        }

        public override VNode Render(VNode bookingSelection, Action remove)
        {
            // The third row, with package, remark and requests, is left out for observers. The
            // instructor picker lists only hand cam certified instructors while a hand camera is
            // selected, and the videographer picker appears only with an outside camera. Duplicate
            // error texts are shown once.
            return DOM.Div(Styles.CardChild & Styles.Section & Styles.W100,
                DOM.Row(
                    RenderWaiver(),
                    RenderBooking(bookingSelection),
                    DOM.Col(HalfSheetStyles.IdCheck,
                        HalfSheetConfig.EnableIDCheck ? CheckedID.Render(Tr.CheckedID) : null,
                        NeedsCreditCardCheck ? RenderCreditCardCheck() : null,
                        HalfSheetConfig.EnableClassRepetitionRequests && WentToClass ? RepeatClass.Render(Tr.RepeatClass) : null),
                    DOM.IconButton(DOM.IconButtonType.Remove, remove, HalfSheetStyles.HalfSheetRemoveButton)),
                DOM.Row(
                    Weight.Render(Tr.Weight, Styles.W8C),
                    ConfigProjection.Instance.ProgramConfig.Halfsheet.HideAltitude ? null : Altitude.Render(Tr.Altitude, Styles.W8C),
                    !ConfigProjection.Instance.ManifestConfig.EnableTandemLevels ? null : DOM.EnumPicker(Level),
                    RenderProductSelection(),
                    RenderDiscountSelection()
                    ),
                IsObserver ? null : DOM.Row(Styles.MT4,
                    DOM.Col(
                        PackageSelection.RenderSelection(false),
                        Remark.Render(Tr.Remark)),
                    !HalfSheetConfig.EnableRequests ? null : DOM.Col(Styles.ML2 & Styles.GapY2,
                        GroundSchoolController.RenderInstructorSelection(Tr.TandemInstructor, RequestedInstructor, PermitType.TandemInstructor, null,
                            RenderTandemInstructor, e => PackageSelection.GetNewInfo(null).HandCamera.HasAny() ? e.PermitInfo.AdditionalInfo is TandemInstructorInfo info && info.HandycamCertified : true),
                        EffectiveSelectedPackage.OutsideCamera.HasAny() ? GroundSchoolController.RenderInstructorSelection(Tr.Videographer, RequestedVideographer, PermitType.Videographer) : null)
                    ),
                DOM.Text(string.Join(", ", Errors.Distinct()), Styles.DangerText)
                );
        }

        /// <summary>
        /// Shows the instructor's name and, when permit info exists, an "H" for hand cam
        /// certification plus the allowed student weight range in the default unit.
        /// </summary>
        private VNode RenderTandemInstructor(BC.Manifest.Person.PersonProjection.PersonEntry person)
        {
            var permitEntry = PermitProjection.Instance[person.PersonID]?.GetPermit(PermitType.TandemInstructor);
            var weightUnit = ConfigProjection.Instance.ManifestConfig.DefaultWeightUnit;
            var info = permitEntry?.PermitInfo.AdditionalInfo as TandemInstructorInfo;
            // The range turns red when the current weight lies outside it, e.g. a range of 50 to
            // 100 with a weight of 110.
            return DOM.Div(
                DOM.Text(person.NickLastName),
                info == null ? null : DOM.Text($"{(info.HandycamCertified ? "H" : null)} {info.MinStudentWeight.ToString(weightUnit, "N0")} - {info.MaxStudentWeight.ToString(weightUnit, "N0")} {weightUnit.I()}",
                    Weight.Value > info.MaxStudentWeight || Weight.Value < info.MinStudentWeight ? Styles.TextRed400 : Styles.TextGray500)
                );
        }

        /// <summary>
        /// Read-only summary of the waiver: name, date of birth, e-mail and creation time.
        /// </summary>
        private VNode RenderWaiver()
        {
            // A default date of birth becomes null and so renders as empty text; "g" is the
            // general short date and time format.
            return DOM.Div(Styles.Section & Styles.CardSubChild,
                DOM.H3(Tr.Waiver),
                DOM.Row(Styles.MultiTextRow,
                    DOM.Text(Waiver.WaiverEntry.FirstName),
                    DOM.Text(Waiver.WaiverEntry.LastName),
                    DOM.Text(Waiver.WaiverEntry.DateOfBirth.NUllIfDefault()?.ToShortDateString())),
                DOM.Text(Waiver.WaiverEntry.EMail),
                DOM.Text(Waiver.WaiverEntry.Created.ToString("g")));
        }

        /// <summary>
        /// Builds the saved snapshot from the current field values under the given group ID.
        /// </summary>
        protected override HalfsheetInfo GetInfo(AggregateID<HalfsheetInfo> groupID)
        {
            // Observers drop any requested instructor, and the videographer is kept only when the
            // effective package has an outside camera, mirroring GetPersonIDs.
            return new HalfsheetInfo(
                Waiver.SchoolTandemID,
                GetOrderLink(),
                DiscountID.Value,
                groupID,
                Weight.Value,
                Altitude.Value,
                Level.Value,
                EffectiveSelectedPackage,
                IsObserver ? default : RequestedInstructor.Value,
                EffectiveSelectedPackage.OutsideCamera.HasAny() ? RequestedVideographer.Value : default,
                Remark.Value,
                WasRainChecked
                );
        }
    }
}
