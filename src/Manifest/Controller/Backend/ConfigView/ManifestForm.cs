/*
 * Builds the backend editor for the manifest settings and turns its edits back into a new
 * ManifestConfigInfo. The constructor creates one edit field or sub-form per setting, each seeded
 * by a lambda that reads the matching value from the config returned by getConfig. Render lays
 * these fields out in grouped sections, showing some only when a related checkbox is ticked.
 * GetNewConfig reads every field's current Value and assembles a new config, writing null for
 * empty collections. A few settings live only in the form: the observer-limit checkbox and the
 * "has own default altitude" flags are derived on load and folded back into other values on save.
 */
using System;
using System.Linq;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.UI.React;
using BC.Manifest.Config;
using ACL.Units;
using System.Collections.Generic;
using ACL.MUI.Components;
using System.Linq;
using static ACL.MUI.DOM;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.Sys;
using ACL.UI.React;
using BC;
using BC.Manifest;
using BC.Manifest.Config;
using BC.Manifest.LoadSheet;
using MainApp.Manifest.Helpers;
using MainApp.Manifest.TranslationExtensions;

namespace MainApp.Manifest.Controller.Backend.ConfigView
{
	class ManifestForm : ConfigForm<ManifestConfigInfo>
	{
		/// <summary>
		/// Parsed with decimal.Parse and checked by CoordinateValidation against the range -90 to
		/// 90.
		/// </summary>
		private readonly EditField < decimal > Latitude;

		private readonly EditField < decimal > Longitude;

		private readonly AltitudeEditField DefaultAltitude;

		private readonly EditFieldList < AltitudeEditField > PredefinedAltitudes;

		private readonly EditField < AltitudeUnit > DefaultAltitudeUnit;

		private readonly EditField < WeightUnit > DefaultWeightUnit;

		private readonly BoolEditField DisplayTeamNames;

		private readonly BoolEditField DisplayTeamNamesInAllSlots;

		private readonly BoolEditField DefaultToAbsoluteLoadTimes;

		private readonly BoolEditField DefaultToRelativeTimesOnAbsoluteStartDefinition;

		/// <summary>
		/// One sub-form per custom timeline bar; GetNewConfig writes null instead of an empty array
		/// when the list is empty.
		/// </summary>
		private readonly FormList < CustomTimeBarForm > CustomBars;

		private readonly BoolEditField HideMismatchedStaffInSearch;

		private readonly BoolEditField DisableAttendance;

		private readonly BoolEditField AutoAttendance;

		private readonly BoolEditField ApplyChangesToAllGroupedSportsJumpers;

		private readonly BoolEditField EnableTandemLevels;

		private readonly BoolEditField CopilotReducesLoadCapacity;

		private readonly BoolEditField ObserverUsesCoPilotSlot;

		/// <summary>
		/// Exists only in the form; its state comes from whether MaxObserversPerLoad differs from
		/// -1, and the config stores only the number.
		/// </summary>
		private readonly BoolEditField RestrictObserversPerLoad;

		/// <summary>
		/// Holds -1 for "no limit"; otherwise the maximum number of observers per load.
		/// </summary>
		private readonly EditField<int> MaxObserversPerLoad;

		private readonly EditField<ManifestQueueCountDisplayMode> ManifestQueueCountDisplayMode;

		/// <summary>
		/// Holds one sub-form for every SportjumperType enum value, whether that type is enabled or
		/// not.
		/// </summary>
		private readonly FormList < SportjumperTypeForm > SportjumperTypes;

		private readonly EditFieldList < EditField < string > > Premiums;

		private readonly BoolEditField DisplayAffStudentsOnTop;

		private readonly BoolEditField EnableAffWeightLimit;

		/// <summary>
		/// Used only while EnableAffWeightLimit is ticked; otherwise its value is dropped on save.
		/// </summary>
		private readonly WeightEditField AffWeightLimit;

