/*
 * Turns a package-selection row mode into its translated display label, using an extension method
 * named T.
 */
using ACL;
using ACL.ES;
using ACL.Sys;
using ACL.UI;
using BC;
using BC.Billing.Order;
using BC.Webshop;
using BC.Webshop.Config;

namespace MainApp.Webshop.Controller.CustomFrontends;

public static class RowModeTranslation
{
    /// <summary>
    /// Modes not listed fall back to the missing-translation value.
    /// </summary>
    public static InternationalString T(this PackageSelection.RowMode mode) => mode switch
    {
        PackageSelection.RowMode.HandCam => Translation.HandCamera,
        PackageSelection.RowMode.OutsideCam => Translation.OutsideCamera,
        PackageSelection.RowMode.AllInOne => Translation.AllInclusive,
        _ => BC.Log.MissingTranslation()
    };
}
