using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.Sys;
using ACL.UI.React;
using BC;
using BC.Billing;
using BC.Billing.Invoice;
using BC.Billing.Modification;
using BC.Billing.Modification.Command;
using BC.Billing.ProductCatalog;
using BC.Package.Package;
using BC.Package.PackageGroup;
using BC.Products;
using BC.Webshop;
using MainApp.Billing.Style;
using MainApp.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using static ACL.MUI.BasicStyles;
using static ACL.MUI.DOM;
using static ACL.MUI.Form.FormExtensions;
using static ACL.NUI.Styles;
using DiscountStyles = MainApp.Billing.Style.DiscountStyles;

namespace MainApp.Billing.Controller;

/// <summary>
/// Manages the modification list and the modification form to create new ones
/// </summary>
public class ModificationController
{
    /// <summary>
    /// The currently active modification form
    /// </summary>
    private ModificationForm? CurrentEdit;


    /// <summary>
    /// Languages that can be picked for modification titles.
    /// </summary>
    protected virtual IEnumerable<Languages>? LanguagePickerLanguages => null;

    /// <summary>
    /// Returns the specific type of <see cref="IModificationRestrictionForm"/>
    /// based on the type of <see cref="IModificationRestriction"/> restriction
    /// </summary>
    /// <param name="restriction"></param>
    /// <returns></returns>
    protected virtual IModificationRestrictionForm? FormFactory(IModificationRestriction restriction)
    {
        // An unhandled restriction type is logged and yields null. Without a restriction form, the
        // apply and cancel buttons are never shown. Subclasses override this method to handle more
        // types.
        return restriction switch
        {
            DiscountProductRestriction restrict =>
                new DiscountProductRestrictionForm(restriction),

            DiscountProductCatalogRestriction restrict =>
                new DiscountProductCatalogRestrictionForm(restriction),

            DiscountEverything restrict =>
                new DiscountEverythingForm(restriction),

            FeeWithoutRestriction restrict =>
                new FeeWithoutRestrictionForm(restriction),

            _ => Log.Error<IModificationRestrictionForm?>($"Type {restriction.GetType()} not handled. Did you forget to override FormFactory?", null),
        };
    }

    /// <summary>
    /// Renders the discount restriction "type" choice
    /// </summary>
    /// <param name="form">the currently active discount type modification</param>
    /// <param name="discountRestriction">the discounts restriction</param>
    /// <param name="setCurrentForm">how to set the current form (when the type is changed by the user)</param>
    /// <returns></returns>
    protected virtual VNode DiscountRestrictionFormSelection(
        IModificationRestrictionForm? form,
        IModificationRestriction discountRestriction,
        Action<IModificationRestrictionForm> setCurrentForm)
    {
        // Each choice builds a new form from the stored restriction. The form constructors cast
        // with "as", so when the stored restriction is of another type the new form has a null
        // Entry and starts empty.
        return Row(
            Text(
                Tr.Products,
                DiscountStyles.EvtaroPackage & (form is DiscountProductRestrictionForm ? MarkerStyles.Selected : null),
                () => setCurrentForm(new DiscountProductRestrictionForm(discountRestriction))
            ),
            Text(
                Tr.ProductCatalogs,
                DiscountStyles.EvtaroPackage & (form is DiscountProductCatalogRestrictionForm ? MarkerStyles.Selected : null),
                () => setCurrentForm(new DiscountProductCatalogRestrictionForm(discountRestriction))
            ),
            Text(
                Tr.Everything,
                DiscountStyles.EvtaroPackage & (form is DiscountEverythingForm ? MarkerStyles.Selected : null),
                () => setCurrentForm(new DiscountEverythingForm(discountRestriction))
            )
        );
    }


    /// <summary>
    /// Renders the fee restriction "type" choice
    /// </summary>
    /// <param name="form">the currently active discount type modification</param>
    /// <param name="feeRestriction">the costs restriction</param>
    /// <param name="setCurrentForm">how to set the current form (when the type is changed by the user)</param>
    /// <returns></returns>
    protected virtual VNode FeeRestrictionFormSelection(
        IModificationRestrictionForm? form,
        IModificationRestriction feeRestriction,
        Action<IModificationRestrictionForm> setCurrentForm)
    {
        // Fees offer only one restriction type.
        return Text(
            Tr.Everything,
            DiscountStyles.EvtaroPackage & (form is FeeWithoutRestrictionForm ? MarkerStyles.Selected : null),
            () => setCurrentForm(new FeeWithoutRestrictionForm(feeRestriction))
        );
    }


    /// <summary>
    /// Renders the controller
    /// </summary>
    public VNode Render()
    {
        // The right column shows the open form, or nothing when no form is open.
        return Row(
            HFull & P2,
            RenderDiscounts(),
            Col(
                CurrentEdit?.Render()
            )
        );
    }