		private readonly BoolEditField ShowAFFCheckInQueue;

		private readonly EditField < StaffAutoPaymentMode > StaffAutoPaymentMode;

		private readonly EditField < int > ReserveExpiration;

		private readonly EditField < string > AffNameOverride;

		private readonly JumperAppearanceForm Sport;

		private readonly JumperAppearanceForm Observer;

		private readonly JumperAppearanceForm SpecialtyJump;

		private readonly JumperAppearanceForm TandemInstructor;

		private readonly JumperAppearanceForm TandemStudent;

		private readonly JumperAppearanceForm TandemVideographer;

		private readonly JumperAppearanceForm AffInstructor;

		private readonly JumperAppearanceForm AffStudent;

		private readonly JumperAppearanceForm TandemInstructorTrainingInstructor;

		private readonly JumperAppearanceForm TandemInstructorTrainingStudent;

		private readonly JumperAppearanceForm Team;

		private readonly BoolEditField ShowStaffVideoForTeams;

		public ManifestForm(
				Func < ManifestConfigInfo > getConfig
		)
				: base(getConfig)
				{
			// Bounds are inclusive, so 90 passes and 90.5 fails with "latitude has to be smaller
			// than 90".
			this.Latitude = new(() => getConfig().Latitude, decimal.Parse, d => this.CoordinateValidation(d, "latitude", -90, 90));
			this.Longitude = new(() => getConfig().Longitude, decimal.Parse, d => this.CoordinateValidation(d, "longitude", -180, 180));
			// The unit argument is read once here, when the form is built, not each time the
			// getter runs.
			this.DefaultAltitude = new(() => getConfig().DefaultAltitude, getConfig().DefaultAltitudeUnit);
			// Each stored altitude gets its own field whose getter returns that captured altitude
			// rather than reading the config again.
			this.PredefinedAltitudes = new(() => getConfig().PredefinedAltitudes.Select(a
					=> new AltitudeEditField(() => a, getConfig().DefaultAltitudeUnit)));
			this.DefaultAltitudeUnit = new(() => getConfig().DefaultAltitudeUnit);
			this.DefaultWeightUnit = new(() => getConfig().DefaultWeightUnit);
			this.DisplayTeamNames = new(() => getConfig().DisplayTeamNames);
			this.DisplayTeamNamesInAllSlots = new(() => getConfig().DisplayTeamNamesInAllSlots);
			this.DefaultToAbsoluteLoadTimes = new(() => getConfig().DefaultToAbsoluteLoadTimes);
			this.DefaultToRelativeTimesOnAbsoluteStartDefinition = new(
					() => getConfig().DefaultToRelativeTimesOnAbsoluteStartDefinition);
			// The `?.` makes the getter return null when the config has no custom bars.
			this.CustomBars = new(() => getConfig().CustomBars?.Select(b => new CustomTimeBarForm(b)));
			this.HideMismatchedStaffInSearch = new(() => getConfig().HideMismatchedStaffInSearch);
			this.DisableAttendance = new(() => getConfig().DisableAttendance);
			this.AutoAttendance = new(() => getConfig().AutoAttendance);
			this.ApplyChangesToAllGroupedSportsJumpers = new(() => getConfig().ApplyChangesToAllGroupedSportsJumpers);
			this.EnableTandemLevels = new(() => getConfig().EnableTandemLevels);
			this.CopilotReducesLoadCapacity = new(() => getConfig().CopilotReducesLoadCapacity);
			this.ObserverUsesCoPilotSlot = new(() => getConfig().ObserverUsesCoPilotSlot);
			// -1 is the "unrestricted" marker, so any other stored value, including 0, starts with
			// the checkbox ticked.
			this.RestrictObserversPerLoad = new(() => getConfig().MaxObserversPerLoad != -1);
			this.MaxObserversPerLoad = new(() => getConfig().MaxObserversPerLoad, int.Parse);
			// Switching the restriction on resets the maximum to 0; switching it off writes -1
			// back. GetNewConfig saves only MaxObserversPerLoad, so the checkbox state survives
			// only through this value.
			this.RestrictObserversPerLoad.ValueChanged += (sender, e) =>
					this.MaxObserversPerLoad.Value = e.NewValue ? 0 : -1;
			this.ManifestQueueCountDisplayMode = new(() => getConfig().ManifestQueueCountDisplayMode);
			this.SportjumperTypes = new(() =>
			{
				// A null DisabledSportTypes leaves types null, and the next line treats that as
				// "every type enabled".
				HashSet<SportjumperType> types = getConfig().DisabledSportTypes?.ToHashSet();
				// A type is enabled unless it appears in the disabled set. When
				// DefaultSportAltitudes is null, the `?.` chain yields null and the altitude falls
				// back to zero in the default unit. SportjumperTypeForm treats zero as "no
				// separate default altitude".
				return Enum.GetValues<SportjumperType>().Select(t => new SportjumperTypeForm(t, types == null || !types.Contains(t), getConfig().DefaultSportAltitudes?.FirstOrDefault(a => a.Type == t).DefaultAltitude ?? new(decimal.Zero, getConfig().DefaultAltitudeUnit), getConfig().DefaultAltitudeUnit)).ToList();
			});
			// Each stored premium goes through MakePremiumEditField, so loaded and newly added
			// entries are trimmed and validated the same way.
			this.Premiums = new(() => getConfig().Premiums?.Select(this.MakePremiumEditField));
			this.DisplayAffStudentsOnTop = new(() => getConfig().JumpEdit.AffJump.DisplayStudentsOnTop);
			// The checkbox is derived from whether a limit exists; the config has no separate
			// flag.
			this.EnableAffWeightLimit = new(() => getConfig().JumpEdit.AffJump.WeightLimit.HasValue);
			// With no stored limit, the field starts at 0 in the default weight unit, so it has a
			// value to show once the checkbox is ticked.
			this.AffWeightLimit = new(() => getConfig().JumpEdit.AffJump.WeightLimit
					?? new(0, getConfig().DefaultWeightUnit), getConfig().DefaultWeightUnit);
			this.ShowAFFCheckInQueue = new(() => getConfig().JumpEdit.AffJump.ShowCheckInQueue);
			this.StaffAutoPaymentMode = new(() => getConfig().StaffAutoPaymentMode);
			// The reserve expiry is an integer parsed with int.Parse, and negative entries are
			// flagged as errors.
			this.ReserveExpiration = new(() => getConfig().Expiration.ReserveParachute, int.Parse, ErroneousState.NoNegativeNumber);
			// The identity parser stores the text exactly as typed, without trimming.
			this.AffNameOverride = new(() => getConfig().AffNameOverride, s => s);
			this.Sport = new(() => getConfig().JumpAppearance.SportJump.Jumper, JumperType.SportJump);
			this.Observer = new(() => getConfig().JumpAppearance.Observer.Observer, JumperType.Observer);
			this.SpecialtyJump = new(() => getConfig().JumpAppearance.SpecialtyJump.Jumper, JumperType.SpecialtyJump);
			this.TandemInstructor = new(() => getConfig().JumpAppearance.TandemJump.Instructor,JumperType.TandemInstructor);
			this.TandemStudent = new(() => getConfig().JumpAppearance.TandemJump.Student, JumperType.TandemStudent);
			this.TandemVideographer = new(() => getConfig().JumpAppearance.TandemJump.Videographer, JumperType.Videographer);
			this.AffInstructor = new(() => getConfig().JumpAppearance.AffJump.Instructor, JumperType.AffInstructor);
			this.AffStudent = new(() => getConfig().JumpAppearance.AffJump.Student, JumperType.AffStudent);
			this.TandemInstructorTrainingInstructor =
					new(() => getConfig().JumpAppearance.TandemInstructorTrainingJump.Instructor,
					JumperType.TandemInstructorTrainingInstructor);
			this.TandemInstructorTrainingStudent =
					new(() => getConfig().JumpAppearance.TandemInstructorTrainingJump.Student,
					JumperType.TandemInstructorTrainingStudent);
			this.Team = new(() => getConfig().JumpAppearance.TeamJump.Jumper, JumperType.Team);
			this.ShowStaffVideoForTeams = new(() => getConfig().VideoOptions.ShowStaffVideoForTeams);

			// Only the lists and the sub-forms are passed here; the scalar fields are not.
			this.RegisterForms(this.PredefinedAltitudes, this.CustomBars, this.SportjumperTypes, this.Premiums,
					this.Sport, this.Observer, this.SpecialtyJump, this.TandemInstructor,
					this.TandemStudent, this.TandemVideographer, this.AffInstructor, this.AffStudent,
					this.TandemInstructorTrainingInstructor, this.TandemInstructorTrainingStudent, this.Team);
				}

