/*
 * Lists all tags as cards and lets the user create, edit, enable or disable them. At most one
 * TagForm is open at a time, held in CurrentForm. The Add button opens a form on an empty entry,
 * and clicking a card opens a form for that tag. Each form gets a callback that clears CurrentForm
 * once its command has been issued.
 */
using ACL.ES;
using BC.Tag;
using BC.Tag.Command;
using ACL.MUI.Form;
using ACL.MUI;
using ACL.UI.React;
using static ACL.MUI.DOM;
namespace MainApp.Webshop.Controller.Backend;

public class TagController
{
    private TagForm? CurrentForm;

    public VNode RenderHeader()
    {
        // A new entry keeps the default TagID, which Apply later uses to tell creation apart from
        // an edit.
        return Button(BC.Webshop.Translation.Add, ButtonType.Normal, () => CurrentForm = new TagForm(new TagEntry(default, new TagInfo(null, null)), () => CurrentForm = null));
    }

    public VNode Render()
    {
        return Row(NUI.Styles.MT2, ScrollContainer(content: Col(NUI.Styles.WFit & NUI.Styles.ML4 & NUI.Styles.GapY1, Fragment(Projection<TagProjection>.Instance.Select(RenderTagEntry)))), CurrentForm?.Render());
    }

    private VNode RenderTagEntry(TagEntry entry)
    {
        var action = entry.IsDisabled ? T.Enable : T.Disable;
        var info   = entry.Info;
        return Row(BasicStyles.SelectableCardChild & NUI.Styles.M0 & NUI.Styles.ItemsCenter & NUI.Styles.WFull, () => CurrentForm = new TagForm(entry, () => CurrentForm = null),
                   Text(info.Name, Styles.Text & NUI.Styles.WFit & NUI.Styles.MRAuto),
                   Div(Styles.EmptyCircle).WithCustomStyle("background-color: " + info.Color + ";"),
                   Button(action, ButtonType.Mini, () => new CommandAction(entry.IsDisabled ? new EnableTag(entry.TagID) : new DisableTag(entry.TagID), null, null)));
    }

    private class TagForm(TagEntry entry, Action closeForm) : Form<TagEntry>(entry)
    {
        private readonly EditField<string> Name = new(() => entry.Info.Name, s => s, ErroneousState.NoWhiteSpaceString);
        private readonly ColorEditField    Color = new(() => entry.Info.Color);

        public VNode Render()
        {
            return Div(BasicStyles.CardChild & NUI.Styles.P2 & NUI.Styles.ML2 & NUI.Styles.HFit, Name.Render(BC.Webshop.Translation.Name), Color.Render(BC.Webshop.Translation.Color),
                       Button(BC.Webshop.Translation.Apply, ButtonType.Normal, Apply, HasChanged));
        }

        private TagInfo GetCurrentTagInfo() => new TagInfo(Name.Value, Color.Value);

        private CommandAction? Apply()
        {
            // Returning null issues no command, so Apply does nothing while there are errors or no
            // changes.
            if (HasErrors || !HasChanged) return null;

            // A default ID means the tag does not exist yet, so a fresh aggregate ID is created
            // and OpenTag is sent instead of ChangeTag.
            if (Entry.TagID == default)
            {
                var tagId = AggregateID<Tag>.Create();
                return new CommandAction(new OpenTag(tagId, GetCurrentTagInfo()), null, closeForm);
            }
            return new CommandAction(new ChangeTag(Entry.TagID, GetCurrentTagInfo()), null, closeForm);
        }
    }
}
