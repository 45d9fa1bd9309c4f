namespace BC
{
	/// <summary>What a camera films on a tandem jump: photos, a video, both or nothing.</summary>
	public record PhotoVideoInfo(bool WithPhoto = false, bool WithVideo = false)
	{
		public bool HasAny() => WithPhoto || WithVideo;
		public bool HasOnlyPhoto() => WithPhoto && !WithVideo;
		public bool HasOnlyVideo() => WithVideo && !WithPhoto;
		public bool HasPhotoAndVideo() => WithPhoto && WithVideo;
	}
}