    /// <summary>
    /// Renders the dropdown header
    /// </summary>
    public VNode RenderHeader()
    {
        // Opening a new form replaces the open one, and any unapplied edits in it are lost.
        return Row(
            Button(Tr.AddDiscount, onClick: () => CurrentEdit = new DiscountForm(this)),
            Button(Tr.AddFee, onClick: () => CurrentEdit = new FeeForm(this))
        );
    }


    /// <summary>
    /// Render the dropdown entries showing discounts, discount period and price info
    /// </summary>
    public VNode RenderDiscounts()
    {
        // Only enabled modifications are listed. Groups are ordered by group name, and entries
        // within a group are ordered by the text of their title.
        var discountGroups = Projection<ModificationProjection>.Instance.EnabledModifications
            .GroupBy(g => g.Info.Group)
            .OrderBy(o => o.Key);

        // Grouping happens before rendering, so each group name appears once as a heading above
        // its entries.
        return ScrollContainer(
            null,
            Fragment(
                discountGroups.Select(group =>
                    Col(
                        MB4,
                        Text(group.Key, FontBold & TextLg & ML1),
                        Fragment(
                            group.OrderBy((d) => d.Info.Title.ToString()).Select(RenderDiscount)
                        )
                    )
                )
            ),
            null
        );
    }


    /// <summary>
    /// Renders a modification entry
    /// </summary>
    /// <param name="entry">the <see cref="ModificationEntry"/> to render</param>
    private VNode RenderDiscount(ModificationEntry entry)
    {
        // Clicking the card opens the entry for editing. The icon next to it closes the
        // modification through CloseModification, without opening a form.
        return
            Row(
                ItemsBaseline & WFull,
                Row(
                    SelectableCardChild & WFull & PX2 & PY1 & ItemsBaseline,
                    () =>
                    {
                        // The form type follows the info type. An unknown info type is logged and
                        // leaves no form open.
                        CurrentEdit = entry.Info switch
                        {
                            DiscountModificationInfo => new DiscountForm(entry, this),
                            FeeModificationInfo => new FeeForm(entry, this),
                            _ => Log.Error<ModificationForm?>("info type not handled", null)
                        };
                    },
                    Text(entry.Info.Title, MR2),
                    RenderHelper.RenderTimeScope(entry.Info.StartDate, entry.Info.EndDate, MLAuto),
                    RenderHelper.RenderModificationPrice(entry)
                ),
                IconButton(IconButtonType.CloseSubChild, () => new CommandAction(new CloseModification(entry.ModificationID)))
            );
    }


    /// <summary>
    /// Returns the specific type of <see cref="BaseAutoApplicationForm"/>
    /// based on the type of <see cref="IAutoApplicationRestriction"/> autoApplication
    /// </summary>
    /// <param name="autoApplication"></param>
    /// <param name="removeItem"></param>
    /// <returns></returns>
    private static BaseAutoApplicationForm? AutoApplicationFormFactory
        (IAutoApplicationRestriction autoApplication, Action<BaseAutoApplicationForm> removeItem)
    {
        // Only time restrictions have a form. Any other auto application type gets null and is
        // filtered out by the caller, so it is neither shown nor returned by GetAutoRestrictions.
        return autoApplication switch
        {
            AutoApplicationTimeRestriction timeRestriction =>
                new AutoApplicationTimeRestrictionForm(timeRestriction, removeItem),
            
            _ => null
        };
    }

    /// <summary>
    /// Base form for automated discouts and or fees
    /// </summary>
    public abstract class BaseAutoApplicationForm(
            IAutoApplicationRestriction entry,
            Action<BaseAutoApplicationForm> removeItem
        ) : Form<IAutoApplicationRestriction>(entry)
    {
        /// <summary>
        /// Action to remove this item
        /// </summary>
        protected readonly Action<BaseAutoApplicationForm> RemoveItem = removeItem;


        /// <summary>
        /// Renders this form
        /// </summary>
        public abstract VNode Render();

        /// <summary>
        /// Returns the newly created form
        /// </summary>
        /// <returns></returns>
        public abstract IAutoApplicationRestriction GetNewRestriction();
    }

    /// <summary>
    /// Form for automated discouts and or fees with a referenced time window
    /// </summary>
    public class AutoApplicationTimeRestrictionForm : BaseAutoApplicationForm
    {
        /// <summary>
        /// The time window
        /// </summary>
        private readonly TimeSpanEditField Time;

        /// <summary>
        /// Flag if the application is allowed in the frontend
        /// </summary>
        private readonly BoolEditField AllowInFrontend;

        /// <summary>
        /// Flag if the application is allowed in the backend
        /// </summary>
        private readonly BoolEditField AllowInBackend;

