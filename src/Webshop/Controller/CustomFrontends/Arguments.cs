namespace MainApp.Webshop.Controller.CustomFrontends
{
    /// <summary>The names the shop reads as settings or gives its files: the calendar's time zone setting and the invitation download.</summary>
    internal enum Arguments { timeZone, invite }
}
