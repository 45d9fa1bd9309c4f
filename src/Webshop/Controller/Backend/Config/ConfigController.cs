/*
 * Builds the backend configuration screen as a tab strip with one tab for each config area. Each
 * tab is backed by a ConfigForm whose getter reads its section from the ConfigProjection
 * singleton. The tab list is built once, on the first Render, and reused after that. Showing a tab
 * stores that form's RenderButtons in CurrentButtons, so RenderButtons draws the buttons of the
 * tab shown last.
 */
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.Sys;
using ACL.UI.React;
using BC.Config;
using BC.Config.Webshop;
using BC.Webshop;
using BC.Webshop.Config;
using System;
using System.Linq;
using static ACL.MUI.Components.TabComponent;

namespace MainApp.Webshop.Controller.Backend.Config
    {
    internal class ConfigController
        {
        private readonly GeneralConfigForm GeneralConfig;
        private readonly SelfSchedulingConfigForm SelfSchedulingConfig;
        private readonly UiConfigForm UiConfig;
        private readonly UIFrontendConfigForm UiFrontendConfig;
        private readonly EmailConfigForm EmailConfig;
        private readonly FrontEndTextConfigForm FrontEndTextConfig;
        private readonly PaymentConfigForm PaymentConfig;
        private readonly ICalConfigForm ICalConfig;
        private readonly CommentConfigForm CommentConfig;
        private readonly EventConfigForm EventConfig;
        /// <summary>
        /// Lazy, so GetTabs runs only when Render first asks for the tabs, after the constructor
        /// has assigned every form.
        /// </summary>
        private readonly Lazy<TabItem[]> TabItems;

        /// <summary>
        /// Set by a tab's onshow callback. It stays null until some tab has been shown.
        /// </summary>
        private Func<VNode> CurrentButtons;

        public ConfigController()
            {
            // Every getter is a lambda, so each form reads the projection's current section
            // whenever it asks, instead of a copy taken here.
            this.GeneralConfig = new GeneralConfigForm(() => Projection<ConfigProjection>.Instance.GeneralConfig);
            this.SelfSchedulingConfig = new SelfSchedulingConfigForm(() => Projection<ConfigProjection>.Instance.SelfSchedulingConfig);
            this.UiConfig = new UiConfigForm(() => Projection<ConfigProjection>.Instance.UiConfig);
            this.UiFrontendConfig = new UIFrontendConfigForm(() => Projection<ConfigProjection>.Instance.UiFrontendConfig);
            this.EmailConfig = new EmailConfigForm(() => Projection<ConfigProjection>.Instance.EmailConfig);
            this.FrontEndTextConfig = new FrontEndTextConfigForm(() => Projection<ConfigProjection>.Instance.FrontEndTextConfig);
            this.PaymentConfig = new PaymentConfigForm(() => Projection<ConfigProjection>.Instance.PaymentConfig);
            this.ICalConfig = new ICalConfigForm(() => Projection<ConfigProjection>.Instance.ICalConfigInfo);
            this.CommentConfig = new CommentConfigForm(() => Projection<ConfigProjection>.Instance.CommentConfig);
            this.EventConfig = new EventConfigForm(() => Projection<ConfigProjection>.Instance.EventConfig);
            // The method group is stored, not called. GetTabs runs later, through Lazy.Value.
            this.TabItems = new Lazy<TabItem[]>(this.GetTabs);
            }

        private TabItem[] GetTabs()
            {
            // The tabs are displayed in this order. General starts the sequence and is the only
            // tab marked as the default.
            return this.MakeTabItem<GeneralConfigInfo>(Translation.General, this.GeneralConfig, true)
                .Yield()
                .Append(this.MakeTabItem<SelfSchedulingConfigInfo>(Translation.SelfScheduling, this.SelfSchedulingConfig))
                .Append(this.MakeTabItem<UiConfigInfo>("UI-Backend", this.UiConfig))
                .Append(this.MakeTabItem<UIFrontendConfigInfo>("UI-Frontend", this.UiFrontendConfig))
                .Append(this.MakeTabItem<EmailConfigInfo>("Email", this.EmailConfig))
                .Append(this.MakeTabItem<FrontEndTextConfigInfo>(InternationalString.T("Frontend texts", "Frontent-Texte"), this.FrontEndTextConfig))
                .Append(this.MakeTabItem<PaymentConfigInfo>(ACL.MUI.T.Payment, this.PaymentConfig))
                .Append(this.MakeTabItem<ICalConfigInfo>("ICalendar", this.ICalConfig))
                .Append(this.MakeTabItem<CommentConfig>(InternationalString.T("Comments", "Kommentare"), this.CommentConfig))
                .Append(this.MakeTabItem<EventConfigInfo>("Events", this.EventConfig))
                .ToArray();
            }

        /// <summary>
        /// The form's Render and ChangeCount are passed as delegates, so the tab reads the change
        /// count live. The onshow callback switches the toolbar buttons to this form.
        /// </summary>
        private TabItem MakeTabItem<T>(string caption, ConfigForm<T> form, bool isDefault = false)
            where T : IConfigInfo => new(caption, form.Render, () => form.ChangeCount, isDefault: isDefault, onshow: () => this.CurrentButtons = form.RenderButtons);

        public VNode Render() => TabComponent.Use(this, this.TabItems.Value);

        /// <summary>
        /// Returns null until a tab has been shown.
        /// </summary>
        public VNode RenderButtons() => this.CurrentButtons?.Invoke();
        }
    }
