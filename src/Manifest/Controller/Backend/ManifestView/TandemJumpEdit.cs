/*
 * Builds the manifest editor for a tandem jump: a window that renders the student, instructor,
 * level, ride-down and camera-package fields, and a nested form that holds their values. The
 * window reads the form both to draw itself and to check whether a chosen instructor's permit
 * covers the student's weight and the hand-camera option and is current. The form turns its field
 * values into a new TandemJumpInfo and adds clock-in commands for the staff involved. When the
 * jump is tied to a webshop order, it also returns a batch command that reprices the order item
 * and requests an invoice.
 */
using ACL;
using ACL.ES;
using ACL.MQ;
using BC;
using BC.Manifest;
using BC.Manifest.Config;
using BC.Manifest.LoadSheet;
using BC.Manifest.Person;
using BC.Person;
using BC.OrderItems;
using BC.Permit;
using ACL.Units;
using MainApp.Webshop.Controller.CustomFrontends;
using ACL.UI.Manager;
using ACL.UI.React;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using BC.Billing.Order;
using BC.Webshop;
using BC.Package.PackageGroup;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.MUI.Components;
using ACL.NUI;

using static ACL.MUI.DOM;
using static MainApp.Manifest.Controller.Backend.ManifestView.JumpEditWindow;

namespace MainApp.Manifest.Controller.Backend.ManifestView
{
    /// <summary>
    /// Edit window for one tandem jump on a given date; all editable state lives in the nested
    /// TandemJumpForm.
    /// </summary>
    internal class TandemJumpEdit : JumpEditWindow
    {
        private readonly TandemJumpForm form;
        private readonly EditWindowWithPersons.IPermitChecker InstructorPermitChecker;
        private readonly EditWindowWithPersons.IPermitChecker VideographerPermitChecker;

        /// <summary>
        /// Any jump that is not a TandemJumpInfo (or a missing jumper) yields a null info, so the
        /// form starts from its defaults.
        /// </summary>
        public TandemJumpEdit(DateOnly date, JumperWrapper jumperWrapper) : base(date, jumperWrapper)
        {
            form = new(jumperWrapper.Jumper?.Jump as TandemJumpInfo);
            // The instructor uses the tandem-specific checker below, while the videographer only
            // gets the generic skydiver currency check.
            InstructorPermitChecker = new TandemPermitChecker(this);
            VideographerPermitChecker = new EditWindowWithPersons.SkydiverPermitCurrencyChecker(this);
        }

        public override TandemJumpForm Form => form;

        /// <summary>
        /// Summarises a tandem instructor permit as an optional "H" for hand-camera certification
        /// plus the allowed student weight range with no decimals in the configured weight unit.
        /// For example, a certified permit for 40 to 110 renders "H 40 - 110" followed by the
        /// translated unit. Permits without tandem instructor info show no line.
        /// </summary>
        private VNode? PermitLine(PermitProjection.PermitEntry permit)
        {
            if (permit.PermitInfo.AdditionalInfo is not TandemInstructorInfo tandemInstructorInfo)
                return null;
            var weightUnit = Projection<ConfigProjection>.Instance.ManifestConfig.DefaultWeightUnit;
            return Div([$"{(tandemInstructorInfo.HandycamCertified ? "H" : null)} {tandemInstructorInfo.MinStudentWeight.ToString(weightUnit, "N0")} - {tandemInstructorInfo.MaxStudentWeight.ToString(weightUnit, "N0")} {UnitTranslations.I(weightUnit)}"]);
        }

        /// <summary>
        /// A halfsheet-linked jump yields an order link only when the halfsheet exists, is
        /// order-linked, and that link is a webshop order link; any other link type yields null.
        /// </summary>
        public static WebshopOrderLink? GetOrderLink(TandemJumpInfo? tandem)
        {
            return tandem?.TandemJumpLink switch
            {
                HalfsheetLink halfsheetLink => Projection<BC.Manifest.HalfSheet.HalfSheetProjection>.Instance[halfsheetLink.HalfsheetID]?.HalfSheet is BC.Manifest.HalfSheet.IOrderLinkedHalfSheetInfo orderLink ? (orderLink.OrderLink as WebshopOrderLink) : null,
                WebshopOrderLink webshopOrderLink => webshopOrderLink,
                _ => null
            };
        }