		/// <summary>
		/// Returns an error state with a message when value lies outside [min, max]; values equal
		/// to either bound are accepted. For example, longitude -181 fails the first check, and
		/// -180 passes both.
		/// </summary>
		private ErroneousState CoordinateValidation(decimal value, string name, decimal min, decimal max)
		{
			if(value < min) return new ErroneousState(true, $"{name} has to be greater than {min}");
			if(value > max) return new ErroneousState(true, $"{name} has to be smaller than {max}");
			return ErroneousState.False;
		}

		/// <summary>
		/// Edits the initials and color for one jumper type. The JumperType given to the
		/// constructor only supplies the translated row label.
		/// </summary>
		private class JumperAppearanceForm : Form
		{
			private readonly JumperType jumperType;

			private readonly EditField<string> Initials;

			private readonly ColorEditField Color;

			public JumperAppearanceForm(Func<JumperAppearance> getInfo, JumperType jumperType) : base(false)
			{
				this.jumperType = jumperType;
				// The initials are stored exactly as typed and must pass the NoWhiteSpaceString
				// check.
				this.Initials = new(() => getInfo().Initials, s => s, ErroneousState.NoWhiteSpaceString);
				this.Color = new(() => getInfo().Color);
			}

			public VNode Render()
			{
				return DOM.Row(BasicStyles.AlignItemsBaseline,
					DOM.Text(this.jumperType.T(), BasicStyles.W10C),
					this.Initials.Render(BC.Tr.Initials), this.Color.Render(BC.Tr.Color));
			}

