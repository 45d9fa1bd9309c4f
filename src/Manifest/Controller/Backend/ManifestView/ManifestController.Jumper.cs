/*
 * Draws one load-sheet slot in the manifest view. The slot is either an empty placeholder or a
 * jumper row with a type icon, an altitude or group number, a name, and a warning icon. Render
 * works out from the controller state whether the slot is selected or in a selected group, then
 * hands off to RenderEmptySlot or RenderOccupiedSlot. RenderOccupiedSlot picks the warning level
 * and the click handlers and passes them to RenderJumperSlot, which calls TryGetHighlightColor to
 * tint the names of unpaid or unlinked jumps. When a slot has no click of its own and nothing is
 * selected, a click opens an edit window built by MakeEditWindow.
 */
using ACL.ES;
using ACL.MUI;
using ACL.UI.React;
using BC;
using BC.Manifest.Config;
using BC.Manifest.LoadSheet;
using static BC.Manifest.Person.PersonProjection;
using BC.Manifest.Ticket;
using BC.Person;
using MainApp.Manifest.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using static ACL.MUI.DOM;
using TT = MainApp.Manifest.TranslationExtensions.JumperTypeTranslation;

namespace MainApp.Manifest.Controller.Backend.ManifestView
{
    internal static class Jumper
    {
        /// <summary>
        /// Jumper types that get the red unpaid tint when ticket data shows an unpaid usage of
        /// their jump. Tandem customers are handled separately before this list is checked, and any
        /// other type is never tinted.
        /// </summary>
        private static readonly JumperType[] PayingJumperTypes = new[]
        {
            JumperType.JumperLicense,
            JumperType.JumperReservation,
            JumperType.DoubleTicket,
            JumperType.Service,
        };
        /// <summary>
        /// surroundingPersons holds person IDs that raise the Attention level when this slot's
        /// person is one of them.
        /// </summary>
        public static VNode Render(ManifestControllerState state, JumperWrapper jumperWrapper, bool isMoveTarget, AggregateID<Person>[] surroundingPersons)
        {
            var jumper = jumperWrapper.Jumper;
            // Ungrouped jumpers have a default group ID, and that case is excluded. Without it,
            // every ungrouped jumper would match every other ungrouped jumper as one group.
            bool isGroupSelected = jumper != null
                && state.SelectedJumpers is ManifestControllerState.JumpSelection js
                && js.SelectedItems.Any(j => j.Jumper.Jump.JumpID == jumper.Jump.JumpID
                    || (j.Jumper.JumpGroupID != default && j.Jumper.JumpGroupID == jumper.JumpGroupID));

            var isSelected = false;

            // The slot counts as selected when the open jump editor targets this jump, or this
            // load sheet and slot position. The second case covers an empty slot being edited,
            // where id is null.
            if (state.EditWindow is JumpEditWindow jumpEditWindow)
            {
                var id = jumper?.Jump.JumpID;
                isSelected = jumpEditWindow.JumpID == id
                    || (jumpEditWindow.LoadSheetID == jumperWrapper.LoadSheet.LoadSheetID
                        && jumpEditWindow.Slot == jumperWrapper.Slot);
            }

            VNode vnode = jumper is null
                ? RenderEmptySlot(state, jumperWrapper, isSelected, isMoveTarget)
                : RenderOccupiedSlot(state, jumperWrapper, isSelected, isGroupSelected, surroundingPersons);

            // The default click opens an editor only if the renderer set no click, the slot is not
            // already being edited, and no jumpers are selected. While a selection exists, clicks
            // are kept for toggling and moving.
            if (vnode.OnClick is null && !isSelected && (state.SelectedJumpers?.Count ?? 0) == 0)
                vnode.OnClick = state.SetEditWindow(() => MakeEditWindow(state, jumperWrapper));

            return vnode;
        }
        private static VNode RenderEmptySlot(ManifestControllerState state, JumperWrapper jumperWrapper, bool isSelected, bool isMoveTarget)
        {
            // An empty slot shows "+" in the type column, highlighted when it is a move target,
            // and "?" in the altitude column.
            VNode vnode = Row(
                ManifestStyles.LoadSheetRow & (isSelected ? MarkerStyles.Selected : null),
                ManifestController.RenderJumperIcon(null, "+").WithStyle(isMoveTarget ? ManifestStyles.SelectedAddIcon : null),
                ManifestController.RenderJumperIcon(null, "?"),
                ManifestController.RenderPerson(null));

            // If the selection offers a move command for this slot, it is attached as the row's
            // extended click.
            var moveCommand = isMoveTarget ? state.SelectedJumpers?.GetMoveCommand(jumperWrapper) : null;
            if (moveCommand != null)
                vnode = vnode.WithExtendedClick(moveCommand);

            return vnode;
        }
        private static VNode RenderOccupiedSlot(ManifestControllerState state, JumperWrapper jumperWrapper, bool isSelected, bool isGroupSelected, AggregateID<Person>[] surroundingPersons)
        {
            var jumper = jumperWrapper.Jumper;
            // Render only calls this for a non-null jumper, so this branch just logs the error and
            // returns an empty div.
            if (jumper is null)
                return BC.Log.Error("jumper should never be null here", Div());

            // The levels are set in order, and later checks can overwrite earlier ones. A
            // surrounding person gives Attention, and a flagged person gives Danger. Otherwise an
            // overweight AFF jumper gives Danger, or flying twice gives ExtremeDanger. A flagged
            // person on the load twice therefore shows Danger, not ExtremeDanger.
            AttentionType attention = AttentionType.None;
            if (jumper.Person is not null && surroundingPersons.Contains(jumper.Person.PersonID))
                attention = AttentionType.Attention;

            if (jumper?.Person is PersonEntry pe && pe.FlagInfo != null)
            {
                attention = AttentionType.Danger;
            }
            else
            {
                // The weight is taken at the load sheet's date. For example, 105 against a limit
                // of 100 gives Danger. If the weight or the configured limit is missing, the check
                // is skipped and the flying-twice check runs instead.
                if ((jumper?.Jump is AffJumpInfo)
                    && jumper.JumperType == JumperType.AffJumper
                    && jumper.Person?.GetWeightAt(jumperWrapper.LoadSheet.Info.Date)?.Weight is { } weight
                    && Projection<ConfigProjection>.Instance.ManifestConfig.JumpEdit.AffJump.WeightLimit is { } weightLimit
                    && weight > weightLimit)
                {
                    attention = AttentionType.Danger;
                }
                else if (Projection<LoadSheetProjection>.Instance.IsPersonFlyingTwice(jumperWrapper.LoadSheet.LoadSheetID, jumper.Person?.PersonID ?? default))
                    attention = AttentionType.ExtremeDanger;
            }

            // move is true when the first selected item sits on a different load sheet; only that
            // first item is compared. In that case the type icon gets no toggle handler.
            var js = state.SelectedJumpers as ManifestControllerState.JumpSelection;
            var move = js != null
                && js.SelectedItems.Any()
                && js.SelectedItems.First().LoadSheet.LoadSheetID != jumperWrapper.LoadSheet.LoadSheetID;
            // Clicking the type icon toggles this jumper in the selection. Clicking the altitude
            // column opens the group editor, but only for jumpers in a jump group. The row is
            // highlighted when a non-empty search matches the person.
            return RenderJumperSlot(jumper, isSelected, isGroupSelected,
                move ? null : state.SetEditWindow(null, () => state.ToggleJumperSelection(jumperWrapper)),
                jumper.JumpGroupID != default ? state.SetEditWindow(() => new GroupEditWindow(jumperWrapper.LoadSheet.LoadSheetID, jumper.JumpGroupID)) : null,
                hasTopConnection: jumperWrapper.HasTopConnection,
                hasBottomConnection: jumperWrapper.HasBottomConnection,
                attention: attention,
                isHighlighted: (jumper.Person is not null && !state.ManifestSearch.IsEmpty && state.ManifestSearch.Matches(jumper.Person)));

        }
        /// <summary>
        /// Attention and Danger use the same exclamation icon and differ only in text style, while
        /// ExtremeDanger uses a triangle.
        /// </summary>
        public enum AttentionType
        {
            None,
            Attention,
            Danger,
            ExtremeDanger
        }
        /// <summary>
        /// Renders a plain row with no selection, click handlers or warnings.
        /// </summary>
        public static VNode RenderJumperSlot(JumperEntry jumper) => RenderJumperSlot(jumper, false, false, null, null);

