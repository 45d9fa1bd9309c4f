using ACL.Sys;
using ACL.Units;
using BC.Config;

namespace BC.Manifest.Config
{
	/// <summary>The manifest tab: location, units, defaults of jumps, what the manifest shows and how each kind of jumper looks.</summary>
	public record ManifestConfigInfo(
		decimal Latitude,
		decimal Longitude,
		Altitude DefaultAltitude,
		RecordMemberArray<Altitude> PredefinedAltitudes,
		AltitudeUnit DefaultAltitudeUnit,
		WeightUnit DefaultWeightUnit,
		bool DisplayTeamNames,
		bool DisplayTeamNamesInAllSlots,
		bool DefaultToAbsoluteLoadTimes,
		bool DefaultToRelativeTimesOnAbsoluteStartDefinition,
		RecordMemberArray<CustomTimeBar> CustomBars,
		JumpAppearanceConfigInfo JumpAppearance,
		JumpEditConfigInfo JumpEdit,
		string AffNameOverride,
		bool HideMismatchedStaffInSearch,
		bool DisableAttendance,
		bool AutoAttendance,
		bool ApplyChangesToAllGroupedSportsJumpers,
		bool EnableTandemLevels,
		bool CopilotReducesLoadCapacity,
		bool ObserverUsesCoPilotSlot,
		int MaxObserversPerLoad,
		ManifestQueueCountDisplayMode ManifestQueueCountDisplayMode,
		StaffAutoPaymentMode StaffAutoPaymentMode,
		ExpirationConfigInfo Expiration,
		RecordMemberArray<SportjumperType> DisabledSportTypes,
		RecordMemberArray<SportjumperTypeDefaultAltitude> DefaultSportAltitudes,
		RecordMemberArray<string> Premiums,
		VideoOptionsConfigInfo VideoOptions) : IConfigInfo
	{
		/// <summary>The default altitude in the manifest's default altitude unit (the load board's slot marks count its digits).</summary>
		public Altitude GetDefaultAltitudeWithDefaultUnit() => DefaultAltitude.ConvertUnit(DefaultAltitudeUnit);

		/// <summary>What the manifest uses until its tab is saved: 4000 m, metres and kilograms, no observer limit.</summary>
		public static ManifestConfigInfo Default => new(
			51.16m, 10.45m,
			new(4000, AltitudeUnit.Meter),
			new[] { new Altitude(1500, AltitudeUnit.Meter), new Altitude(3000, AltitudeUnit.Meter), new Altitude(4000, AltitudeUnit.Meter) },
			AltitudeUnit.Meter, WeightUnit.kg,
			true, false, false, false,
			null,
			JumpAppearanceConfigInfo.Default,
			new(new(false, null, false)),
			null,
			false, false, false, false, false, false, false,
			-1,
			ManifestQueueCountDisplayMode.None,
			StaffAutoPaymentMode.None,
			new(180),
			null, null, null,
			new(false));

		/// <summary>Body heights are given in inches where weights are given in pounds, else in centimetres.</summary>
		public static HeightUnit DefaultHeightUnit =>
			ConfigProjection.Instance.ManifestConfig.DefaultWeightUnit == WeightUnit.lb ? HeightUnit.inch : HeightUnit.cm;

		/// <summary>What a load sheet checks its jumps against: how many observers a load takes, whether they use the copilot's seat.</summary>
		public LoadSheet.LoadSheetSettings GetLoadSheetSettings() => new(MaxObserversPerLoad, ObserverUsesCoPilotSlot);

		/// <summary>The sport jumper types that are not disabled.</summary>
		public IEnumerable<SportjumperType> GetEnabledSportjumperTypes() =>
			Enum.GetValues<SportjumperType>().Except(DisabledSportTypes ?? Enumerable.Empty<SportjumperType>());
	}

	/// <summary>How many waiting jumpers the manifest's queue button counts.</summary>
	public enum ManifestQueueCountDisplayMode { None, Tandems, JumpRequests, All }

	/// <summary>When staff (instructors, videographers) are paid automatically for their work jumps.</summary>
	public enum StaffAutoPaymentMode { None, AfterLanding }

	/// <summary>What an extra bar on the load timeline is bound to.</summary>
	public enum CustomTimeBarType { BeforeSunrise, AfterSunrise, BeforeCurrentTime, AfterCurrentTime, BeforeSunset, AfterSunset }

	/// <summary>An extra bar on the load timeline, <see cref="Offset"/> before or after its <see cref="Type"/>'s time.</summary>
	public record CustomTimeBar(CustomTimeBarType Type, TimeSpan Offset, string Color);

	/// <summary>A sport jumper type's own default altitude.</summary>
	public readonly record struct SportjumperTypeDefaultAltitude(SportjumperType Type, Altitude DefaultAltitude);

	/// <summary>The initials and colour of a jumper's slot on the manifest.</summary>
	public record JumperAppearance(string Initials, string Color);

	public record JumpAppearanceConfigInfo(
		SportJumpAppearance SportJump,
		ObserverAppearance Observer,
		SpecialtyJumpAppearance SpecialtyJump,
		TandemJumpAppearance TandemJump,
		AffJumpAppearance AffJump,
		TandemInstructorTrainingJumpAppearance TandemInstructorTrainingJump,
		TeamJumpAppearance TeamJump)
	{
		public static JumpAppearanceConfigInfo Default => new(
			new(new("S", "#2196f3")),
			new(new("O", "#9e9e9e")),
			new(new("SJ", "#9c27b0")),
			new(new("TI", "#f44336"), new("T", "#ff9800"), new("V", "#ffc107")),
			new(new("AI", "#4caf50"), new("A", "#8bc34a")),
			new(new("TTI", "#795548"), new("TTS", "#a1887f")),
			new(new("TM", "#3f51b5")));
	}

	public record SportJumpAppearance(JumperAppearance Jumper);
	public record ObserverAppearance(JumperAppearance Observer);
	public record SpecialtyJumpAppearance(JumperAppearance Jumper);
	public record TandemJumpAppearance(JumperAppearance Instructor, JumperAppearance Student, JumperAppearance Videographer);
	public record AffJumpAppearance(JumperAppearance Instructor, JumperAppearance Student);
	public record TandemInstructorTrainingJumpAppearance(JumperAppearance Instructor, JumperAppearance Student);
	public record TeamJumpAppearance(JumperAppearance Jumper);

	/// <summary>Options of the jump edit windows.</summary>
	public record JumpEditConfigInfo(AffJumpEditConfigInfo AffJump);

	/// <summary>AFF jumps: students listed first, a student's weight limit (none if null), the check-in queue shown.</summary>
	public record AffJumpEditConfigInfo(bool DisplayStudentsOnTop, Weight? WeightLimit, bool ShowCheckInQueue);

	/// <summary>After how many days a packed reserve parachute expires.</summary>
	public record ExpirationConfigInfo(int ReserveParachute);

	public record VideoOptionsConfigInfo(bool ShowStaffVideoForTeams);
}
