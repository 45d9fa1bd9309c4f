/*
 * Renders a backend screen for staff work compensation. The left column lists payment entries
 * sorted by validity start, followed by payment groups. Edit, copy and add buttons put a
 * PaymentForm or GroupForm into CurrentForm, and the right column shows that form's header, body
 * and footer. PaymentForm builds a tree of nested sub-forms (restriction, pilot, ground school,
 * tandem, camera, AFF, tandem instructor training, ride-down overrides) and passes them to
 * RegisterForms. On apply, GetInfo walks the tree to build a WorkPaymentInfo, which is sent as a
 * SetStaffPayment command. GroupForm edits a name and a member list and sends register, change or
 * remove commands.
 */
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Components;
using static ACL.MUI.DOM;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.Sys;
using ACL.UI.React;
using BC;
using BC.Billing.Invoice;
using BC.Manifest.Config;
using BC.Manifest.LoadSheet;
using static BC.LoadSheet;
using BC.Manifest.Work;
using BC.Manifest.Work.Command;
using BC.Package.Package;
using BC.Package.PackageGroup;
using BC.Person;
using MainApp.Components;
using MainApp.Manifest;

namespace MainApp.Manifest.Controller.Backend;

internal partial class WorkCompensationController
{
   /// <summary>
   /// The form shown in the right column, or null when none is open. Buttons and list-entry icons
   /// replace it, and each footer's close action sets it back to null, so at most one form is open
   /// at a time.
   /// </summary>
   private IForm? CurrentForm;

   /// <summary>
   /// While the projection has no payment entries, the first button creates a base entry
   /// (isFirstEntry true, so dates and target group are hidden). Once any entry exists, it adds a
   /// regular entry instead. Both use a newly created ID and the NewEntry template. The group
   /// button passes a default group ID, which GroupForm.Apply treats as a new group.
   /// </summary>
   public VNode RenderButtons()
      => Row(
         Projection<WorkProjection>.Instance.PaymentEntriesCount == 0
            ? Button(T.Add2(Tr.BaseEntry), onClick: () => CurrentForm = new PaymentForm(AggregateID<WorkPaymentInfo>.Create(), true, NewEntry()))
            : Button(T.Add2(Tr.Entry), onClick: () => CurrentForm = new PaymentForm(AggregateID<WorkPaymentInfo>.Create(), false, NewEntry())),
         Button(T.Add2(Tr.GroupNoun),
            onClick: () => CurrentForm = new GroupForm(default,
               new WorkPaymentGroupInfo(null, null)))
      );

   /// <summary>
   /// Entries are sorted by ValidFrom before RenderPaymentListEntry receives their position as
   /// index. The entry with the earliest ValidFrom is therefore rendered and edited as the base
   /// entry. Groups follow in projection order.
   /// </summary>
   public VNode Render()
      => Row(Styles.HFull,
         // Entry List
         ScrollContainer(null, Div(Styles.P2,
            Fragment(Projection<WorkProjection>.Instance.PaymentEntries
               .OrderBy(e => e.Info.ValidFrom)
               .Select(RenderPaymentListEntry)),
            Fragment(Projection<WorkProjection>.Instance.WorkPaymentGroupEntries.Select(RenderGroupListEntry))), null),
         // Payment Form (if any)
         CurrentForm == null
            ? null
            : ScrollContainer(CurrentForm.RenderHeader(), CurrentForm.Render(), CurrentForm.RenderFooter(() => CurrentForm = null))
               .AndStyle(BasicStyles.CardChild)
      );

   /// <summary>
   /// Builds the template for a new entry. Every amount starts at zero, name, notes and restriction
   /// are null, and there is one zero-payment AFF level per configured AFF definition name. Tandem
   /// instructor training is null when no training definitions are configured;
   /// TandemInstructorTrainingForm accepts that null.
   /// </summary>
   private static WorkPaymentInfo NewEntry()
   {
      var affDefinitions = Projection<ConfigProjection>.Instance.CustomJumpTypesConfig.AffDefinitions;
      var titDefinitions = Projection<ConfigProjection>.Instance.CustomJumpTypesConfig.TandemInstructorTrainingDefinitions;
      // MinValue to MaxValue covers the whole DateOnly range, so a new entry has no time limit
      // until the user narrows it.
      return new(DateOnly.MinValue, DateOnly.MaxValue, null, null, null,
         new WorkPayment(
            new TandemInstructorWorkPayment(0, [], null, default),
            new TandemExternalCameraWorkPayment([], default),
            new AffWorkPayment(affDefinitions.Select(a => new AffWorkLevelPayment(0, a.FullName)).ToArray(), default),
            titDefinitions == null
               ? null
               : new TandemInstructorTrainingWorkPayment(titDefinitions.Select(t => new TandemInstructorTrainingWorkLevelPayment(0, t.FullName)).ToArray(), default),
            new PilotWorkPayment(0, default),
            default),
         RideDownPaymentType.Default);
   }

