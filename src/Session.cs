/*
 * Application session that hands rendering, rem sizing and startup to a single RootController
 * created with it. On start, the base startup runs first, then an optional "language" request
 * argument sets the culture, and then the controller runs. Theme and app name are read from the
 * controller only after it has run.
 */
namespace MainApp
{
    using System.Collections.Generic;
    using System.Linq;
    using ACL.NUI;
    using ACL.UI.Manager;
    using ACL.UI.React;
    using ACL.Sys;
    using Controller;

    internal class Session : Session<Session>
    {
        private readonly RootController RootController;
        public BackendController BackendController => RootController.BackendController;

        public Session(SessionStartupInfo info) : base(info)
        {
            RootController = new(this);
        }

        protected override VNode Render()
        {
            return RootController.Render();
        }

        protected override float GetREMPixel()
        {
            // Falls back to the base rem size when the controller returns null for the current
            // rect.
            return RootController.GetRemPixel(this.ResizeInformation.Rect) ?? base.GetREMPixel();
        }

        protected override void OnRunApp()
        {
            base.OnRunApp();

            var langCode = this.StartupInfo.Request.Arguments?["language"];
            if (!string.IsNullOrEmpty(langCode))
            {
                var lang = LanguageInfo.FromCode(langCode, false);
                this.Culture = Local.GetLanguageCulture(lang);
            }

            RootController.RunApp();

            if(RootController.TryGetTheme(out var theme)) this.Theme = theme;
            this.AppName = RootController.AppName;
        }

        protected override IEnumerable<SVGIcon> GetIcons()
        {
            return base.GetIcons().Concat(SVGIcon.GetIconsOf<ACL.NUI.Icons>());
        }
    }
}