			/// <summary>
			/// Builds a fresh JumperAppearance from the current field values; GetNewConfig calls
			/// this once per jumper kind.
			/// </summary>
			public JumperAppearance GetInfo() => new(this.Initials.Value, this.Color.Value);
		}

		/// <summary>
		/// One row of the sport-jump section: whether the type is enabled, and whether it has its
		/// own default altitude.
		/// </summary>
		private class SportjumperTypeForm : Form
		{
			public SportjumperType Type { get; }

			public BoolEditField Enabled { get; }

			public BoolEditField HasDifferentDefaultAltitude { get; }

			public AltitudeEditField DefaultAltitude { get; }

			public SportjumperTypeForm(SportjumperType type, bool enabled, Altitude defaultAltitude,
					AltitudeUnit defaultUnit) : base(false)
			{
				this.Type = type;
				this.Enabled = new(() => enabled);
				// The flag starts ticked only for a nonzero altitude; for example, a type with no
				// stored entry gets zero from the constructor and starts unticked.
				this.HasDifferentDefaultAltitude = new(() => defaultAltitude.Value != decimal.Zero);
				this.DefaultAltitude = new(() => defaultAltitude, defaultUnit);
			}

			/// <summary>
			/// The parachute button flips HasDifferentDefaultAltitude. The altitude field is always
			/// rendered but gets the NotVisible style while the flag is off;
			/// GetDefaultSportAltitudes then skips that type, so the hidden value is not saved.
			/// </summary>
			public VNode Render()
			{
				return DOM.Row(BasicStyles.AlignItemsBaseline, DOM.Div(BasicStyles.W15C, this.Enabled.Render(this.Type.T())),
						DOM.IconButton("fas fa-parachute-box",
								() => this.HasDifferentDefaultAltitude.Value = !this.HasDifferentDefaultAltitude.Value),
						DOM.Div(this.HasDifferentDefaultAltitude.Value ? null : Styles.NotVisible,
								this.DefaultAltitude.Render(BC.Tr.DefaultAltitude, BasicStyles.W8C)));
			}
		}