   private VNode RenderPaymentListEntry(WorkPaymentEntry entry, int index)
   {
      // Position 0 in the sorted list marks the base entry, which shows neither time scope nor
      // restriction.
      var isFirstEntry = index == 0;
      string? restriction = null;
      // restriction stays null for the base entry; the row that reads it is only built when
      // isFirstEntry is false. A group or person restriction with a default ID reads "nobody". An
      // ID the projection no longer knows shows a bracketed "removed" marker, and a null
      // restriction reads "everybody".
      if(!isFirstEntry)
         restriction = entry.Info.ApplicationRestriction switch
         {
            PersonGroupRestriction g => g.GroupID == default
               ? Tr.Nobody
               : Projection<WorkProjection>.Instance[g.GroupID]?.GroupInfo.Name ?? $"[{BC.Webshop.Translation.Removed}]",
            SinglePersonRestriction p => p.PersonID == default
               ? Tr.Nobody
               : Projection<BC.Manifest.Person.PersonProjection>.Instance[p.PersonID]?.NickLastName ?? $"[{BC.Webshop.Translation.Removed}]",
            null => Tr.Everybody,
            _ => Log.MissingTranslation()
         };

      return Div(BasicStyles.CardChild & Styles.P1 & Styles.WFull,
         Row(Styles.ItemsBaseline & Styles.GapX2,
            H3(entry.Info.Name),
            IconButton(IconButtonType.Edit, () => CurrentForm = new PaymentForm(entry.WorkPaymentID, isFirstEntry, entry.Info), Styles.MLAuto, right: true),
            IconButton(IconButtonType.Copy, () => CurrentForm = new PaymentForm(AggregateID<WorkPaymentInfo>.Create(), false, entry.Info with { Name = entry.Info.Name + " - Copy" }), right: false)),
         isFirstEntry
            ? null
            : Row(Styles.ItemsBaseline & Styles.GapX2,
               RenderHelper.RenderTimeScope(entry.Info.ValidFrom, entry.Info.ValidUntil, null),
               Text(restriction!)));
   }

   /// <summary>
   /// Shows the group name and member count (0 when Members is null). Edit passes the group's real
   /// ID, so GroupForm.Apply changes the group instead of registering a new one.
   /// </summary>
   private VNode RenderGroupListEntry(WorkPaymentGroupEntry group)
      => Div(BasicStyles.CardChild & Styles.P1 & Styles.WFull,
         Row(Styles.ItemsBaseline & Styles.GapX2,
            H4(group.GroupInfo.Name),
            Text((group.GroupInfo.Members?.Length ?? 0).ToString()),
            IconButton(IconButtonType.Edit, () => CurrentForm = new GroupForm(group.WorkPaymentGroupID, group.GroupInfo), Styles.MLAuto, right: true)));

   /// <summary>
   /// Choices of the target-group picker. PaymentForm maps Everybody to no restriction form, Group
   /// to a PersonGroupRestrictionForm and SinglePerson to a SinglePersonRestrictionForm.
   /// </summary>
   internal enum PaymentApplicationTargetGroup
   {
       Everybody,
       Group,
       SinglePerson,
   }

   private partial class PaymentForm : Form, IForm
   {
      /// <summary>
      /// ID under which SetStaffPayment stores the entry; for new or copied entries it is freshly
      /// created.
      /// </summary>
      private readonly AggregateID<WorkPaymentInfo> ID;
      /// <summary>
      /// Hides the date range and target-group sections. GetInfo still reads From and Until, which
      /// then keep the values they started with.
      /// </summary>
      private readonly bool IsFirstEntry;
      private readonly DateEditField From;
      private readonly DateEditField Until;
      private readonly EditField<string> Name;
      private readonly EditField<string> Notes;
      private readonly EditField<PaymentApplicationTargetGroup> TargetGroup;
      /// <summary>
      /// Not readonly, because changing TargetGroup replaces it; GetInfo reads whichever instance
      /// is current.
      /// </summary>
      private IRestrictionForm? RestrictionForm;
      private readonly PilotForm Pilot;
      private readonly GroundSchoolForm GroundSchool;
      private readonly TandemInstructorForm TandemInstructor;
      private readonly TandemExternalCameraWorkForm TandemExternalVideo;
      private readonly AffForm Aff;
      private readonly TandemInstructorTrainingForm Tit;
      private readonly EditField<RideDownPaymentType> RideDownPaymentType;

