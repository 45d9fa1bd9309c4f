/*
 * Offers a bounded copy of a sequence into an array that reports leftovers, plus currency
 * formatting through the ConfigProjection general config.
 */
using System;
using System.Collections.Generic;
using ACL.ES;
using BC.Webshop.Config;

namespace MainApp;

internal static class Extensions
{
    public static T[] ToArray<T>(this IEnumerable<T> collection, int maxCount, out bool hasMoreItems)
    {
        hasMoreItems = true;

        var array = new T[maxCount];

        var arrayCounter = 0;
        foreach (var item in collection)
        {
            // With maxCount 3 and five items, the fourth item lands here, so the full array
            // returns with hasMoreItems still true.
            if (arrayCounter == maxCount)
                return array;

            array[arrayCounter] = item;

            arrayCounter++;
        }

        hasMoreItems = false;

        if (arrayCounter >= maxCount)
            return array;

        T[] newArray = new T[arrayCounter];
        Array.Copy(array, 0, newArray, 0, arrayCounter);

        return newArray;
    }

    public static string ToCurrencyString(this int value) => Projection<ConfigProjection>.Instance.GeneralConfig.ToCurrencyString(value);
    public static string ToCurrencyString(this decimal value) => Projection<ConfigProjection>.Instance.GeneralConfig.ToCurrencyString(value);
}
