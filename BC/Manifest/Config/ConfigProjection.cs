using ACL.Sys;
using ACL.Units;
using BC.Config;

namespace BC.Manifest.Config
{
	/// <summary>The manifest's configuration, one section per tab of the manifest's config screen.</summary>
	public partial class ConfigProjection : ConfigProjectionBase<ConfigProjection>
	{
		public ManifestConfigInfo ManifestConfig => Get(() => ManifestConfigInfo.Default);
		public CustomJumpTypesConfigInfo CustomJumpTypesConfig => Get(() => CustomJumpTypesConfigInfo.Default);
		public LoadViewerConfigInfo LoadViewerConfig => Get(() => LoadViewerConfigInfo.Default);
		public ProgramFunctionsConfigInfo ProgramConfig => Get(() => ProgramFunctionsConfigInfo.Default);
		public RigConfigInfo RigConfig => Get(() => new RigConfigInfo(Enum.GetValues<RigType>().Select(t => new Rig(t, DefaultRigWeight(t))).ToArray()));

		/// <summary>The kinds of parachute rig whose weight is counted on a load.</summary>
		public enum RigType { Sport, Student, Tandem }

		/// <summary>The weight of one kind of rig.</summary>
		public record Rig(RigType RigType, Weight Weight);

		static Weight DefaultRigWeight(RigType type) => type switch
		{
			RigType.Tandem => new(25, WeightUnit.kg),
			RigType.Student => new(16, WeightUnit.kg),
			_ => new(12, WeightUnit.kg),
		};
	}

	/// <summary>The weights of the rigs (one entry per <see cref="ConfigProjection.RigType"/>).</summary>
	public record RigConfigInfo(RecordMemberArray<ConfigProjection.Rig> Rigs) : IConfigInfo;
}