      /// <summary>
      /// Edit fields take lambdas over entry for their initial values. Each sub-form receives its
      /// own section of entry.Payment.
      /// </summary>
      public PaymentForm(AggregateID<WorkPaymentInfo> id, bool isFirstEntry, WorkPaymentInfo entry) : base(false)
      {
         ID = id;
         IsFirstEntry = isFirstEntry;
         From = new(() => entry.ValidFrom);
         Until = new(() => entry.ValidUntil);
         Name = new(() => entry.Name, s => s, ErroneousState.NoWhiteSpaceString);
         Notes = new(() => entry.Notes, s => s);
         // The initial target group follows the restriction's runtime type. An unknown type is
         // logged as an error and falls back to Everybody, so the form still opens.
         TargetGroup = new(() => entry.ApplicationRestriction switch
         {
            PersonGroupRestriction => PaymentApplicationTargetGroup.Group,
            SinglePersonRestriction => PaymentApplicationTargetGroup.SinglePerson,
            null => PaymentApplicationTargetGroup.Everybody,
            _ => Log.Error(entry.ApplicationRestriction.GetType().FullName + " not implemented", PaymentApplicationTargetGroup.Everybody)
         });
         // Seeds the matching restriction form with the stored group or person ID. Everybody has
         // no form.
         RestrictionForm = entry.ApplicationRestriction switch
         {
            PersonGroupRestriction p => new PersonGroupRestrictionForm(p.GroupID),
            SinglePersonRestriction p => new SinglePersonRestrictionForm(p.PersonID),
            null => null,
            _ => Log.Error(entry.ApplicationRestriction.GetType().FullName + " not implemented", (IRestrictionForm?)null)
         };
         // Switching the target group discards the current restriction form and creates a new one
         // with a default ID, so a previous selection is not carried over. Choosing Everybody
         // removes the form, and GetInfo then yields a null restriction.
         TargetGroup.ValueChanged += (sender, e) => RestrictionForm = e.NewValue switch
         {
            PaymentApplicationTargetGroup.Everybody => null,
            PaymentApplicationTargetGroup.Group => new PersonGroupRestrictionForm(default),
            PaymentApplicationTargetGroup.SinglePerson => new SinglePersonRestrictionForm(default),
            _ => Log.Error($"{e.NewValue} is not implemented", (IRestrictionForm?)null)
         };
         Pilot = new(entry.Payment.Pilot);
         GroundSchool = new(entry.Payment.GroundSchool);
         TandemInstructor = new(entry.Payment.TandemInstructor);
         TandemExternalVideo = new(entry.Payment.TandemExternalCameraWork);
         Aff = new(entry.Payment.Aff);
         Tit = new(entry.Payment.TandemInstructorTraining);
         RideDownPaymentType = new(() => entry.DefaultRideDownPaymentType);
         // The cast yields null when there is no restriction form.
         RegisterForms(RestrictionForm as Form, Pilot, GroundSchool, TandemInstructor, TandemExternalVideo, Aff, Tit);
      }

      /// <summary>
      /// Builds the entry from current field values. The restriction comes from the current
      /// restriction form, or null for Everybody. The WorkPayment arguments follow that
      /// constructor's order (tandem, external camera, AFF, training, pilot, ground school), not
      /// the declaration order.
      /// </summary>
      protected WorkPaymentInfo GetInfo()
         => new(From.Value, Until.Value, Name.Value, Notes.Value, RestrictionForm?.GetInfo(),
            new WorkPayment(
               TandemInstructor.GetInfo(),
               TandemExternalVideo.GetInfo(),
               Aff.GetInfo(),
               Tit.GetInfo(),
               Pilot.GetInfo(),
               GroundSchool.GetInfo()),
               RideDownPaymentType.Value
         );

      /// <summary>
      /// The base entry header shows only the name; other entries also show From and To.
      /// </summary>
      public VNode RenderHeader()
      => Row(
         Col(BasicStyles.Section,
            IsFirstEntry ? null : Row(From.Render(T.From), Until.Render(T.To_TIME)),
            Name.Render(T.Name)
         ),
         Col(BasicStyles.Section,
            Notes.RenderTextArea(T.Notes)
         )
      );

      public VNode Render()
      => Row(
         Col(
            IsFirstEntry ? null : Div(BasicStyles.Section,
               H3(BC.Tr.TargetGroup),
               Div(EnumPicker(TargetGroup, t => TranslationExtensions.PaymentApplicationTargetGroupTranslation.T(t))),
               RestrictionForm?.Render()
         ),
            Div(BasicStyles.Section,
               H3(BC.Tr.RideDown),
               EnumPicker(RideDownPaymentType)
         ),
            Div(BasicStyles.Section,
               H3(Tr.Pilot),
               Pilot.Render()
         ),
            Div(BasicStyles.Section,
               H3(Tr.AffInstructor),
               Aff.Render()
         ),
            Div(BasicStyles.Section,
               H3("Tandem instructor training".T("Tandem-Instructor-Ausbildung")),
               Tit.Render()
         )),
         Col(
            Div(BasicStyles.Section,
               H3(Tr.GroundSchool),
               GroundSchool.Render()
         ),
            Div(BasicStyles.Section,
               H3(Tr.TandemInstructor),
               TandemInstructor.Render()
         ),
            Div(BasicStyles.Section,
               H3(Tr.TandemVideo),
               TandemExternalVideo.Render()
         )
      ));

      /// <summary>
      /// Apply is enabled only when something changed and no field reports an error. The click
      /// wraps Apply's command in a CommandAction together with close.
      /// </summary>
      public VNode RenderFooter(Action close)
      => Row(
         Button(T.Apply, onClick: () => new CommandAction(Apply(), close: close), enabled: HasChanged && !HasErrors),
         Button(T.Close, ButtonType.Secondary, onClick: close)
      );

      /// <summary>
      /// Checks the same condition again and returns null otherwise, so a click on an outdated
      /// button state produces no command.
      /// </summary>
      private ICommand? Apply()
      => !HasChanged || HasErrors ? null : new SetStaffPayment(ID, GetInfo());

