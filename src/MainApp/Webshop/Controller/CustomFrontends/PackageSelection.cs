using ACL;
using ACL.ES;
using ACL.Sys;
using ACL.UI;
using BC;
using BC.Billing.Order;
using BC.Calculation;
using BC.MemberDB;
using BC.Webshop;
using BC.Webshop.Config;
using static MainApp.Webshop.Controller.WebshopBookingLogicController;

namespace MainApp.Webshop.Controller.CustomFrontends;

public static class RowModeTranslation
{
    public static InternationalString T(this PackageSelection.RowMode mode) => mode switch
    {
        PackageSelection.RowMode.HandCam => Translation.HandCamera,
        PackageSelection.RowMode.OutsideCam => Translation.OutsideCamera,
        PackageSelection.RowMode.AllInOne => Translation.AllInclusive,
        _ => BC.Log.MissingTranslation()
    };
}
