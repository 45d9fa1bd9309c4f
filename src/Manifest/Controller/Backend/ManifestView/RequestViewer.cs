/*
 * Shows a read-only window for one jump request: its time, comment and each requested jump, drawn
 * by the frontend request renderer, plus a close button.
 */
namespace MainApp.Manifest.Controller.Backend.ManifestView;

using BC.Manifest.LoadSheet;
using ACL.ES;
using ACL.MUI;
using ACL.UI.React;
using MainApp.Manifest.Controller.Frontend;
using static ACL.MUI.DOM;

internal class RequestViewer(BC.Manifest.JumpRequest.JumpRequestProjection.JumpRequestEntry entry) : EditWindow
{
    protected override VNode RenderContent()
    {
        return Div(
            Text(entry.Timestamp.Time.ToShortTimeString()),
            Text(entry.Request.Comment),
            Fragment(entry.Request.Jumps.Select(JumpRequestController.RenderJump)),
            Button(T.Close, ButtonType.Cancel, CloseWindow)
        );
    }
}
