namespace MainApp.Manifest.Controller;

/// <summary>Who a load board is shown to: everybody, the pilots, the staff, or the tandem area.</summary>
public enum LoadViewControllerMode
{
    Default,
    Pilot,
    Staff,
    /// <summary>
    /// Also adds the checked-in tandems that are not on a load yet.
    /// </summary>
    Tandem,
}
