namespace MainApp.Webshop.Controller.CustomFrontends.TandemSkyDive;

/// <summary>The Font Awesome icons of the EVTARO cart's buttons.</summary>
public static class Icon
{
    /// <summary>
    /// Both values are CSS class lists handed to DOM.IconButton as the icon.
    /// </summary>
    public const string EDIT = "fas fa-edit";
    public const string DELETE = "fas fa-trash";
}
