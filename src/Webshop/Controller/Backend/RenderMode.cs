namespace MainApp.Webshop.Controller.Backend;

/// <summary>What the Email &amp; SMS screen lists: the unscheduled tandem tickets, or the appointments of a day.</summary>
public enum RenderMode { Unscheduled, Appointment }
