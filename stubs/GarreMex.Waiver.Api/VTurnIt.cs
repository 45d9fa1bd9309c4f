// Stand-in for the waiver server's client library under its former name VTurnIt.Waiver.Api (now GarreMex.Waiver.Api,
// see WaiverApi.cs): the same types, not copies. WaiverType is the real enum here (GeneralConfigForm uses it as a type);
// Gender is GarreMex.Waiver.Api.Gender, of which src needs only the constants under this name.
namespace VTurnIt.Waiver.Api;

public enum WaiverType { None, Tandem, FirstJump, AffTandem }

/// <summary>The constants of <see cref="GarreMex.Waiver.Api.Gender"/>.</summary>
public static class Gender
{
	public const GarreMex.Waiver.Api.Gender Unknown = GarreMex.Waiver.Api.Gender.Unknown;
	public const GarreMex.Waiver.Api.Gender Male = GarreMex.Waiver.Api.Gender.Male;
	public const GarreMex.Waiver.Api.Gender Female = GarreMex.Waiver.Api.Gender.Female;
	public const GarreMex.Waiver.Api.Gender NonBinary = GarreMex.Waiver.Api.Gender.NonBinary;
	public const GarreMex.Waiver.Api.Gender NoAnswer = GarreMex.Waiver.Api.Gender.NoAnswer;
}