        /// <summary>
        /// The fields
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="removeItem"></param>
        public AutoApplicationTimeRestrictionForm(AutoApplicationTimeRestriction entry,
            Action<BaseAutoApplicationForm> removeItem) : base(entry, removeItem)
        {
            // The fields read the constructor argument, which is the typed time restriction,
            // rather than the base Entry.
            Time = new TimeSpanEditField(() => entry.TimeSpan);
            AllowInFrontend = new BoolEditField(() => entry.AllowedInFrontend);
            AllowInBackend = new BoolEditField(() => entry.AllowedInBackend);
        }

        /// <summary>
        /// Returns the default value
        /// </summary>
        /// <param name="removeItem"></param>
        /// <returns></returns>
        public static AutoApplicationTimeRestrictionForm Default(Action<BaseAutoApplicationForm> removeItem) =>
            new(AutoApplicationTimeRestriction.Default(), removeItem);

        /// <inheritdoc/>
        public override VNode Render()
        {
            return Row(
                CardSubChild & AlignItemsBaseline,
                    Col(
                    Time.RenderFormattedTimeSpan(T.TimeWindow, W10C),
                    AllowInFrontend.Render(T.AllowInFrontend),
                    AllowInBackend.Render(T.AllowInBackend)
                    ),
                IconButton(IconButtonType.CloseSubChild, () => RemoveItem(this))
            );
        }

        /// <inheritdoc/>
        public override IAutoApplicationRestriction GetNewRestriction()
        {
            return new AutoApplicationTimeRestriction(Time.Value, AllowInFrontend.Value, AllowInBackend.Value);
        }
    }


    /// <summary>
    /// A discount modification form
    /// </summary>
    public abstract class ModificationForm : Form<ModificationEntry>
    {
        /// <summary>
        /// The discount controller
        /// </summary>
        protected readonly ModificationController ModificationController;

        /// <summary>
        /// Discriminator for discounts or fees
        /// </summary>
        private readonly ModificationType ModificationType;


        /// <summary>
        /// Flag if the modification is relative
        /// </summary>
        protected readonly BoolEditField IsRelativeAlteration;

        /// <summary>
        /// The modifications fixed group name
        /// </summary>
        protected readonly EditField<string> Group;

        /// <summary>
        /// The title of the modification
        /// </summary>
        protected readonly LocalizableStringEditField Title;

        /// <summary>
        /// The ID of this modification
        /// </summary>
        protected readonly AggregateID<Modification> ModificationID;

        /// <summary>
        /// The amount of money this modification will reduce or increase the price by (based on the <see cref="IsRelativeAlteration"/> flag)
        /// </summary>
        protected readonly PriceEditField Alteration;


        /// <summary>
        /// The form of the restriction to which this modification should be applied to
        /// </summary>
        protected IModificationRestrictionForm? ModificationRestrictionForm;


        /// <summary>
        /// Which language the title is typed in
        /// </summary>
        protected readonly LanguagePicker Language;

        /// <summary>
        /// The start date
        /// </summary>
        protected readonly DateEditField StartDate;

        /// <summary>
        /// The end date
        /// </summary>
        protected readonly DateEditField EndDate;

        /// <summary>
        /// The automated restrictions, discounts and or fees is going to be applied
        /// </summary>
        protected readonly FormList<BaseAutoApplicationForm> AutoApplications;

        /// <summary>
        /// The fields
        /// </summary>
        public ModificationForm(
            ModificationEntry entry,
            ModificationController discountController,
            ModificationType modificationType) : base(entry, false, true)
        {
            ModificationController = discountController;
            ModificationType = modificationType;
            // The language list comes from the virtual property, which is null in this class.
            Language = new LanguagePicker(ModificationController.LanguagePickerLanguages);
            IsRelativeAlteration = new BoolEditField(
                () => entry.Info.Alteration is RelativeAlteration
            );
            // The ID is fixed once per form. Applying a new form twice therefore targets the same
            // modification, and Apply switches to ChangeModification once the projection holds it.
            ModificationID =
                Entry.ModificationID != default
                    ? Entry.ModificationID
                    : AggregateID<Modification>.Create();

            // Relative alterations are stored as fractions and edited as percentages. For example,
            // a stored 0.15 is shown as 15, and GetCurrentEntry divides by 100 again.
            var alteration = entry.Info.Alteration.AlterationValue;
            // The percent scaling uses the checkbox's initial value. Toggling the checkbox later
            // does not rescale the number already typed.
            var reductionValue = IsRelativeAlteration.Value
                ? alteration * 100
                : alteration;
            // Negative numbers are rejected. Whether the value lowers or raises the price comes
            // from the ModificationType passed to the alteration, not from the sign.
            Alteration = new PriceEditField(
                () => reductionValue,
                PriceInfo.MoneyRoundingFromString,
                ErroneousState.NoNegativeNumber
            );

            Group = new EditField<string>(
                () => entry.Info.Group,
                (s) => s
            );
            Title = new LocalizableStringEditField(
                () => entry.Info.Title,
                Language,
                ErroneousState.NoWhiteSpaceString
            );
            StartDate = new DateEditField(
                () => entry.Info.StartDate
            );
            // The end date may equal the start date. The check reads the current start value each
            // time it runs, so changing the start can turn the end date invalid.
            EndDate = new DateEditField(
                () => entry.Info.EndDate,
                (date) => date >= StartDate.Value
                    ? ErroneousState.False
                    : new ErroneousState(true, $"{date} < {StartDate.Value}")
            );
            // The remove callback refers to AutoApplications, which is assigned by the time the
            // callback runs. Stored restrictions without a form are dropped here.
            AutoApplications = new FormList<BaseAutoApplicationForm>(() =>
                entry.Info.AutoApplicationRestrictions?.Select(a =>
                    AutoApplicationFormFactory(a, autoApplication =>
                        { AutoApplications.Remove(autoApplication); })).WhereNotNull());

            // The restriction form comes from the stored restriction. OnReset calls the same
            // method so a cancel restores it.
            SetModificationRestrictionForm();
        }

