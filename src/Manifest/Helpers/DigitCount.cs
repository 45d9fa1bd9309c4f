/*
 * Digit helpers for decimals. One cuts a fixed window of digits from the zero-padded integer part;
 * the other counts integer digits up to eight.
 */
using BC;
using System;
using ACL.Sys;

namespace MainApp.Manifest.Helpers;

public static class DigitCount
{
    public static String GetTrimmedDigits(decimal dec, int digitStart, int digitCount)
    {
        // The cast drops the fraction, and D pads with leading zeros to at least digitStart
        // digits. Example: 1234.7, 3, 2 gives "1234", start index 1, result "23".
        var allDigits = ((int)dec).ToString($"D{digitStart}");
        return allDigits.Substring(allDigits.Length - digitStart, digitCount);
    }
    
    public static Int32 GetDigitCount(decimal dec)
    {
        if (dec < 0)
            return _GetDigitCount(-dec);
        else 
            return _GetDigitCount(dec);
    }
    /// <summary>
    /// The nested comparisons act as a binary search. Anything under 10, fractions included, counts
    /// as 1. For example, 12345.6 falls through to 5.
    /// </summary>
    private static Int32 _GetDigitCount(decimal dec)
    {
        if (dec < 10000)
        {
            if (dec < 100)
            {
                if (dec < 10)
                    return 1;
                else
                    return 2;
            }
            else
            {
                if (dec < 1000)
                    return 3;
                else
                    return 4;
            }
        }
        else if (dec < 100000000)
        {
            if (dec < 1000000)
            {
                if (dec < 100000)
                    return 5;
                else
                    return 6;
            }
            else
            {
                if (dec < 10000000)
                    return 7;
                else
                    return 8;
            }
        }
        else
            return Log.Error("more than 8 digits not implemented", 0);
    }
}