      /// <summary>
      /// Restriction form for a payment group. The dropdown lists every payment group. Picking one
      /// stores its ID, and clearing stores default. The selected text shows the group name, a
      /// "removed" marker for an unknown ID, or nothing for default.
      /// </summary>
      private class PersonGroupRestrictionForm(
         AggregateID<PersonGroupRestriction> groupID) : Form(false), IRestrictionForm
      {
         private readonly EditField<AggregateID<PersonGroupRestriction>> GroupID = new(() => groupID);

         public VNode Render()
         {
            return DropdownSearchComponent<WorkPaymentGroupEntry>.Use(
               Tr.SelectGroup,
               Projection<WorkProjection>.Instance.WorkPaymentGroupEntries,
               g =>
                  GroupID.Value = g?.WorkPaymentGroupID ?? default,
               () =>
                  GroupID.Value == default
                     ? null
                     : Text(Projection<WorkProjection>.Instance[GroupID.Value]?.GroupInfo.Name
                        ?? $"[{BC.Webshop.Translation.Removed}]"),
               g => Text(g.GroupInfo.Name, Styles.DropdownSearchResult));
         }

         public IWorkPaymentApplicationRestriction GetInfo()
         {
            // With a default ID the restriction is still returned; the entry list shows it as
            // "nobody".
            return new PersonGroupRestriction(GroupID.Value);
         }
      }

      /// <summary>
      /// Restriction form for one person. The search lists only enabled persons. A stored ID is
      /// still displayed through the projection indexer, with the "removed" marker when unknown.
      /// </summary>
      private class SinglePersonRestrictionForm(
         AggregateID<Person> personID) : Form(false), IRestrictionForm
      {
         private readonly EditField<AggregateID<Person>> PersonID = new(() => personID);

         public VNode Render()
         {
            return DropdownSearchComponent<BC.Manifest.Person.PersonProjection.PersonEntry>.Use(
               Tr.SelectPerson,
               Projection<BC.Manifest.Person.PersonProjection>.Instance.GetEnabledPersonsUnordered(),
               p =>
                  PersonID.Value = p?.PersonID ?? default,
               () =>
                  PersonID.Value == default
                     ? null
                     : Text(Projection<BC.Manifest.Person.PersonProjection>.Instance[PersonID.Value]?.NickLastNameOrganization
                        ?? $"[{BC.Webshop.Translation.Removed}]"),
               p => RenderHelper.RenderPersonSearchCard(p));
         }

         public IWorkPaymentApplicationRestriction GetInfo()
         {
            return new SinglePersonRestriction(PersonID.Value);
         }
      }

      /// <summary>
      /// Pilot section: a flat payment plus ride-down overrides. The amount is parsed with
      /// MoneyRoundingFromString, and NoNegativeNumber flags values below zero.
      /// </summary>
      private class PilotForm : Form
      {
         public PilotForm(PilotWorkPayment entry) : base(false)
         {
            Payment = new(() => entry.Payment, PriceInfo.MoneyRoundingFromString, ErroneousState.NoNegativeNumber);
            RideDownPaymentForm = new(entry.RideDownPayment);
            // Registering the sub-form lets its state count toward this form's change and error
            // state.
            RegisterForms(RideDownPaymentForm);
         }

         public PilotWorkPayment GetInfo() => new(Payment.Value, RideDownPaymentForm.GetInfo());

         public VNode Render()
            => Div(RideDownPaymentForm.Render(),
                  Payment.Render(T.Payment, format: "N2"));

         private readonly PriceEditField Payment;
         private readonly RideDownPaymentForm RideDownPaymentForm;
      }

      private partial class GroundSchoolForm : Form<GroundSchoolWorkPayment>
      {
         private readonly PriceEditField BasePayment;
         private readonly PriceEditField PerStudent;

         /// <summary>
         /// Fields read their initial values through Entry, the entry held by the generic base from
         /// the constructor argument.
         /// </summary>
         public GroundSchoolForm(GroundSchoolWorkPayment entry) : base(entry, sendFeedbackEvery: false)
         {
            BasePayment = new(() => Entry.BasePayment, PriceInfo.MoneyRoundingFromString, ErroneousState.NoNegativeNumber);
            PerStudent = new(() => Entry.PerStudent, PriceInfo.MoneyRoundingFromString, ErroneousState.NoNegativeNumber);
         }

         public GroundSchoolWorkPayment GetInfo()
            => new(BasePayment.Value, PerStudent.Value);

         public VNode Render()
            => Div(BasePayment.Render(Tr.BasePayment, format: "N2"),
                  PerStudent.Render(Tr.Student, format: "N2"));
      }

      /// <summary>
      /// Tandem instructor section: base payment, handycam camera work per package group, a list of
      /// overweight bonuses, and ride-down overrides.
      /// </summary>
      private class TandemInstructorForm : Form
      {
         private readonly PriceEditField Base;
         private readonly CameraWorkForm CameraWork;
         private readonly FormList<ThresholdOverweightForm> OverweightCharges;
         private readonly RideDownPaymentForm RideDownPaymentForm;

