namespace BC.Manifest
{
	/// <summary>The special kinds of sport jumper that a drop zone may enable (a plain sport jumper has none).</summary>
	public enum SportjumperType { Discount, AFF, Other }
}