        /// <summary>
        /// The automated restrictions, discounts and or fees is going to be applied
        /// </summary>
        public IAutoApplicationRestriction[] GetAutoRestrictions() =>
            AutoApplications.Select(s => s.GetNewRestriction()).WhereNotNull().ToArray();

        /// <summary>
        /// Renders this form
        /// </summary>
        public virtual VNode Render()
        {
            // The labels depend on the modification type. An unknown type is logged and shows
            // missing translations.
            var (absoluteReductionCheckbox, relativeReductionCheckbox, reductionValueInput) =
                ModificationType switch
                {
                    ModificationType.Discount =>
                        (Tr.AbsoluteReduction, Tr.RelativeReduction, Tr.Reduction),
                    ModificationType.Fee =>
                        (Tr.AbsoluteFee, Tr.RelativeFee, Tr.Fee),
                    _ => Log.Error(
                        $"ModificationType {ModificationType}: translations not handled",
                        (Translation.MissingTranslation, Translation.MissingTranslation, Translation.MissingTranslation)
                    )
                };

            // Choosing a type replaces ModificationRestrictionForm and discards the choices made
            // in the previous restriction form.
            var discountRestrictionFormSelection =
                ModificationType switch
                {
                    ModificationType.Discount => ModificationController.DiscountRestrictionFormSelection(
                        ModificationRestrictionForm,
                        Entry.Info.Modifyable,
                        (form) => ModificationRestrictionForm = form),

                    ModificationType.Fee => ModificationController.FeeRestrictionFormSelection(
                        ModificationRestrictionForm,
                        Entry.Info.Modifyable,
                        (form) => ModificationRestrictionForm = form),

                    _ => Log.Error<VNode?>($"ModificationType {ModificationType}: form selection not handled", null)
                };

            // The close icon clears CurrentEdit without applying anything.
            return Div(
                DiscountStyles.CouponFormContainer,
                Row(
                    Group.Render(Tr.Group),
                    IconButton(
                        IconButtonType.CloseSubChild,
                        () => ModificationController.CurrentEdit = null,
                        DiscountStyles.RemoveIconWrapper
                    )
                ),
                Language.Render(),
                Title.Render(T.Title),

                AdditionalContent(),

                Row(
                    DiscountStyles.CheckboxRow,
                    CheckBox(
                        absoluteReductionCheckbox,
                        () => !IsRelativeAlteration.Value,
                        (b) => IsRelativeAlteration.Value = !IsRelativeAlteration.Value
                    ),
                    CheckBox(
                        relativeReductionCheckbox,
                        () => IsRelativeAlteration.Value,
                        (b) => IsRelativeAlteration.Value = !IsRelativeAlteration.Value
                    )

                ),
                Alteration.Render(reductionValueInput, format: "N2"),
                Row(
                    StartDate.Render(T.Start),
                    EndDate.Render(T.End)
                ),

                Div(
                    Row(
                        DiscountStyles.AutomaticDiscountHeadlineRow,
                        H4(T.AutomaticApplications),
                        AutoApplications.Any(a => a is AutoApplicationTimeRestrictionForm) ?
                        null :
                        IconButton(
                            IconButtonType.NewSubChild,
                            () => AutoApplications.Add(AutoApplicationTimeRestrictionForm.Default(autoApplication =>
                                AutoApplications.Remove(autoApplication)))
                        )
                    ),
                    Fragment(AutoApplications.Select(s => s.Render()))
                ),

                Div(
                    CardChild & P2 & MT2 & MB4,
                    H4(Tr.ApplicableTo, MB2),
                    discountRestrictionFormSelection,
                    ModificationRestrictionForm?.Render()
                ),

                RenderApplyAndCancelButtons()
            );
        }

