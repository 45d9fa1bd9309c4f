/*
 * Edits a load viewer configuration. Each field gets a getter closure into the current config,
 * Render lays the fields out in grouped sections, and GetNewConfig builds a fresh
 * LoadViewerConfigInfo from their values. Three nested forms handle editable parts of the config:
 * a reorderable list of offset colours, a pair of load view checkboxes used for gear-up time and
 * altitude, and one name display row per jumper type. GetNewConfig turns an empty offset colour
 * list into null. It also drops name display entries left at their defaults, and turns an empty
 * name display dictionary into null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ACL.Sys;
using ACL.MUI.Form;
using ACL.MUI;
using MainApp.Manifest;
using BC;
using BC.Manifest.LoadSheet;
using BC.Manifest.Config;
using ACL.UI.React;
using MainApp.Manifest.TranslationExtensions;
using ACL.NUI;

using static ACL.MUI.DOM;

namespace MainApp.Manifest.Controller.Backend.ConfigView
{
	partial class LoadViewerForm : ConfigForm<LoadViewerConfigInfo>
	{
		private readonly BoolEditField LoadViewInExitOrder;
		private readonly BoolEditField ShowLandedLoads;
		private readonly EditField<int> OldLoadSheetCount;
		private readonly EditField<int> LoadSheetCount;
		private readonly TimeSpanEditField MaxTakenOffStartTimeDistance;
		private readonly TimeSpanEditField MaxUpcomingStartTimeDistance;
		private readonly EditField<UsedSlotDisplayMode> UsedSlotDisplayMode;
		private readonly EditField<decimal> RemPixelModifier;
		private readonly EditField<StartDisplayMode> StartDisplayModeField;
		private readonly ColorEditField DefaultColor;
		private readonly BoolEditField HideRefuelDelay;

		private readonly FormList<OffsetColorForm> OffsetColors;
		private readonly LoadViewDisplayOptionsForm GearUpTime;
		private readonly LoadViewDisplayOptionsForm Altitude;
		private readonly FormList<PersonNameDisplayForm> PersonNameDisplay ;

		public LoadViewerForm(Func<LoadViewerConfigInfo> getConfig) : base(getConfig)
		{
			LoadViewInExitOrder = new BoolEditField(() => GetConfig().LoadViewInExitOrder);
			ShowLandedLoads = new BoolEditField(() => GetConfig().ShowLandedLoads);
			// The old count is validated with NoNegativeNumber and the upcoming count with
			// NoLower1Number, so the two counts carry different error states.
			OldLoadSheetCount = new EditField<int>(() => GetConfig().OldLoadsheetCount, int.Parse, ErroneousState.NoNegativeNumber);
			LoadSheetCount = new EditField<int>(() => GetConfig().LoadsheetCount, int.Parse, ErroneousState.NoLower1Number);
			MaxTakenOffStartTimeDistance = new TimeSpanEditField(() => GetConfig().MaxTakenOffStartTimeDistance);
			MaxUpcomingStartTimeDistance = new TimeSpanEditField(() => GetConfig().MaxUpcomingStartTimeDistance);
			UsedSlotDisplayMode = new EditField<UsedSlotDisplayMode>(() => GetConfig().UsedSlotDisplayMode);
			RemPixelModifier = new EditField<decimal>(() => GetConfig().RemPixelModifier, decimal.Parse);
			StartDisplayModeField = new EditField<StartDisplayMode>(() => GetConfig().StartDisplayMode);
			DefaultColor = new ColorEditField((() => GetConfig().DefaultColor));
			// This value lives inside the nested StartTime options. GetNewConfig rebuilds
			// StartTimeOptions from this one flag alone.
			HideRefuelDelay = new BoolEditField(() => GetConfig().StartTime.HideRefuelDelay);
			// The null-conditional means a config without offset colours yields a null sequence
			// instead of throwing inside the getter.
			OffsetColors = new FormList<OffsetColorForm>(() => GetConfig().OffsetColors?.Select(o => new OffsetColorForm(o)));
			GearUpTime = new LoadViewDisplayOptionsForm(() => GetConfig().GearUpTime);
			Altitude = new LoadViewDisplayOptionsForm(() => GetConfig().Altitude);
			// Enum.GetValues can return the same value more than once when names alias it, and
			// Distinct keeps one form per value. Each form looks up its own type in the config
			// dictionary and gets null when the dictionary is null or has no entry for that type.
			PersonNameDisplay = new FormList<PersonNameDisplayForm>(() =>
				from t in Enum.GetValues<JumperType>().Distinct()
				select new PersonNameDisplayForm(t, () =>GetConfig().PersonNameDisplay?.GetValueOrDefault(t)));

			// The offset colour list and the nested forms are handed to RegisterForms together.
			RegisterForms(OffsetColors, GearUpTime, Altitude, PersonNameDisplay);
		}

		public override VNode Render()
		{
			// Each offset colour row combines up/down reorder buttons, the nested form and a trash
			// icon that removes that entry. The Add button appends a new form with the default
			// offset and black.
			return Div(BasicStyles.WidthFitContent,
				Div(BasicStyles.ChildContainer,
					LoadViewInExitOrder.Render(Tr.LoadViewInExitOrder),
					HideRefuelDelay.Render(InternationalString.T("hide fuel delay", "Tankverzögerung verstecken"))),
				GearUpTime.Render(Tr.GearUpTime),
				Altitude.Render(Tr.Altitude),
				Div(BasicStyles.ChildContainer,
					ShowLandedLoads.Render(Tr.ShowLandedLoads),
					OldLoadSheetCount.Render(Tr.OldLoadSheetCount),
					LoadSheetCount.Render(Tr.UpcomingLoadSheetCount),
					MaxTakenOffStartTimeDistance.Render(Tr.MaxTakenOffStartTimeDistance, Styles.W80),
					MaxUpcomingStartTimeDistance.Render(Tr.MaxUpcomingStartTimeDistance, Styles.W80),
					EnumPicker(UsedSlotDisplayMode, m => m.T(), placement: ACL.MUI.Components.PopperComponent.Placement.Bottom),
					RemPixelModifier.Render(Tr.RemPixelModifier)),
				Div(BasicStyles.ChildContainer,
					H4(T.Color),
					DefaultColor.Render(Tr.Default),
					Fragment(OffsetColors.Items.Select(o => Row(
						OffsetColors.RenderUpDownHorizontal(o),
						o.Render(),
						ConfigController.RenderTrashIcon(() => OffsetColors.Remove(o))
						))),
					Button(T.Add2(Tr.OffsetToTakeOff), onClick: () => OffsetColors.Add(new OffsetColorForm()))),
				Div(BasicStyles.ChildContainer,
					PersonNameDisplay.Select(f => f.Render(MainApp.Manifest.TranslationExtensions.JumperTypeTranslation.T(f.JumperType)))));
		}

		/// <summary>
		/// Only jumper types whose form reports non-default settings end up in the dictionary. For
		/// example, if every row is left at LoadViewPersonNameDisplay.Default, every GetInfo
		/// returns null, the dictionary is empty, and PersonNameDisplay is stored as null.
		/// </summary>
		protected override LoadViewerConfigInfo GetNewConfig()
		{
			var dict = PersonNameDisplay
				.Select(f => (f.JumperType, Config: f.GetInfo()))
				.Where(d => d.Config != null)
				.ToDictionary(d => d.JumperType, d => d.Config);
			if (dict.Count == 0) dict = null;

			return new LoadViewerConfigInfo(
				ShowLandedLoads: ShowLandedLoads.Value,
				LoadsheetCount: LoadSheetCount.Value,
				OldLoadsheetCount: OldLoadSheetCount.Value,
				MaxTakenOffStartTimeDistance: MaxTakenOffStartTimeDistance.Value,
				MaxUpcomingStartTimeDistance: MaxUpcomingStartTimeDistance.Value ,
				UsedSlotDisplayMode: UsedSlotDisplayMode.Value,
				RemPixelModifier: RemPixelModifier.Value,
				StartDisplayMode: StartDisplayModeField.Value,
				DefaultColor: DefaultColor.Value,
				OffsetColors: OffsetColors.Count == 0 ? null : OffsetColors.Items.Select(o => o.GetInfo()).ToArray(),
				LoadViewInExitOrder: LoadViewInExitOrder.Value,
				StartTime: new StartTimeOptions(HideRefuelDelay: HideRefuelDelay.Value),
				GearUpTime: GearUpTime.GetInfo(),
				Altitude: Altitude.GetInfo(),
				PersonNameDisplay: dict);
		}

		private partial class OffsetColorForm : Form<LoadViewStartOffsetColor>
		{
			private readonly TimeSpanEditField Offset;
			private readonly ColorEditField Color;

			/// <summary>
			/// A new list entry starts from the default offset value and the colour "#000000".
			/// </summary>
			public OffsetColorForm() : this(new LoadViewStartOffsetColor(Offset: default, Color: "#000000")) { }

			public OffsetColorForm(LoadViewStartOffsetColor info) : base(info)
			{
				// Both fields read from Entry, the info passed to the base constructor.
				Offset = new TimeSpanEditField(() => Entry.Offset);
				Color = new ColorEditField(() => Entry.Color);
			}
	
			public VNode Render()
			{
				return Row(
					Offset.Render(Tr.OffsetToTakeOff),
					Color.Render(T.Color));
			}
			
			/// <summary>
			/// Builds a new entry from the edited values. GetNewConfig calls this for each list
			/// item in the list's current order.
			/// </summary>
			public LoadViewStartOffsetColor GetInfo() => new LoadViewStartOffsetColor(
				Offset: Offset.Value,
				Color: Color.Value);
		}

		private class LoadViewDisplayOptionsForm : Form
		{
			private readonly BoolEditField ShowInLoadView;
			private readonly BoolEditField ShowInTandemLoadView;

			/// <summary>
			/// The getter is captured, not called here, so each checkbox reads the config only when
			/// its closure runs.
			/// </summary>
			public LoadViewDisplayOptionsForm(Func<LoadViewDisplayOptions> getConfig) : base(false)
			{
				ShowInLoadView = new BoolEditField(() => getConfig().ShowInLoadView);
				ShowInTandemLoadView = new BoolEditField(() => getConfig().ShowInTandemLoadView);
			}

			public VNode Render(string caption)
			{
				return Div(BasicStyles.ChildContainer,
					H4(caption),
					ShowInLoadView.Render(Tr.LoadView),
					ShowInTandemLoadView.Render(Tr.TandemLoadView));
			}

			/// <summary>
			/// Builds a fresh options object from the two checkbox values. GetNewConfig calls this
			/// once for gear-up time and once for altitude.
			/// </summary>
			public LoadViewDisplayOptions GetInfo() => new LoadViewDisplayOptions(
				ShowInLoadView: ShowInLoadView.Value,
				ShowInTandemLoadView: ShowInTandemLoadView.Value);
		}

		private class PersonNameDisplayForm : Form
		{
			/// <summary>
			/// Exposed so GetNewConfig can key the dictionary by type and Render can label each
			/// row.
			/// </summary>
			public JumperType JumperType { get; }
			private readonly BoolEditField ShowNickName;
			private readonly EditField<LoadViewPersonNameDisplayMode> FirstName;
			private readonly EditField<LoadViewPersonNameDisplayMode> LastName;

			public PersonNameDisplayForm(JumperType jumperType, Func<LoadViewPersonNameDisplay?> getConfig) : base(false)
			{
				
				JumperType = jumperType;
				// When the config has no entry for this jumper type, all three fields fall back to
				// the default display settings.
				var def = LoadViewPersonNameDisplay.Default;
				ShowNickName = new BoolEditField(() => (getConfig() ?? def).ShowNickname);
				FirstName = new EditField<LoadViewPersonNameDisplayMode>(() => (getConfig() ?? def).FirstNameMode);
				LastName = new EditField<LoadViewPersonNameDisplayMode>(() => (getConfig() ?? def).LastNameMode);
			}

			public VNode Render(string label)
			{
				return Row(Styles.ItemsCenter,
					H4(label, Styles.W40),
					ShowNickName.Render(Tr.NickName),
					Text(T.FirstName),
					EnumPicker(FirstName, m => m.T(), placement: ACL.MUI.Components.PopperComponent.Placement.Bottom),
					Text(T.LastName),
					EnumPicker(LastName, m => m.T(), placement: ACL.MUI.Components.PopperComponent.Placement.Bottom));
			}

			/// <summary>
			/// A result equal to Default under == is reported as null, so GetNewConfig leaves that
			/// jumper type out. Settings left at their defaults therefore stay absent from the
			/// stored configuration.
			/// </summary>
			public LoadViewPersonNameDisplay GetInfo()
			{
				var result = new LoadViewPersonNameDisplay(
					ShowNickname: ShowNickName.Value,
					FirstNameMode: FirstName.Value,
					LastNameMode: LastName.Value);

				if (result == LoadViewPersonNameDisplay.Default) return null;
				return result;
			}
		}
	}
}