        /// <summary>
        /// Uses GetNewInfo(null) so the videographer field follows the package currently selected,
        /// ignoring the stored package. Observer jumps hide the instructor, package and
        /// videographer fields. The go-to-order button appears only for order-linked jumps.
        /// </summary>
        protected override VNode RenderEditContent()
        {
            var orderLink = GetOrderLink(Form.Entry);
            var outsideCamera = Form.PackageSelection.GetNewInfo(null).OutsideCamera;
            return Div(
            [
                H3(Tr.TandemJump),

                RenderAltitudeSelection(Form.Altitude),

                Form.IsObserver ? null : RenderPersonField(Form.Instructor, Tr.TandemInstructor, PermitType.TandemMaster, InstructorPermitChecker, PermitLine),
                Div(ManifestStyles.DivWithMarginTop,
                [
                    H4(Tr.TandemStudent, ManifestStyles.TextWithMargin),
                    Row(
                    [
                        Form.StudentFirstName.Render(T.FirstName, Styles.W52),
                        Form.StudentLastName.Render(T.LastName, Styles.W52),
                        orderLink == null ? null : Button(Tr.GoToOrder, ButtonType.Tertiary, () => BaseSession<Session>.Instance.BackendController.GoToTandemBooking(orderLink.OrderID, orderLink.OrderItemID))
                    ]),
                    Row(
                    [
                        Form.DateOfBirth.Render(Tr.DateOfBirth, Styles.W40),
                        Form.StudentWeight.Render(Tr.Weight, Styles.W40)
                    ]),
                    Form.StudentRemark.Render(Tr.Remark)
                ]),
                Div(ManifestStyles.DivWithMarginTop,
                [
                    !Projection<ConfigProjection>.Instance.ManifestConfig.EnableTandemLevels ? null : Row(
                    [
                        CheckBox("Level 1", () => Form.Level.Value == TandemLevel.Level1, b => Form.Level.Value = TandemLevel.Level1),
                        CheckBox("Level 2", () => Form.Level.Value == TandemLevel.Level2, b => Form.Level.Value = TandemLevel.Level2),
                        CheckBox("Observer", () => Form.Level.Value == TandemLevel.Observer, b => Form.Level.Value = TandemLevel.Observer),
                    ]),
                    Row(BasicStyles.AlignItemsBaseline, [Text(Tr.RideDown), EnumPicker(Form.RideDown)])
                ]),
                Div(ManifestStyles.DivWithMarginTop,
                [
                    Form.WithExtraSlot.Render(Tr.WithExtraSlot),
                    !Form.IsObserver ?
                        Fragment([
                            Form.PackageSelection.RenderSelection(),
                            outsideCamera.HasAny() ? RenderPersonField(Form.Videographer, Tr.Videographer, PermitType.Camera, VideographerPermitChecker) : null,
                    ]) : null
                ]),

                RenderButtons()
            ]);
        }

        /// <summary>
        /// Both IDs are always yielded, even when the videographer field is hidden.
        /// </summary>
        protected override IEnumerable<AggregateID<Person>> GetPersons()
        {
            return Tools.Yield(Form.Instructor.PersonID.Value).Append(Form.Videographer.PersonID.Value);
        }

        /// <summary>
        /// Checks a candidate tandem instructor against the student entered in the window's form
        /// and against the configured tandem-master currency interval.
        /// </summary>
        private class TandemPermitChecker(TandemJumpEdit window) : EditWindowWithPersons.IPermitChecker
        {
            private readonly TandemJumpEdit Window = window;

            /// <summary>
            /// A currency interval of 0 disables the currency check, leaving only the mismatch
            /// flag. Otherwise a missing last jump, or more days since it than the interval,
            /// produces a flagged result with a message. For example, with 30 days configured, 45
            /// days is flagged while exactly 30 passes.
            /// </summary>
            public PermitCheckResult CheckPermit(PersonProjection.PersonEntry? person, PermitProjection.PermitEntry permit)
            {
                var isMismatched = !IsPermitMatching(permit);
                var minIntervalDays = Projection<ConfigProjection>.Instance.LicensesAndPermitsConfig.GetJumpPermissionCurrency(JumpCurrencyType.TandemMaster);

                if (person == null || minIntervalDays == 0)
                    return PermitCheckResult.Default with { IsMismatched = isMismatched };
                else
                {
                    var daysSinceLastInstructorJump = person.GetDaysSinceLastTandemInstructor(Projection<LoadSheetProjection>.Instance, Window.Date);
                    if (daysSinceLastInstructorJump == null)
                        return new PermitCheckResult(isMismatched, true, Tr.NoLastJumpDate, false);
                    else if (daysSinceLastInstructorJump.Value > minIntervalDays)
                        return new PermitCheckResult(isMismatched, true, Tr.DaysSinceLastJump(daysSinceLastInstructorJump.Value), false);
                    else
                        return PermitCheckResult.Default with { IsMismatched = isMismatched };
                }
            }

