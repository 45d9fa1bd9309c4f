using BC.Package.Package;

namespace BC.Package
{
	/// <summary>The camera options of a package as four switches: photo and video of the hand camera and of the outside camera.</summary>
	public record CamProps(bool HandCamPhoto, bool HandCamVideo, bool OutsideCamPhoto, bool OutsideCamVideo)
	{
		public CamProps(PackageInfo? info)
			: this(info?.HandCam?.WithPhoto ?? false, info?.HandCam?.WithVideo ?? false, info?.OutsideCam?.WithPhoto ?? false, info?.OutsideCam?.WithVideo ?? false) { }

		public static CamProps NothingSelected => new(false, false, false, false);
		public static CamProps AllSelected => new(true, true, true, true);

		public bool HasAllHandCamOptions => HandCamPhoto && HandCamVideo;
		public bool HasAllOutsideCamOptions => OutsideCamPhoto && OutsideCamVideo;
		public bool HasAllOptions => HasAllHandCamOptions && HasAllOutsideCamOptions;
		internal bool HasHandCam => HandCamPhoto || HandCamVideo;
		internal bool HasOutsideCam => OutsideCamPhoto || OutsideCamVideo;

		/// <summary>The caption of a selection button: "Photo", "Video", "Photo + video", "All inclusive" or "No camera".</summary>
		public string GetButtonTitle()
		{
			if (HasAllOptions) return Webshop.Translation.AllInclusive;
			if (!HasHandCam && !HasOutsideCam) return Webshop.Translation.NoCamera;
			static string Options(bool photo, bool video) =>
				photo && video ? Webshop.Translation.PhotoAndVideo : photo ? Webshop.Translation.Photo : Webshop.Translation.Video;
			if (HasHandCam && !HasOutsideCam) return Options(HandCamPhoto, HandCamVideo);
			if (HasOutsideCam && !HasHandCam) return Options(OutsideCamPhoto, OutsideCamVideo);
			return $"{Webshop.Translation.HandCamera}: {Options(HandCamPhoto, HandCamVideo)}, {Webshop.Translation.OutsideCamera}: {Options(OutsideCamPhoto, OutsideCamVideo)}";
		}
	}
}