		/// <summary>
		/// Edits one extra timeline bar: its type, time offset and color.
		/// </summary>
		private class CustomTimeBarForm : Form
		{
			private readonly EditField<CustomTimeBarType> Type;

			private readonly TimeSpanEditField Offset;

			private readonly ColorEditField Color;

			public CustomTimeBarForm(CustomTimeBar info) : base(false)
			{
				// A null info, as passed by the "add bar" button in Render, gives the enum's
				// default type, a zero offset and the fixed color string below.
				this.Type = new(() => info?.Type ?? default);
				this.Offset = new(() => info?.Offset ?? default);
				this.Color = new(() => info?.Color ?? "#000000");
			}

			public VNode Render()
			{
				return DOM.Row(DOM.Text($"{ACL.MUI.T.Type}:"),
						DOM.Div(BasicStyles.W20C, DOM.EnumPicker(this.Type, type => CustomTimeBarTypeTranslations.T(type))),
						this.Offset.Render(BC.Tr.Offset), this.Color.Render(BC.Tr.Color));
			}

			/// <summary>
			/// Builds a CustomTimeBar from the three current field values.
			/// </summary>
			public CustomTimeBar GetInfo()
			{
				return new(this.Type.Value, this.Offset.Value, this.Color.Value);
			}
		}

		/// <summary>
		/// Parsed text is trimmed, and `?.` keeps a null entry null; the add button calls this with
		/// null to create an empty premium.
		/// </summary>
		private EditField<string> MakePremiumEditField(string premium) => new(() => premium, p => p?.Trim(), ErroneousState.NoWhiteSpaceString);

