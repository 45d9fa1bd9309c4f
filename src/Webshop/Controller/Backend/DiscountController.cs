/*
 * Adapts the billing modification controller to the webshop by mapping restriction objects to edit
 * forms, taking picker languages from the general config and rendering rows of labels that switch
 * the current restriction form. Clicking a label builds a new form from the current restriction
 * and passes it to the caller's setCurrentForm callback. Two webshop-specific forms are added. The
 * discount-type form keeps its selection as a list of fields toggled by clicking type labels. The
 * fee weight form edits a single weight limit. Both produce a fresh restriction object through
 * GetModifiable.
 */
using System.Linq;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.React;
using BC.Webshop;
using BC.Webshop.Client;
using BC.Billing.Modification;
using BC.Webshop.Config;
using static ACL.Sys.Local;
using ACL.MUI.Components;
using ACL.Units;
using ACL.MQ;
using MainApp.Billing.Controller;
using MainApp.Billing.Style;

namespace MainApp.Webshop.Controller.Backend
{
    public class DiscountController : MainApp.Billing.Controller.ModificationController
    {
        /// <summary>
        /// Known restriction types get their own forms first, a null restriction gives a null form,
        /// and every other type falls through to the base factory.
        /// </summary>
        protected override MainApp.Billing.Controller.ModificationController.IModificationRestrictionForm FormFactory(IModificationRestriction restriction) => restriction switch
        {
            DiscountTypeRestriction discountTypeRestriction => new DiscountTypeRestrictionForm(discountTypeRestriction),
            FeeWeightRestriction feeWeightRestriction => new FeeWeightRestrictionForm(feeWeightRestriction),
            null => null!,
            _ => base.FormFactory(restriction)
        };

        protected override IEnumerable<Languages> LanguagePickerLanguages => Projection<ConfigProjection>.Instance.GeneralConfig.LanguagePickerLanguages;

        /// <summary>
        /// Each label is marked Selected when the current form is of its type. A click creates a
        /// new form of that type from the given restriction and passes it to setCurrentForm.
        /// </summary>
        protected override VNode DiscountRestrictionFormSelection(MainApp.Billing.Controller.ModificationController.IModificationRestrictionForm form, IModificationRestriction modificationRestriction, Action<MainApp.Billing.Controller.ModificationController.IModificationRestrictionForm> setCurrentForm)
        {
            var evtaro = Application.Instance.Customer == Customers.AlvaTro;

            return DOM.Row(
                DOM.Text(Translation.Type, DiscountStyles.EvtaroPackage & (form is DiscountTypeRestrictionForm ? MarkerStyles.Selected : null), () => setCurrentForm(new DiscountTypeRestrictionForm(modificationRestriction))),
                DOM.Text(Translation.Products, DiscountStyles.EvtaroPackage & (form is ModificationController.DiscountProductRestrictionForm ? MarkerStyles.Selected : null), () => setCurrentForm(new ModificationController.DiscountProductRestrictionForm(modificationRestriction))),
                DOM.Text(Translation.ProductCatalogs, DiscountStyles.EvtaroPackage & (form is ModificationController.DiscountProductCatalogRestrictionForm ? MarkerStyles.Selected : null), () => setCurrentForm(new ModificationController.DiscountProductCatalogRestrictionForm(modificationRestriction))),
                DOM.Text(Translation.Everything, DiscountStyles.EvtaroPackage & (form is ModificationController.DiscountEverythingForm ? MarkerStyles.Selected : null), () => setCurrentForm(new ModificationController.DiscountEverythingForm(modificationRestriction)))
             );
        }

        /// <summary>
        /// Fee restrictions offer two choices: no restriction ("Everything") or a weight limit.
        /// </summary>
        protected override VNode FeeRestrictionFormSelection(MainApp.Billing.Controller.ModificationController.IModificationRestrictionForm form, IModificationRestriction feeRestriction, Action<MainApp.Billing.Controller.ModificationController.IModificationRestrictionForm> setCurrentForm)
        {
            return DOM.Row(
                DOM.Text(Translation.Everything, DiscountStyles.EvtaroPackage & (form is ModificationController.FeeWithoutRestrictionForm ? MarkerStyles.Selected : null), () => setCurrentForm(new ModificationController.FeeWithoutRestrictionForm(feeRestriction))),
                DOM.Text(Translation.Weight, DiscountStyles.EvtaroPackage & (form is FeeWeightRestrictionForm ? MarkerStyles.Selected : null), () => setCurrentForm(new FeeWeightRestrictionForm(feeRestriction)))
            );
        }

