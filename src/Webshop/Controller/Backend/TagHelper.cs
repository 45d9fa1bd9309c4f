/*
 * Renders the tag markers of one order as an extension on its ID. Every enabled tag is shown as an
 * icon: tags used by the order are fully colored and unused ones are faded. Clicking a marker
 * sends ToggleOrderTag. In used-only mode clicks produce no command and unused tags get the hidden
 * style.
 */
using BC.Billing.Order;
using BC.Tag;
using BC.Tag.Command;
using MainApp.Webshop.Controller.Backend.Orchestrator;
using ACL.ES;
using ACL.MUI;
using ACL.UI.React;
using static ACL.MUI.DOM;

namespace MainApp.Webshop.Controller.Backend;

public static class TagHelper
{
    private static VNode? RenderTag(TagEntry tag, AggregateID<Order> orderID, bool isUsed, bool renderUsedTagsOnly)
    {
        var notInteractableStyle = renderUsedTagsOnly ? MarkerStyles.NotInteractable : null;
        var hiddenTagStyle       = !isUsed && renderUsedTagsOnly ? Styles.HiddenMarker : null;
        // The two hex digits are appended to the color value as an alpha channel, fading unused
        // tags.
        var notUsedTagOpacityHex = isUsed ? "" : "3d";
        return Div(Styles.Tag & notInteractableStyle & hiddenTagStyle, ()=> renderUsedTagsOnly ? null : new CommandAction(new ToggleOrderTag(tag.TagID, orderID), null, null),
                   Icon("fas fa-tag", iconClasses: Styles.TagIcon).WithCustomStyle("color: " + tag.Info.Color + notUsedTagOpacityHex)).WithTooltip(tag.Info.Name);
    }

    public static VNode? RenderTagSelection(this AggregateID<Order> orderID, bool renderUsedTagsOnly)
    {
        // An order unknown to the order projection renders nothing.
        if (Projection<OrderProjection>.Instance[orderID] == null) return null;

        // An order with no tag list is treated as having no tags, so every enabled tag is shown as
        // unused.
        var usedTags = Projection<TagProjection>.Instance[orderID] ?? [];
        return Row(Styles.TagRow, Projection<TagProjection>.Instance.EnabledTags.Select(t => RenderTag(t, orderID, usedTags.Contains(t), renderUsedTagsOnly)));
    }
}
