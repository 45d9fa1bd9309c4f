/*
 * Edits the modifications attached to an order item. Entries are looked up in
 * ModificationProjection by the IDs of the given alterations and wrapped in per-entry forms held
 * in a FormList. They are shown grouped by their info group, each with a remove button. A
 * toggleable dropdown lists the projection entries that are not yet added and not disabled,
 * filtered further by discount and applicability rules; clicking one adds it and collapses the
 * dropdown. GetAlterations turns the current list back into alteration items.
 */
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using static ACL.MUI.Tools;
using ACL.NUI;
using ACL.Sys;
using ACL.UI.React;
using BC.Billing.Modification;
using BC.Billing.Order;

namespace MainApp.Webshop.Controller.Backend.Orchestrator {
    public class ModificationForm : Form {
        /// <summary>
        /// Wraps one projection entry. Render draws its title and price next to an icon button that
        /// calls the removal callback supplied by the parent.
        /// </summary>
        private class ModificationEntryForm(ModificationEntry entry) : Form<ModificationEntry>(entry) {
            public VNode Render(Action removeItem) => DOM.Row(DOM.Row(BasicStyles.CardChild & Styles.ItemsBaseline & Styles.WFull & Styles.PX1,
                    DOM.Text(entry.Info.Title, Styles.MRAuto),
                    RenderHelper.RenderModificationPrice(entry)),
                DOM.IconButton(default, removeItem)
            );
            public AlterationItem GetAlterationItem() => entry.GetAlterationItem();
        }
        
        private readonly FormList<ModificationEntryForm> Modifications;
        /// <summary>
        /// Forwards subscriptions to the FormList's Changed event, so listeners hear about list
        /// changes without this form raising anything itself.
        /// </summary>
        public event EventHandler Changed { add => Modifications.Changed += value; remove => Modifications.Changed -= value; }
        private bool IsExpanded;

        /// <summary>
        /// Set only by the second constructor. While it is null, the dropdown skips the per-item
        /// applicability filter.
        /// </summary>
        private Func<OrderItem> GetOrderItem;

        public ModificationForm(AlterationItem[] alterations) : base(false) {
            // The factory maps alteration IDs to projection entries and drops IDs that have no
            // entry, so unknown modifications are left out.
            Modifications = new FormList<ModificationEntryForm>(() => alterations
                .Select(a => Projection<ModificationProjection>.Instance[a.ModificationID]).WhereNotNull()
                .Select(entry => new ModificationEntryForm(entry)));
            
            RegisterForms(Modifications);
        }

        /// <summary>
        /// Starts with an empty list; entries then arrive through the dropdown or through
        /// SetNewValueInfo.
        /// </summary>
        public ModificationForm(Func<OrderItem> getOrderItem) : this(Array.Empty<AlterationItem>()) {
            GetOrderItem = getOrderItem;
        }

        /// <summary>
        /// Clears the list and collapses the dropdown before rebuilding from the given items. As in
        /// the constructor, IDs without a projection entry are skipped.
        /// </summary>
        public void SetNewValueInfo(AlterationItem[] alterationItems) {
            IsExpanded = false;
            Modifications.Clear();
            
            foreach (var alteration in alterationItems) {
                var modificationEntry = Projection<ModificationProjection>.Instance[alteration.ModificationID];
                if (modificationEntry != null)
                    Modifications.Add(new(modificationEntry));
            }
        }

        public VNode Render() {
            // Groups are formed from the current list on each render, so adding or removing an
            // entry moves it between headings right away.
            return DOM.Col(RenderDropdown(),
                DOM.Col(Styles.BgBlue100 & Styles.Rounded & Styles.MX2 & Styles.PX2 & Styles.ShadowMd, 
                    DOM.Fragment(Modifications.GroupBy(g => g.Entry.Info.Group).Select(group => 
                        DOM.Col(
                            DOM.H4(group.Key), 
                            DOM.Fragment(group.Select(form => form.Render(() => Modifications.Remove(form)))))))));
        }

        private VNode RenderDropdown() {
            string iconString = IsExpanded ? "fas fa-chevron-down" : "fas fa-chevron-left";
            
            // Once any discount is in the list, only FeeModificationInfo entries stay on offer.
            // With no discount present, every enabled entry type can be offered.
            bool showDiscounts = !Modifications.Any(m => m.Entry.Info is DiscountModificationInfo);
            
            var modificationEntries = Modifications.Select(m => m.Entry);
            // Except drops entries already in the list, so a modification is not offered twice.
            var availableModificationGroups = Projection<ModificationProjection>.Instance.Except(modificationEntries)
                .Where(entry => 
                    (showDiscounts || entry.Info is FeeModificationInfo) && // Don't show discounts if a discount is already added
                    !entry.IsDisabled
                ).ConditionalWhere(GetOrderItem != null, entry => {
                    // Evaluated again for each entry. A null order item lets every entry pass this
                    // filter.
                    var orderItem = GetOrderItem?.Invoke();
                    return orderItem == null || 
                           entry.Info.Modifyable.IsModifiable(orderItem) && entry.Info.IsValid(Time.Today);
                }).GroupBy(entry => entry.Info.Group);
            return DOM.Col(Styles.Relative & Styles.MB1,
                DOM.Row(
                    Styles.ItemsBaseline & 
                    Styles.BgPrimary & Styles.TextWhite & 
                    Styles.Rounded & Styles.WFit & 
                    Styles.MT2 & Styles.ML2 & Styles
                    .PX2 & Styles.PY1 & Styles.CursorPointer,
                    () => IsExpanded = !IsExpanded, 
                    DOM.Text(InternationalString.T("Add modification", "Modifikation hinzufügen"), Styles.TextLg & Styles.FontBold), 
                    DOM.Icon(iconString, null, Styles.W5)),
                !IsExpanded ? null :
                DOM.ScrollContainer(null, DOM.Col(Styles.BgBlue100 & Styles.MX2 & Styles.Absolute & 
                                                  Styles.Top1 & Styles.Right0 & Styles.Left0 & Styles.Rounded &
                                                  Styles.MaxH80 & Styles.HFit & Styles.OverflowYAuto & Styles.ShadowLg,
                    DOM.Fragment(availableModificationGroups.Select(group => 
                        DOM.Col(Styles.P2, 
                            DOM.H4(group.Key), 
                            DOM.Fragment(group.Select(entry =>
                                DOM.Row(BasicStyles.SelectableCardChild & Styles.ItemsBaseline & Styles.WFull,
                                () => {
                                        // Adding an entry also collapses the dropdown. The next
                                        // render rebuilds the offer list without the entry that
                                        // was just added.
                                        Modifications.Add(new (entry));
                                        IsExpanded = false;
                                    },
                                    DOM.Text(entry.Info.Title, Styles.MRAuto),
                                    RenderHelper.RenderModificationPrice(entry)
                                )
                            ))
                        ))
                    )
                ).WithCustomStyle("z-index: 100"), null).WithStyle(Styles.Relative)
            );
        }

        /// <summary>
        /// Order follows the current list, including any adds and removals made in the form.
        /// </summary>
        public AlterationItem[] GetAlterations() => Modifications.Select(m => m.GetAlterationItem()).ToArray();
    }
}