		/// <summary>
		/// Builds the whole editor as nested divs, one ChildContainer per group: location and
		/// default altitude, predefined altitudes, units, behaviour checkboxes, sport types,
		/// premiums, team display, timeline bars, AFF options, reserve expiry and jumper
		/// appearances. The country text is recomputed on each render from the current latitude and
		/// longitude values. List rows come with remove buttons, and predefined altitudes also get
		/// up/down buttons. New altitudes use the default altitude unit of the config currently
		/// returned by GetConfig.
		/// </summary>
		public override VNode Render()
		{
			// Fields that depend on a checkbox are passed as null while it is unticked: the
			// observer maximum, "in all slots" under team names, and the AFF weight limit. Their
			// values are still kept and handled in GetNewConfig. Staff auto-payment modes other
			// than None and AfterLanding fall back to BC.Log.MissingTranslation for their label.
			return DOM.Div(BasicStyles.WidthFitContent,
				DOM.Div(BasicStyles.ChildContainer,
					DOM.Row(BasicStyles.AlignItemsBaseline,
					this.Latitude.Render(BC.Tr.Latitude), this.Longitude.Render(BC.Tr.Longitude),
					DOM.Text(GpsCountries.GetExactOrNearestCountry(this.Latitude.Value, this.Longitude.Value))),
					this.DefaultAltitude.Render(BC.Tr.DefaultAltitude)),
				DOM.Div(BasicStyles.ChildContainer,
					DOM.H4(BC.Tr.PredefinedAltitudes, Styles.HeaderStyle),
					DOM.Fragment(this.PredefinedAltitudes.Items.Select(a => DOM.Row(this.PredefinedAltitudes.RenderUpDownHorizontal(a),
						a.Render(BC.Tr.Altitude), ConfigController.RenderTrashIcon(() => this.PredefinedAltitudes.Remove(a))))),
					DOM.Button(ACL.MUI.T.Add2(BC.Tr.Altitude), ButtonType.Sucess, () => this.PredefinedAltitudes.Add(
							new(() => new Altitude(), this.GetConfig().DefaultAltitudeUnit)))),
				DOM.Div(BasicStyles.ChildContainer,
					DOM.H4(BC.Tr.DefaultUnits, Styles.HeaderStyle),
					DOM.Row(DOM.EnumPicker(this.DefaultAltitudeUnit), DOM.EnumPicker(this.DefaultWeightUnit))),
				DOM.Div(BasicStyles.ChildContainer,
					this.HideMismatchedStaffInSearch.Render(BC.Tr.HideTandemInstructorsWithWeightMismatch),
					this.DisableAttendance.Render(BC.Tr.DisableAttendance),
					this.AutoAttendance.Render(BC.Tr.AutoAttendance),
					this.ApplyChangesToAllGroupedSportsJumpers.Render(BC.Tr.ApplyChangesAllGroupedSportsJumpers),
					this.EnableTandemLevels.Render(BC.Tr.EnableTandemLevels),
					this.CopilotReducesLoadCapacity.Render(InternationalString.T("Copilot reduces load capacity", "Kopilot verringert Kapazität")),
					this.ObserverUsesCoPilotSlot.Render(InternationalString.T("Observer uses co-pilot slot", "Beobachter benutzt Sitz des Kopiloten")),
					DOM.Row(ACL.NUI.Styles.ItemsBaseline, this.RestrictObserversPerLoad.Render(InternationalString.T("Restrict number of observers", "Anzahl der Beobachter limitieren")),
						!this.RestrictObserversPerLoad.Value ? null : this.MaxObserversPerLoad.Render(InternationalString.T("Maximum count of observers per load", "Maximalanzahl von Beobachtern pro Flugzeug"))),
					DOM.Row(ACL.NUI.Styles.ItemsBaseline,
						DOM.Text(InternationalString.T("Manifest queue count display", "Anzeige Warteschlange Manifest")),
						DOM.EnumPicker(this.ManifestQueueCountDisplayMode))),
				DOM.Div(BasicStyles.ChildContainer,
					DOM.H4(BC.Tr.SportJump, Styles.HeaderStyle),
					DOM.Fragment(this.SportjumperTypes.Items.Select(f => f.Render()))),
				DOM.Div(BasicStyles.ChildContainer,
					DOM.H4(BC.Tr.Premiums, Styles.HeaderStyle),
					DOM.Fragment(this.Premiums.Items.Select(p => DOM.Row(p.Render(ACL.MUI.T.Name),
						DOM.IconButton(IconButtonType.Trash, () => this.Premiums.Remove(p))))),
					DOM.Button(ACL.MUI.T.Add2(BC.Tr.Premium), ButtonType.Info,
						() => this.Premiums.Add(this.MakePremiumEditField(null)))),
				DOM.Div(BasicStyles.ChildContainer, this.DisplayTeamNames.Render(BC.Tr.DisplayTeamNames),
						!this.DisplayTeamNames.Value ? null : this.DisplayTeamNamesInAllSlots.Render(BC.Tr.InAllSlots,
								ACL.NUI.Styles.ML8),
						this.DefaultToAbsoluteLoadTimes.Render(BC.Tr.DefaultToAbsoluteLoadTimes),
						this.DefaultToRelativeTimesOnAbsoluteStartDefinition.Render(
								BC.Tr.DefaultToRelativeTimesOnAbsoluteStartDefinition)),

				DOM.Div(BasicStyles.ChildContainer,
					DOM.H4(BC.Tr.ExtraTimelineBars),
					DOM.Fragment(this.CustomBars.Items.Select(f => DOM.Row(f.Render(),
						ConfigController.RenderTrashIcon(() => this.CustomBars.Remove(f))))),
					DOM.Button(ACL.MUI.T.Add2(BC.Tr.Bar), ButtonType.Info, () => this.CustomBars.Add(new(null)))),
				DOM.Div(BasicStyles.ChildContainer, this.DisplayAffStudentsOnTop.Render(BC.Tr.DisplayAffStudentsOnTop),
					DOM.Row(BasicStyles.AlignItemsBaseline,
						this.EnableAffWeightLimit.Render(BC.Tr.EnableAffWeightLimit),
						!this.EnableAffWeightLimit.Value ? null : this.AffWeightLimit.Render(BC.Tr.AffWeightLimit)),
						this.ShowAFFCheckInQueue.Render(BC.Tr.ShowAffCheckInQueue),
					DOM.Row(BasicStyles.AlignItemsBaseline,
						DOM.Text(BC.Tr.StaffAutoPayment),
						DOM.EnumPicker(this.StaffAutoPaymentMode,
						m => m switch
						{
							BC.Manifest.Config.StaffAutoPaymentMode.None => InternationalString.T("No auto payment", "Keine automatische Bezahlung"),
							BC.Manifest.Config.StaffAutoPaymentMode.AfterLanding => InternationalString.T("After confirmed landing", "Nach Bestätigung der Landung"),
							_ => BC.Log.MissingTranslation(),
						}))),
				DOM.Div(BasicStyles.ChildContainer, this.ReserveExpiration.Render(BC.Tr.ReserveExpiresAfter)),
				DOM.Div(BasicStyles.ChildContainer,
					DOM.Row(BasicStyles.AlignItemsBaseline, DOM.Text(BC.Tr.AffNameOverride, BasicStyles.W10C), this.AffNameOverride.Render()),
					this.Sport.Render(),
					this.Observer.Render(),
					this.SpecialtyJump.Render(),
					this.TandemInstructor.Render(),
					this.TandemStudent.Render(),
					this.TandemVideographer.Render(),
					this.AffInstructor.Render(),
					this.AffStudent.Render(),
					this.TandemInstructorTrainingInstructor.Render(),
					this.TandemInstructorTrainingStudent.Render(),
					this.Team.Render()
				));
		}

