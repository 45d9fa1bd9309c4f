/*
 * Edits the settings for order comments: a switch that allows sending notes to customers, a
 * localizable title and two colors. Each field reads its starting value through the supplied
 * getter. The title and color checks only report errors while the switch is on, and Render hides
 * those fields while it is off. GetNewConfig builds the new CommentConfig from the field values
 * and falls back to CommentConfig.Default for a null title or color.
 */
using ACL.ES;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.Sys;
using ACL.UI.React;
using BC.Webshop;
using BC.Webshop.Config;
using System;
using System.Linq;
using static ACL.MUI.DOM;

namespace MainApp.Webshop.Controller.Backend.Config
    {
    internal class CommentConfigForm : ConfigForm<CommentConfig>
        {
        private readonly BoolEditField AllowedSendingNotesToCustomer;
        private readonly LocalizableStringEditField Title;
        private readonly ColorEditField PrivateCommentColor;
        private readonly ColorEditField CustomerCommentColor;
        private readonly LanguagePicker Language;

        public CommentConfigForm(Func<CommentConfig> getconfig) : base(getconfig)
            {

            // The picker is created first because the Title field takes it as a constructor
            // argument. Its choice of languages comes from the general config in the
            // ConfigProjection singleton.
            this.Language = new LanguagePicker(Projection<ConfigProjection>.Instance.GeneralConfig.LanguagePickerLanguages);

            // Each lambda calls getconfig again instead of holding one config object. This switch
            // is assigned before the validated fields so that GetErroneousState can read it when
            // those fields call back.
            this.AllowedSendingNotesToCustomer = new BoolEditField(() => getconfig().AllowedSendingNotesToCustomer);
            this.Title = new LocalizableStringEditField(() => getconfig().Title, this.Language, this.GetErroneousState);
            this.PrivateCommentColor = new ColorEditField(() => getconfig().PrivateCommentColor, this.GetErroneousState);
            this.CustomerCommentColor = new ColorEditField(() => getconfig().CustomerCommentColor, this.GetErroneousState);

            }

        /// <summary>
        /// Reduces a localizable string to its first non-empty translation. For example, entries ""
        /// and "Note" give "Note". A null value, or one whose entries are all empty, gives null,
        /// and the string overload then judges that.
        /// </summary>
        private ErroneousState GetErroneousState(LocalizableString value) => this.GetErroneousState(value is not null
            ? value.Select(f => f.Value).FirstOrDefault(v => !string.IsNullOrEmpty(v))
            : null);

        private ErroneousState GetErroneousState(string value)
            {
            // While notes to customers are off, the title and colors are not shown, so they are
            // never flagged.
            if (this.AllowedSendingNotesToCustomer.Value == false) return ErroneousState.False;
            return ErroneousState.NoWhiteSpaceString(value);
            }

        public override VNode Render()
            {
            // With the switch off, only the switch itself is rendered, without the surrounding
            // Div.
            if (!this.AllowedSendingNotesToCustomer.Value)
                {
                return this.AllowedSendingNotesToCustomer.Render("Allowed sending notes to customer");
                }

            return Div(this.AllowedSendingNotesToCustomer.Render("Allowed sending notes to customer"),
                this.Language.Render(),
                this.Title.Render(Translation.Title),
                this.PrivateCommentColor.Render("Private comment color"),
                this.CustomerCommentColor.Render("Customer comment color")
                );
            }

        /// <summary>
        /// The switch is taken as it is. A null title or color is replaced by the matching value
        /// from CommentConfig.Default.
        /// </summary>
        protected override CommentConfig GetNewConfig()
            {
            var def = CommentConfig.Default;
            return new CommentConfig(
                this.AllowedSendingNotesToCustomer.Value,
                this.Title.Value ?? def.Title,
                this.PrivateCommentColor.Value ?? def.PrivateCommentColor,
                this.CustomerCommentColor.Value ?? def.CustomerCommentColor
                );
            }
        }
    }