         public TandemInstructorForm(TandemInstructorWorkPayment entry) : base(false)
         {
            Base = new(() => entry.BasePayment, PriceInfo.MoneyRoundingFromString, ErroneousState.NoNegativeNumber);
            CameraWork = new(entry.CameraPayment);
            // Stored charges go through GetForm. A type other than ThresholdOverweightCharge is
            // logged, becomes null and is dropped by WhereNotNull, so it is missing from the form
            // and from GetInfo when saved.
            OverweightCharges = new FormList<ThresholdOverweightForm>(
               () => entry.OverweightCharges?.Select(c => GetForm(c)).WhereNotNull()!);
            RideDownPaymentForm = new(entry.RideDownPayment);
            RegisterForms(CameraWork, OverweightCharges, RideDownPaymentForm);
         }

         private ThresholdOverweightForm GetForm(IOverweightCharge overweightCharge) => overweightCharge switch
            {
               ThresholdOverweightCharge c => new(c),
               _ => Log.Error($"{overweightCharge.GetType()} not implemented in TandemForm", (ThresholdOverweightForm?)null)
            };

         public TandemInstructorWorkPayment GetInfo()
         {
            // An empty overweight list is stored as null rather than as an empty array.
            return new(Base.Value, CameraWork.GetInfo(), OverweightCharges.Count == 0 ? null : OverweightCharges.Select(f => f.GetInfo()).ToArray(), RideDownPaymentForm.GetInfo());
         }

         /// <summary>
         /// Each bonus row has its own remove button. The add button appends a blank threshold
         /// form.
         /// </summary>
         public VNode Render()
            => Div(RideDownPaymentForm.Render(), Base.Render(Tr.BasePayment, format: "N2"),
                  Fragment(OverweightCharges.Select(f =>
                     Row(BasicStyles.CardSubChild & Styles.WFull, f.Render(),
                        IconButton(IconButtonType.Remove, () => OverweightCharges.Remove(f), Styles.MLAuto, right: true)))),
                  Button(T.Add2(Tr.OverweightBonus), ButtonType.Info,
                     () => OverweightCharges.Add(new()), Size.Small),
                  H4(Tr.Handycam), CameraWork.Render());

         /// <summary>
         /// Shared base for overweight charge forms: the name must not be whitespace, and the bonus
         /// is a non-negative money amount.
         /// </summary>
         private abstract class BaseOverweightForm<T> : Form<T> where T : IOverweightCharge
         {
            public abstract IOverweightCharge GetInfo();
            public abstract VNode Render();

            protected readonly EditField<string> Name;
            protected readonly PriceEditField Bonus;

            protected BaseOverweightForm(T entry) : base(entry, sendFeedbackEvery: false)
            {
               Name = new(() => Entry.Name, s => s, ErroneousState.NoWhiteSpaceString);
               Bonus = new(() => Entry.Bonus, PriceInfo.MoneyRoundingFromString, ErroneousState.NoNegativeNumber);
            }
         }

         private class ThresholdOverweightForm : BaseOverweightForm<ThresholdOverweightCharge>
         {
            private readonly WeightEditField Weight;
            private readonly BoolEditField SetColor;
            private readonly ColorEditField Color;

            /// <summary>
            /// Blank charge for the add button: no name, default threshold and bonus, no color.
            /// </summary>
            public ThresholdOverweightForm() : this(new ThresholdOverweightCharge(null, default, default, null)) {}

            public ThresholdOverweightForm(ThresholdOverweightCharge entry) : base(entry)
            {
               // The threshold is edited in the weight unit configured as the manifest default.
               Weight = new(() => Entry.Threshold, Projection<ConfigProjection>.Instance.ManifestConfig.DefaultWeightUnit);
               // The color is optional. SetColor starts checked only when a color is stored, and
               // the color field then shows a fixed fallback.
               SetColor = new(() => Entry.Color != null);
               Color = new(() => Entry.Color ?? "#000000");
            }

            public override IOverweightCharge GetInfo() => GetCurrentEntry();

            /// <summary>
            /// The color is written only while SetColor is checked, so unchecking yields null even
            /// though the color field keeps its value.
            /// </summary>
            protected override ThresholdOverweightCharge GetCurrentEntry()
               => new(Name.Value, Weight.Value, Bonus.Value, SetColor.Value ? Color.Value : null);

            public override VNode Render()
               => Div(
                     Name.Render(T.Name, Styles.W40),
                     Bonus.Render(Tr.Bonus, Styles.W40, "N2"),
                     Weight.Render(Tr.Weight, Styles.W40),
                     Row(Styles.ItemsBaseline, SetColor.Value ? Color.Render(Tr.Color, Styles.W20) : null, SetColor.Render(T.Select2(Tr.Color))));
         }
      }

      /// <summary>
      /// External camera section: camera payments per package group plus ride-down overrides, with
      /// no base amount.
      /// </summary>
      private class TandemExternalCameraWorkForm : Form
      {
         public TandemExternalCameraWorkForm(TandemExternalCameraWorkPayment entry) : base(false)
         {
            CameraWork = new(entry.CameraPayment);
            RideDownPayment = new(entry.RideDownPayment);
            RegisterForms(CameraWork, RideDownPayment);
         }

         public TandemExternalCameraWorkPayment GetInfo() => new(CameraWork.GetInfo(), RideDownPayment.GetInfo());

         public VNode Render()
            => Div(RideDownPayment.Render(), CameraWork.Render());

         private readonly CameraWorkForm CameraWork;
         private readonly RideDownPaymentForm RideDownPayment;
      }