        /// <summary>
        /// Renders additional content before the values get displayed
        /// </summary>
        protected virtual VNode? AdditionalContent() => null;

        /// <summary>
        /// Renders the apply and cancel buttons depending on whether it is clickable
        /// </summary>
        private VNode? RenderApplyAndCancelButtons()
        {
            // only render if the form has been changed and a restriction form is chosen
            if (!(HasChanged || IsRelativeAlteration.HasChanged) || ModificationRestrictionForm is null)
                return null;

            // Apply is enabled only when no field has an error and the restriction form is valid.
            // For example, product and catalog restrictions need at least one item.
            return Row( // buttons
                Button(
                    T.Apply,
                    default,
                    Apply,
                    !HasErrors && ModificationRestrictionForm.IsValid()
                ),
                Button(
                    T.Cancel,
                    default,
                    Reset
                )
            );
        }

        /// <summary>
        /// Opens or changes the modification with the values of this form
        /// </summary>
        private CommandAction Apply()
        {
            // OpenModification is the default. If the projection already knows this ID, the
            // command becomes ChangeModification, which covers both stored entries and a new form
            // applied earlier. The form is closed only on success.
            ICommand command = new OpenModification(ModificationID, GetCurrentEntry().Info);

            if (Projection<ModificationProjection>.Instance[ModificationID] is not null)
                command = new ChangeModification(ModificationID, GetCurrentEntry().Info);

            return new CommandAction(
                command,
                onSuccess: () => ModificationController.CurrentEdit = null
            );
        }

        /// <inheritdoc />
        protected override void OnReset() => SetModificationRestrictionForm();


        /// <summary>
        /// Sets the currently active restriction form depending on the modification's restriction
        /// </summary>
        private void SetModificationRestrictionForm() =>
            ModificationRestrictionForm = ModificationController.FormFactory(Entry.Info.Modifyable);
    }


    /// <summary>
    /// The discount form
    /// </summary>
    public class DiscountForm : ModificationForm
    {
        /// <summary>
        /// The discount info
        /// </summary>
        private readonly DiscountModificationInfo DiscountInfo;


        /// <summary>
        /// The coupon related activation code.
        /// </summary>
        private readonly EditField<string> ActivationCode;

        /// <summary>
        /// The coupon related product id.
        /// </summary>
        private readonly EditField<AggregateID<Product>> ProductID;

        /// <summary>
        /// The fields
        /// </summary>
        public DiscountForm(ModificationEntry entry, ModificationController discountController) : base(entry,
            discountController, ModificationType.Discount)
        {
            // When the entry holds another info type, the discount defaults are used so the coupon
            // fields still have a source.
            DiscountInfo = entry.Info as DiscountModificationInfo ?? DiscountModificationInfo.Default;
            // All whitespace is removed from the activation code.
            ActivationCode = new EditField<string>(
                () => DiscountInfo.CouponInfo?.ActivationCode,
                (s) => s.StripWhitespace()
            );
            ProductID = new EditField<AggregateID<Product>>(
                () => DiscountInfo.CouponInfo?.ProductID ?? default
            );
        }

        /// <summary>
        /// Empty constructor that is used when we want to create a new discount
        /// </summary>
        public DiscountForm(ModificationController discountController) : this(
            new ModificationEntry(default, DiscountModificationInfo.Default), discountController)
        {
        }


        /// <inheritdoc />
        protected override ModificationEntry GetCurrentEntry()
        {
            // A typed percentage becomes a fraction, so 15 is stored as 0.15.
            var discountRestrictionValue = IsRelativeAlteration.Value
                ? new RelativeAlteration(Alteration.Value / 100, ModificationType.Discount)
                : new AbsoluteAlteration(Alteration.Value, ModificationType.Discount) as Alteration;

            // A coupon is created only when there is an activation code. Without one, the product
            // ID is not saved.
            var couponInfo = string.IsNullOrEmpty(ActivationCode.Value) ? null :
                new CouponInfo(ActivationCode.Value, ProductID.Value);

            // The restriction is null when no restriction form is set.
            return new ModificationEntry(
                ModificationID,
                new DiscountModificationInfo(
                    Group.Value,
                    Title.Value,
                    ModificationRestrictionForm?.GetModifiable(),
                    GetAutoRestrictions(),
                    discountRestrictionValue,
                    StartDate.Value,
                    EndDate.Value,
                    couponInfo
                )
            );
        }

        /// <inheritdoc />
        protected override VNode? AdditionalContent() => ActivationCode.Render(Tr.ActivationCode);
    }


    /// <summary>
    /// The fee form
    /// </summary>
    public class FeeForm : ModificationForm
    {
        /// <summary>
        /// The fee info
        /// </summary>
        private readonly FeeModificationInfo FeeInfo;