        /// <summary>
        /// A groupNumber of -1 means show the altitude instead of a group number. A highlightColor
        /// passed in replaces the color lookup.
        /// </summary>
        public static VNode RenderJumperSlot(JumperEntry jumper, bool isSelected, bool isGroupSelected, object jumperTypeIconOnClick, object personIconOnClick, object personNameOnClick = null, bool hasTopConnection = false, bool hasBottomConnection = false, AttentionType attention = AttentionType.None, bool isHighlighted = false, bool rainCheck = false, bool externalCam = false, int groupNumber = -1, string highlightColor = null)
        {
            var person = jumper.Person?.Info;

            // Type
            var jtVNode = ManifestController.RenderJumperIcon(jumper.JumperType, TT.II(jumper), null, jumper.GetPhotoVideoInfo(), hasTopConnection, hasBottomConnection, rainCheck, externalCam);
            jtVNode.OnClick = jumperTypeIconOnClick;

            // Altitude or group number
            var config = Projection<ConfigProjection>.Instance.ManifestConfig;
            // The digit count of the default altitude in the default unit; the shown altitude is
            // trimmed with it.
            int digitAmount = config.GetDefaultAltitudeWithDefaultUnit().Value.GetDigitCount();
            string altitudeOrGroupText = default;
            // For example, group 3 is shown as "03".
            if (groupNumber != -1)
                altitudeOrGroupText = groupNumber.ToString("00");

            if (altitudeOrGroupText is null)
            {
                altitudeOrGroupText = jumper.Jump.JumpAltitude.ConvertUnit(config.DefaultAltitudeUnit).Value.GetTrimmedDigits(digitAmount, 2);
            }

            VNode altitudeOrGroupNode = ManifestController.RenderJumperIcon(default, altitudeOrGroupText);
            altitudeOrGroupNode.OnClick = personIconOnClick;

            // Name
            var nameVNode = ManifestController.RenderPerson(jumper.Person);
            // For team jumps with team names enabled, the person cell becomes the team name. The
            // name goes in every slot, or only in the jump's first slot with empty cells below it,
            // depending on config.
            if (jumper.IsTeamJump && config.DisplayTeamNames)
                nameVNode = ManifestController.WrapPerson(
                    (config.DisplayTeamNamesInAllSlots || jumper.IsFirstInJump) ? Text(jumper.TeamName) : null
                );

            // When a color is passed in, the lookup is skipped because of the short circuit. The
            // out parameter only fills highlightColor when it was null.
            if (highlightColor is not null || TryGetHighlightColor(jumper, out highlightColor))
                nameVNode = nameVNode.WithCustomStyle($"background-color: {highlightColor}; border-radius: 0.3rem;");

            if (personNameOnClick is not null)
                nameVNode = nameVNode.WithOnClick(personNameOnClick);

            // The selected style applies to both direct and group selection, and the highlighted
            // style is added on top.
            var rowStyle = ManifestStyles.LoadSheetRow
                & ((isSelected || isGroupSelected) ? MarkerStyles.Selected : null)
                & (isHighlighted ? MarkerStyles.Highlighted : null);

            return Row(
                rowStyle,
                jtVNode,
                altitudeOrGroupNode,
                nameVNode,
                Div(
                    ManifestStyles.LoadSheetRowIconCol,
                    attention == AttentionType.None ? null : Icon(
                        attention switch
                        {
                            AttentionType.Attention => "fas fa-exclamation",
                            AttentionType.Danger => "fas fa-exclamation",
                            AttentionType.ExtremeDanger => "fas fa-exclamation-triangle",
                            _ => ""
                        }, attention switch
                        {
                            AttentionType.Attention => BasicStyles.AttentionText,
                            AttentionType.Danger => BasicStyles.DangerText,
                            AttentionType.ExtremeDanger => BasicStyles.DangerText,
                            _ => default
                        }, ManifestStyles.JumperAttention),
                    jumper.IsRenting ? Text("R") : null
                )
            );
        }

