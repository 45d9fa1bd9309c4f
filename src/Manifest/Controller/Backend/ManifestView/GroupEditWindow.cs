/*
 * Shows the jumpers of one jump group in a load sheet and lets the user click them to pick jumps,
 * then run one command on the picked jumps. The picked set lives in a field and so stays between
 * renders. Each render reads the load sheet again from the projection and splits the group's jumps
 * into an unpicked section and a highlighted picked section. The three command buttons appear only
 * while something is picked, and each one closes the window when its command succeeds.
 */
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.UI.React;
using BC.Manifest.LoadSheet.Command;
using BC.Manifest.Person;
using BC;
using BC.Manifest.LoadSheet;
using LoadSheet = BC.Manifest.LoadSheet.LoadSheet;
using System.Linq;
using static ACL.MUI.DOM;

namespace MainApp.Manifest.Controller.Backend.ManifestView;

class GroupEditWindow(AggregateID<LoadSheet> loadSheetID, AggregateID<JumpGroup> jumpGroupID) : EditWindow
{
   /// <summary>
   /// Stays alive across renders; the Except and Intersect in RenderContent limit what is shown to
   /// jumps that are still in the group.
   /// </summary>
   private readonly HashSet<AggregateID<IJump>> SelectedJumps = [];

   protected override VNode RenderContent()
   {
      var loadSheet = Projection<LoadSheetProjection>.Instance[loadSheetID];
      // If the load sheet is not in the projection, nothing is rendered.
      if (loadSheet == null) return null;

      var jumps = loadSheet[jumpGroupID];

      // Splitting by jump ID means that all jumpers of one jump always land in the same section.
      var unselected = jumps.Except(SelectedJumps).ToArray();
      var selected = jumps.Intersect(SelectedJumps).ToArray();

      return DOM.Div(ManifestStyles.GroupEdit,
         unselected.Length == 0 ? null : DOM.Div(BasicStyles.Section, Names(unselected)),
         selected.Length == 0 ? null : DOM.Div(BasicStyles.Section, DOM.Div(MarkerStyles.Selected, Names(selected))),
         DOM.Row(
            !SelectedJumps.Any() ? null : DOM.Row(
               DOM.Button(Tr.NewGroup, ButtonType.Confirm, () => new CommandAction(new GroupJumps(loadSheetID, SelectedJumps.ToArray(), false), onSuccess: CloseWindow)),
               DOM.Button(Tr.RemoveFromGroup, ButtonType.Delete, () => new CommandAction(new RemoveJumpsFromGroup(loadSheetID, SelectedJumps.ToArray()), onSuccess: CloseWindow)),
               DeletionConfirmationComponent.Use(_ => new BatchCommand(
                  new RemoveJumpsFromGroup(loadSheetID, SelectedJumps.ToArray()), new RemoveJumps(loadSheet.LoadSheetID, SelectedJumps.ToArray())), Tr.RemoveFromLoad, CloseWindow)
            ),
            DOM.Button(ACL.MUI.T.Cancel, ButtonType.Neutral, CloseWindow)
         )
      );

      // Each jump becomes one slot per jumper, so a jump with two jumpers shows two slots, and
      // clicking either one moves both, because the toggle works on the jump ID.
      IEnumerable<VNode> Names(IEnumerable<AggregateID<IJump>> jumpIDs) => jumpIDs.SelectMany(jid => loadSheet.GetJumpersOfJump(jid).Select(j => Jumper.RenderJumperSlot(j).WithOnClick(() =>
         ToggleJump(j.Jump.JumpID))));

      // Add returns false when the ID is already in the set, so a second click on any slot of that
      // jump takes it out again.
      void ToggleJump(AggregateID<IJump> jumpID) { if (!SelectedJumps.Add(jumpID)) SelectedJumps.Remove(jumpID); }
   }
}
