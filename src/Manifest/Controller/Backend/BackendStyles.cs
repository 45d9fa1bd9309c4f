/*
 * Declares shared style handles for the backend screens together with their CSS rules. The static
 * constructor registers the class with the CSS layer, and Rules defines what each field means.
 */
using ACL;
using ACL.CSS;
using ACL.MUI;
using ACL.UI.React;

namespace MainApp.Manifest.Controller.Backend
{
    public class BackendStyles
    {
        public static Style Text;
        public static Style PaddingLeft;
        public static Style TeamDataCard;

        public static Style IdSelectionCaption;

        /// <summary>
        /// Only affects IdSelectionCaption elements that are direct children, aligning their text
        /// to the end.
        /// </summary>
        public static Style InstructorSelectionLabelAlignRight;

        /// <summary>
        /// CaptionPerson and IdSelectionCaption both build on Caption, so changing Caption's
        /// padding, weight or overflow changes them too.
        /// </summary>
        public static Style Caption;
        public static Style CaptionPerson;
    /// <summary>
    /// StpCard is selectable and StpCardEdit is a plain card. Both take StpCardBase's 30rem width,
    /// padding and left margin.
    /// </summary>
    public static Style StpCardBase;
    public static Style StpCard;
    public static Style StpCardEdit;

        static BackendStyles()
        {
            CSS.DOM.RegisterStyles<BackendStyles>();
        }

        public Rule[] Rules => CSS.DOM.RuleSet(
            CSS.DOM.Def(Text, CSS.DOM.MarginLeft("0.5rem"))
          , CSS.DOM.Def(PaddingLeft, CSS.DOM.PaddingLeft("0.5rem"))
          , CSS.DOM.Def(TeamDataCard, BasicStyles.CardChild, BasicStyles.W20C)

          , CSS.DOM.Def(Caption, CSS.DOM.PaddingLeft("0.5rem"), CSS.DOM.FontWeight("500"), CSS.DOM.Overflow("visible"))
          , CSS.DOM.Def(CaptionPerson, Caption, CSS.DOM.FontSize("1.2rem"))
          , CSS.DOM.Def(IdSelectionCaption, BasicStyles.W10C, Caption)

          , CSS.DOM.Def(
                InstructorSelectionLabelAlignRight,
                CSS.DOM.DirectChildDef(
                    IdSelectionCaption, CSS.DOM.TextAlign("end")
                )
            )
            // STP shared card styles
            , CSS.DOM.Def(StpCardBase,
                CSS.DOM.Padding("0.5rem"), CSS.DOM.Width("30rem"), CSS.DOM.MarginLeft("0.5rem"))
            , CSS.DOM.Def(StpCard, BasicStyles.SelectableCardChild, StpCardBase)
            , CSS.DOM.Def(StpCardEdit, BasicStyles.CardChild, StpCardBase)
        );
    }
}