        /// <summary>
        /// Red is set first as the color for every unpaid path. An unlinked tandem customer is
        /// tinted blue, but only when halfsheets or webshop orders are enabled.
        /// </summary>
        private static bool TryGetHighlightColor(JumperEntry jumper, [NotNullWhen(true)] out string color)
        {
            color = "#cc644e"; // red
            if (jumper.JumperType == JumperType.TandemCustomer && jumper.Jump is TandemJumpInfo tj)
            {
                if (tj.TandemJumpLink is null)
                {
                    color = "#79d4ff"; // blue
                    if (Projection<ConfigProjection>.Instance.ProgramConfig.Halfsheet.UseHalfsheets) return true;
                    if (Projection<ConfigProjection>.Instance.ProgramConfig.WebshopManifest.UseWebshopOrders) return true;
                    return false;
                }
                else
                {
                    // A linked tandem without an order link is not tinted. A linked order item
                    // missing from the order projection counts as unpaid, because ?? false is then
                    // negated to true.
                    var orderLink = TandemJumpEdit.GetOrderLink(tj);
                    if (orderLink is null) return false;
                    return !(Projection<BC.Billing.Order.OrderProjection>.Instance[orderLink.OrderItemID]?.IsPaidFully ?? false);
                }
            }
            // Any other type must be a paying type to be checked at all.
            if (!PayingJumperTypes.Contains(jumper.JumperType)) return false;

            // Matches unpaid usages to this jumper by JumpID across the given ticket entries.
            bool HasUnpaidServiceEntry(IEnumerable<TicketProjection.IServiceUserEntry> entityEntries)
                => entityEntries.Any(e => e.UnpaidServiceUsages.OfType<TicketProjection.IJumpEntry>().Any(j => j.Jump.JumpID == jumper.Jump.JumpID));

            if (jumper.Person != null
                && HasUnpaidServiceEntry(Projection<TicketProjection>.Instance.GetPersonEntries(jumper.Person.PersonID)))
                return true;
            // Runs only when the person check found nothing, so an unpaid person entry or an
            // unpaid team entry is each enough on its own.
            if (jumper.Jump is TeamJumpInfo tji
                && HasUnpaidServiceEntry(Projection<TicketProjection>.Instance.GetTeamEntries(tji.TeamID)))
                return true;
            return false;
        }
        /// <summary>
        /// The editor kind comes from the jump's info type, or from state.NewJumpMode when the slot
        /// is empty. An unknown info type is logged and falls back to NewJumpMode. An unknown
        /// JumpType is logged and returns a null window.
        /// </summary>
        private static EditWindow MakeEditWindow(ManifestControllerState state, JumperWrapper jumperWrapper)
        {
            JumpType jumpType = jumperWrapper.Jumper?.Jump is null ? state.NewJumpMode : jumperWrapper.Jumper.Jump switch
            {
                SportJumpInfo _ => JumpType.Sport,
                ObserverInfo _ => JumpType.Observer,
                SpecialtyJumpInfo _ => JumpType.Specialty,
                TandemJumpInfo _ => JumpType.Tandem,
                AffJumpInfo _ => JumpType.Aff,
                TandemInstructorTrainingJumpInfo _ => JumpType.TandemInstructorTraining,
                TeamJumpInfo _ => JumpType.Team,
                _ => BC.Log.Error($"type {jumperWrapper.Jumper?.Jump.GetType().FullName} not implemented", state.NewJumpMode)
            };

            return jumpType switch
            {
                JumpType.Sport => new SportJumpEdit(state.Date, jumperWrapper),
                JumpType.Observer => new ObserverEdit(state.Date, jumperWrapper),
                JumpType.Specialty => new SpecialtyJumpEdit(state.Date, jumperWrapper),
                JumpType.Tandem => new TandemJumpEdit(state.Date, jumperWrapper),
                JumpType.Aff => new AffJumpEdit(state.Date, jumperWrapper),
                JumpType.TandemInstructorTraining => new TandemInstructorTrainingJumpEdit(state.Date, jumperWrapper),
                JumpType.Team => new TeamJumpEdit(state.Date, jumperWrapper),
                _ => BC.Log.Error<EditWindow>($"{jumpType} not implemented", null),
            };
        }
    }
}