            /// <summary>
            /// A student weight of 0 counts as not entered, and permits without tandem instructor
            /// info are accepted. A limit of 0 means no bound on that side. For example, min 45 kg
            /// and max 100 kg rejects a 110 kg student, and choosing a hand-camera package also
            /// requires handycam certification.
            /// </summary>
            private bool IsPermitMatching(PermitProjection.PermitEntry permit)
            {
                var dataForm = Window.Form;
                if (dataForm.StudentWeight.Value.Value == 0 || permit.PermitInfo.AdditionalInfo is not TandemInstructorInfo permitInfo)
                    return true;
                if (permitInfo.MinStudentWeight.Value != 0 && (permitInfo.MinStudentWeight > dataForm.StudentWeight.Value))
                    return false;
                if (permitInfo.MaxStudentWeight.Value != 0 && (permitInfo.MaxStudentWeight < dataForm.StudentWeight.Value))
                    return false;
                var cameraPackage = dataForm.PackageSelection.GetNewInfo(null);
                if (cameraPackage.HandCamera.HasAny() && !permitInfo.HandycamCertified)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Holds the editable state of a tandem jump; each field is seeded lazily from the given
        /// info, falling back to manifest config defaults.
        /// </summary>
        public class TandemJumpForm : JumpForm<TandemJumpInfo>, IJumpForm
        {
            /// <summary>
            /// Zero weight serves both as the initial value and as part of the "empty student" test
            /// in GetInfo.
            /// </summary>
            private static readonly Weight DefaultWeight = new(0, WeightUnit.kg);
            /// <summary>
            /// The stored package is passed to GetNewInfo when saving and billing, whereas
            /// rendering and clock-in pass null.
            /// </summary>
            private readonly CameraPackageInfo? OriginalCameraPackageInfo;

            private BC.Manifest.Config.ManifestConfigInfo Config => Projection<ConfigProjection>.Instance.ManifestConfig;

            public AltitudeEditField Altitude { get; }

            public EditField<string?> StudentFirstName { get; }
            public EditField<string?> StudentLastName { get; }
            public WeightEditField StudentWeight { get; }
            public EditField<string?> EmailAddress { get; }
            public EditField<string?> PhoneNumber { get; }
            public DateEditField DateOfBirth { get; }
            public EditField<string?> StudentRemark { get; }

            public EditWindowWithPersons.StaffMemberSelectionForm Instructor { get; }

            public BoolEditField WithExtraSlot { get; }
            public EditField<JumpRideDownType> RideDown { get; }

            public EditField<TandemLevel> Level { get; }

            public PackageSelection PackageSelection { get; }
            public EditWindowWithPersons.StaffMemberSelectionForm Videographer { get; }

            /// <summary>
            /// Observer jumps drop instructor, package and videographer on save and skip
            /// attendance.
            /// </summary>
            public bool IsObserver => Level.Value == TandemLevel.Observer;

            public TandemJumpForm(TandemJumpInfo? info) : base(info)
            {
                OriginalCameraPackageInfo = info?.CameraPackageInfo;

                Altitude = new AltitudeEditField(() => info?.JumpAltitude ?? Config.DefaultAltitude, Config.DefaultAltitudeUnit);

                StudentFirstName = new EditField<string?>(() => info?.Student?.FirstName, s => s);
                StudentLastName = new EditField<string?>(() => info?.Student?.LastName, s => s);
                StudentWeight = new WeightEditField(() => info?.Student?.Weight ?? DefaultWeight, Config.DefaultWeightUnit);
                EmailAddress = new EditField<string?>(() => info?.Student?.EmailAddress, s => s);
                PhoneNumber = new EditField<string?>(() => info?.Student?.PhoneNumber, s => s);
                DateOfBirth = new DateEditField(() => info?.Student?.DateOfBirth ?? default, ErroneousState.DateInPast);
                StudentRemark = new EditField<string?>(() => info?.Student?.Remark, s => s);

                Instructor = new EditWindowWithPersons.StaffMemberSelectionForm(info?.Instructor ?? new());

                WithExtraSlot = new BoolEditField(() => info?.WithExtraSlot ?? false);
                RideDown = new EditField<JumpRideDownType>(() => info?.RideDownType ?? default);

                Level = new EditField<TandemLevel>(() => info?.TandemLevel ?? TandemLevel.Level1);

                // A new jump starts from the webshop's default package group, or the default ID if
                // there is none.
                PackageSelection = info == null ? new(Projection<PackageGroupProjection>.Instance.WebshopDefault()?.PackageGroupID ?? default) : new(info.CameraPackageInfo);
                Videographer = new EditWindowWithPersons.StaffMemberSelectionForm(info?.Videographer ?? new());

                // Registers the two staff sub-forms with the base form.
                RegisterForms(Instructor, Videographer);
            }

            [SuppressMessage("Style", "IDE0301:Simplify collection initialization")]
            public override TandemJumpInfo GetInfo(AggregateID<IJump> jumpID)
            {
                // If every student field still holds its empty default, the student is stored as
                // null instead of as a blank record.
                TandemStudentInfo? student = new(StudentWeight.Value, StudentFirstName.Value, StudentLastName.Value, EmailAddress.Value, PhoneNumber.Value, DateOfBirth.Value, StudentRemark.Value);
                if (student == new TandemStudentInfo(DefaultWeight, null, null, null, null, default, null))
                    student = null;
                // Observers get the default package and default instructor; a videographer is kept
                // only when the package includes an outside camera.
                var package = IsObserver ? CameraPackageInfo.Default : PackageSelection.GetNewInfo(OriginalCameraPackageInfo);
                var instructor = !IsObserver ? Instructor.GetInfo() : default;
                var videographer = package.OutsideCamera.HasAny() && !IsObserver ? Videographer.GetInfo() : default;
                // The existing jump link is carried over unchanged, so editing never relinks a
                // jump to a halfsheet or order.
                return new TandemJumpInfo(jumpID, student, instructor, videographer, Entry?.TandemJumpLink, Altitude.Value, Level.Value, package, WithExtraSlot.Value, RideDown.Value);
            }

            /// <summary>
            /// Returns one clock-in command for the instructor and one for the videographer; the
            /// videographer slot uses the default ID when no outside camera is selected.
            /// </summary>
            protected override IEnumerable<ICommand> GetAttendanceCommands()
            {
                if (IsObserver)
                    return [];

                var commands = Tools.Yield(GetClockInCommand(Instructor.PersonID.Value));
                var videographer = PackageSelection.GetNewInfo(null).OutsideCamera.HasAny() ? Videographer.PersonID.Value : default;
                return commands.Append(GetClockInCommand(videographer));
            }

            /// <summary>
            /// Only jumps linked to a webshop order whose item is a tandem ticket produce a
            /// command; otherwise returns null. The ticket's tandem info is rebuilt from the form,
            /// and the price is recalculated.
            /// </summary>
            protected override ICommand? GetAdditionalCommand()
            {
                var orderLink = GetOrderLink(Entry);
                if (orderLink == null)
                    return null;

                var tandemInfo = new TandemInfo(PackageSelection.GetNewInfo(OriginalCameraPackageInfo), Altitude.Value, Level.Value, StudentWeight.Value);

                if (Projection<BC.Billing.Order.OrderProjection>.Instance[orderLink.OrderItemID] is not OrderItemEntry orderItemEntry || orderItemEntry.OrderItem is not TandemTicketOrderItem tandemTicketOrderItem)
                    return null;
                // Existing price modifiers are kept only when the value info is modifiable;
                // otherwise repricing starts with none.
                var alterations = Array.Empty<AlterationItem>();
                if (tandemTicketOrderItem.ValueInfo is ModifyableValueInfo mvi)
                    alterations = mvi.Modifiers;
                var valueInfo = PriceHelperBC.GetValueInfo(tandemTicketOrderItem.ProductID, tandemInfo, alterations, orderLink.OrderItemID, false);
                // The copy replaces only the value and tandem info, keeping every other property
                // of the ticket.
                var newTandemTicketOrderItem = tandemTicketOrderItem with { ValueInfo = valueInfo, TandemInfo = tandemInfo };

                // The item change comes before the invoice request inside one batch, so the
                // invoice follows the repriced item.
                return new BatchCommand([new BC.Billing.Order.Command.RequestOrderItemChange(orderItemEntry.OrderID, newTandemTicketOrderItem), new BC.Billing.Order.Command.RequestInvoice(orderItemEntry.OrderID)]);
            }
        }
    }
}