      /// <summary>
      /// AFF section: one payment per level. There is no add or remove, so the set of levels comes
      /// from entry; for new entries NewEntry takes it from the configured definitions.
      /// </summary>
      private class AffForm : Form
      {
         public AffForm(AffWorkPayment entry) : base(false)
         {
            Forms = new(() => entry.Levels.Select(p => new AffLevelForm(p)));
            RideDownPaymentForm = new(entry.RideDownPayment);
            RegisterForms(Forms, RideDownPaymentForm);
         }

         public AffWorkPayment GetInfo() => new(Forms.Select(f => f.GetInfo()).ToArray(), RideDownPaymentForm.GetInfo());

         public VNode Render()
            => Div(RideDownPaymentForm.Render(),
               Fragment(Forms.Select(f => f.Render())));

         private readonly FormList<AffLevelForm> Forms;
         private readonly RideDownPaymentForm RideDownPaymentForm;

         private class AffLevelForm : Form<AffWorkLevelPayment>
         {
            public AffLevelForm(AffWorkLevelPayment entry) : base(entry, sendFeedbackEvery: false)
            {
               // The level name is copied as plain text, cannot be edited, and serves as the field
               // label.
               AffLevel = Entry.AffLevel;
               Payment = new(() => Entry.Payment, PriceInfo.MoneyRoundingFromString, ErroneousState.NoNegativeNumber);
            }

            public AffWorkLevelPayment GetInfo() => new(Payment.Value, AffLevel);

            public VNode Render() => Payment.Render(AffLevel, format: "N2");

            private readonly string AffLevel;
            private readonly PriceEditField Payment;
         }
      }

      /// <summary>
      /// Training section. entry may be null when NewEntry found no training definitions; then the
      /// level list lambda returns null and the ride-down form starts from default. GetInfo always
      /// builds a payment object, even when the form started from null.
      /// </summary>
      private class TandemInstructorTrainingForm : Form
      {
         public TandemInstructorTrainingForm(TandemInstructorTrainingWorkPayment entry) : base(false)
         {
            Forms = new(() => entry?.Levels.Select(p => new EntryForm(p)));
            RideDownPaymentForm = new(entry?.RideDownPayment ?? default);
            RegisterForms(Forms, RideDownPaymentForm);
         }

         public TandemInstructorTrainingWorkPayment GetInfo() => new(Forms.Select(f => f.GetInfo()).ToArray(), RideDownPaymentForm.GetInfo());

         public VNode Render()
            => Div(RideDownPaymentForm.Render(),
               Fragment(Forms.Select(f => f.Render())));

         private readonly FormList<EntryForm> Forms;
         private readonly RideDownPaymentForm RideDownPaymentForm;

         /// <summary>
         /// One training level: its name as a label and an editable non-negative payment.
         /// </summary>
         private class EntryForm : Form
         {
            public EntryForm(TandemInstructorTrainingWorkLevelPayment entry) : base(false)
            {
               Level = entry.Level;
               Payment = new(() => entry.Payment, PriceInfo.MoneyRoundingFromString, ErroneousState.NoNegativeNumber);
            }

            public TandemInstructorTrainingWorkLevelPayment GetInfo() => new(Payment.Value, Level);

            public VNode Render() => Row(BasicStyles.AlignItemsBaseline,
               Text(Level),
               Payment.Render(T.Payment, format: "N2"));

            private readonly string Level;
            private readonly PriceEditField Payment;
         }
      }

      /// <summary>
      /// Camera payments per package group. Each group appears at most once, because the add
      /// dropdown offers only groups not yet in the list.
      /// </summary>
      private class CameraWorkForm : Form
      {
         private readonly FormList<PackageGroupPaymentForm> PackageGroupPayments;
         /// <summary>
         /// Group preselected in the add dropdown; default when no unused group remains.
         /// </summary>
         private AggregateID<BC.Package.PackageGroup.PackageGroup> NewPackageGroupSelection;

         public CameraWorkForm(PackageGroupPayment[] entry) : base(false)
         {
            PackageGroupPayments = new(() => entry.Select(p => new PackageGroupPaymentForm(p)));
            ResetNewPackageGroupSelection();
            RegisterForms(PackageGroupPayments);
         }

         /// <summary>
         /// Example: groups A, B and C exist and A is used, so the selection becomes B. After
         /// adding B it becomes C. After adding C it becomes default, and the add row disappears
         /// because NotUsedGroups is empty.
         /// </summary>
         private void ResetNewPackageGroupSelection()
            => NewPackageGroupSelection = NotUsedGroups().FirstOrDefault()?.PackageGroupID ?? default;

         /// <summary>
         /// Groups whose payments are all zero are dropped. PackageGroupPaymentForm.GetInfo already
         /// removes zero amounts, so a group with no non-zero amount has an empty array and is
         /// filtered out here.
         /// </summary>
         public PackageGroupPayment[] GetInfo() => PackageGroupPayments.Select(c => c.GetInfo()).Where(c => c.PackagePayments.Length != 0).ToArray();

         private IEnumerable<PackageGroupEntry> NotUsedGroups() => Projection<PackageGroupProjection>.Instance.Where(g
            => !PackageGroupPayments.Any(c => c.PackageGroupID == g.PackageGroupID));