        /// <summary>
        /// The fields
        /// </summary>
        public FeeForm(ModificationEntry entry, ModificationController modificationController) : base(entry,
            modificationController, ModificationType.Fee)
        {
            // When the entry holds another info type, the fee defaults are used instead.
            FeeInfo = entry.Info as FeeModificationInfo ?? FeeModificationInfo.Default;
        }

        /// <summary>
        /// Empty constructor that is used when we want to create a new fee
        /// </summary>
        public FeeForm(ModificationController modificationController) : this(
            new ModificationEntry(default, FeeModificationInfo.Default), modificationController)
        {
        }


        /// <inheritdoc />
        protected override ModificationEntry GetCurrentEntry()
        {
            var feeRestrictionValue = IsRelativeAlteration.Value
                ? new RelativeAlteration(Alteration.Value / 100, ModificationType.Fee)
                : new AbsoluteAlteration(Alteration.Value, ModificationType.Fee) as Alteration;
            return new ModificationEntry(
                ModificationID,
                new FeeModificationInfo(
                    Group.Value,
                    Title.Value,
                    ModificationRestrictionForm?.GetModifiable(),
                    GetAutoRestrictions(),
                    feeRestrictionValue,
                    StartDate.Value,
                    EndDate.Value
                )
            );
        }
    }


    /// <summary>
    /// Base for the form to modify the restriction
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class DiscountRestrictionBaseForm<T> : Form<T>, IModificationRestrictionForm
        where T : class, IModificationRestriction
    {
        /// <inheritdoc />
        public abstract VNode Render();
        /// <summary>
        /// Returns the configured <see cref="IModificationRestriction"/> from the forms UI-data.
        /// </summary>
        public abstract IModificationRestriction GetModifiable();
        /// <inheritdoc />
        public abstract bool IsValid();
        /// <summary>
        /// The title to show for this form
        /// </summary>
        public abstract string GetTitle();

        /// <inheritdoc />
        public DiscountRestrictionBaseForm(T entry) : base(entry)
        {
        }


        /// <summary>
        /// Renders this forms title in the element tabbar
        /// </summary>
        /// <param name="form">The currently selected discount type form</param>
        /// <param name="setForm">How to set this form when clicked</param>
        public VNode RenderTabTitle(IModificationRestrictionForm? form, Action setForm)
        {
            return Text(GetTitle(),
                DiscountStyles.EvtaroPackage & (form is DiscountEverythingForm ? MarkerStyles.Selected : null), setForm);
        }
    }


    /// <summary>
    /// A discount everything form
    /// </summary>
    public class DiscountEverythingForm : DiscountRestrictionBaseForm<DiscountEverything>
    {
        /// <summary>
        /// The fields
        /// </summary>
        public DiscountEverythingForm(IModificationRestriction entry) : base(entry as DiscountEverything)
        {
        }


        /// <summary>
        /// Always true
        /// </summary>
        public override bool IsValid() => true;

        /// <summary>
        /// Returns the modifiable discount value
        /// </summary>
        public override IModificationRestriction GetModifiable() => new DiscountEverything();

        /// <inheritdoc />
        public override VNode Render() => null!;

        /// <inheritdoc />
        public override string GetTitle() => Tr.Everything;
    }


    /// <summary>
    /// A discount product collection form.
    /// </summary>
    public class DiscountProductCatalogRestrictionForm : DiscountRestrictionBaseForm<DiscountProductCatalogRestriction>
    {
        /// <summary>
        /// A form list of all contained product catalogs
        /// </summary>
        private readonly EditFieldList<EditField<AggregateID<ProductCatalog>>> ProductCatalogs;

        /// <summary>
        /// Checks if there is a minimum of one product catalog selected and returns if this forms state is valid
        /// </summary>
        public override bool IsValid() => ProductCatalogs.Items.Any();

        /// <summary>
        /// The fields
        /// </summary>
        public DiscountProductCatalogRestrictionForm(IModificationRestriction entry) : base(entry as
            DiscountProductCatalogRestriction)
        {
            // Entry is null when the stored restriction is of another type, so the list starts
            // empty.
            ProductCatalogs = new(()
                => Entry?.ProductCatalogs
                .Select(c => new EditField<AggregateID<ProductCatalog>>(() => c))
            );
            // Registering the list makes catalog edits count toward this form.
            RegisterForms([ProductCatalogs]);
        }


        /// <summary>
        /// Returns the modifiable discount value
        /// </summary>
        public override IModificationRestriction GetModifiable() => new DiscountProductCatalogRestriction(
            ProductCatalogs.Select(t => t.Value).ToArray());


