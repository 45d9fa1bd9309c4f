namespace MainApp.Manifest.Helpers;

/// <summary>The digit helpers of <see cref="DigitCount"/> as extensions of a number (as the load board calls them).</summary>
public static class DigitCountExtensions
{
    /// <summary>
    /// Both forward unchanged, so the same ranges and the eight-digit limit apply.
    /// </summary>
    public static int GetDigitCount(this decimal dec) => DigitCount.GetDigitCount(dec);

    public static string GetTrimmedDigits(this decimal dec, int digitStart, int digitCount) => DigitCount.GetTrimmedDigits(dec, digitStart, digitCount);
}