         public VNode Render()
            => Div(Fragment(PackageGroupPayments.Select(f => f.Render(() => PackageGroupPayments.Remove(f)))),
               !NotUsedGroups().Any() ? null : Row(
                  Text(BC.Webshop.Translation.Add2(BC.Webshop.Translation.CameraPackage)),
                  DropdownPickerComponent<PackageGroupEntry>.Use(
                     Projection<PackageGroupProjection>.Instance[NewPackageGroupSelection]?.PackageGroupInfo.Name!,
                     NotUsedGroups(),
                     g => Text(g.PackageGroupInfo.Name), g => NewPackageGroupSelection = g.PackageGroupID),
                  IconButton(IconButtonType.Add, () =>
                  {
                     // The new group starts with no stored payments, so its form shows every
                     // priced package at 0.
                     PackageGroupPayments.Add(new PackageGroupPaymentForm(new PackageGroupPayment(NewPackageGroupSelection, [])));
                     // Without the reset the selection would still point at the group just added.
                     ResetNewPackageGroupSelection();
                  }, right: true)));
         private class PackageGroupPaymentForm : Form
         {
            public PackageGroupPaymentForm(PackageGroupPayment entry) : base(false)
            {
               PackageGroupID = entry.PackageGroupID;
               // Builds one field per package currently priced in the group, not one per stored
               // payment. Stored amounts are matched by package ID, and unmatched packages start
               // at 0. Stored payments for packages no longer in the price list are not shown. If
               // the group is gone from the projection, the lambda yields null.
               PackagePayments = new(() => Projection<PackageGroupProjection>.Instance[PackageGroupID]?.PackageGroupInfo.PackagePrices.Select(ppr
                  => new PackagePaymentForm(entry.PackagePayments.FirstOrDefault(ppa => ppa.PackageID == ppr.PackageID) ?? new(ppr.PackageID, 0))));
               RegisterForms(PackagePayments);
            }

            public AggregateID<BC.Package.PackageGroup.PackageGroup> PackageGroupID { get; }

            /// <summary>
            /// Zero amounts are left out, so only packages that actually pay something are saved.
            /// </summary>
            public PackageGroupPayment GetInfo() => new(PackageGroupID, PackagePayments.Select(p => p.GetInfo()).Where(p => p.Payment != 0).ToArray());

            public VNode Render(Action remove)
               => Div(

                  Row(Styles.ItemsBaseline,
                     Text($"{BC.Webshop.Translation.CameraPackageGroup}: {Projection<PackageGroupProjection>.Instance[PackageGroupID]?.PackageGroupInfo.Name}"),
                     IconButton(IconButtonType.Remove, remove, Styles.MLAuto, right: false)),
                  Fragment(PackagePayments.Select(p => p.Render())));

            private readonly FormList<PackagePaymentForm> PackagePayments;

            private class PackagePaymentForm : Form
            {
               public PackagePaymentForm(PackagePayment entry) : base(false)
               {
                  PackageID = entry.PackageID;
                  Payment = new(() => entry.Payment, PriceInfo.MoneyRoundingFromString, ErroneousState.NoNegativeNumber);
               }

               public PackagePayment GetInfo() => new(PackageID, Payment.Value);

               /// <summary>
               /// The label is the package name looked up in the package projection.
               /// </summary>
               public VNode Render()
                  => Payment.Render(Projection<PackageProjection>.Instance[PackageID]?.PackageInfo.Name!, format: "N2");

               private readonly AggregateID<BC.Package.Package.Package> PackageID;
               private readonly PriceEditField Payment;
            }
         }
      }

      private partial class RideDownPaymentForm : Form<RideDownPaymentHandling>
      {
         /// <summary>
         /// Ride-down overrides per ride-down type. A null override list makes the lambda return
         /// null.
         /// </summary>
         public RideDownPaymentForm(RideDownPaymentHandling entry) : base(entry, sendFeedbackEvery: false)
         {
            Entries = new(() => entry.RideDownPaymentOverrides?.Select(e => new RideDownPaymentEntryForm(e)));
            RegisterForms(Entries);
         }

         public RideDownPaymentHandling GetInfo() => GetCurrentEntry();

         protected override RideDownPaymentHandling GetCurrentEntry()
         {
            var entries = Entries.Select(e => e.GetInfo()).ToArray();
            // An empty override list is stored as null, matching the null the constructor accepts.
            return new(entries.Length != 0 ? entries : null);
         }

         public VNode Render()
         {
            // Card styling is applied only once at least one override exists. A new override
            // starts as Coach with the default payment type.
            return Div(Entries.Count == 0
               ? null
               : BasicStyles.CardSubChild,
               Button("Add ride-down payment override".T("Ride-Down Preisüberschreibung hinzufügen"),
                  ButtonType.Info,
                  () => Entries.Add(new(new RideDownPaymentHandlingEntry(RideDownType.Coach, BC.Manifest.Work.RideDownPaymentType.Default))),
                  Size.Small),
               Fragment(Entries.Select(e => e.Render(() => Entries.Remove(e)))));
         }