        /// <inheritdoc />
        public override VNode Render()
        {
            // The picker offers only enabled catalogs that have not been chosen yet, ordered by
            // name. It is hidden once none are left.
            var catalogs = Projection<ProductCatalogProjection>.Instance
                .Where(c => !c.IsDisabled)
                .ExceptBy(ProductCatalogs.Items.Select(sm => sm.Value), c => c.ProductCatalogID)
                .OrderBy(c => c.Info.Name)
                .ToArray();

            return Div(
                Fragment(
                    ProductCatalogs.Select(field => Row(
                        DiscountStyles.DiscountableProductRow,
                        Text(RenderProductCatalogName(field.Value), W15C & DiscountStyles.ModificationText),
                        IconButton(
                            IconButtonType.CloseSubChild,
                            () => ProductCatalogs.Remove(field)
                        )
                    ))
                ),
                catalogs.Length > 0 ?
                    DropdownPickerComponent<ProductCatalogEntry>.Use(
                        Tr.ProductCatalogs,
                        catalogs,
                        RenderDropDownProductCatalogName,
                        item => ProductCatalogs.Add(
                            new EditField<AggregateID<ProductCatalog>>(() => item.ProductCatalogID)
                        ),
                        placement: PopperComponent.Placement.LeftStart
                    )
                    : null
            );


            // Gives null for a catalog that is no longer in the projection, so its row shows no
            // name.
            static string? RenderProductCatalogName(AggregateID<ProductCatalog> id) =>
                Projection<ProductCatalogProjection>.Instance[id]?.Info.Name;

            static VNode RenderDropDownProductCatalogName(ProductCatalogEntry entry) =>
                Text(entry.Info.Name, W15C & DiscountStyles.ModificationText);
        }

        /// <inheritdoc />
        public override string GetTitle() => Tr.ProductCatalogs;
    }

