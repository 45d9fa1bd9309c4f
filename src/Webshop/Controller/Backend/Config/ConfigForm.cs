/*
 * Base for backend config editors that track unsaved edits, show Apply and Cancel buttons, and
 * submit a SetConfig command built from the edited info. Before a config change lands, the form
 * notes whether it is unedited, and only then resets and refreshes once the change completes.
 */
using System;
using System.Linq;
using ACL.MUI.Form;
using BC.Config;
using BC.Config.Command;
using BC.Webshop.Config;
using ACL.ES;
using ACL.UI.React;
using static ACL.MUI.DOM;
using ACL.MQ;
using ACL.MUI;

namespace MainApp.Webshop.Controller.Backend.Config
{
	abstract class ConfigForm <TInfo> : Form where TInfo : IConfigInfo {
		public int? ChangeCount {
			get {
				return HasChanged ? NumberOfChanges : (int?) null;
			}
		}
		protected readonly Func<TInfo> GetConfig;

		protected string Error;
		private bool ResetOnConfigModification;

		public ConfigForm(Func<TInfo> getConfig) : base(false) {
			GetConfig = getConfig;
			Projection<ConfigProjection>.Instance.ConfigModificationInProgress += OnConfigModificationInProgress;

			// Wrapped once here so the handler can refresh from whatever thread raises
			// ConfigModified.
			var refreshAction = UIContext.GetThreadSafeAction(UIContext.Refresh);
			Projection<ConfigProjection>.Instance.ConfigModified += () => {
				if (ResetOnConfigModification) {
					Reset();
					refreshAction();
				}
			};
		}

		public abstract VNode Render();

		public VNode RenderButtons() {
			// Error text prefers distinct validation errors over the last command failure.
			return !HasChanged ? null :
			Row(BasicStyles.AlignItemsBaseline,
				Button(T.Apply, ButtonType.Primary, Apply, !HasErrors),
				Button(T.Cancel, ButtonType.Barebone, Reset),
				Text(HasErrors ? String.Join(", ", Errors.Distinct()) : Error, BasicStyles.DangerText));
		}

		protected abstract TInfo GetNewConfig();

		private CommandAction Apply() {
			if (HasErrors)
				return null;
			var info = GetNewConfig();
			// A failed command stores its message for RenderButtons, while success resets the
			// form.
			return new CommandAction(new SetConfig(info), e => Error = e.Message, Reset);
		}

		private void OnConfigModificationInProgress() {
			// Forms with pending edits keep them instead of being overwritten.
			ResetOnConfigModification = !HasChanged;
		}
	}
}
