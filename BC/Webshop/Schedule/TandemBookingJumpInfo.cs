using ACL.ES;
using ACL.Units;
using BC.OrderItems;
using BC.Webshop.Config;

namespace BC.Webshop
{
	public partial class TandemBookingView
	{
		/// <summary>What a booked tandem jump's circle on the day views shows: its altitude against the default, and its cameras.</summary>
		public static TandemBookingJumpInfo GetJumpInfo(BaseTandemOrderItem? item)
		{
			var tandem = item?.TandemInfo;
			var defaultAltitude = Projection<ConfigProjection>.Instance.GeneralConfig.DefaultAltitudeWithUnit;
			var isStandard = tandem == null || tandem.Altitude.Value == 0 || tandem.Altitude >= defaultAltitude;
			return new(isStandard, tandem?.CameraPackage?.HandCamera ?? new PhotoVideoInfo(), tandem?.CameraPackage?.OutsideCamera ?? new PhotoVideoInfo());
		}
	}

	/// <summary>A booked tandem jump as the day views mark it: standard or lower altitude, the hand camera and the outside camera.</summary>
	public record TandemBookingJumpInfo(bool IsStandardAltitude, PhotoVideoInfo HandCamera, PhotoVideoInfo OutsideCamera)
	{
		public bool HasHandCam => HandCamera.HasAny();
		public bool HasOutsideCam => OutsideCamera.HasAny();

		/// <summary>One letter per camera booked: H (hand camera), O (outside camera); none without a camera.</summary>
		public string? UICameraDisplayLetter => (HasHandCam ? "H" : "") + (HasOutsideCam ? "O" : "") is { Length: > 0 } letters ? letters : null;

		/// <summary>What the hand camera films: P (photo), V (video), both or nothing.</summary>
		public string TakeOffHandCamDisplayString => PhotoVideoLetters(HandCamera);
		public string TakeOffOutsideCamDisplayString => PhotoVideoLetters(OutsideCamera);

		static string PhotoVideoLetters(PhotoVideoInfo info) => (info.WithPhoto ? "P" : "") + (info.WithVideo ? "V" : "");
	}
}