    /// <summary>
    /// A discount product form
    /// </summary>
    protected class DiscountProductRestrictionForm
        : DiscountRestrictionBaseForm<DiscountProductRestriction>
    {
        /// <summary>
        /// A form list of the contained product forms
        /// </summary>
        protected readonly FormList<BaseProductForm> Products;

        /// <summary>
        /// Checks if there is a minimum of one product selected and returns if this forms state is valid
        /// </summary>
        public override bool IsValid() => Products.Items.Any();


        /// <summary>
        /// Returns the product form from entry
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        protected virtual BaseProductForm FormFactory(DiscountableProduct product) => new(product);

        /// <summary>
        /// Returns the product form from entry
        /// </summary>
        /// <param name="productID"></param>
        /// <returns></returns>
        protected virtual BaseProductForm FormFactory(AggregateID<Product> productID) => new(productID);
        
        
        /// <summary>
        /// The fields
        /// </summary>
        public DiscountProductRestrictionForm(IModificationRestriction products) : base(
            products as DiscountProductRestriction)
        {
            // Entry is null when the stored restriction is of another type, so no products are
            // listed.
            Products = new FormList<BaseProductForm>(() => Entry?.Products
                .Select(FormFactory));
            RegisterForms([Products]);
        }


        /// <inheritdoc />
        public override VNode Render()
        {
            // Products already in the list are left out of the picker. Sorting uses the title
            // text, and products without a title give null sort keys.
            var products = Projection<ProductCatalogProjection>.Instance.GetAllEnabledProducts()
                .ExceptBy(Products.Items.Select(sm => sm.Entry.ProductID), p => p.ProductID)
                .OrderBy(p => p.Product.ProductInfo?.Title?.ToString())
                .ToArray();

            return Div(
                WidthFitContent,
                Fragment(
                    Products.Select(p => p.Render(Products.Remove))
                ),
                products.Length > 0 ?
                    DropdownPickerSearchComponent<ProductEntry>.Use(
                        Tr.Products,
                        products,
                        entry => Text(entry.Product.ProductInfo?.Title, WidthFitContent),
                        item => Products.Add(FormFactory(item.ProductID))
                    )
                    : null
            );
        }

        /// <summary>
        /// Returns the modifiable discount value
        /// </summary>
        /// <returns></returns>
        public override IModificationRestriction GetModifiable() => new DiscountProductRestriction(
            Products.Select(p => p.GetDiscountableProduct()).ToArray());

        /// <inheritdoc />
        public override string GetTitle() => Tr.Products;


        /// <summary>
        /// A form class for each product and its contained packages
        /// </summary>
        protected class BaseProductForm : Form<DiscountableProduct>
        {
            /// <summary>
            /// A form list of the contained package forms
            /// </summary>
            private readonly FormList<PackageForm> Packages;

            /// <summary>
            /// The fields
            /// </summary>
            public BaseProductForm(DiscountableProduct entry) : base(entry)
            {
                // Only jump products with a known package group get package choices. Every other
                // product gets an empty list.
                var packgePrices =
                    Projection<ProductCatalogProjection>.Instance[entry.ProductID]?.Product is JumpProductInfo jumpProduct
                    ? Projection<PackageGroupProjection>.Instance[jumpProduct.PackageGroupID]?.PackageGroupInfo.PackagePrices ?? []
                    : [];

                // There is one form per package price in the group, preselected when the stored
                // restriction contains that package. Stored packages that are not in the group get
                // no form and are not saved again.
                Packages = new(() => packgePrices.Select(p => new PackageForm(p.PackageID, entry.Packages.Contains(p.PackageID))));
                RegisterForms([Packages]);
            }

            /// <summary>
            /// Empty constructor that is used when we want to add a new product to the <see cref="DiscountProductRestriction"/>
            /// </summary>
            public BaseProductForm(AggregateID<Product> productID) : this(new DiscountableProduct(productID, []))
            {
            }


            /// <summary>
            /// Renders this product title and all contained <see cref="PackageForm"/>.
            /// </summary>
            /// <param name="remove">the callback function how to remove this item, which is defined by the parent</param>
            public VNode Render(Action<BaseProductForm> remove)
            {
                // The title lookup gives null when the product has left the projection.
                return Row(
                    DiscountStyles.DiscountableProductRow & W100 & AlignItemsBaseline,
                    Col(
                        Text(Projection<ProductCatalogProjection>.Instance[Entry.ProductID]?.Product.ProductInfo?.Title),
                        RenderOptions()
                    ),
                    IconButton(
                        IconButtonType.CloseSubChild,
                        () => remove(this),
                        DiscountStyles.RemoveIconWrapper
                    )
                );
            }

            /// <summary>
            /// Renders the selectable packages of this product
            /// </summary>
            protected virtual VNode RenderOptions()
            {
                return Row(
                    Fragment(Packages.Select(p => p.Render())));
            }

            /// <summary>
            /// Returns the configured <see cref="DiscountableProduct"/> from the forms UI-data.
            /// </summary>
            public virtual DiscountableProduct GetDiscountableProduct() =>
                new DiscountableProduct(Entry.ProductID, Packages.Select(p => p.GetNewValue()).WhereNotNull().ToArray());
        }


        /// <summary>
        /// A form of a package and its selection state
        /// </summary>
        protected class PackageForm : Form
        {
            /// <summary>
            /// The referenced packages id
            /// </summary>
            private readonly AggregateID<Package> PackageID;

            /// <summary>
            /// The boolean value if this package has been selected
            /// </summary>
            private readonly BoolEditField Selected;


            /// <summary>
            /// The field
            /// </summary>
            public PackageForm(AggregateID<Package> packageID, bool selected) : base(false)
            {
                PackageID = packageID;
                // The selection starts from the constructor argument, which Reset returns to.
                Selected = new BoolEditField(() => selected);
            }


            /// <summary>
            /// Renders the package name with its current selection state
            /// </summary>
            public VNode Render()
            {
                // Clicking the tile toggles the selection. Only selected packages are returned by
                // GetNewValue.
                var styles = Selected.Value ? MarkerStyles.Selected : null;
                return Div(
                    Styles.Package & TextCenter & styles,
                    () => Selected.Value = !Selected.Value,
                    Text(Projection<PackageProjection>.Instance[PackageID]?.PackageInfo.Name)
                );
            }

            /// <summary>
            /// Returns the packages id if selected, otherwise null
            /// </summary>
            public AggregateID<Package>? GetNewValue()
                => Selected.Value ? PackageID : null;
        }
    }


    /// <summary>
    /// A cost without form
    /// </summary>
    public class FeeWithoutRestrictionForm : DiscountRestrictionBaseForm<FeeWithoutRestriction>
    {
        /// <summary>
        /// The fields
        /// </summary>
        public FeeWithoutRestrictionForm(IModificationRestriction entry) : base(entry as FeeWithoutRestriction)
        {
        }

        /// <summary>
        /// Always true
        /// </summary>
        public override bool IsValid() => true;

        /// <summary>
        /// Returns the modifiable cost value
        /// </summary>
        public override IModificationRestriction GetModifiable() => new FeeWithoutRestriction();

        /// <inheritdoc />
        public override VNode Render() => null!;

        /// <inheritdoc />
        public override string GetTitle() => Tr.Everything;
    }


    /// <summary>
    /// Interface for any discount restriction form
    /// </summary>
    public interface IModificationRestrictionForm
    {
        /// <summary>
        /// Renders this special form
        /// </summary>
        VNode Render();

        /// <summary>
        /// Returns the configured <see cref="IModificationRestriction"/> from the forms UI-data.
        /// </summary>
        IModificationRestriction GetModifiable();

        /// <summary>
        /// Returns true/ false for the form state
        /// </summary>
        bool IsValid();
    }
}