		/// <summary>
		/// Reads every field's current Value into a new config. The arguments to ManifestConfigInfo
		/// are positional, so their order must match its constructor.
		/// </summary>
		protected override ManifestConfigInfo GetNewConfig()
		{
			decimal latitude = this.Latitude.Value;
			decimal longitude = this.Longitude.Value;
			Altitude defaultAltitude = this.DefaultAltitude.Value;
			RecordMemberArray<Altitude> predefinedAltitudes = this.PredefinedAltitudes.Items.Select(a => a.Value).ToArray();
			AltitudeUnit defaultAltitudeUnit = this.DefaultAltitudeUnit.Value;
			WeightUnit defaultWeightUnit = this.DefaultWeightUnit.Value;
			bool displayTeamNames = this.DisplayTeamNames.Value;
			// Tied to DisplayTeamNames, so a hidden "in all slots" tick is saved as false.
			bool displayTeamNamesInAllSlots = this.DisplayTeamNames.Value && this.DisplayTeamNamesInAllSlots.Value;
			bool defaultToAbsoluteLoadTimes = this.DefaultToAbsoluteLoadTimes.Value;
			bool defaultToRelativeTimesOnAbsoluteStartDefinition =
					this.DefaultToRelativeTimesOnAbsoluteStartDefinition.Value;
			// An empty list becomes null, matching the `?.` null handling when the constructor
			// loads the bars.
			RecordMemberArray<CustomTimeBar> customBars = this.CustomBars.Count == 0 ? null
					: this.CustomBars.Items.Select(f => f.GetInfo()).ToArray();
			// Appearances are grouped by jump kind: tandem takes instructor, student and
			// videographer, while AFF and instructor training take instructor and student.
			JumpAppearanceConfigInfo jumpAppearance = new(
					new(this.Sport.GetInfo()), new(this.Observer.GetInfo()),
					new(this.SpecialtyJump.GetInfo()), new(this.TandemInstructor.GetInfo(),
						this.TandemStudent.GetInfo(), this.TandemVideographer.GetInfo()),
					new(this.AffInstructor.GetInfo(), this.AffStudent.GetInfo()),
					new(this.TandemInstructorTrainingInstructor.GetInfo(),
						this.TandemInstructorTrainingStudent.GetInfo()), new(this.Team.GetInfo()));
			bool displayStudentsOnTop = this.DisplayAffStudentsOnTop.Value;
			// A disabled limit is saved as null, which the constructor reads back as an unticked
			// checkbox with a zero-weight field.
			Weight? weightLimit = this.EnableAffWeightLimit.Value ? this.AffWeightLimit.Value : null;
			// MaxObserversPerLoad is passed through directly; it already holds -1 when observers
			// are unrestricted.
			return new(latitude, longitude, defaultAltitude, predefinedAltitudes,
				defaultAltitudeUnit, defaultWeightUnit, displayTeamNames,
				displayTeamNamesInAllSlots, defaultToAbsoluteLoadTimes,
				defaultToRelativeTimesOnAbsoluteStartDefinition, customBars, jumpAppearance,
				new(new(displayStudentsOnTop, weightLimit, this.ShowAFFCheckInQueue.Value)),
				this.AffNameOverride.Value,
				this.HideMismatchedStaffInSearch.Value, this.DisableAttendance.Value,
				this.AutoAttendance.Value, this.ApplyChangesToAllGroupedSportsJumpers.Value,
				this.EnableTandemLevels.Value, this.CopilotReducesLoadCapacity.Value,
				this.ObserverUsesCoPilotSlot.Value, this.MaxObserversPerLoad.Value,
				this.ManifestQueueCountDisplayMode.Value, this.StaffAutoPaymentMode.Value,
				new(this.ReserveExpiration.Value), GetDisabledSportjumperTypes(),
				GetDefaultSportAltitudes(), GetPremiums(), new(this.ShowStaffVideoForTeams.Value));
		}

