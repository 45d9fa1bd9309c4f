using ACL.Sys;
using BC.Config;
using BC.Manifest.LoadSheet;

namespace BC.Manifest.Config
{
	/// <summary>The load view tab: which loads the hangar screen shows and how.</summary>
	public record LoadViewerConfigInfo(
		bool ShowLandedLoads,
		int LoadsheetCount,
		int OldLoadsheetCount,
		TimeSpan MaxTakenOffStartTimeDistance,
		TimeSpan MaxUpcomingStartTimeDistance,
		UsedSlotDisplayMode UsedSlotDisplayMode,
		decimal RemPixelModifier,
		StartDisplayMode StartDisplayMode,
		string DefaultColor,
		RecordMemberArray<LoadViewStartOffsetColor> OffsetColors,
		bool LoadViewInExitOrder,
		StartTimeOptions StartTime,
		LoadViewDisplayOptions GearUpTime,
		LoadViewDisplayOptions Altitude,
		Dictionary<JumperType, LoadViewPersonNameDisplay> PersonNameDisplay) : IConfigInfo
	{
		/// <summary>One landed and four upcoming loads, green turning yellow 20 and red 10 minutes before take-off.</summary>
		public static LoadViewerConfigInfo Default => new(false, 4, 1, TimeSpan.Zero, TimeSpan.Zero,
			UsedSlotDisplayMode.ShowUsedAndTotalSlots, 40, StartDisplayMode.StartTime, "#4caf50",
			new[] { new LoadViewStartOffsetColor(TimeSpan.FromMinutes(20), "#ffc107"), new LoadViewStartOffsetColor(TimeSpan.FromMinutes(10), "#f44336") },
			false, new(false), new(true, true), new(true, false), null);

		/// <summary>How the names of jumpers of <paramref name="type"/> are shown.</summary>
		public LoadViewPersonNameDisplay GetNameDisplay(JumperType type) =>
			PersonNameDisplay?.GetValueOrDefault(type) ?? LoadViewPersonNameDisplay.Default;
	}

	public enum UsedSlotDisplayMode { ShowUsedSlots, ShowFreeSlots, ShowUsedAndTotalSlots, ShowFreeAndTotalSlots }

	public enum StartDisplayMode { StartTime, Countdown }

	/// <summary>A load's colour once its take-off is less than <see cref="Offset"/> away.</summary>
	public record LoadViewStartOffsetColor(TimeSpan Offset, string Color);

	/// <summary>The take-off time shown: without the delay of a refuelling (if the load proceeds without passengers).</summary>
	public record StartTimeOptions(bool HideRefuelDelay);

	/// <summary>Whether a detail is shown on the load view and on the tandem load view.</summary>
	public record LoadViewDisplayOptions(bool ShowInLoadView, bool ShowInTandemLoadView)
	{
		public bool Show(bool isDefaultView, bool isTandemView) => isDefaultView && ShowInLoadView || isTandemView && ShowInTandemLoadView;
	}

	public enum LoadViewPersonNameDisplayMode { FullName, FirstLetter, Hidden }

	public record LoadViewPersonNameDisplay(bool ShowNickname, LoadViewPersonNameDisplayMode FirstNameMode, LoadViewPersonNameDisplayMode LastNameMode)
	{
		public static LoadViewPersonNameDisplay Default => new(false, LoadViewPersonNameDisplayMode.FullName, LoadViewPersonNameDisplayMode.FullName);
	}
}
