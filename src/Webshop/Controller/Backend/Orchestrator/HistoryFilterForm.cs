/*
 * A form holding a fixed title and a validity predicate, both set once in the constructor, plus an
 * IsActive flag that callers can toggle.
 */
using ACL.MUI.Form;
using static ACL.MUI.Tools;
using ACL.MUI.Components;
using ACL.Sys;
using ACL.UI.React;

namespace MainApp.Webshop.Controller.Backend.Orchestrator {
    public class HistoryFilterForm : Form {
        public HistoryFilterForm(InternationalString title, Func<object, bool> isValid) : base(false) {
            Title = title;
            IsValid = isValid;
        }

        public bool IsActive { get; set; }

        public InternationalString Title { get; }
        public Func<object, bool> IsValid { get; }
    }
}
