using BC;
using BC.Manifest.HalfSheet;
using ACL.MUI;
using static ACL.MUI.DOM;
using ACL.UI.React;
using static ACL.NUI.Styles;

namespace MainApp.Manifest.Controller.Backend.HalfSheetView;

// The part of HalfSheetController<TForm> that renders one group of the open half-sheets, under its number.
abstract partial class HalfSheetController<TForm>
{
    /// <summary>
    /// One card per group, headed by its number, listing only the group's unmanifested entries.
    /// </summary>
    private VNode RenderHalfSheetGroup(HalfSheetGroupEntry group)
    {
        return Col(BasicStyles.CardChild & MB2,
            Text($"{Tr.GroupNoun} {group.GroupNumber}", BasicStyles.FontBold),
            Fragment(group.UnmanifestedEntries.Select(RenderHalfSheet)));
    }
}