        private class DiscountTypeRestrictionForm : ModificationController.DiscountRestrictionBaseForm<DiscountTypeRestriction>
        {
            /// <summary>
            /// Holds one field per selected discount type, so the list's contents are the selection
            /// itself.
            /// </summary>
            readonly EditFieldList<EditField<DiscountType>> Types;

            /// <summary>
            /// Valid only when at least one discount type is selected.
            /// </summary>
            public override bool IsValid() => Types.Items.Any();

            /// <summary>
            /// The `as` cast yields null for any other restriction type, so Entry may be null in
            /// this form.
            /// </summary>
            public DiscountTypeRestrictionForm(IModificationRestriction entry) : base(entry as DiscountTypeRestriction)
            {
                // The initial items wrap each of the entry's ValidCouponTypes in its own field.
                // When Entry is null, the initializer returns null instead of a sequence.
                Types = new(() => Entry?.ValidCouponTypes.Select(c => new EditField<DiscountType>(() => c)));
                RegisterForms(Types);
            }

            /// <summary>
            /// Builds a new restriction from the current field values, not from Entry.
            /// </summary>
            public override IModificationRestriction GetModifiable() => new DiscountTypeRestriction(Types.Select(t => t.Value).ToArray());

            public override VNode Render() => RenderTypes();

            VNode RenderTypes()
            {
                // Only Tandem, Tunnel and Course are offered as clickable labels.
                return DOM.Row(DiscountStyles.CheckboxRow,
                    RenderType(DiscountType.Tandem),
                    RenderType(DiscountType.Tunnel),
                    RenderType(DiscountType.Course)
                );

                VNode RenderType(DiscountType couponType)
                {
                    // Any type outside the three listed gets a null label.
                    var label = couponType switch
                    {
                        DiscountType.Tandem => Translation.Tandem,
                        DiscountType.Tunnel => Translation.Tunnel,
                        DiscountType.Course => Translation.Course,
                        _ => null
                    };

                    var onClick = new Action(() => toggle(couponType));

                    // A label is shown as selected when any field in the list currently holds its
                    // type.
                    var marker = Types.Any(i => i.Value == couponType) ? MarkerStyles.Selected : null;

                    return DOM.Text(label, DiscountStyles.EvtaroPackage & marker, onClick);
                }

                // Clicking a selected type removes its field, and clicking an unselected one adds
                // a field. For example, with {Tandem}, clicking Tunnel gives {Tandem, Tunnel}, and
                // then clicking Tandem gives {Tunnel}.
                void toggle(DiscountType type)
                {
                    // FirstOrDefault removes only the first matching field, so a duplicated type
                    // needs one click per copy.
                    var item = Types.Items.FirstOrDefault(i => i.Value == type);
                    if (item == null) Types.Add(new EditField<DiscountType>(() => type));
                    else Types.Remove(item);
                }
            }

            public override string GetTitle() => Translation.Products;
        }

        private class FeeWeightRestrictionForm : ModificationController.DiscountRestrictionBaseForm<FeeWeightRestriction>
        {
            readonly WeightEditField WeightLimit;

            public FeeWeightRestrictionForm(IModificationRestriction entry) : base(entry as FeeWeightRestriction)
            {
                // Repeats the base constructor's cast so the initializer lambda below can read the
                // original limit.
                var feeWeightRestriction = entry as FeeWeightRestriction;
                var defaultUnit = Projection<ConfigProjection>.Instance.GeneralConfig.DefaultWeightUnit;
                // The initial value is the existing limit, or 0 in the configured default unit
                // when no FeeWeightRestriction was passed. The last argument validates the numeric
                // part through ErroneousState.NoLower1Number.
                WeightLimit = new(() => feeWeightRestriction?.WeightLimit ?? new(0, defaultUnit), defaultUnit, w => ErroneousState.NoLower1Number(w.Value));
            }

            /// <summary>
            /// Requires a positive number, so a new form starting at 0 stays invalid until a limit
            /// is entered.
            /// </summary>
            public override bool IsValid() => WeightLimit.Value.Value > 0;

            /// <summary>
            /// The resulting restriction takes the field's current value, including its unit.
            /// </summary>
            public override IModificationRestriction GetModifiable() => new FeeWeightRestriction(WeightLimit.Value);

            public override string GetTitle() => Translation.OverweightFee;

            public override VNode Render() => WeightLimit.RenderWithoutUnit(Translation.WeightLimit);
        }
    }
}