		/// <summary>
		/// Collects the types whose Enabled box is unticked, returning null when there are none.
		/// The constructor reads null as "all enabled", so both forms load the same way.
		/// </summary>
		private SportjumperType[] GetDisabledSportjumperTypes()
		{
			SportjumperType[] disabledJumpers = this.SportjumperTypes.Items.Where(f => !f.Enabled.Value).Select(f => f.Type).ToArray();
			if(disabledJumpers.Length == 0) return null;
			return disabledJumpers;
		}

		/// <summary>
		/// Includes only types whose own-altitude flag is on; others, and an all-off list (saved as
		/// null), fall back to zero altitude on the next load.
		/// </summary>
		private SportjumperTypeDefaultAltitude[] GetDefaultSportAltitudes()
		{
			SportjumperTypeDefaultAltitude[] altitudes = this.SportjumperTypes.Items.Where(f => f.HasDifferentDefaultAltitude.Value)
					.Select(f => new SportjumperTypeDefaultAltitude(f.Type, f.DefaultAltitude.Value)).ToArray();
			if(altitudes.Length == 0) return null;
			return altitudes;
		}

		/// <summary>
		/// Returns the trimmed premium values in list order, or null when the list is empty.
		/// </summary>
		private string[] GetPremiums()
		{
			string[] premiums = this.Premiums.Items.Select(p => p.Value).ToArray();
			if (premiums.Length == 0) return null;
			return premiums;
		}
	}
}