         private readonly FormList<RideDownPaymentEntryForm> Entries;
         private partial class RideDownPaymentEntryForm : Form<RideDownPaymentHandlingEntry>
         {
            private readonly EditField<RideDownType> RideDownType;
            private readonly EditField<RideDownPaymentType> RideDownPaymentType;

            public RideDownPaymentEntryForm(RideDownPaymentHandlingEntry entry) : base(entry, sendFeedbackEvery: false)
            {
               // Both pickers read their initial values through Entry, the entry held by the
               // generic base.
               RideDownType = new(() => Entry.RideDownType);
               RideDownPaymentType = new(() => Entry.RideDownPaymentType);
            }

            public RideDownPaymentHandlingEntry GetInfo() => GetCurrentEntry();

            protected override RideDownPaymentHandlingEntry GetCurrentEntry()
            {
               return new(RideDownType.Value, RideDownPaymentType.Value);
            }

            public VNode Render(Action remove)
            {
               return Row(
                  EnumPicker(RideDownType, t => TranslationExtensions.RideDownTypeTranslation.T(t)),
                  EnumPicker(RideDownPaymentType),
                  IconButton(IconButtonType.Remove, remove, right: true));
            }
         }
      }

      /// <summary>
      /// Shared surface of the two restriction forms, letting PaymentForm render and read either
      /// one through a single field.
      /// </summary>
      private interface IRestrictionForm
      {
         VNode Render();
         IWorkPaymentApplicationRestriction GetInfo();
      }
   }

   /// <summary>
   /// Edits a payment group's name and member list. A default GroupID means the group does not
   /// exist yet.
   /// </summary>
   private class GroupForm : Form<WorkPaymentGroupInfo>, IForm
   {
      private readonly AggregateID<PersonGroupRestriction> GroupID;
      private readonly EditField<string> Name;
      private readonly EditFieldList<EditField<AggregateID<Person>>> Members;

      public GroupForm(AggregateID<PersonGroupRestriction> groupID, WorkPaymentGroupInfo entry) : base(entry, sendFeedbackEvery: false)
      {
         GroupID = groupID;
         Name = new(() => entry.Name, s => s, ErroneousState.NoWhiteSpaceString);
         // Each member ID sits in its own edit field, so the list can add and remove members
         // individually.
         Members = new EditFieldList<EditField<AggregateID<Person>>>(() => entry.Members?.Select(pid => new EditField<AggregateID<Person>>(() => pid)));
         RegisterForms(Members);
      }

      public VNode RenderHeader()
      {
         // The person search lists only enabled persons and excludes current members through
         // ExceptBy, so this dropdown cannot add the same person twice.
         return Div(
            Name.Render(T.Name),
            DropdownSearchComponent<BC.Manifest.Person.PersonProjection.PersonEntry>.Use(
               T.Add2(Tr.Person),
               Projection<BC.Manifest.Person.PersonProjection>.Instance.GetEnabledPersonsUnordered()
                  .ExceptBy(Members.Select(f => f.Value), p => p.PersonID),
               e =>
               {
                  // A cleared selection gives default and is ignored; only a real pick adds a
                  // member.
                  var id = e?.PersonID ?? default;
                  if(id != default)
                     Members.Add(new EditField<AggregateID<Person>>(() => id));
               },
               () => null,
               p => RenderHelper.RenderPersonSearchCard(p)));
      }

      public VNode Render()
      {
         return Div(Fragment(Members.Select(f => Row(BasicStyles.AlignItemsBaseline,
            Text(Projection<BC.Manifest.Person.PersonProjection>.Instance[f.Value]?.NickLastNameOrganization! ?? $"[{BC.Webshop.Translation.Removed}]", Styles.FontBold),
            IconButton(IconButtonType.Remove, () => Members.Remove(f), right: true)))));
      }

      /// <summary>
      /// Delete is always enabled and sends RemoveWorkPaymentGroup for GroupID, unlike Apply, which
      /// needs changes and no errors.
      /// </summary>
      public VNode RenderFooter(Action closeForm)
         => Row(
            Button(T.Apply, onClick: () => new CommandAction(Apply(), close: closeForm), enabled: HasChanged && !HasErrors),
            Button(T.Close, ButtonType.Secondary, onClick: closeForm),
            Button(T.Delete, ButtonType.Danger, onClick: () => new CommandAction(new RemoveWorkPaymentGroup(GroupID), close: closeForm))
         );

      private ICommand? Apply()
      {
         // A default ID registers a new group under a freshly created ID; otherwise the existing
         // group is changed.
         if(GroupID == default)
            return new RegisterWorkPaymentGroup(AggregateID<PersonGroupRestriction>.Create(), GetInfo());
         else
            return new ChangeWorkPaymentGroup(GroupID, GetInfo());
      }

      /// <summary>
      /// An empty member list is stored as null; the list view counts null as 0 members.
      /// </summary>
      private WorkPaymentGroupInfo GetInfo()
         => new(Name.Value, Members.Count == 0 ? null : Members.Select(f => f.Value).ToArray());
   }

   /// <summary>
   /// Contract used by Render for the right column: header, body, and a footer that gets the close
   /// callback.
   /// </summary>
   private interface IForm
   {
      VNode RenderHeader();
      VNode Render();
      VNode RenderFooter(Action closeForm);
   }
}
